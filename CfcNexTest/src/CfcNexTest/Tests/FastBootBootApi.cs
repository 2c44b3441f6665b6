/*
 * Boots a fastboot-mode device from a local image through the native Fastboot.Boot call, and turns
 * the result into a test step code. Execute copies the file name, partition and optional MD5 text
 * into unmanaged ANSI buffers. It creates a window handle captioned with the port number and
 * passes these, with the flash mode from SetProductAttributes and the IsMyFastbootDevice callback,
 * to the native call. The handle is destroyed once the call returns, and finally frees whichever
 * buffers were allocated. A zero native result gives 0; a nonzero one is logged, stored in
 * parametricdata and returned as FlashingFailed.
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
    /// Boot the product using fastboot bootapi function in dll
    /// BOOT FASTBOOT BLANK APP
    /// </summary>
    public class FastBootBootApi : Fastboot
    {
        /// <summary>
        /// This initializer runs inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType is this class; every log line is grouped under
        /// "FastBootBootApi".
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
        public FastBootBootApi()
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
        /// Local Fastboot filename to download
        /// </summary>
        public string localfilename { get; set; }

        /// <summary>
        /// Local Fastboot type to download
        /// </summary>
        public string partition { get; set; }

        /// <summary>
        /// MD5 hash of the file to be flashed
        /// </summary>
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
            // The window caption and PnPPortNumber below are both taken from this inherited field.
            _MyPortNumber = portNumber;
            
            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            // Starts as UnknownError. Only a zero native result turns it into 0, and any exception
            // replaces it with GeneralExceptionErrorCode.
            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;
          
            //File to be sent

            IntPtr szLocalFilename = IntPtr.Zero;
            // All three start as IntPtr.Zero, so finally can tell which buffers exist if an
            // exception stops the setup part-way.
            IntPtr szLocalPartition = IntPtr.Zero;
            IntPtr szLocalMD5 = IntPtr.Zero;

            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            
            // Kept in a field rather than a local, so the delegate handed to native code stays
            // referenced by this object while Boot runs.
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);
            

            try
            {
                int iFastbootFlashModeValue = (int)SetProductAttributes.FastBootClass;

                // Boot receives this window's handle, and the port, test, logger and log names set
                // on the object go with it. The caption is the port number as text; for example,
                // port 3 gives "3".
                DummyWindow dw = new DummyWindow();
                CreateParams cp = new CreateParams();
                cp.Caption = this._MyPortNumber.ToString();

                dw.CreateHandle(cp);
                dw.PnPPortNumber = _MyPortNumber;
                dw.test = this;
                dw.Logger = BaseTest.Logger;
                dw.LogGroup = LogGroup;
                dw.LogMethodName = logMethodName;
                           

                // Each string is copied into unmanaged memory as a null-terminated ANSI buffer for
                // the native call, and each must later be released with FreeHGlobal.
                szLocalFilename = Marshal.StringToHGlobalAnsi(localfilename);
                szLocalPartition = Marshal.StringToHGlobalAnsi(partition);

                // When no MD5 is given, szLocalMD5 stays IntPtr.Zero and Boot receives a null
                // pointer for it.
                if (!String.IsNullOrEmpty(MD5))
                {
                    szLocalMD5 = Marshal.StringToHGlobalAnsi(MD5);
                }
                
                iRetVal = (int)Fastboot.Boot(szLocalFilename, szLocalPartition
                                            , szLocalMD5, iFastbootFlashModeValue, dw.Handle, _myDevice);

                // Destroyed right after Boot returns, before its result is examined.
                dw.DestroyHandle();

                if (iRetVal != 0)
                {
                    
                    string errormsg = string.Format("fastboot api returned error code {0}", iRetVal);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg , TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormsg;
                    // The raw native code is kept in ResultReading, while the step itself returns
                    // FlashingFailed. For example, a native result of 7 is recorded as 7. The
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
                // Only the exception message is reported in parametricdata; the stack trace goes
                // to the log alone.
                parametricdata.ErrorMessage = ex.Message;
                iRetVal = (int)CfcNexTestErrorCodes.GeneralExceptionErrorCode;
            }
            finally
            {
                //Free unmanaged Memory, to avoid memleaks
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

            // Here the value is 0 after a successful Boot, or GeneralExceptionErrorCode after an
            // exception; the FlashingFailed path has already returned inside try.
            return iRetVal;
        }
        #endregion
    }
}
