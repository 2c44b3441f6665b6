/*
 * Verifies that the flex version on the phone equals the one expected from the order info. Execute
 * reads FLEXFILE_VERSION and FLEXFILE_NAME from CurrentPhoneUnitData through
 * CfcTestUtilities.GetOrderInfoData, derives the expected version, records it as a component
 * version, then runs a ReadFlexVersionP2K instance and compares its Version case-insensitively.
 * The inner read test turns its own failures into return codes, so phone read problems arrive here
 * as codes rather than exceptions.
 */
using System;
using testcommandsharp;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// VerifyFlexVersion for P2K
    /// </summary>
    [Test(Code = "VFLVER",
          Name = "VERIFY_FLEX_VERSION_P2K",
          Group = "VERSION",
          CqaGroup = "Cfc Verification",
          Description = "verifies the flex version")]
    [OrderInfo(TagName = "FLEXFILE_VERSION", IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlexFileVersionFieldMissing)]
    [OrderInfo(TagName = "FLEXFILE_NAME", IsValueRequired = false,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlexFileNameFieldMissing)]
    public class VerifyFlexVersionP2K : BaseTest
    {
        /// <summary>
        /// Construction-time initializer, giving this class's name as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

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
            // A new read test is created on every run and UpdateFrom(this) is called on it before
            // it is executed.
            ReadFlexVersionP2K _readFlexVersion = new ReadFlexVersionP2K();
            _readFlexVersion.UpdateFrom(this);
            string orderInfoTagName1 = "FLEXFILE_NAME";
            string orderInfoTagName2 = "FLEXFILE_VERSION";
            string orderInfoValue1 = string.Empty;
            string orderInfoValue2 = string.Empty;
            try
            {
                // The version tag is looked up before the name; a failure of either returns its
                // code at once, so the name is not looked up when the version lookup fails.
                nRet = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName2, false, CfcNexTestErrorCodes.OrderInfoFlexFileVersionFieldMissing,
                                                          ref parametricdata, out orderInfoValue2);

                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                nRet = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName1, true, CfcNexTestErrorCodes.OrderInfoFlexFileNameFieldMissing,
                                                          ref parametricdata, out orderInfoValue1);

                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                string flexVersion = string.Empty;

                // An empty version or the literal "null" (case-sensitive) means the file name
                // supplies the version: the part before the first dot is taken, e.g. "ABC123.ebi"
                // gives "ABC123" and "A.B.ebi" gives "A".
                if (string.IsNullOrEmpty(orderInfoValue2) || orderInfoValue2.Equals("null"))
                {
                    //if orderInfoValue2 is not used, remove the tail of orderinfoValue1 ".ebi"
                    flexVersion = orderInfoValue1.Split('.')[0];
                }
                else
                {
                    // Otherwise the explicit version is used and the file name is ignored.
                    flexVersion = orderInfoValue2;
                }


                // Recorded under FLEXFILE_VERSION before the phone is read, so it is stored even
                // if the read or comparison then fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, orderInfoTagName2, flexVersion);

                // A failing read code is returned as the inner test produced it, with its error
                // message already placed in parametricdata.
                nRet = _readFlexVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (nRet != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return nRet;
                }

                Logger.LogMessage(LogGroup, strMethodName, string.Format("flex version from phone is {0}", _readFlexVersion.Version),
                                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                const StringComparison valueComparee = StringComparison.OrdinalIgnoreCase;
                // Case-insensitive, so "abc1" from the phone matches "ABC1" from the order info;
                // NUL padding was already trimmed by the read test.
                if (!_readFlexVersion.Version.Equals(flexVersion, valueComparee))
                {
                    string message = string.Format("business system flex version value <{0}> does not match phone value <{1}>", flexVersion, _readFlexVersion.Version);
                    Logger.LogMessage(LogGroup, strMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    nRet = (int)CfcNexTestErrorCodes.PhoneFlexVersionMismatch;
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    nRet = (int)CfcNexTestErrorCodes.TestPassed;
                }
                return nRet;
            }
            catch (Exception ex)
            {
                #region catch - Exception
                Logger.LogMessage(LogGroup, strMethodName, string.Format("Exception raised"),
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string strMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strMethodName, strMessage,
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception from the lookups, the version derivation or the comparison ends as
                // the generic execution error.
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
