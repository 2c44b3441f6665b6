/*
 * Reads a PESN from the device by sending an Rdelem read for the SEEM location held in
 * PESNSeemLocationInHex. The first four response bytes are turned into a hex string with their
 * byte order reversed. The result is left in the PESN property for callers, and the return code is
 * 0 on success or a CfcNexTestErrorCodes value. PESNSeemLocationInHex must be set before Execute,
 * since it is handed straight to Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;

using Microsoft.VisualBasic;

namespace CfcNexTest.Tests
{
    public class ReadPEsnP2k : BaseTest
    {
        public string LogGroup { get; set; }
        public string PESNSeemLocationInHex { get; set; }
        public String PESN { get; set; }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            // Falls back to the class name so log lines are grouped even when no group was
            // configured.
            if (string.IsNullOrEmpty(LogGroup))
            {
                LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            }

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)CfcNexTestErrorCodes.ERR_NOT_EXECUTED;

            Rdelem readcmd = new Rdelem();

            // Cleared first so a failed read leaves PESN empty rather than holding a value from an
            // earlier run.
            PESN = string.Empty;
            try
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("using SEEM location {0}", this.PESNSeemLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                readcmd.Build(this.PESNSeemLocationInHex);
                returnCode = readcmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (returnCode == 0)
                {//set up pesn
                    // Takes the first 8 hex characters (4 bytes) of response data item 2. A
                    // shorter string makes Substring throw, which the general catch turns into
                    // ERR_EXECUTE_EXCEPTION with PESN still empty.
                    char[] dataChars = readcmd.GetTestCommandDataStringHex(2).Substring(0, 8).ToCharArray();
                    char[] readVal = new char[CfcNexTestConstants.PESN_LENGTH];
                    // The loop below walks dataChars backwards in two-character steps while iRead
                    // fills readVal forwards. This reverses the byte order but keeps each byte's
                    // two digits together: assuming PESN_LENGTH is 8, "1A2B3C4D" becomes
                    // "4D3C2B1A". It reads dataChars up to index PESN_LENGTH - 1, and dataChars
                    // holds 8 characters.
                    int iRead = 0;


                    // reverse the bytes
                    for (int j = CfcNexTestConstants.PESN_LENGTH; j > 0; j -= 2)
                    {
                        readVal[iRead++] = dataChars[j - 2];
                        readVal[iRead++] = dataChars[j - 1];
                    }
                    this.PESN = new string(readVal);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("PESN read from SEEM location {0} is {1}", this.PESNSeemLocationInHex, this.PESN), TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Reading of pesn from SEEM location {0} failed with return code {1}", this.PESNSeemLocationInHex, returnCode), TraceEventType.Error, AddTimeToLogMessage);
                    // The device's own code is logged above and replaced here, so callers see only
                    // ERR_READ_PESN_CMD_RETURNED_FAIL.
                    returnCode = (int)CfcNexTestErrorCodes.ERR_READ_PESN_CMD_RETURNED_FAIL;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                }
            }
            catch (TestCommandException prdex)
            {
                // A test command exception maps to the same code as a non-zero device response,
                // with the exception message kept as the error text.
                parametricdata.ErrorMessage = prdex.Message;
                returnCode = (int)CfcNexTestErrorCodes.ERR_READ_PESN_CMD_RETURNED_FAIL;
                String msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    prdex.ErrorCode, prdex.Message, prdex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                String msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.ERR_EXECUTE_EXCEPTION;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }
}
