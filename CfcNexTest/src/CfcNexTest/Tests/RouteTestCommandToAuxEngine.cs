/*
 * Sends a test command built from "0FF0" and the RouteCommandData hex string over the network
 * interface. A zero return from the command's Execute counts as success, and the reply is never
 * read, so only delivery is checked. The class has no Test attribute. Subclasses such as
 * RouteTestCommandToAuxEngine0P2K set RouteCommandData and then call this Execute. A nonzero
 * return or a TestCommandException maps to RTC_TEST_COMMAND_ROUTE_ERROR, and any other exception
 * maps to UnknownTestError.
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
    public class RouteTestCommandToAuxEngine : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region Properties

        /// <summary>
        /// This is initialized while this class's part of the object is constructed. It therefore
        /// holds "RouteTestCommandToAuxEngine" even for a subclass instance, so log lines from this
        /// Execute are grouped under that name.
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


        /// <summary>
        /// Must be set before Execute, because it goes to Build as given, and nothing here checks
        /// it or supplies a default.
        /// </summary>
        public String RouteCommandData { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            // A new testcommandclass is created on each call, and the testcommandsharp argument is
            // not used.
            testcommandclass rtc = new testcommandclass();
            try
            {
                //build the test command       
                rtc.Build("0FF0", RouteCommandData);
                ret = rtc.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, CfcNexTest.Tests.BaseTest.WriteTimeOutInMilliseconds, CfcNexTest.Tests.BaseTest.ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("aux engine failed with test command return code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.RTC_TEST_COMMAND_ROUTE_ERROR;
                    // ErrorMessage receives the enum member name of the error code. The device's
                    // return code appears only in the log line above.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTest.Tests.CfcNexTestErrorCodes), ret);
                    return ret;
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                ret = (int)CfcNexTestErrorCodes.RTC_TEST_COMMAND_ROUTE_ERROR;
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
    }
}
