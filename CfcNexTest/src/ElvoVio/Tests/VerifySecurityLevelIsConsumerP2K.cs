/*
 * Runs the inherited ready-to-ship efuse check and turns its outcome into one status code.
 * ShipStatus is reset before the base Execute runs, so only a base run that sets it to ReadyToShip
 * can pass. A nonzero base status is returned unchanged, while any exception is logged with its
 * stack trace, copied into the parametric data and mapped to its own code.
 */
using System;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ElvoVio.Tests
{
    [Test(Code = "VSELVC", Name = "VERIFY_SECURITY_LEVEL_IS_CONSUMER_P2K", Group = "SECURITY", CqaGroup = "Security", Description = "verifies the device ready to ship status")]
    public partial class VerifySecurityLevelIsConsumerP2K : DetermineReadyToShipEfuseStatus
    {
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// In a field initializer GetCurrentMethod is the constructor, so DeclaringType.Name gives
        /// this class's name, which tags every log line.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Verifies the ready to ship efuse status is
        /// consumer.This function assumes that the required 
        /// DUT initialization functions have already been 
        /// executed.
        /// </summary>
        /// <param name="testname">The name of the test</param>
        /// <param name="portNumber">The Dut number</param>
        /// <param name="testcommandsharp">The object used to 
        /// interface to the DUT</param>
        /// <param name="parametricdata">Parametric data generated
        /// by this test</param>
        public override int
        Execute(string testname, int portNumber, 
                testcommandsharp.testcommandclass testcommandsharp, 
                ref ParametricDataStruct parametricdata)
        {
            string methodBeingCalled = (System.Reflection.MethodBase.GetCurrentMethod()).Name;
            Logger.LogMessage(LogGroup, methodBeingCalled, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)ElvoVioErrorCodes.ErrorNoError;

            // Without this reset a ReadyToShip value left from an earlier run would let the check
            // below pass even if the base run never set it.
            this.ShipStatus = 
                ReadyToShipStatus.NotReadyToShip;

            testcommandsharp.testcommandclass myTestCommandSharp = 
                new testcommandsharp.testcommandclass();

            try
            {
                // The base run gets the caller's DUT interface object and the same parametric data
                // by reference.
                status = base.Execute(testname, portNumber, 
                                testcommandsharp, 
                                ref parametricdata);
                if (status != (int)ElvoVioErrorCodes.ErrorNoError)
                {
                    return status;
                }
                // A base status of zero is still a failure unless ShipStatus ended as ReadyToShip;
                // for example, NotReadyToShip gives the busy-signal error code.
                if (this.ShipStatus != 
                    ReadyToShipStatus.ReadyToShip)
                {
                    status = 
                        (int)ElvoVioErrorCodes.VerifyReadyToShipEfuse2BusySignalIsLowError;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodBeingCalled, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                String message = String.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodBeingCalled, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // The message lands in the parametric data so the caller sees why the test failed,
                // not only the code.
                parametricdata.ErrorMessage = e.Message;
                status = (int)ElvoVioErrorCodes.VerifyReadyToShipEfuse2ExecuteFailedException;
            }
            finally
            {
                // Also runs on the early return above, so each entry log line has a matching exit
                // line.
                Logger.LogMessage(LogGroup, methodBeingCalled, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return status;
        }
    }
}
