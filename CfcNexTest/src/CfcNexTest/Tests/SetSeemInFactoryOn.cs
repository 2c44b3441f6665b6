/*
 * Writes the value "01" to the in-factory flag location given by the FactorySeemLocationInHex
 * parameter, using one STELEM command. A zero reply code returns 0. A nonzero reply or a
 * TestCommandException becomes SettingInFactoryFlagOnFailed, and any other exception becomes
 * GeneralException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "SFACIN", Name = "SET_SEEM_IN_FACTORY_ON", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "sets the seem in factory flag on")]
    public class SetSeemInFactoryOn : BaseTest
    {
        /// <summary>
        /// Same default as in SetSeemInFactoryOff, so by default the two tests write the same
        /// location with opposite values.
        /// </summary>
        [TestParameter(DefaultValue = "28D1000100000001", Description = "in factory seem location in hex")]
        public string FactorySeemLocationInHex { get; set; }

        private static string LogGroup
        {
            get { return loggroup; }
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int resultReading = (int)CfcNexTestErrorCodes.ResultCodeNotSet;
            testcommandsharp.STELEM setSeemInFactoryFlagOnTestCommand = new testcommandsharp.STELEM();

            try
            {
                // This logs the SetProductAttributes location, but the command is built from the
                // FactorySeemLocationInHex parameter, so the two agree only when they hold the
                // same text.
                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex),
                    TraceEventType.Information, AddTimeToLogMessage);

                // for in factory 00 is off, 01 is on
                setSeemInFactoryFlagOnTestCommand.Build(FactorySeemLocationInHex + "01");
                // Only the reply code is checked; the device's reply data is not read back.
                resultReading = setSeemInFactoryFlagOnTestCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (resultReading != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("setting in factory flag on failed with return code {0}", resultReading),
                        TraceEventType.Error, AddTimeToLogMessage);
                    // A nonzero reply code is logged with its raw value and then replaced, so the
                    // caller sees only SettingInFactoryFlagOnFailed.
                    resultReading = (int)CfcNexTestErrorCodes.SettingInFactoryFlagOnFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                }
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                // The code matches the nonzero-reply path, but ErrorMessage gets the exception
                // text instead of the code name.
                resultReading = (int)CfcNexTestErrorCodes.SettingInFactoryFlagOnFailed;
                parametricdata.ErrorMessage = tEx.Message;
                string errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode,
                    tEx.Message, tEx.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error,
                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // GeneralException covers everything else, such as a failure inside Build.
                resultReading = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultReading;
        }
    }
}
