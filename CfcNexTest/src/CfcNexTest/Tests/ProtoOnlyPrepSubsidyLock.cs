/*
 * Prepares a proto unit for subsidy lock by sending two fixed raw commands over the FTM interface,
 * one after the other, through a single QualcommRawCommand. The second command is sent only if the
 * first returned 0. Neither response's data is inspected, so success means only that both commands
 * completed with a zero code. A non-zero code or a device command exception yields
 * SubsidyPrepCodeProtoCommandFailure, and any other exception yields ToBeDefined.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// For proto devices, subsidy lock is enabled with an unique key that is programmed in the device
    /// </summary>
    [Test(Code = "SBDYPR", Name = "PROTO_PREP_SDSY_LCK", Group = "SUBSIDY_LOCK", Description = "for proto build only, for setting up subsidy lock")]
    public class ProtoOnlyPrepSubsidyLock : BaseTest
    {
        /// <summary>
        /// Resolves to this class's name, because the field initializer runs in the constructor.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }


        /// <summary>
        /// No unit data is read and the payloads are constants, so every unit receives the same
        /// bytes.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String ProcessName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, ProcessName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returncode = 0;

            QualcommRawCommand qualcommrawcommand = new QualcommRawCommand();

            try
            {
                //1:Prepare the Unit to run Subsidy Lock code
                String requestPayload;
                // The payload is sent exactly as written, so editing it changes what every proto
                // unit is sent in this step.
                requestPayload = "2771200900F11002F440043628";//This is the proto specific way of programming the 9 digit code
                returncode = qualcommrawcommand.Execute(requestPayload, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Only the Execute return code is checked. Both commands use the same log text and
                // error code on failure.
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, ProcessName, String.Format("is unit lock request ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (Int32)CfcNexTestErrorCodes.SubsidyPrepCodeProtoCommandFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }

                //2: Program the proto lock symmetric key
                requestPayload = "27722001";
                // Sent only after the first command returned 0, and its ResponseData is not read
                // either.
                returncode = qualcommrawcommand.Execute(requestPayload, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, ProcessName, String.Format("is unit lock request ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (Int32)CfcNexTestErrorCodes.SubsidyPrepCodeProtoCommandFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
            
            }
            catch (TestCommandException testcommandexception)
            {
                parametricdata.ErrorMessage = testcommandexception.Message;
                // A device command exception from either command maps to the same code as a
                // non-zero return and keeps the exception text as the message.
                returncode = (Int32)CfcNexTestErrorCodes.SubsidyPrepCodeProtoCommandFailure;

                String errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage); ;
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, ProcessName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                String exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, exceptionMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exception.Message;
                returncode = (Int32)CfcNexTestErrorCodes.ToBeDefined;
            }
            finally
            {
                Logger.LogMessage(LogGroup, ProcessName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reaching here straight from the try means both commands returned 0, so 0 is
            // returned. After a catch, the mapped code is returned instead.
            return returncode;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
