/*
 * Asks the device over its network interface whether an IFAA public key already exists. It sends
 * one test command and treats a hex reply starting with "00" as present. The answer goes into
 * parametricdata.ResultReading as IfaaKeyGenerated (4) or IfaaKeyNotGenerated (5) and into
 * IfaaKeyPreviouslyGenerated. ProgramIFAAPubKey runs this check first and reads that property to
 * decide whether to generate a key. A non-zero command code returns
 * GenericGetIFFAKeyFailedExceptionsError and an unexpected exception returns GeneralError; every
 * other outcome returns NoError.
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
    Code = "CGMIFA",
    Name = "CHECK_IFAA_PUB_KEY",
    Group = "PKI",
    CqaGroup = "PKI",
    Description = "checks if ifaa pub key previously generated")]

    public class CheckIfIFAAPubKeyGenerated : BaseTest
    {
        /// <summary>
        /// Readings placed in ResultReading. Because ProgramIFAAPubKey passes its own
        /// parametricdata by reference, 4 or 5 also lands in that test's record.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            IfaaKeyGenerated = 4,
            IfaaKeyNotGenerated = 5,
        }

        #region Constants
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        #endregion

        #region overrides

        /// <summary>
        /// Evaluated in the constructor, so the log group is the class name,
        /// "CheckIfIFAAPubKeyGenerated".
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// ProgramIFAAPubKey reads this after Execute to choose between generating a new key and
        /// skipping generation.
        /// </summary>
        public bool IfaaKeyPreviouslyGenerated { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)ErrorCodes.UnexpectedError;
            testcommandclass setup = new testcommandclass();
            // Cleared before the query so a stale true from an earlier run cannot skip key
            // generation in the caller.
            IfaaKeyPreviouslyGenerated = false;

            try
            {
                setup.Build("006A", "0701");
                returncode = setup.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A transport failure gives no answer about the key. This test returns
                // GenericGetIFFAKeyFailedExceptionsError here, and ProgramIFAAPubKey passes that
                // code up unchanged.
                if (returncode != 0)
                {
                    string errormessage = string.Format("verify ifaa pub key failed with test command return code {0}", returncode);
                    Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.GenericGetIFFAKeyFailedExceptionsError;
                    parametricdata.ErrorMessage = errormessage;
                    return returncode;
                }

                // A "00" first byte means the key exists. Any other reply, e.g. one starting "01",
                // is recorded as not generated and still returns NoError.
                if (setup.TestCommandDataStringHex.StartsWith("00"))
                {
                    string message = string.Format("IFAA Pub Key previously generated");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    returncode = (int)ErrorCodes.NoError;
                    parametricdata.ResultReading = (int)PreConditionEnum.IfaaKeyGenerated;
                    IfaaKeyPreviouslyGenerated = true;
                }
                else
                {
                    string message = string.Format("IFAA Pub Key not generated, resposne is invalid {0}", setup.TestCommandDataStringHex);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    returncode = (int)ErrorCodes.NoError;
                    // this is to indicate invalid resopnse , ifaa is not generated.
                    parametricdata.ResultReading = (int)PreConditionEnum.IfaaKeyNotGenerated;
                }
                returncode = (int)ErrorCodes.NoError;
                return returncode;
            }
            catch (TestCommandException attkpubkeyexception)
            {
                // A rejected command counts as key absent. ProgramIFAAPubKey therefore goes on to
                // generate one instead of failing.
                string message = string.Format("IFAA Pub Key not generated, ascii error is {0}", attkpubkeyexception.Message);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                returncode = (int)ErrorCodes.NoError;
                parametricdata.ResultReading = (int)PreConditionEnum.IfaaKeyNotGenerated;
                return returncode;
            }
            catch (Exception exception)
            {
                // Other exceptions, including a null reply at StartsWith, return GeneralError and
                // store the message in parametricdata.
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
