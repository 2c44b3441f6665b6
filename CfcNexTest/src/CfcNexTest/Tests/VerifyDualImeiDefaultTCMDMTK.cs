/*
 * Checks that both IMEI slots on the device still hold a default value. Execute first requires a
 * TRACK_ID field in the unit data set. It then sends two fixed hex commands in turn through the
 * AtCommandTCMDMTK base, reassigning AtCommand before each call, and passes each ASCII reply to
 * CfcTestUtilities.IsDefaultImei. The first failure, whether a missing field, a transport error or
 * a non-default value, ends the test with its own code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// VerifyDualImeiDefaultTCMD
    /// </summary>
    [UnitDataSet(FieldName = "TRACK_ID")]
    [Test(Code = "VDIMEIDM", Name = "VERIFY_DUAL_IMEI_DEFAULT_TCMD_MTK", Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI", Description = "Verify dual IMEI default using tcmd to send AT command")]
    public class VerifyDualImeiDefaultTCMDMTK : AtCommandTCMDMTK
    {
        /// <summary>
        /// Holds only the pass and skip values, and this test writes no ResultReading.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct  parametricdata)
        {
            string mname = MethodBase.GetCurrentMethod().Name;
            // This class declares no LogGroup, so logging uses the inherited one and appears under
            // the AtCommandTCMDMTK name.
            Logger.LogMessage(LogGroup, mname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int rc = (int)CfcNexTestErrorCodes.xUnknwonErr;
            string trackIdFieldName = "TRACK_ID";
            string trackId = string.Empty;
            string imei1Value = string.Empty;
            string imei2Value = string.Empty;

            try
            {
                // get data field value from data set
                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    trackIdFieldName, CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata,
                    out trackId);
                // A missing TRACK_ID ends the test here, before anything is sent to the device.
                // UnitDataSetTrackIdFieldMissing is the code passed in for a missing field.
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                // AtCommand is set before each base.Execute because the base reads it at call
                // time. The second command further down overwrites this one.
                AtCommand = "075443415453454E442C302C41542B4347534E";
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }
                imei1Value = this.AtCommandResponse;
                // The whole ASCII reply, as stored by the base, goes to IsDefaultImei, so that
                // helper decides how to treat any extra text such as a trailing OK.
                if (CfcTestUtilities.IsDefaultImei(imei1Value))
                {
                    rc = (int)CfcNexTestErrorCodes.Ok;
                }
                else
                {
                    string message = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", imei1Value);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.xUnitDefaultImeiCompareFailed;
                    parametricdata.ErrorMessage = message;
                    return rc;
                }

                // This is reached only when slot one passed. The next call overwrites
                // AtCommandResponse, which is why imei1Value was captured above.
                AtCommand = "075443415453454E442C312C2041542B4347534E";
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }
                imei2Value = this.AtCommandResponse;
                // Passing here leaves rc at Ok, which falls through to the final return.
                if (CfcTestUtilities.IsDefaultImei(imei2Value))
                {
                    rc = (int)CfcNexTestErrorCodes.Ok;
                }
                else
                {
                    string message = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", imei2Value);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.xUnitDefaultImeiCompareFailed;
                    parametricdata.ErrorMessage = message;
                    return rc;
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, mname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.xGenTestErrorNoRetest;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }
    }
}
