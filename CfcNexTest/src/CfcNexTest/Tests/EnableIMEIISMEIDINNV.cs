/*
 * Writes one NV item on the device through an FTM command: item 8339 with the single byte 0x01,
 * sent with the base class timeouts. Execute returns 0 on success. A nonzero command result and a
 * TestCommandException both become TestCommandFailed, and any other exception becomes Unknown;
 * each of these also fills parametricdata.ErrorMessage.
 */
namespace CfcNexTest.Tests
{
    #region Namespace that contain settings for this test

    using System;
    using System.Management;
    using Pritatro.DraleBex.Conversions;
    using QualcommCommands;
    using pnpdevicemanagement = PnPDeviceManagement.InterfaceDescriptorTypeHelper;
    using testcommandsharp;

    #endregion

    [Test(
        Code = "EIMINV", 
        Name = "ENABLE_IMEI_IS_MEID", 
        Group = "MODEM", 
        CqaGroup = "Factory Verification", 
        Description = "enable IMEI IS MEID IN NV")]
    public class EnableIMEIISMEIDINNV : BaseTest
    {
        /// <summary>
        /// Runs in the field initializer, so the declaring type of the constructor gives this
        /// class's name as the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        public override int Execute(
            string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string msg = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, msg, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            NvItemWrite testAttemptToSetEmptyImei = new NvItemWrite();
            try
            {
                testAttemptToSetEmptyImei.NvItem = 8339;
                // HexStringToBytes of "01" gives the one-byte payload written to the item.
                testAttemptToSetEmptyImei.ItemData = Conversion.HexStringToBytes("01");
                // The interface type is taken from SetProductAttributes.FtmInterfaceType rather
                // than chosen here, so this write goes over the interface set there.
                ret = testAttemptToSetEmptyImei.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(this.LogGroup, msg, string.Format("ftm test command return fail code {0}", ret)
                        , System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Any nonzero command result is collapsed to TestCommandFailed; the original
                    // code appears only in the log message.
                    ret = (int)CfcNexTestErrorCodes.TestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }

                // Returning inside the try still runs finally, so the exit message is logged; the
                // return at the end of the method is reached only after a catch.
                return ret;
            }
            catch (TestCommandException e)
            {
                // Here ErrorMessage gets the exception message, not the error code name.
                parametricdata.ErrorMessage = e.Message;
                ret = (int)CfcNexTestErrorCodes.TestCommandFailed;
                string msgInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(this.LogGroup, msg, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msgInfo = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(this.LogGroup, msg, msgInfo, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Exceptions other than TestCommandException are logged with their stack trace and
                // reported as Unknown.
                ret = (int)CfcNexTestErrorCodes.Unknown;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, msg, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }
    }
}
