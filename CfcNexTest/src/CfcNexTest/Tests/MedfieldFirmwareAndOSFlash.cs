/*
 * Flashes firmware and OS images to a device in three stages. First, four download-set entries
 * (FW_DNX, FW_IMG, OS_DNX, OS_IMG) are resolved to local file paths in that order, and the chain
 * stops at the first failure. Next, the device serial number is read for this port and must not be
 * empty. Finally, the four paths, the gpflags parameter and the serial number go to a single
 * download call whose code becomes the result. _MyPort and _myProgress are assigned first so that
 * the download reports progress for this port, and every return, early ones included, passes
 * through the finally block's exit log.
 */
namespace CfcNexTest.Tests
{
    using System;
    using testcommandsharp;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using CfcNexTest.DataAccess;
    using System.Diagnostics;
    using System.Reflection;

    /// <summary>
    /// MEDFIELD_FW_OS_FLASH description
    /// </summary>
    [Test(Code = "MBLKFL",
    Name = "MEDFIELD_FW_OS_FLASH",
    Group = "Flash",
    Description = "Medfield firmware and os flash")]
    public class MedfieldFirmwareAndOSFlash : Medfield
    {
        /// <summary>
        /// Instance field initializer: GetCurrentMethod returns the constructor executing it, so
        /// DeclaringType.Name is this class's name, which groups its log lines.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Log grouping string for log file organization.
        /// </summary>
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Gets or sets the port number.
        /// </summary>
        /// <value>The port number.</value>
        private int PortNumber { get; set; }

        /// <summary>
        /// PreCondition-marked enum whose members are fixed at 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// General purpose test flags
        /// </summary>
        [TestParameter(DefaultValue = "0x80000005",
        Description = "general purpose flags")]
        public string gpflags { get; set; }

        private int PnPPortNumber;

        /// <summary>
        /// Executes the specified test name.
        /// </summary>
        /// <param name="testname">The test name.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp.</param>
        /// <param name="parametricdata">The parametricdata.</param>
        /// <returns>System.Int32.</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Reflection supplies the method name used to tag every log line in this method.
            string methodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts at Ok, so the result of the first lookup decides whether the remaining
            // lookups run.
            int retVal = CfcNexTestErrorCodes.Ok.ToInt();
            string fw_dnx_file = string.Empty;
            string fw_img_file = string.Empty;
            string os_dnx_file = string.Empty;
            string os_img_file = string.Empty;
            string serialNumber = string.Empty;

            // Shared base-class state: the port is stored so progress reports can be attributed to
            // it.
            _MyPort = portNumber;

            // The base-class progress handler assigned here is the delegate later handed to the
            // download call.
            _myProgress = DisplayProgressIntel;

            try
            {
                // get firmware file
                retVal = GetLocalFilePath("FW_DNX", ref fw_dnx_file);
                // Each lookup runs only while retVal is still Ok, so the first failing entry's
                // code is kept; for example, if FW_IMG fails, OS_DNX and OS_IMG are never looked
                // up and the FW_IMG code is returned.
                if (retVal == CfcNexTestErrorCodes.Ok.ToInt())
                {
                    retVal = GetLocalFilePath("FW_IMG", ref fw_img_file);
                }

                if (retVal == CfcNexTestErrorCodes.Ok.ToInt())
                {
                    retVal = GetLocalFilePath("OS_DNX", ref os_dnx_file);
                }

                if (retVal == CfcNexTestErrorCodes.Ok.ToInt())
                {
                    retVal = GetLocalFilePath("OS_IMG", ref os_img_file);
                }

                // This return still runs the finally exit log, but it leaves
                // parametricdata.ErrorMessage as it was and passes the lookup's code straight
                // back.
                if (retVal != CfcNexTestErrorCodes.Ok.ToInt())
                {
                    return retVal;
                }

                // The serial number comes from the static manager on testcommandclass for this
                // port and is required by the download call, so a null or empty value ends the
                // test before any flashing.
                serialNumber = testcommandclass.MyManager.GetSerialNumber(portNumber);

                //04/23/2018, validate serial number
                if (string.IsNullOrEmpty(serialNumber))
                {
                    retVal = CfcNexTestErrorCodes.InvalidSerialNumber.ToInt();

                    Logger.LogMessage(LogGroup,
                               methodName,
                               $"Could not obtain device serial number",
                               TraceEventType.Error,
                               AddTimeToLogMessage);

                    // Enum.GetName maps the int code back to its member name, so the caller sees
                    // the text InvalidSerialNumber rather than a number.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);

                    return retVal;
                }

                // The four resolved paths are passed in FW_DNX, FW_IMG, OS_DNX, OS_IMG order,
                // gpflags goes as its raw string (default from the TestParameter attribute), and
                // 10 and the progress delegate are passed unchanged; the returned code is compared
                // with Ok directly.
                retVal = Medfield.downloadmtfwosasync(fw_dnx_file, fw_img_file, os_dnx_file, os_img_file, gpflags, serialNumber, 10, _myProgress);
                if (retVal != CfcNexTestErrorCodes.Ok.ToInt())
                {
                    // since this will be variable, we want to show it.
                    parametricdata.TestHasVariableResultReading = true;
                    // The raw code is embedded in the text, so a return of 5 gives a message
                    // ending "returned error code 5".
                    string message = string.Format("xfstk_wrapper api returned error code {0}", retVal);
                    Logger.LogMessage(LogGroup,
                                    methodName,
                                    message,
                                    TraceEventType.Error,
                                    AddTimeToLogMessage);

                    parametricdata.ErrorMessage = message;
                    // The raw code is also stored as the numeric reading, so it can be shown
                    // alongside the error message.
                    parametricdata.ResultReading = retVal;
                    return retVal;
                }
            }
            // Handle TestCommandException
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // Any TestCommandException raised in the try is reported as FlashFailed; the
                // exception's own ErrorCode appears only in the log line built next.
                retVal = CfcNexTestErrorCodes.FlashFailed.ToInt();
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup,
                                  methodName,
                                  message,
                                  TraceEventType.Error,
                                  AddTimeToLogMessage);
            }
            // Handle general exceptions
            catch (Exception e)
            {
                // General exceptions are logged twice, first as a marker and then with message and
                // stack trace, and are reported as ExceptionHasBeenCaught.
                Logger.LogMessage(LogGroup,
                        methodName,
                        string.Format("Exception raised"),
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup,
                        methodName,
                        message,
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                retVal = CfcNexTestErrorCodes.ExceptionHasBeenCaught.ToInt();
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName,
                        "exit...", TraceEventType.Information,
                        AddTimeToLogMessage);
            }
            // Reached only when nothing returned early: Ok after a successful download, or the
            // code set by one of the catches.
            return retVal;
        }
    }
}
