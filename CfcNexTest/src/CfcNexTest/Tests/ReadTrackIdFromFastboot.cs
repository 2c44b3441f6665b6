/*
 * Reads the phone's track ID through a fastboot getvar query and checks it. Execute hands the
 * query to a FastBootGetvarApi, which is set up from this test with the configured getvar element,
 * and stores the response in TrackId. It fails when the response is empty, or when TrackIDLength
 * is non-zero and the length differs. The finally block copies TrackId into
 * CurrentPhoneIdentifiers on every path, failures included, and fills ScannedTrackId only when
 * nothing was scanned. TrackId is public, so a derived test can compare it after calling this
 * Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using PnPDeviceManagement;

using CfcNexTest.DataAccess;

using testcommandsharp;


namespace CfcNexTest.Tests
{
    [Test(Code = "RTIDFB",
    Name = "READ_TRACK_ID_FASTBOOT",
    Group = "FACTORYTRACKING",
    CqaGroup = "Factory Verification",
    Description = "Read Track Id from fastboot")]
    public class ReadTrackIdFromFastboot : BaseTest
    {
        #region Constants

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup // each class type will have its own LogGroup
        {
            get { return loggroup; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The default "serialno" is the getvar variable queried when the test setup does not
        /// override it.
        /// </summary>
        [TestParameter(Description = "getvar element containing the track ID",
                       DefaultValue = "serialno")]
        public string GetvarTrackIDElement { get; set; }

        /// <summary>
        /// With the default 10, a response such as "0123456789" passes, a nine-character response
        /// fails with TrackIdInvalidLength, and 0 skips the check.
        /// </summary>
        [TestParameter(Description = "length to validate against the track ID, put to 0 to disable",
                       DefaultValue = "10")]
        public int TrackIDLength { get; set; }

        /// <summary>
        /// Reset to empty at the start of each Execute, so a failed read leaves an empty value
        /// instead of the previous unit's ID.
        /// </summary>
        public string TrackId { get; set; }

        #endregion

        #region Methods

        public override int Execute(string testname,
                                  int portNumber,
                                  testcommandclass testcommandsharp,
                                  ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)CfcNexTestErrorCodes.UnknownError;

            TrackId = String.Empty;

            try
            {
                FastBootGetvarApi fastBootGetvarApi = new FastBootGetvarApi();
                // GetvarElement is assigned after UpdateFrom, so the element configured on this
                // test is the one queried, whatever UpdateFrom copied.
                fastBootGetvarApi.UpdateFrom(this);
                fastBootGetvarApi.GetvarElement = GetvarTrackIDElement;
                returnCode = fastBootGetvarApi.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnCode != (int)CfcNexTestErrorCodes.Pass)
                {
                    string message = string.Format("fastboot track ID read failed with return code {0}", returnCode);
                    Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                    // ErrorMessage gets the enum member name for the failing code; Enum.GetName
                    // returns null for a code with no named member.
                    parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    return returnCode;
                }

                TrackId = fastBootGetvarApi.GetvarResponse;
                if (String.IsNullOrEmpty(TrackId))
                {
                    string message = string.Format("Track ID read is empty");
                    Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                    // An empty response does not return early; the code is set and control falls
                    // through to the finally block, which publishes the empty value.
                    returnCode = (int)CfcNexTestErrorCodes.TrackIdEmpty;
                }
                else
                {
                    if (TrackIDLength != 0)
                    {
                        if (TrackId.Length != TrackIDLength)
                        {
                            string message = string.Format("Track ID read has an invalid length, read: {0}", TrackId);
                            Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                            returnCode = (int)CfcNexTestErrorCodes.TrackIdInvalidLength;
                            // This return leaves from inside the try, so the finally block still
                            // publishes the wrong-length ID to CurrentPhoneIdentifiers.
                            return returnCode;
                        }
                    }

                    returnCode = (int)CfcNexTestErrorCodes.Pass;
                }
            }
            catch (TestCommandException ex)
            {
                // Unlike the other tests in this group, command exceptions keep a code of their
                // own, TestCommandException, instead of CfcFailure.
                returnCode = (int)CfcNexTestErrorCodes.TestCommandException;
                parametricdata.ErrorMessage = ex.Message;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // PhoneTrackId is overwritten on every run, even with an empty value, while a
                // ScannedTrackId that is already set is kept, so a later comparison can still use
                // what was scanned.
                CurrentPhoneIdentifiers.PhoneTrackId = TrackId;
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    // nothing scanned let's use TrackId
                    CurrentPhoneIdentifiers.ScannedTrackId = TrackId;
                }
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }

        #endregion
    }
}
