/*
 * Checks chosen byte positions of a 60-byte factory NV item read over a diagnostic port. Execute
 * connects the port, checks the recipe's comma-separated flag_bit list against len and the 0–59
 * range, reads NV_FACTORY_DATA_1_I into a 60-byte buffer, then compares each listed byte with
 * 0x31. It returns 0 only when every listed byte matches. Every exit, including early returns and
 * exceptions, goes through the finally block, which disconnects the port and logs the exit.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "QMSLCFTI", Name = "QMSL_CHECK_FTI", Group = "", CqaGroup = "", Description = "QMSL CHECK FTI")]
    public class QMSLCheckFTI : QMSL
    {
        /// <summary>
        /// Comma-separated byte indices into the 60-byte NV buffer; each piece is trimmed before
        /// parsing, so "40, 41 ,42" is accepted.
        /// </summary>
        [TestParameter(DefaultValue = "40,41,42", Description = "flag bit")]
        public string flag_bit { get; set; }
        /// <summary>
        /// Expected number of flag_bit entries; Execute fails with PLTEST_FAR when the split count
        /// differs, e.g. len 3 with "40,41" gives 2 pieces.
        /// </summary>
        [TestParameter(DefaultValue = "3", Description = "numbers of flag bit")]
        public int len { get; set; }

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Writes each byte as two lower-case hex digits with no separator, so {0x0A, 0xFF} becomes
        /// "0aff" and an empty array gives an empty string; Execute feeds the result to
        /// HexStringToAsciiString.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            foreach (var d in array)
                strBuilder.AppendFormat("{0:x2}", d);
            return strBuilder.ToString();
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)Common.Codes.PLTEST_FAR;
            // Stays 0 if ConnectDiagPort throws; the finally block disconnects with whatever value
            // this holds.
            uint subscriberportid = 0;
            try
            {
                subscriberportid = ConnectDiagPort(portNumber);
                if (subscriberportid == Definitions.INVALID_OUT_PORT)
                {
                    returnCode = (int)Common.Codes.PLSERIALCREATE_DIAGPTR;
                    string mesg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = mesg;
                    return returnCode;
                }
                //check args
                string[] strSplits = flag_bit.Trim().Split(',');
                // A trailing comma such as "40,41," still splits into three pieces and passes this
                // count check, but Int32.Parse then throws on the empty piece and the catch
                // returns EXCEPTION.
                if (strSplits.Length != len)
                {
                    returnCode = (int)Common.Codes.PLTEST_FAR;
                    string mesg = string.Format("args set in recipe is mismatch.len is {0}, flag_bit len is {1}", len, strSplits.Length);
                    Logger.LogMessage(LogGroup, methodName, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return returnCode;
                }

                int[] checkBits = new int[len];
                for (int i = 0; i < len; i++)
                {
                    checkBits[i] = Int32.Parse(strSplits[i].Trim());
                    // 59 is the last index of the 60-byte buffer read below, so every later
                    // nvItemBuffer[item] stays in range.
                    if (checkBits[i] < 0 || checkBits[i] > 59)
                    {
                        returnCode = (int)Common.Codes.PLTEST_FAR;
                        string mesg = string.Format("args set error.flag_bit[{0}] is not between 0 and 59, it is {1}", i, strSplits[i]);
                        Logger.LogMessage(LogGroup, methodName, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return returnCode;
                    }
                }

                byte[] nvItemBuffer = new byte[60];
                // Any nonzero NVRead result is returned unchanged as Execute's code, after the
                // finally block disconnects.
                returnCode = NVRead(subscriberportid, (uint)Pritatro.CFCommon.CommandPacket.NVItems.NV_FACTORY_DATA_1_I, nvItemBuffer, 60);
                if (returnCode != 0)
                {
                    string mesg = string.Format("NV read failed with test command return code {0:x2}", returnCode);
                    Logger.LogMessage(LogGroup, methodName, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = mesg;
                    return returnCode;
                }

                // Logs the whole buffer as text by hex-encoding it and decoding that hex back as
                // ASCII.
                Logger.LogMessage(LogGroup, methodName, string.Format("60 bits SN(ascii string) from NV_FACTORY_DATA_1_I is: {0}", Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(convertToHexString(nvItemBuffer))), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                //check
                string msg = "error message is:";
                foreach (var item in checkBits)
                {//BIT value '1' is PASS
                    if (nvItemBuffer[item] != 0x31)
                    {
                        // Example: with indices 40,41,42 and byte 41 holding 0x30, msg becomes
                        // "error message is:41 bit mismatch,value is 0;" and Execute returns
                        // PLTEST_FTM. A repeated index is checked and reported once per
                        // occurrence.
                        msg += string.Format("{0} bit mismatch,value is {1};", item, (char)nvItemBuffer[item]);
                    }
                }
                if (msg.Equals("error message is:"))
                {
                    returnCode = 0;
                }
                else
                {
                    returnCode = (int)Common.Codes.PLTEST_FTM;
                }
                if (returnCode != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    return returnCode;
                }
            }
            catch (Exception exc)
            {
                // A non-numeric or null flag_bit and failures in the port or NV calls land here;
                // parametricdata gets only the message, while the log also gets the stack trace.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                returnCode = (int)Definitions.ReturnValue.EXCEPTION;
            }
            finally
            {
                DisconnectDiagPort(subscriberportid);
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returnCode;
        }

        /// <summary>
        /// The initializer runs inside the constructor, so DeclaringType is this class and the log
        /// group is the class name.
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
