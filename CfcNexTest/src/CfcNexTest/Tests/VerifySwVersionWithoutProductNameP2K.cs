/*
 * Verifies the device software version against the SWVERSION order-info value. It reads that value
 * and records it as a component version, then reads the product name (ro.product.name) from the
 * device through command 0102 and the version through ReadSwVersionP2K with Option "FFFF". The
 * product name is removed from the device version, and the order-info value must end with what
 * remains, optionally ignoring the last character of each. On a match, a CRC of the order-info
 * value goes into ResultReading and 0 is returned. A mismatch gives
 * BusinessSystemFirmwareValueDoesNotMatchPhoneValue, and any exception gives
 * UnhandledExceptionError.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System;
using System.Text;
using testcommandsharp;
using System.Reflection;
using System.Windows.Forms;

namespace CfcNexTest.Tests
{
    [Test(Code = "VSWVER",
        Name = "VERIFY_SW_VERSION_WITHOUT_PRODUCT_NAME_P2K",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "verifies the sw version without the product name prefix"
        )]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    public class VerifySwVersionWithoutProductNameP2K : BaseTest
    {
        #region Enums

        [PreCondition()]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        #endregion

        #region Local Members

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// When true, both strings drop their last character and are compared ignoring case. For
        /// example, order "ABC123X" against device remainder "123Y" compares "ABC123" with "123"
        /// and matches. An empty string on either side makes Substring throw, and that ends in the
        /// generic catch.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "remove the modem suffix (the last character of the version string)")]
        public bool IgnoreModemSuffix { get; set; }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string executeMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, executeMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retVal = 0;
            testcommandclass command = new testcommandclass();
            string productFromPhone = string.Empty;
            ReadSwVersionP2K readSwVersion = new ReadSwVersionP2K();
            readSwVersion.UpdateFrom(this);
            string orderInfoTag = "SWVERSION";
            string orderInfoValue = string.Empty;
            string swVersionBuildDateStrippedFromPhone = string.Empty;
            try
            {
                // A missing SWVERSION tag returns its error code before any device traffic.
                retVal = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTag, false, CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing,
                    ref parametricdata, out orderInfoValue);
                if (retVal != 0)
                {
                    return retVal;
                }

                // Recorded before any device read, so the component version stays recorded even
                // when a later step fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, orderInfoTag, orderInfoValue);

                // Command data is "00", then the hex ASCII of the property name, then a 00
                // terminator.
                command.Build("0102", "00" +  Conversion.AsciiStringToHexString("ro.product.name") + "00");
                retVal = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retVal != 0)
                {
                    return retVal;
                }
                // The first four hex digits (two bytes) of the response are skipped and the rest
                // is decoded as ASCII. A response shorter than four hex digits throws and is
                // caught below.
                productFromPhone = Conversion.HexStringToAsciiString(command.TestCommandDataStringHex.Substring(4));
                Logger.LogMessage(LogGroup, executeMethod, string.Format("product name read from phone is {0}", productFromPhone), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                readSwVersion.Option = "FFFF";   //b2b sw version
                retVal = readSwVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }
                Logger.LogMessage(LogGroup, executeMethod,
                    string.Format("sw version from phone is {0}", readSwVersion.Version),
                                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                /*check if product name was removed*/
                swVersionBuildDateStrippedFromPhone = readSwVersion.Version.Replace(productFromPhone, "");
                // Replace removes every occurrence of the product name; an unchanged string means
                // the name was absent. For example, "fooBar123" with product "fooBar" leaves
                // "123". An empty product name makes Replace throw ArgumentException.
                if (readSwVersion.Version.Equals(swVersionBuildDateStrippedFromPhone, StringComparison.OrdinalIgnoreCase))
                {
                    string message = string.Format("product name <{0}> was not found within the sw version string <{1}>", productFromPhone, readSwVersion.Version);
                    Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.BusinessSystemFirmwareValueDoesNotMatchPhoneValue;
                    parametricdata.ErrorMessage = message;
                }


                // Without IgnoreModemSuffix this EndsWith is case-sensitive. For example, order
                // "XYZ_123" ends with remainder "123" and passes on to the CRC step.
                if (!IgnoreModemSuffix && !orderInfoValue.EndsWith(swVersionBuildDateStrippedFromPhone))
                {
                    string message = string.Format("business system firmware value <{0}> does not match phone value <{1}>",
                        orderInfoValue, swVersionBuildDateStrippedFromPhone);
                    Logger.LogMessage(LogGroup, executeMethod, message,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.BusinessSystemFirmwareValueDoesNotMatchPhoneValue;
                    parametricdata.ErrorMessage = message;
                }
                else if (IgnoreModemSuffix && !orderInfoValue.Substring(0, orderInfoValue.Length - 1).EndsWith(swVersionBuildDateStrippedFromPhone.Substring(0, swVersionBuildDateStrippedFromPhone.Length - 1), StringComparison.OrdinalIgnoreCase))
                {
                    string message = string.Format("business system firmware value <{0}> does not match phone value <{1}>, modem suffix was ignored",
                        orderInfoValue, swVersionBuildDateStrippedFromPhone);
                    Logger.LogMessage(LogGroup, executeMethod, message,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.BusinessSystemFirmwareValueDoesNotMatchPhoneValue;
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    #region calculate CRC
                    // The CRC is taken over the ASCII bytes of the order-info value, not the
                    // device string, and CrcValue becomes ResultReading.
                    byte[] strarr = Encoding.ASCII.GetBytes(orderInfoValue);
                    Crc32 crc = new Crc32();
                    crc.ComputeHash(strarr);
                    parametricdata.ResultReading = crc.CrcValue;
                    retVal = 0;
                    #endregion

                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, executeMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // This method has no separate TestCommandException handler, so device command
                // exceptions also end here with UnhandledExceptionError.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, executeMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retVal;
        }
    }
}
