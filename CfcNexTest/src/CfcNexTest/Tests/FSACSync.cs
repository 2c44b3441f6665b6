using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using testcommandsharp;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Sync the file system to persist data after whole disk operation
    /// </summary>
    [Test(Code = "FSACSY", Name = "FSAC_SYNC", Group = "UNITIDENTIFIERS", CqaGroup = "Programming Issue", Description = "syncs the file system")]
    public class FSACSync : BaseTest
    {
        /// <summary>
        /// Sends one sync command and maps a nonzero return code to FSACFailedSync.
        /// </summary>
        string LogGroup { get { return loggroup; } }
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        public FSACSync()
        {
        }

        /// <summary>
        /// This test syncs the file system
        /// </summary>
        /// <param name="testname">The unique test number of the test</param>
        /// <param name="portNumber">The USB port number the phone is plugged into.</param>
        /// <param name="testcommandsharp">The test command Object</param>
        /// <param name="parametricdata">The data structure that contains the passed in raw data and test passing limits.</param>
        /// <returns>a status code from CfcNexTestErrorCodes</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
                                              ref DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethodName,
                                "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts as a test command error so rc never reads as a pass unless Execute sets it to
            // zero.
            int rc = (int)CfcNexTestErrorCodes.TestExecutionTestCommand;

            testcommandclass testcommandclassobj = new testcommandclass();
            try
            {
                //build the fsac sync test command
                testcommandclassobj.Build("004A", "0001001C");

                // The payload is just the sync sub-command with no arguments, so the result
                // depends only on the phone's file system state.
                rc = testcommandclassobj.Execute((int)portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                                                          BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                // Any nonzero return code is treated as a failure. The raw code goes only to the
                // log, and the caller receives the mapped error.
                if (rc != 0)
                {
                    Logger.LogMessage(LogGroup, currentMethodName,
                                                  string.Format("fsac sync failed with test command return code {0}", rc),
                                                  TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.FSACFailedSync;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);

                    return rc;
                }

            }
            //exception paths log the TestCommandSharp.TestCommandException error code that can be looked up through the test command writer documentation
            catch (TestCommandException tcex)
            {
                string tcexmsg;

                parametricdata.ErrorMessage = tcex.Message;
                // Exceptions from the test command library map to the same sync error as a nonzero
                // return code, so the caller sees one failure code either way.
                rc = (int)CfcNexTestErrorCodes.FSACFailedSync;
                tcexmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, currentMethodName, tcexmsg, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                string exmsg;


                Logger.LogMessage(LogGroup, currentMethodName,
                                                 string.Format("Exception raised"),
                                                 TraceEventType.Error, AddTimeToLogMessage);
                exmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentMethodName, exmsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception is reported as a framework error, not a sync failure, which
                // keeps station faults apart from phone faults.
                rc = (int)CfcNexTestErrorCodes.TestExecutionTestFramework;

            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return rc;
        }


    }

}
