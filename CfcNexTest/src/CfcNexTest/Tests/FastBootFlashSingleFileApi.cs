/*
 * Flashes one local file to a named device partition through the native Fastboot.FlashSingleFile
 * call, and maps the outcome to a test step code. Execute copies localfilename, partition and an
 * optional MD5 into unmanaged ANSI buffers, and creates a window handle captioned with the port
 * number. It passes these, with the multi-flash size and flash mode from SetProductAttributes and
 * the IsMyFastbootDevice callback, to the native call. The handle is destroyed after the call, and
 * finally releases the allocated buffers. A zero result passes; a nonzero one is logged, recorded
 * and returned as FlashingFailed; an exception gives GeneralExceptionErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;




using Pritatro.DraleBex.Conversions;

using System.Security;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// FASTBOOT FLASH SINGLE FILE API Test Script
    /// This test script will flash a single file to the phone using fastboot flash single file api method
    /// It requires a file name(Local file name to flash) and partition name(Destination partition on the phone) to be passed    
    /// 
    /// </summary>
    public class FastBootFlashSingleFileApi : Fastboot
    {
        /// <summary>
        /// This runs inside the constructor, where DeclaringType is this class, so log lines are
        /// grouped under "FastBootFlashSingleFileApi".
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        private int PortNumber
        {
            get;
            set;
        }
        #region Constructors
        public FastBootFlashSingleFileApi()
        {
           
        }
        #endregion
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

  

        /// <summary>
        /// Local path of the file to flash. Execute copies it to unmanaged memory, where a null
        /// value yields IntPtr.Zero rather than a buffer.
        /// </summary>
        public string localfilename { get; set; }

        /// <summary>
        /// Destination partition name on the device, handed to the native call as an ANSI string.
        /// </summary>
        public string partition { get; set; }

        /// <summary>
        /// Sets the md5 of the file.
        /// </summary>
        /// <value>The MD5 of the file to be flashed.</value>
        public string MD5 { get; set; }

        #region Event handlers

        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            // The window caption and PnPPortNumber below are read from this inherited field.
            _MyPortNumber = portNumber;

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            // Starts as UnknownError. It becomes 0 only on a zero native result, or
            // GeneralExceptionErrorCode after an exception.
            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;

            //File to be sent
            
            IntPtr szLocalFilename = IntPtr.Zero;
            IntPtr szLocalPartition = IntPtr.Zero;
            // Each pointer stays IntPtr.Zero until its buffer is allocated in the try block, and
            // the checks in finally rely on this.
            IntPtr szLocalMD5 = IntPtr.Zero;

            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            
            // Held in a field so the delegate passed to native code stays referenced by this
            // object for the whole FlashSingleFile call.
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);

            try
            {
                int iFastbootFlashModeValue = (int)SetProductAttributes.FastBootClass;

                // FlashSingleFile receives this window's handle. Port, test, logger and log names
                // are set on the object first; for example, port 3 gives the caption "3".
                DummyWindow dw = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = this._MyPortNumber.ToString();

                dw.CreateHandle(cp);
                dw.PnPPortNumber = _MyPortNumber;
                dw.test = this;
                dw.Logger = BaseTest.Logger;
                dw.LogGroup = LogGroup;
                dw.LogMethodName = logMethodName;
                
                // Each string is copied as a null-terminated ANSI buffer into unmanaged memory,
                // which must be released with FreeHGlobal in finally.
                szLocalFilename = Marshal.StringToHGlobalAnsi(localfilename);
                szLocalPartition = Marshal.StringToHGlobalAnsi(partition);

                // An absent MD5 leaves szLocalMD5 as IntPtr.Zero, so the native call gets a null
                // pointer for it.
                if (!String.IsNullOrEmpty(MD5))
                {
                    szLocalMD5 = Marshal.StringToHGlobalAnsi(MD5);
                }

                // Unlike a plain boot, this call also takes
                // SetProductAttributes.FastBootMultiFlashSize. The handle and delegate are the
                // ones prepared above.
                iRetVal = (int)Fastboot.FlashSingleFile(szLocalFilename, szLocalPartition
                                                      , szLocalMD5, SetProductAttributes.FastBootMultiFlashSize,
                                                     iFastbootFlashModeValue, dw.Handle, _myDevice);

                // Destroyed immediately after the native call returns and before its result is
                // checked.
                dw.DestroyHandle();
                
                if (iRetVal != 0)
                {
                  
                    string errormsg = string.Format("fastboot api returned error code {0}", iRetVal);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg , TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormsg;
                    // The native code is stored as-is in ResultReading, while the step returns
                    // FlashingFailed. For example, a native result of 12 is recorded as 12. The
                    // finally block still runs on this return.
                    parametricdata.ResultReading = iRetVal;
                    iRetVal = (int)CfcNexTestErrorCodes.FlashingFailed;
                    return iRetVal;
               
                }

            }  
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string errormsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // parametricdata gets only the message; the stack trace is written to the log
                // above.
                iRetVal = (int)CfcNexTestErrorCodes.GeneralExceptionErrorCode;
            }

            finally
            {
                //Free unmanaged Memory, to avoid memleaks
                //If int ptr is not initialized, free will throw exception
                if (szLocalFilename != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(szLocalFilename);
                }

                if (szLocalPartition != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(szLocalPartition);
                }

                if (szLocalMD5 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(szLocalMD5);
                }

                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Here the value is 0 after success or GeneralExceptionErrorCode after an exception; a
            // nonzero native result has already returned.
            return iRetVal;
        }

       
        #endregion
    }
}
