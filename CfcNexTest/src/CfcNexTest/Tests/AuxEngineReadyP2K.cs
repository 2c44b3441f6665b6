/*
 * Sends one test command, built with "0FF0" and data "03", over the network interface, without
 * retrying, and judges from the reply whether the aux engines are online. A reply of exactly "00"
 * passes. A reply starting with "01" is parsed into a failure count and a comma-separated list of
 * engine numbers for the error message. Any other reply is a response error. On every reply that
 * does not pass, the first byte is also stored as a number in parametricdata.ResultReading.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "AXENGR",
    Name = "AUX_ENGINE_READY_P2K",
    Group = "ROUTE",
    CqaGroup = "Power Up",
    Description = "verifies if the aux engine is ready")]
    public class AuxEngineReadyP2K : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region Properties

        /// <summary>
        /// This is assigned during construction, so it holds "AuxEngineReadyP2K", and all of this
        /// class's log lines use that group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        #endregion

        #region Methods

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // ret starts at 0, and the pass path sets 0 again, so 0 is the only success code this
            // method returns.
            int ret = 0;
            testcommandclass rtc = new testcommandclass();
            try
            {
                //build the test command       
                rtc.Build("0FF0", "03");
                ret = rtc.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, CfcNexTest.Tests.BaseTest.WriteTimeOutInMilliseconds, CfcNexTest.Tests.BaseTest.ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("aux engine failed with test command return code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.RTC_ERROR;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTest.Tests.CfcNexTestErrorCodes), ret);
                    return ret;
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("aux engine ready test command response is {0}", rtc.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);
                // The comparison is exact and case-sensitive, so "00" followed by any further
                // bytes does not pass and goes to the else branch.
                if (rtc.GetTestCommandDataStringHex().Equals("00"))//  returns 0x00 for unit is online
                {
                    ret = 0;
                }
                else //response of 0x01 NOTOK should be returned otherwise
                {
                    // A reply shorter than two characters, including an empty one, makes the
                    // Substring below throw. Non-hex leading characters make Int32.Parse throw. In
                    // both cases the general handler returns UnknownTestError. For example, a
                    // reply starting "01" stores 1 in ResultReading, and one starting "0A" stores
                    // 10.
                    Logger.LogMessage(LogGroup, methodname, string.Format("aux engine ready test command response is {0}", rtc.GetTestCommandDataStringHex()), TraceEventType.Error, AddTimeToLogMessage);
                    // The leading status byte of the reply is parsed as hex.
                    parametricdata.ResultReading = Int32.Parse(rtc.GetTestCommandDataStringHex().Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                    if (rtc.GetTestCommandDataStringHex().Substring(0,2).Equals("01")) // caller expects 0x01 NOTOK if aux engine is not ready
                    {
                        string errorData = rtc.GetTestCommandDataStringHex();
                        // idx counts the 4-character engine fields after the 6-character header.
                        // It is forced to 0 when the remainder is not a whole number of fields,
                        // and then no commas are added. For example, a 14-character reply leaves 8
                        // characters and idx 2. A 13-character reply leaves 7, 7 % 4 is 3, so idx
                        // becomes 0.
                        int idx = (errorData.Length - 6) / 4;
                        idx = (((errorData.Length - 6) % 4) != 0) ? 0 : idx;

                        // Characters 2 to 5 hold the failure count, which is copied into the
                        // message as hex text without conversion.
                        string errcnt = errorData.Substring(2, 4);
                        // The first 6 characters are dropped, so a reply shorter than 6
                        // characters throws. Example: "01000200010002" gives count "0002" and data
                        // "00010002".
                        errorData = errorData.Substring(6);
                        // Trace with idx 2 and data "00010002": the first pass lowers idx to 1 and
                        // inserts at index 4, giving "0001,0002". The second pass lowers idx to 0
                        // and inserts nothing, which ends the loop.
                        do
                        {
                            // Commas are inserted from the back every 4 characters while the index
                            // stays above 0. If the index starts at 0, no comma is inserted.
                            if (--idx > 0)
                                errorData = errorData.Insert(4 * idx, ",");
                        } while (idx > 0);
                        // For the reply "01000200010002" the text reads "0002 Aux Engines failed
                        // to come online. Engine #s are 0001,0002". The same text is also stored
                        // in ErrorMessage.
                        string errmessage = string.Format("{0} Aux Engines failed to come online. Engine #s are {1}", errcnt, errorData);
                        Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = errmessage;
                        ret = (int)CfcNexTestErrorCodes.AUX_ENGINE_READY_FAILED;
                    }
                    else
                    {
                        // A reply such as "0001" starts with "00" but is not exactly "00", so it
                        // lands here with ResultReading 0. So does any reply starting with
                        // something other than "01", such as "02".
                        parametricdata.ErrorMessage = string.Format("aux engine ready test command response is {0}", rtc.GetTestCommandDataStringHex());
                        ret = (int)CfcNexTestErrorCodes.RTC_TEST_COMMAND_RESPONSE_ERROR;
                    }
                }

            }
            catch (TestCommandException tce)
            {
                // The command layer's own failures become RTC_ERROR. Parsing errors in the
                // branches above are other exception types and go to the general handler instead.
                parametricdata.ErrorMessage = tce.Message;
                ret = (int) CfcNexTestErrorCodes.RTC_ERROR;
                string errormessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errormessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnknownTestError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }
        #endregion
    }
}
