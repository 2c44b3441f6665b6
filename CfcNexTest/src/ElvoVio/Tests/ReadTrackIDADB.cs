/*
 * Reads the phone's track ID property over ADB and checks that it is not empty and, when
 * TrackIDLength is non-zero, that its length equals that parameter. After the read, the USB serial
 * number of the ADB interface on the given port is copied into CurrentPhoneIdentifiers. The
 * finally block publishes the track ID as PhoneTrackId on every exit path, and also as
 * ScannedTrackId when no ID was scanned before, so later steps see it even when this test fails.
 */
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ElvoVio.Tests
{
    [Test(Code = "LENRDTID", Name = "READ_EVRITRA_TRACK_ID_ADB", Group = "", CqaGroup = "", Description = "read EVRITRA trackid using adb command")]
    public class ReadTrackIDADB : ADBSHELL
    {
        private string LogGroup => loggroup;
        string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #region Test Parameters
        /// <summary>
        /// The exact length the track ID must have; 0 turns the check off. With the default 10, a
        /// read of "AB12" (length 4) fails with TrackIDReadInvalidLength.
        /// </summary>
        [TestParameter(DefaultValue = "10", Description = "length to validate against the track ID, put to 0 to disable")]
        public Int32 TrackIDLength { get; set; }
        #endregion

        #region Pre-Condition Enum
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        #endregion

        #region Test Output Properties
        public string Trackid { get; set; }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logGroupAppend2 = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logGroupAppend2, "enter...",
                              TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;

            // Reset on each run so the finally block publishes an empty ID, not one from a
            // previous run, when the read fails or throws.
            Trackid = string.Empty;  // initial value

            Command = "shell getprop gsm.serial";  //get the property from the phone

            try
            {

                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                Trackid = this.CommandResponse;

                // An empty read sets TrackIDReadEmpty but does not return, so the USB serial
                // number is still stored further down.
                if (string.IsNullOrEmpty(Trackid))
                {
                    Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("Track ID read is empty"), TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)ElvoVioErrorCodes.TrackIDReadEmpty;
                }
                else
                {
                    if (TrackIDLength != 0)   //if length parameter not zero, then check length
                    {
                        if (Trackid.Length != TrackIDLength)
                        {
                            Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("Track ID read has an invalid length, read: {0}", Trackid), TraceEventType.Error, AddTimeToLogMessage);
                            returnCode = (int)ElvoVioErrorCodes.TrackIDReadInvalidLength;
                            // Returning here skips storing the USB serial number, but the finally
                            // block still publishes the ID that was read.
                            return returnCode;
                        }

                    }
                    returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
                }
                //set serial number in memory
                PnPDeviceInterface mydt = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                CurrentPhoneIdentifiers.UsbSerialNumber = mydt.AdbConfiguration.UsbSerialNumber;
            }
            catch (Exception exceptionObject)
            {
                Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string err_msg = string.Format("Exception Message {0}, Stack Trace {1}", exceptionObject.Message, exceptionObject.StackTrace);
                Logger.LogMessage(LogGroup, logGroupAppend2, err_msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exceptionObject.Message;
                returnCode = (int)ElvoVioErrorCodes.DefaultSwvsrexceptionCode;
            }

            finally
            {
                // Runs on early returns and exceptions too, so PhoneTrackId holds this run's read,
                // which is empty when nothing was read.
                CurrentPhoneIdentifiers.PhoneTrackId = Trackid;
                // A track ID that was already scanned is kept; the phone value only fills it in
                // when it is null or empty.
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    CurrentPhoneIdentifiers.ScannedTrackId = Trackid;
                }
                Logger.LogMessage(LogGroup, logGroupAppend2, "exit...",
                                  TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }
}
