/*
 * Reads an IMEI from a phone NV item over FTM and rebuilds it as a 15-character string ending in a
 * computed Luhn check digit. Derived tests set LogGroup and IMEINvLocationInHex, call Execute,
 * then read IMEI and IsNvLocationUnInitialized; Execute resets both of these at the start of every
 * call. A passing read turns the item data into hex text and reorders its characters. A status-5
 * command failure passes with a placeholder IMEI. Other failures become ReadFail or
 * GenericException, with parametricdata.ErrorMessage filled.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    public class ReadIMEIFtmBase : BaseTest
    {
        /// <summary>
        /// Subclasses set this before calling Execute so that log lines carry their own class name;
        /// if it is left empty, Execute falls back to this class's name.
        /// </summary>
        public string LogGroup { get; set; }
        /// <summary>
        /// Hex text of the NV item number, for example "1F" parses to 31; it must be set before
        /// Execute.
        /// </summary>
        public string IMEINvLocationInHex { get; set; }
        public string IMEI { get; set; }
        /// <summary>
        /// True only after a read that threw with status 5; it is reset to false on each call.
        /// </summary>
        public bool IsNvLocationUnInitialized { get; set; }

        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            if (string.IsNullOrEmpty(LogGroup))
            {
                LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            }
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = (int)CfcNexTestErrorCodes.FuncFail;
            // Created outside the try so that the TestCommandException handler can inspect its
            // Status.
            NvItemRead NvItemRead = new NvItemRead();
            IMEI = string.Empty;
            IsNvLocationUnInitialized = false;
            try
            {
                Logger.LogMessage(LogGroup, MethodName,
                                   string.Format("using seem location {0}",
                                                 IMEINvLocationInHex),
                                   TraceEventType.Information, AddTimeToLogMessage);
                NvItemRead.NvItem = ushort.Parse(IMEINvLocationInHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                retValue = (int)NvItemRead.Execute(portNumber,
                                                  SetProductAttributes.FtmInterfaceType,
                                                  WriteTimeOutInMilliseconds,
                                                  ReadTimeOutInMilliseconds);
                if (retValue == (int)CfcNexTestErrorCodes.Pass)
                {
                    // Only the first 18 characters of the hex text are used; shorter data makes
                    // Substring throw, which ends in GenericException.
                    char[] tempArray = (Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(NvItemRead.ItemData, NvItemRead.ItemData.Count).Substring(0, 18).ToCharArray());

                    char[] imeiArray = new char[CfcNexTestConstants.IMEI_LENGTH];
                    // Character 2 becomes the first digit, then each later pair is taken swapped,
                    // (5,4), (7,6) through (17,16), which gives 15 digits in indices 0 to 14;
                    // characters 0, 1 and 3 are dropped. For text beginning 083A1032 the first
                    // digits are 3, 0, 1, 2, 3.
                    for (int count = 2; count <= (tempArray.Length - 2); count = count + 2)
                    {
                        if (count == 2)
                        {
                            imeiArray[count - 2] = tempArray[count];
                        }
                        else
                        {
                            imeiArray[count - 3] = tempArray[count + 1];
                            imeiArray[count - 2] = tempArray[count];
                        }
                    }
                    string imei = new string(imeiArray);
                    Logger.LogMessage(LogGroup, MethodName,
                                       string.Format("IMEI read from location {0} is {1}",
                                         IMEINvLocationInHex, imei),
                                       TraceEventType.Information, AddTimeToLogMessage);
                    string checksum = "0";
                    CfcTestUtilities.CalculateLuhnChecksum(imei, out checksum);
                    // Only the first IMEI_COMPARE_LENGTH characters are kept, and the computed
                    // check digit replaces whatever followed them.
                    IMEI = imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH) + checksum;
                    Logger.LogMessage(LogGroup, MethodName,
                                      string.Format("IMEI after computing checksum is {0}", IMEI),
                                      TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName,
                                       string.Format("Reading of imei from nv location {0} failed with return code {1}",
                                                      IMEINvLocationInHex,
                                                      retValue),
                                       TraceEventType.Error, AddTimeToLogMessage);
                    // Any non-Pass code from the NV read is collapsed to ReadFail, and that enum
                    // name becomes the error message.
                    retValue = (int)CfcNexTestErrorCodes.ReadFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retValue);
                }
            }
            catch(testcommandsharp.TestCommandException exception)
            {
               // This status counts as a blank item rather than a failure: the test passes with a
               // fixed placeholder IMEI and sets the flag so callers can report it.
               if(NvItemRead.Status == 5) //NVItem Uninitialized
                {
                    retValue = (int)CfcNexTestErrorCodes.Pass;
                    IMEI = "000000011234560";
                    IsNvLocationUnInitialized = true;
                    Logger.LogMessage(LogGroup, MethodName, "testcommand failed because NVItem is not initialized, setting imei to default value", TraceEventType.Warning, AddTimeToLogMessage);
                }
                else
                {
                    // Any other command failure is a ReadFail carrying the exception message.
                    parametricdata.ErrorMessage = exception.Message;
                    retValue = (int)CfcNexTestErrorCodes.ReadFail;
                    var formattedErrorString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                             exception.ErrorCode, exception.Message, exception.StackTrace);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (Exception exception)
            {
                var formattedErrorString = string.Format("Exception Message {0}, Stack Trace {1}",
                                                         exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;

                retValue = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
}
