/*
 * Checks that the four WLAN addresses stored on the unit match the four held in the unit data set.
 * Execute fetches WLAN, WLAN2, WLAN3 and WLAN4 in that order and stops at the first lookup that
 * fails. It rejects the set unless each value passes the 12-character length check and the hex
 * check. It then runs test command 0C1F with data 0003, compares the reply case-insensitively with
 * the four values joined in order, and on a match stores the reply as the text value.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "VMWLNP", Name = "VERIFY_MULTI_WLAN_P2K", Group = "WLAN", CqaGroup = "WLAN", Description = "verify wlan address p2k")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN3", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN4", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class VerifyMultiWlanP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name; Logger.LogMessage(LogGroup, methodName, "enter...", logLevel);

            int retVal = (int)CfcNexTestErrorCodes.NoError;

            string wlan = string.Empty;
            string wlan2 = string.Empty;
            string wlan3 = string.Empty;
            string wlan4 = string.Empty;
            string wlan_from_BS_copy = null; ;
            string wlan_read = string.Empty;

            string errorMessage = string.Empty;

            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();

            try
            {
                // Get WLAN from BS
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "WLAN", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan);
                
                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retVal;
                }

				retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "WLAN2", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan2);
                
                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retVal;
                }

				retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "WLAN3", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan3);
                
                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retVal;
                }

				retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "WLAN4", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan4);
                
                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retVal;
                }

                // Each value must pass both ValidateLength with 12, 12 and IsHex; one bad value
                // rejects the whole set, and the message lists all four.
                if (!CfcTestUtilities.ValidateLength(wlan, 12, 12) ||
                    !CfcTestUtilities.IsHex(wlan) ||
					!CfcTestUtilities.ValidateLength(wlan2, 12, 12) ||
                    !CfcTestUtilities.IsHex(wlan2) ||
					!CfcTestUtilities.ValidateLength(wlan3, 12, 12) ||
                    !CfcTestUtilities.IsHex(wlan3) ||
					!CfcTestUtilities.ValidateLength(wlan4, 12, 12) ||
                    !CfcTestUtilities.IsHex(wlan4))
                {
                    errorMessage = string.Format("invalid wlan from business system {0} {1} {2} {3}", wlan, wlan2, wlan3, wlan4);

                    Logger.LogMessage(LogGroup, methodName, errorMessage, logErrorLevel);
                    parametricdata.ErrorMessage = errorMessage;
                    return (int)CfcNexTestErrorCodes.MacAddressInvalidSize;
                }

                testcommand.Build("0C1F", "0003");
                retVal = testcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("test command  failed with return code {0}", retVal), logErrorLevel);
                    // The raw command code is only logged; the caller sees
                    // P2KWLANAddressTestCommandFailed, and its enum name goes into ErrorMessage.
                    retVal = (int)CfcNexTestErrorCodes.P2KWLANAddressTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                    return retVal;
                }

                // Read WLAN on phone
                wlan_read = testcommand.GetTestCommandDataStringHex();

                // Order matters: the reply must carry the addresses in WLAN to WLAN4 order, 48 hex
                // characters for four 12-character values.
                wlan_from_BS_copy = wlan + wlan2 + wlan3 + wlan4;

                // Compare WLAN read from phone and from BS
                if (!wlan_from_BS_copy.ToUpper().Equals(wlan_read.ToUpper()))
                {
                    // ToUpper on both sides makes case irrelevant, so "a0b1c2d3e4f5..." matches
                    // "A0B1C2D3E4F5...". Any other difference, including extra characters, fails
                    // with P2KWLANAddressComparisonFailed.
                    errorMessage = string.Format("Read WLAN value does not match business system.  Expected:{0} read:{1}", wlan_from_BS_copy, wlan_read);
                    Logger.LogMessage(LogGroup, methodName, errorMessage, logErrorLevel);
                    retVal = (int)CfcNexTestErrorCodes.P2KWLANAddressComparisonFailed;
                    parametricdata.ErrorMessage = errorMessage;
                    return retVal;
                }

                // Store WLAN for logging only
                parametricdata.TestTextValue = wlan_read.Replace(',', ';');
            }

            catch (testcommandsharp.TestCommandException ex) //Catch block to catch TestCommandException errors.
            {
                // TestCommandException maps to the command-failed code rather than
                // GeneralTestFailure; this catch must stay above the general one to take effect.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.P2KWLANAddressTestCommandFailed;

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
            }

            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", logLevel);
            }

            return retVal;
        }

        /// <summary>
        /// TestPassed is 0 by position while TestSkipped is pinned to 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3,
        }
    }
}
