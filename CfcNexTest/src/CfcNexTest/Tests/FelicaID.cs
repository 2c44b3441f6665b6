/*
 * Reads the FeliCa identifier from the phone and stores it in the unit data under "NFC_ID".
 * Execute sends two test commands over the network interface on one command object. The first uses
 * type "0106" with data "0002". The second uses type "0106" with data "070500FFFF0000", and its
 * reply is parsed for a status byte and a 16-hex-digit identifier. Each failure is logged, mapped
 * to a CfcNexTestErrorCodes value and written to parametricdata.ErrorMessage, and "enter..." and
 * "exit..." log lines bracket every run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Registers the test under code RDFELI in group SUSPEND. The Description text is the only
    /// place that says what the ID is for.
    /// </summary>
    [Test(Code = "RDFELI", Name = "READ_FELICA_ID", Group = "SUSPEND", CqaGroup = "Programming Issue", Description = "To read Felica ID for Peltador")]

    public class FelicaID : BaseTest
    {
        /// <summary>
        /// Result codes exposed through the PreCondition attribute. Only the passed and skipped
        /// values are declared here, and Execute itself never reads them.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Runs during construction, where the current method is this class's constructor, so
        /// DeclaringType.Name yields "FelicaID". Every log line from this class is grouped under
        /// that name.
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
        /// Returns a CfcNexTestErrorCodes value as an int, with NoError meaning the ID was read and
        /// stored. The testcommandsharp argument is not used; both commands go through the local
        /// enableFelicaCmd object.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // log entry level and exection time informaiton
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            // Starts at NoError, so a run that reaches none of the failure branches returns
            // success.
            int retstatus = (int)CfcNexTestErrorCodes.NoError;
            // The same instance is rebuilt for the second command, so the reply read at the bottom
            // always belongs to the last Execute call.
            testcommandsharp.testcommandclass enableFelicaCmd = new testcommandsharp.testcommandclass();
            string felica_ID = null;
            try
            {
                // Build takes a four-digit command type followed by its hex payload, the same
                // split that SendRawP2KCommand makes from one raw string.
                enableFelicaCmd.Build("0106", "0002");

                // Uses the shared write and read timeouts from BaseTest. A non-NoError return is
                // turned into PhoneProgrammingError below.
                retstatus = enableFelicaCmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Enable FeliCa failed with test command return code {0}", retstatus), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    retstatus = (int)CfcNexTestErrorCodes.PhoneProgrammingError;
                    // Enum.GetName turns the numeric code back into its name, for example
                    // "PhoneProgrammingError", which is what appears in the unit data log.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retstatus);
                }               


                // Second command on the same object. Its reply supplies both the status byte and
                // the ID.
                enableFelicaCmd.Build("0106", "070500FFFF0000");

                // This overwrites retstatus, so from here on the return value follows the second
                // command and the ID parsing.
                retstatus = enableFelicaCmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Read Felica ID failed with test command return code {0}", retstatus), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    retstatus = (int)CfcNexTestErrorCodes.PhoneProgrammingError;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retstatus);
                }
                else if (enableFelicaCmd.GetTestCommandDataStringHex().Substring(0, 2).Equals("00"))
                {
                    // Reached only when the reply starts with "00". Substring(12, 16) takes 16 hex
                    // characters, which is 8 bytes, starting at the 7th byte. The reply must
                    // therefore be at least 28 hex characters long, or Substring throws and the
                    // general catch returns UnspecifiedProgrammingError.
                    if (enableFelicaCmd.GetTestCommandDataStringHex().Substring(12, 16) != null)
                    {
                        felica_ID = enableFelicaCmd.GetTestCommandDataStringHex().Substring(12, 16);
                        // The helper's return value becomes the test result.
                        // UnitDataSIMFieldMissing is passed in as the code that belongs to this
                        // field.
                        retstatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "NFC_ID", felica_ID, CfcNexTestErrorCodes.UnitDataSIMFieldMissing, ref parametricdata);
                    }
                    else
                    {
                        retstatus = (int)CfcNexTestErrorCodes.PhoneDataReadError;
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Felica unqiue IDm is null from phone return code {0}", retstatus), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retstatus);
                    }
                    
                }
                else
                {
                    // Any leading byte other than "00" ends up here, without an ID being stored.
                    retstatus = (int)CfcNexTestErrorCodes.PhoneResponseStatusError;
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Integrate number is not '00' from phone return code {0}", retstatus), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retstatus);
                }
                                
            }
            catch (testcommandsharp.TestCommandException exp)
            {
                // save last exception message to the unit data log
                parametricdata.ErrorMessage = exp.Message;
                // retrieve test command return status
                retstatus = (int)CfcNexTestErrorCodes.CustomErrorBase;
                // The command's own ErrorCode is only logged. The value returned is always
                // CustomErrorBase.
                string logmessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exp.ErrorCode, exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception exp)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logmessage = String.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                //set error description
                parametricdata.ErrorMessage = exp.Message;

                // Catches anything else, such as an out-of-range Substring on a short reply, and
                // reports it as a generic programming error.
                retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // The finally block has already logged "exit...", so every path leaves the same
            // enter/exit pair in the log.
            return retstatus;
        }
    }
}
