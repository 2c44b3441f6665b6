/*
 * Reads the battery charge over the diagnostic port and checks it against MinimumCapacityLevel and
 * MaximumCapacityLevel. Execute opens the port, sends one fixed request through QLIB_SendSync and
 * turns the ASCII digits of the reply into an integer. It then logs the request, the reply and the
 * send result, and compares the value with both limits. A failed send and an out-of-range value
 * both return PLTEST_SPEC, and the finally block closes the port on every exit.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that reads battery charge and fails unless it lies within the configured limits.
    /// </summary>
    [Test(Code = "QMSLGBC", Name = "QMSL_GET_BATTERY_CAPACITY", Group = "", CqaGroup = "", Description = "QMSL GET BATTERY CAPACITY")]
    public class QMSLGetBatteryCapacity : QMSL
    {
        /// <summary>
        /// Returns loggroup, the class name, which groups every log line of this step.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// The limits are inclusive: a reading equal to either one passes.
        /// </summary>
        [TestParameter(DefaultValue = "40", Description = "minimum allowable capacity level")]
        public Int32 MinimumCapacityLevel { get; set; }
        /// <summary>
        /// If this is set below MinimumCapacityLevel, no reading can pass, since the value must be
        /// at or above the minimum and at or below the maximum at once.
        /// </summary>
        [TestParameter(DefaultValue = "80", Description = "maximum allowable capacity level")]
        public Int32 MaximumCapacityLevel { get; set; }

        /// <summary>
        /// Two lowercase hex digits per byte with no separator, so the ten-byte reply logs as 20
        /// characters.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            foreach (var d in array)
                strBuilder.AppendFormat("{0:x2}", d);
            return strBuilder.ToString();
        }

        /// <summary>
        /// Returns 0 when the parsed capacity is within both limits. A failed connect returns
        /// PLSERIALCREATE_DIAGPTR, a thrown exception returns EXCEPTION, and a failed send or
        /// out-of-range value returns PLTEST_SPEC.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Every path assigns its own code before returning, so this starting value is never
            // the result.
            int returncode = (int)Common.Codes.PLTEST_FAR;
            // Starts at 0 and only grows inside the parse loop, so the value also stays 0 when the
            // send fails, though that path returns before the limit check.
            int batteryCapacity = 0;
            uint subscriberportid = 0;

            try
            {

                subscriberportid = ConnectDiagPort(portNumber);

                if (subscriberportid == Definitions.INVALID_OUT_PORT)
                {
                    returncode = (int)Common.Codes.PLSERIALCREATE_DIAGPTR;
                    string mesg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

                uint timeOut = 2000;
                short cmdCode = (short)testcommands.QMSL_DIAG_RETRIEVE_INFO_F;
                // Same request prefix as the other steps, with a battery-specific selector.
                byte[] requestData = { 0x4B, 0xFA, 0xF2, 0x00 };
                // Passed by ref, so after the call it may hold the returned length; the parse loop
                // uses that value.
                short receiveSize = 10;
                // Sized from receiveSize before the call, so it always has 10 slots. A returned
                // length above 10 would make the parse loop index past it and end in the exception
                // handler.
                byte[] receiveData = new byte[receiveSize];
                ushort isSuccess = (ushort)enQLIB_ErrorTypes.enQLIB_ERR_NO_ERROR;
 
                // Only a result of exactly 1 leads to parsing; any other value takes the
                // FATALERROR branch.
                isSuccess = QLIB_SendSync(subscriberportid, cmdCode, requestData, ref receiveSize, receiveData, timeOut);
                if (isSuccess == 1)
                {
                    // Set before parsing, so any parsed value, even 0, goes on to the limit check.
                    returncode = 0;
                    // Reply bytes from index 4 to receiveSize-1 are ASCII digits, most significant
                    // first. With receiveSize 10 and "000075" in bytes 4..9, the sum is 7*10 + 5 =
                    // 75.
                    for (int arraycnt = 4; arraycnt < receiveSize; arraycnt++)
                    { batteryCapacity = batteryCapacity + ((receiveData[arraycnt] - 48) * ((int)Math.Pow((Double)10, (Double)(receiveSize - arraycnt - 1)))); }
                }
                else
                {
                    // A send failure becomes PLTEST_SPEC below, not PLTEST_FAR as in the other
                    // steps.
                    returncode = (int)Definitions.ReturnValue.FATALERROR;

                }

                // Logged before the code is checked, so a failed send still records both buffers
                // and the send result.
                Logger.LogMessage(LogGroup, methodname, string.Format("Get Battery Capacity, send request data: {0}", convertToHexString(requestData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("Get Battery Capacity, receive data: {0}", convertToHexString(receiveData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("QLIB_SendSync return: {0}", isSuccess), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                if (returncode != 0)
                {
                    // {0:x2} prints FATALERROR in hex here; that code survives only in this
                    // message.
                    string mesg = string.Format("Get Battery Capacity failed with test command return code {0:x2}", returncode);
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)Common.Codes.PLTEST_SPEC;
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

                // Reached only after a successful send, so the logged value is the one the limits
                // are tested against.
                Logger.LogMessage(LogGroup, methodname, string.Format("Battery Capacity is {0}", batteryCapacity), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Only reached when the send worked; the capacity is still 0 if the reply had no
                // digits.
                if (batteryCapacity < MinimumCapacityLevel || batteryCapacity > MaximumCapacityLevel)
                {
                    // With the defaults 40 and 80, a reading of 39 or 81 ends here, while 40 and
                    // 80 pass.
                    returncode = (int)Common.Codes.PLTEST_SPEC;
                    string mesg = string.Format("Battery Capacity is not between {0}% and {1}%. It is {2}%", MinimumCapacityLevel, MaximumCapacityLevel, batteryCapacity);
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

            }
            catch (Exception exc)
            {
                // ErrorMessage receives only the exception text; the stack trace goes to the log
                // only.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                returncode = (int)Definitions.ReturnValue.EXCEPTION;

            }
            finally
            {

                // Runs on every exit, including the early returns above.
                DisconnectDiagPort(subscriberportid);

                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            }

            return returncode;


        }

        /// <summary>
        /// GetCurrentMethod in a field initializer reports the constructor, so the group name
        /// resolves to "QMSLGetBatteryCapacity".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
