/*
 * Sends one AT command to the device as a test command and checks the reply. ConvertAtToTCMD turns
 * the command text into a hex payload with a length prefix. Execute takes the text from AtCommand,
 * or from AtCommandData when AtCommand is empty, and sends it under command code "0F01" over the
 * port's network interface. It then stores the reply in ASCII and hex form. Subclasses set
 * AtCommand, call Execute and read AtCommandResponse, which holds a new reply only after a
 * successful send.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// AT Command
    /// </summary>
    /// <remarks>
    /// Description:This test send AT command to BB, for example, read track id.
    /// </remarks>
    [Test(Code = "ATTCMD", Name = "SEND_AT_COMMAND_BY_TCMD", Description = "send at command by tcmd", Group = "AT",
        CqaGroup = "AT COMMAND")]
    public class AtCommandTCMD : BaseTest
    {
        /// <summary>
        /// The initializer runs inside this class's constructor, so the declaring type is
        /// AtCommandTCMD itself; a subclass with its own private copy gets its own name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// AT command data
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "string at command data")]
        public string AtCommandData
        {
            get;
            set;
        }

        /// <summary>
        /// When the value is "false" in any letter case, Execute fails a reply without "OK"; any
        /// other value skips that check, and null throws there and ends in UnknownError.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "ignore if AT command response contains OK")]
        public string IgnoreResponse
        {
            get;
            set;
        }
        /// <summary>
        /// Filled by Execute from the ASCII form of the reply data, read from offset 0.
        /// </summary>
        public string AtCommandResponse { get; set; }

        public string AtCommandResponseHex { get; set; }

        /// <summary>
        /// When non-empty, this takes precedence over AtCommandData as the text to send.
        /// </summary>
        public string AtCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Writes each character as at least two uppercase hex digits. It then puts the count of
        /// characters before the first '=' (or the whole length if there is none) in front, and
        /// appends "00". For "AT=1" the characters give "41543D31", the prefix is the length of
        /// "AT", 2, written as "02", and the result is "0241543D3100". An empty string gives
        /// "0000". Characters above 0xFF and counts above 255 take more than two hex digits.
        /// </summary>
        public string ConvertAtToTCMD(string atcommand)
        {
            string returnString = string.Empty;

            System.Text.StringBuilder hex = new System.Text.StringBuilder();
            int charCount;

            foreach (char c in atcommand.ToCharArray())
            {
                int tmp = c;
                hex.AppendFormat("{0:X2}", (int)tmp);
            }
            returnString = hex.ToString();

            charCount = 0;

            if (atcommand.IndexOf("=") >= 0)
            {
                charCount = atcommand.Split('=')[0].Count();
            }
            else
            {
                charCount = atcommand.Count();
            }

            returnString = string.Format(@"{0:X2}", charCount) + returnString + "00";

            return returnString;
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // On the success path this is overwritten by the NoError code that tcmd.Execute
            // returns, and that is the value returned.
            int nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            testcommandclass tcmd = new testcommandclass();
            try
            {
                string atCommandHex = string.Empty;

                if (!string.IsNullOrEmpty(AtCommand))
                {
                    Logger.LogMessage(LogGroup, methodname, $"Sending at command for {AtCommand}", TraceEventType.Information, AddTimeToLogMessage);
                    atCommandHex = ConvertAtToTCMD(AtCommand);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, $"Sending at command for {AtCommandData}", TraceEventType.Information, AddTimeToLogMessage);
                    atCommandHex = ConvertAtToTCMD(AtCommandData);
                }

                Logger.LogMessage(LogGroup, methodname, $"Convert string at command to hex string: {atCommandHex}", TraceEventType.Information, AddTimeToLogMessage);
                // The send uses the write and read timeouts inherited from the base test.
                tcmd.Build("0F01", atCommandHex);
                nstatus = tcmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (nstatus != (int)(CfcNexTestErrorCodes.NoError))
                {
                    Logger.LogMessage(LogGroup, methodname, $"TCMD failed with return code {nstatus}", TraceEventType.Error, AddTimeToLogMessage);
                    // Any code other than NoError from the device call becomes TestFailed, and the
                    // enum name becomes the error message.
                    nstatus = (int)CfcNexTestErrorCodes.TestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nstatus);
                    return nstatus;
                }

                Logger.LogMessage(LogGroup, methodname, $"at command returned response {tcmd.GetTestCommandDataStringHex()}", TraceEventType.Information, AddTimeToLogMessage);
                AtCommandResponse = tcmd.GetTestCommandDataStringAscii(0);
                AtCommandResponseHex = tcmd.GetTestCommandDataStringHex();

                if (IgnoreResponse.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    // "OK" is searched case-sensitively anywhere in the ASCII reply; if it is
                    // absent, the method returns ScriptCommandResponseMismatch.
                    if (AtCommandResponse.IndexOf("OK") < 0)
                    {
                        Logger.LogMessage(LogGroup, methodname, $"At Command failed with response: {AtCommandResponse}", TraceEventType.Error, AddTimeToLogMessage);
                        nstatus = (int)CfcNexTestErrorCodes.ScriptCommandResponseMismatch;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nstatus);
                        return nstatus;
                    }
                }
            }
            catch (TestCommandException tce)
            {
                // TestCommandException keeps its own message but maps to TestFailed; any other
                // exception maps to UnknownError.
                parametricdata.ErrorMessage = tce.Message;
                nstatus = (int)CfcNexTestErrorCodes.TestFailed;
                string message = $"TestCommandException ErrorCode {tce.ErrorCode}, Message {tce.Message}, Stack Trace {tce.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, "Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nstatus;
        }
    }
}
