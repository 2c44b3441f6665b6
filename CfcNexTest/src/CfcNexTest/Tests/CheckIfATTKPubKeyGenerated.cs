/*
 * Asks the device over its network interface whether an ATTK public key already exists. It sends
 * one test command and checks whether the hex reply begins with "00". The answer is reported
 * twice: as AttkKeyGenerated (4) or AttkKeyNotGenerated (5) in parametricdata.ResultReading, and
 * in the AttkKeyPreviouslyGenerated property for code that holds the instance. Either kind of
 * reply, and a TestCommandException from the command, return NoError. A non-zero code from the
 * command's Execute returns GenericTestCommandFailed, and any other exception returns
 * GeneralError.
 */
using System;
using System.Diagnostics;
using testcommandsharp;
using PnPDeviceManagement;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    [Test(
    Code = "CGMATT",
    Name = "CHECK_ATTK_PUB_KEY",
    Group = "PKI",
    CqaGroup = "PKI",
    Description = "checks if attk pub key previously generated")]

    public class CheckIfATTKPubKeyGenerated : BaseTest
    {
        /// <summary>
        /// These are the values written to parametricdata.ResultReading. Execute returns NoError
        /// whether or not the key exists, so 4 and 5 are where the answer is carried.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            AttkKeyGenerated = 4,
            AttkKeyNotGenerated = 5,
        }

        #region Constants
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        #endregion

        #region overrides

        /// <summary>
        /// A field initializer runs in the constructor, so GetCurrentMethod is the constructor and
        /// DeclaringType gives the class name, "CheckIfATTKPubKeyGenerated". That name is the log
        /// group for every message.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Set to true only on a "00" reply. A caller reads it after Execute returns.
        /// </summary>
        public bool AttkKeyPreviouslyGenerated { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)ErrorCodes.UnexpectedError;
            testcommandclass setup = new testcommandclass();
            // Reset first so that a reused instance cannot report a key found by an earlier run.
            AttkKeyPreviouslyGenerated = false;

            try
            {
                setup.Build("006A", "0601");
                returncode = setup.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-zero code means the exchange itself failed, so there is no answer about
                // the key and the test returns an error instead of a reading.
                if (returncode != 0)
                {
                    string errormessage = string.Format("verify attk pub key failed with test command return code {0}", returncode);
                    Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.GenericTestCommandFailed;
                    parametricdata.ErrorMessage = errormessage;
                    return returncode;
                }

                // A reply whose hex form starts with "00" counts as key present. Any other first
                // byte is read as key absent, not as a failure, so both branches return NoError.
                if (setup.TestCommandDataStringHex.StartsWith("00"))
                {
                    string message = string.Format("ATTK Pub Key previously generated");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    returncode = (int)ErrorCodes.NoError;
                    parametricdata.ResultReading = (int)PreConditionEnum.AttkKeyGenerated;
                    AttkKeyPreviouslyGenerated = true;
                }
                else
                {
                    string message = string.Format("ATTK Pub Key not generated, resposne is invalid {0}", setup.TestCommandDataStringHex);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    returncode = (int)ErrorCodes.NoError;
                    // this is to indicate invalid resopnse , attk is not generated.
                    parametricdata.ResultReading = (int)PreConditionEnum.AttkKeyNotGenerated;
                }
                returncode = (int)ErrorCodes.NoError;
                return returncode;
            }
            catch (TestCommandException attkpubkeyexception)
            {
                // The command being rejected is treated as the key being absent. This path still
                // returns NoError, with reading 5 in ResultReading.
                string message = string.Format("ATTK Pub Key not generated, ascii error is {0}", attkpubkeyexception.Message);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                returncode = (int)ErrorCodes.NoError;
                parametricdata.ResultReading = (int)PreConditionEnum.AttkKeyNotGenerated;
                return returncode;
            }
            catch (Exception exception)
            {
                // Any other exception ends as GeneralError with its message copied into
                // parametricdata. This includes a null hex reply reaching StartsWith.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errormessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                returncode = (int)ErrorCodes.GeneralError;
                return returncode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }
        #endregion
    }
}
