using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// A helper step of the composite steps that sends one test command to the phone and fails with
    /// its own code when the command fails.
    /// </summary>
    public abstract class TestCommandHelperStep : BaseTest
    {
        /// <summary>The command to send, made anew for each run.</summary>
        protected abstract testcommandclass NewCommand();

        /// <summary>The step's code when the command fails.</summary>
        protected abstract int FailureCode { get; }

        /// <summary>What the command does, for the log ("selecting the battery as power source").</summary>
        protected abstract string Action { get; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logGroup = GetType().Name;
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(logGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = FailureCode;
            try
            {
                testcommandclass command = NewCommand();
                command.Build();
                status = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(logGroup, methodName, string.Format("{0} failed with test command return code {1}", Action, status), TraceEventType.Error, AddTimeToLogMessage);
                    status = FailureCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                status = FailureCode;
                Logger.LogMessage(logGroup, methodName, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                status = FailureCode;
                Logger.LogMessage(logGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
            }
            Logger.LogMessage(logGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }
    }
}
