/*
 * Runs an EFS2 sync on a device over its DIAG port and turns the outcome into a test result code.
 * Execute connects through ConnectDiagPort, makes one QLIB_EFS2_SyncWithWait call, and then sorts
 * the call's return value and the status read back through syncReqs into pass or an error code.
 * Every path that enters the try block, early returns included, reaches the finally block, which
 * passes the handle to DisconnectDiagPort even when it is still 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "QMSLEFS", Name = "QMSL_EFS2_SYNC", Group = "", CqaGroup = "", Description = "QMSL EFS2 Sync")]
    public class QMSLEFS2Sync : QMSL
    {


        [PreCondition]        
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        };
        /// <summary>
        /// QMSLEFS
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {

            string TAG = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, TAG, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            //define testResult
            int testResult = 0;
            uint hPort = 0;

            try
            {
                //connect to DIAG port
                hPort = ConnectDiagPort(portNumber);
                // A handle of 0 counts as a failed connection, and the error text goes into
                // parametricdata so the caller can see why.
                if (hPort == 0)
                {
                    testResult = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    string errorMessage = string.Format("Fail to connect to diag comport");
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, TAG, errorMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return testResult;
                }

                // Send Command and wait for sync 
                uint delay = 10000;
                byte cmd = 0;
                byte syncReqs = 0;

                cmd = (byte)47;
                syncReqs = 4; //0x04
                ushort iresult = 0;
                // syncReqs goes in as 4 and is read afterwards as the sync status. Status 2 passes
                // whatever the call returns. Status 0 or 5 passes only with a nonzero return. Any
                // status other than 2 with a zero return gives NVErrorSyncNV, and any other status
                // gives the fixed negative code. For example, status 5 with return 1 passes, and
                // status 3 with return 1 fails.
                iresult = QLIB_EFS2_SyncWithWait(hPort, ref cmd, delay, ref syncReqs);
                if (syncReqs != 2)
                {
                    if (iresult == 0)
                    {
                        return (int)CfcNexTestErrorCodes.NVErrorSyncNV;
                    }
                    else if (syncReqs == 0 || syncReqs == 5)
                    {
                        // accepted status values
                    }
                    else
                    {
                        return -7739239; //Unrecognized response from device under test when execute EFS2 Sync                
                    }
                }
                // Only passing paths reach this line, so testResult is still 0 here.
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, TAG, "EFS2_Sync Result: " + testResult.ToString(), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, TAG, string.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, TAG, logMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including one from ConnectDiagPort, becomes FailEFS2Sync, with
                // the exception message stored in parametricdata.
                testResult = (int)CfcNexTestErrorCodes.FailEFS2Sync;

            }
            finally
            {
                DisconnectDiagPort(hPort);
            }


            return testResult;
        }



    }
}
