/*
 * Reads a six-character subsidy lock password from the unit data set, checks its length, turns it
 * into UTF-8 bytes and writes those bytes to one NV item over the FTM interface through
 * NvItemWrite. Control runs straight down Execute, and the first step that fails returns its own
 * error code. Exceptions are turned into error codes and are not rethrown. On every failure the
 * reason is placed in parametricdata.ErrorMessage for the caller. The finally block logs the exit
 * on every path, including the early returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Threading;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The UnitDataSet attribute names the same field and error code that Execute passes to
    /// GetUnitDataSetData in step 1.
    /// </summary>
    [Test(Code = "PRGMSL", Name = "PROGRAM_MASTER_SDSY_LCK", Group = "SUBSIDY_LOCK", Description = "program the master subsidy lock via ftm")]
    [UnitDataSet(FieldName = "SUBSIDY_LOCK_CDMA_PASSWORD", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing)]
    public class FtmProgramMasterSubsidyLock : BaseTest
    {
        /// <summary>
        /// A field initializer runs inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType.Name yields this class's name, which groups the log lines.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;


        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Returns the zero from nvitemwrite.Execute on success. Otherwise it returns the code from
        /// GetUnitDataSetData, UnitDataSetMasterSubsidyLockFieldMissing,
        /// MasterSubsidyProgramFTMCommandError or ToBeDefined.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String ProcessName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, ProcessName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returncode = 0;

            String errorMessage;
            String TagName = "SUBSIDY_LOCK_CDMA_PASSWORD";
            String TagValue = String.Empty;

            NvItemWrite nvitemwrite = new NvItemWrite();//Method available as of 3.0.0.0
            try
            {
                //1 Get the value from the Unit Dataset
                returncode = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, TagName, CfcNexTestErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing, ref parametricdata, out TagValue);
                // Any code other than CfcTestPassed is returned unchanged, and the NV write is
                // never attempted. parametricdata went in by ref, so any message that call set
                // reaches the caller.
                if (returncode != (Int32)CfcNexTestErrorCodes.CfcTestPassed)
                {
                    return returncode;
                }

                //2 Validate the packet is not too big
                if (CfcTestUtilities.ValidateLength(TagValue, 6, 6) == false)//Master Subsidy Lock CDMA password is 6 digit
                {
                    errorMessage = String.Format("value from business system for {0} is invalid", TagName);
                    Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    // A value of the wrong length returns the same code as a missing field, and
                    // only the message text set above tells the two cases apart.
                    return (Int32)CfcNexTestErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing;
                }
                else
                {
                    Logger.LogMessage(LogGroup, ProcessName, "The CDMA Master Subsidy lock value was retrieved", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }


                //3 Service passcode is a 6 byte string. Converting it to a byte list

                List<Byte> payload = Encoding.UTF8.GetBytes(TagValue).ToList<Byte>();

                //4 Set the rest of the parameters to the NvItemWrite method
                nvitemwrite.NvItem = UInt16.Parse("0055", System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                // UTF-8 gives one byte per ASCII character, so a value such as "123456" becomes
                // the six bytes 0x31 to 0x36. A character outside ASCII would take more bytes than
                // the length check counted.
                nvitemwrite.ItemData = payload;


                //5 Write the password bytes to the NV through the method
                returncode = nvitemwrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // Only zero counts as success. Any other value is logged in raw form, then
                // replaced by MasterSubsidyProgramFTMCommandError, whose enum name becomes the
                // error message.
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, ProcessName, String.Format("Program Master Subsidy Lock ftm test command return fail code {0}", returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (Int32)CfcNexTestErrorCodes.MasterSubsidyProgramFTMCommandError;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
            }
            catch (TestCommandException testcommandexception)
            {
                parametricdata.ErrorMessage = testcommandexception.Message;
                // A device command exception maps to the same code as a non-zero command result,
                // but the message keeps the exception's own text.
                returncode = (Int32)CfcNexTestErrorCodes.MasterSubsidyProgramFTMCommandError;

                errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage); ;
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, ProcessName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, ProcessName, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exception.Message;
                // Any other exception ends with ToBeDefined and carries the exception message back
                // to the caller.
                returncode = (Int32)CfcNexTestErrorCodes.ToBeDefined;
            }
            finally
            {
                Logger.LogMessage(LogGroup, ProcessName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
