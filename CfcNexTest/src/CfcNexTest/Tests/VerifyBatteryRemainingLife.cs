/*
 * Reads the battery remaining-life value from the unit with test command 0085 and passes it when
 * it is at least MinimumBatteryRemainingLife. The payload depends on
 * SetProductAttributes.ProductFamily, so that family must already be set by an earlier step for
 * the short form to be chosen. The reply is parsed as a hex integer and stored as the result
 * reading against limits MinimumBatteryRemainingLife..100. A reading of 0 is logged but not
 * failed.
 */
using System;
using PnPDeviceManagement;
using System.Reflection;

using CfcNexTest.DataAccess;
using System.Globalization;

namespace CfcNexTest.Tests
{
    [Test(Code = "VBRELF", Name = "VERIFY_BATTERY_REMAINING_LIFE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "verifies the battery remaining life in the device")]
    public class VerifyBatteryRemainingLife : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Compared with the parsed reading; with the default 80, a reading of 80 passes and 79
        /// fails.
        /// </summary>
        [TestParameter(DefaultValue = "80", Description = "minimum allowable battery remaining life")]
        public int MinimumBatteryRemainingLife { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", logLevel);

            int retVal = (int)CfcNexTestErrorCodes.NoError;

            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();

            // The limits are set before the try, so they are reported even when the command fails
            // or throws.
            parametricdata.LowSpecification = MinimumBatteryRemainingLife;
            parametricdata.HighSpecification = 100;
            try
            {
                parametricdata.TestHasVariableResultReading = true;

                // Build Test Command
                if (SetProductAttributes.ProductFamily != null) //To support this logic, call SetProductAttributes test step before entering here!
                {
                    // Contains matches any family with STYX in its name, while the other three
                    // must match exactly; a null family takes the outer else.
                    if (SetProductAttributes.ProductFamily == "QUANTUM" || SetProductAttributes.ProductFamily.Contains("STYX")
						|| SetProductAttributes.ProductFamily == "OTUS" || SetProductAttributes.ProductFamily == "SURNIA")
                    {
                        testcommand.Build("0085", "040003");//Only returns battery remaining life
                    }
                    else
                    {
                        testcommand.Build("0085", "040006");//Returns full battery status (including remaining life)
                    }
                }
                else
                {
                    testcommand.Build("0085", "040006");//Returns full battery status (including remaining life)
                }
                // Execute command
                retVal = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // The raw command code goes into ResultReading before retVal is replaced by the
                // test's own code.
                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of battery remaining life failed with test command return code {0}", retVal), logErrorLevel);
                    parametricdata.ResultReading = retVal;
                    retVal = (int)CfcNexTestErrorCodes.BatteryRemainingLifeTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                    return retVal;
                }

                // Get Test Result
                int result = Int32.Parse(testcommand.GetTestCommandDataStringHex(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = result;
                Logger.LogMessage(LogGroup, methodName, string.Format("Battery remaining life is {0}", result), logLevel);
                // The result > 0 guard exempts 0, which the next block treats as not computed, so
                // a zero reading returns NoError.
                if (result < MinimumBatteryRemainingLife && result > 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Battery remaining life of {0} is less than acceptable value of {1}", result, MinimumBatteryRemainingLife), logErrorLevel);
                    // Battery Remaining Life < minimum
                    retVal = (int)CfcNexTestErrorCodes.BatteryRemainingLifeLessThanMinimum;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                }
                if (result == 0)
                {
                    Logger.LogMessage(LogGroup, methodName, "Battery remaining life is not computed", logLevel);
                }
            }

            catch (testcommandsharp.TestCommandException ex) //Catch block to catch TestCommandException errors.
            {
                // This catch sits above the general one so TestCommandException keeps its
                // ErrorCode in the log; both catches return GeneralTestFailure and store that code
                // in ResultReading.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.GeneralTestFailure;
                parametricdata.ResultReading = retVal;

                string exMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exMessage, logErrorLevel);
            }

            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), logErrorLevel);
                string exMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exMessage, logErrorLevel);
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.GeneralTestFailure;
                parametricdata.ResultReading = retVal;
            }

            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", logLevel);
            }

            return retVal;
        }
    }
}
