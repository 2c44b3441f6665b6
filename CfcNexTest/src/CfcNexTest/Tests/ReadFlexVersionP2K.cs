/*
 * Reads the flex version string from the phone with one Rdelem element read and stores it in
 * Version for callers such as the flex version verify test. Execute builds the read at the
 * product's flex version seem location, runs it over the network interface with the base class
 * write and read timeouts, and on success strips NUL characters from the ASCII payload. Every
 * failure becomes a CfcNexTestErrorCodes value plus parametricdata.ErrorMessage rather than an
 * exception, so callers only need to check the return code before using Version.
 */
using System;
using testcommandsharp;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// ReadFlexVersion for P2K
    /// </summary>
    [Test(Code = "RFLVER",
          Name = "READ_FLEX_VERSION_P2K",
          Group = "VERSION",
          CqaGroup = "Cfc Verification",
          Description = "reads flex version")]
    public class ReadFlexVersionP2K : BaseTest
    {
        /// <summary>
        /// The field initializer runs inside the constructor, so DeclaringType is this class and
        /// the log group is this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Only meaningful after Execute returned 0; Execute clears it first, so it is empty after
        /// a failed read.
        /// </summary>
        public string Version { get; set; }

        #region TestCommandPreConditions enum
        /// <summary>
        /// Lists the different TEST_RESULTS that this test can pass with.
        /// Everytime the test runs successfully,
        /// the value of the result is assigned to a results field in the data capture of Config Ctrl/SF.
        /// </summary> 
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };
        #endregion


        /// <summary>
        /// Execute
        /// 
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string strMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int nRet = 0;
            // Cleared up front so a value from an earlier run on the same instance cannot survive
            // a failed read.
            Version = string.Empty;

            Rdelem _read = new Rdelem();
            try
            {
                _read.Build(SetProductAttributes.FlexVersionSeemLocationInHex);
                
                nRet = _read.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A nonzero command code is not passed through; it is logged and replaced by
                // PhoneFlexVersionReadError, whose enum name becomes the error message.
                if (nRet != 0)
                {
                    Logger.LogMessage(LogGroup, strMethodName, string.Format("read flex version failed with test command return code {0}", nRet), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    nRet = (int)CfcNexTestErrorCodes.PhoneFlexVersionReadError;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nRet);
                    return nRet;
                }
                
                // Takes response field 1 as ASCII and trims NUL padding from both ends; nRet is
                // still 0 here, which the caller reads as success.
                Version = _read.GetTestCommandDataStringAscii(1).Trim(new char[] { '\0' });
                return nRet;
            }
            catch (TestCommandException tcex)
            {
                #region catch - TestCommandException
                // The command's own message is kept for the operator while the return code is
                // mapped to the flex read error.
                parametricdata.ErrorMessage = tcex.Message;
                nRet = (int)CfcNexTestErrorCodes.PhoneFlexVersionReadError;
                string strMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                return nRet;
                #endregion
            }
            catch (Exception ex)
            {
                #region catch - Exception
                Logger.LogMessage(LogGroup, strMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string strMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception, including one thrown by Build, maps to the generic
                // execution error with its message kept.
                nRet = (int)CfcNexTestErrorCodes.ExceptionThrownDuringTestExceution;
                return nRet;
                #endregion
            }
            finally
            {
                Logger.LogMessage(LogGroup, strMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }


    }
}
