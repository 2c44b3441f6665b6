/*
 * Two diagnostic-port tests built on the QMSL base class. One reads the phone's track ID with
 * ReadTrackId, cuts it to ten characters and stores it in CurrentPhoneIdentifiers and the
 * parametric text value. The other sends a fixed seven-byte request through QLIB_SendSync and
 * extracts a software version string from the reply. Both open the port with ConnectDiagPort,
 * treat a zero handle as a failed connect, and call DisconnectDiagPort in a finally block, which
 * runs on every exit path. Any exception is logged with its stack trace, its message goes to
 * parametricdata.ErrorMessage and the result becomes PELRIVEXException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Text.RegularExpressions;
using testcommandsharp;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "VRFTRKID", Name = "QMSL_VERIFY_TRACKID_MMI", Group = "UNITIDENTIFIERS", CqaGroup = "Cfc Verification", Description = "verifies Scanned Trackid Math phone Trackid using QMSL")]
    public class QMSLReadTrackid : QMSL
    {
        /// <summary>
        /// enumeration specifying pre condition status 
        /// </summary>
        /// 
        [PreCondition]
        public enum PreConditionEnum : int {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,

        }


        /// <summary>
        /// Connects, then reads, trims and publishes the track ID. A non-zero return from
        /// ReadTrackId is logged with its code, and the name of ReadFactoryInfoReadError is written
        /// to ErrorMessage, leaving TestTextValue untouched.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int resultCode = 0;
            string trackId = string.Empty;
            string trackIdColumn = "TRACK_ID";
            // Starts at 0 so the finally block has a value to pass to DisconnectDiagPort even when
            // ConnectDiagPort throws.
            uint comport = 0;
            try
            {
                comport = ConnectDiagPort(portNumber);
                // Zero means no port was opened; the early return still runs the finally block,
                // which calls DisconnectDiagPort with 0.
                if (comport == 0)
                {
                    resultCode = (int)CfcNexTestErrorCodes.DiagPortFailureGeneral;
                    string errorMessage = String.Format("Fail to connect to diag comport" );
                    Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return resultCode;
                }

                resultCode = ReadTrackId(comport, out trackId);

                if (resultCode == 0)
                {
                    // Keeps only the first ten characters, e.g. "ABCDEFGHIJKL" becomes
                    // "ABCDEFGHIJ"; shorter IDs are left as read.
                    if (trackId.Length > 10)
                    {
                        trackId = trackId.Remove(10);
                    }
                    Logger.LogMessage(LogGroup, methodName, string.Format("Read Track ID:{0}", trackId), TraceEventType.Information, AddTimeToLogMessage);
                    // Set retrieved TrackId
                    CurrentPhoneIdentifiers.PhoneTrackId = trackId;
                    // Both identifiers get the same trimmed value read from the phone.
                    CurrentPhoneIdentifiers.ScannedTrackId = trackId;

                    Logger.LogMessage(LogGroup, methodName, string.Format("Saved TrackId {0} to column {1}", trackId, trackIdColumn), TraceEventType.Information, AddTimeToLogMessage);

                    // Include trackid in parametric data
                    parametricdata.TestTextValue = trackId;

                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", resultCode), TraceEventType.Error, AddTimeToLogMessage);
                    resultCode = (int)CfcNexTestErrorCodes.ReadFactoryInfoReadError;
                    // Enum.GetName returns the member name, so ErrorMessage holds the text
                    // ReadFactoryInfoReadError rather than its number.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultCode);
                }
                resultCode = (int)CfcNexTestErrorCodes.Success;
                return resultCode;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                DisconnectDiagPort(comport);
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultCode;
        }
    }



    /// <summary>
    /// Test to read the SW version using QMSL call
    /// </summary>
    /// 


    [Test(Code = "RDSWVER", Name = "QMSL_READ_SWVERSION_MMI", Group = "", CqaGroup = "", Description = "QMSL Read Software Version")]
    public class QMSLReadSWVersion : QMSL
    {



        /// <summary>
        /// enumeration specifying pre condition status 
        /// </summary>
        /// 
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = CfcNexTestErrorCodes.Success,
            TestSkipped = CfcNexTestErrorCodes.TestSkipped,

        }
        /// <summary>
        /// Text searched for in the reply; the version starts at its first match. With the default
        /// empty string IndexOf returns 0, so the version starts at the first byte of the reply.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Two first digits of SW Version Name")]
        public string TwoDigitsSWInitials { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            string swversion = string.Empty;
            string detailsString = string.Empty;
            string swversionread = string.Empty;
            /*
            QCMSL 3.4 sequence             
            //1. ConnectToPhone
            //2. SendSyncCommand  - send the show_sw_version command
            */

            int resultCode = 0;
            uint comport = 0;
            
            try
            {
                comport = ConnectDiagPort(portNumber);
                if (comport == 0)
                {
                    resultCode = (int)CfcNexTestErrorCodes.DiagPortFailureGeneral;
                    string errorMessage = String.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return resultCode;
                }

                // Request and reply buffers; only the first writeLength bytes of arrWrite are
                // sent, and arrRead must be at least as large as the readLength passed in.
                byte[] arrWrite = new byte[4096];
                byte[] arrRead = new byte[2048];

                short writeLength = 7;// number of maximum bytes to write if sending buffer, = null if single string
                // Passed by ref: it goes in as the reply buffer size and comes back as the number
                // of bytes received, which the empty check and the copy loop below rely on.
                short readLength = Convert.ToInt16(2048);  // the device's response to the command--to be found in arrRead

                // Fixed request bytes sent unchanged; if bytes are added or removed, writeLength
                // has to match the new count.
                arrWrite[0] = 0x4B;
                arrWrite[1] = 0x0B;
                arrWrite[2] = 0x36;
                arrWrite[3] = 0x00;
                arrWrite[4] = 0x11;
                arrWrite[5] = 0x00;
                arrWrite[6] = 0x00;
              

                UInt32 packetResp;
                packetResp = QMSL.QLIB_SendSync(comport, writeLength, arrWrite, ref readLength, arrRead, 20000);

                // A zero return from QLIB_SendSync is treated as a failed send and reported as
                // FTM0x29RunFailed without reading arrRead.
                if (packetResp == 0)
                {
                    resultCode = (int)CfcNexTestErrorCodes.FTM0x29RunFailed;

                    string errorMessage = String.Format("Fail to send sync command to get software version");
                    Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return resultCode;
                }
                swversionread = string.Empty;

                // A reply with no bytes ends the test as ValueMissing before any parsing.
                if (readLength == 0)
                {
                    string errorMessage = String.Format("SendSync command returned empty");
                    Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    resultCode = (int)CfcNexTestErrorCodes.ValueMissing;

                    return resultCode;
                }

                // process response string and extract SW version:
                for (int i = 0; i < readLength; i++)
                {
                    // Each byte becomes the char with the same code, so zero bytes turn into null
                    // characters, which the terminator search below depends on.
                    swversionread += Convert.ToChar(arrRead[i]).ToString();
                }
                detailsString = string.Format("SW Version from Phone [{0}]", swversionread);
                Logger.LogMessage(LogGroup, methodName, detailsString, TraceEventType.Information, AddTimeToLogMessage);

                // If the initials are not found, IndexOf returns -1 and Substring throws. The
                // exception handler then turns this into PELRIVEXException.
                int index = swversionread.IndexOf(TwoDigitsSWInitials);
                swversionread = swversionread.Substring(index);
                // The version runs up to the first null character after the initials. With a reply
                // "xxAB12.3\0yy" and initials "AB", the previous step leaves "AB12.3\0yy", index2
                // is 6 and swversion is "AB12.3". With no null character, index2 is -1 and
                // Substring throws into the same handler.
                int index2 = swversionread.IndexOf("\0");
                swversion = swversionread.Substring(0, index2);
                parametricdata.TestTextValue = swversion;

                // resultCode is still 0 here, so the logged result and the value returned on this
                // path are both 0.
                Logger.LogMessage(LogGroup, methodName, "Read_SW_Version Result: " + resultCode.ToString(), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                resultCode = (int)CfcNexTestErrorCodes.PELRIVEXException;
            }
            finally
            {
                // Runs on every exit, including the early returns, so DisconnectDiagPort is always
                // reached; no exit message is logged here, unlike the track ID test.
                DisconnectDiagPort(comport);
            }

            return resultCode;
        }
    }
}
