/*
 * Reads the flash package XML named by the order's FLASHFILE_NAME, prefixed with FLASHFILE_PATH
 * when one is given, fetches it through the copy helper and takes its software_version version
 * attribute as the expected value. It then asks the phone for ro.product.name and its software
 * version, removes the product name from the version, and requires the XML value to end with what
 * is left. Copy progress reaches the UI through a callback that reads the port from the PortNumber
 * property, so that property is set before the copy. Each early failure returns its own code, and
 * every exception ends as UnhandledExceptionError.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using testcommandsharp;
using System.Reflection;
using System.Text;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Same check as the order-based test, but the expected version comes from the software_version
    /// attribute in the flash package XML.
    /// </summary>
    [Test(Code = "VSWVXM",
        Name = "VERIFY_SW_VERSION_FROM_XML_NO_PRODUCT_NAME_P2K",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "verifies the sw version from fast boot xml package"
        )]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    public class VerifySwVersionFromXMLWithoutProductNameP2K : BaseTest
    {
        /// <summary>
        /// This test never writes these values itself; on a pass ResultReading holds the CRC
        /// instead.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        #region Local Members
        
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Instance state written on each Execute call, and read only by the progress callback.
        /// </summary>
        private int PortNumber { get; set; }
        #endregion

        /// <summary>
        /// Passes copy progress text to the UI for the port this run is using.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // With no progress handler attached, copy messages are dropped.
            if (UpdateTestProgress != null)
                UpdateTestProgress(PortNumber, message);
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string executeMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, executeMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retVal = 0;
            ReadSwVersionP2K readSwVersion = new ReadSwVersionP2K();
            readSwVersion.UpdateFrom(this);
            string orderInfoTag = "FLASHFILE_NAME";
            string orderInfoValue = string.Empty;
            // Stored because the copy callback needs the port number and has no other way to get
            // it.
            PortNumber = portNumber;
            testcommandclass command = new testcommandclass();
            string productFromPhone = string.Empty;

            string swVersionBuildDateStrippedFromPhone = string.Empty;
            try
            {
                // The FLASHFILE_PATH attribute is not fetched this way; it is read directly from
                // the order list below.
                retVal = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTag, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing,
                    ref parametricdata, out orderInfoValue);
                if (retVal != 0)
                {
                    return retVal;
                }

                string flashfilePath = string.Empty;
                // An absent key or an empty value both leave the file name unprefixed, since
                // IsNullOrEmpty treats them alike.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashfilePath);
                string flashfileLocalPath = orderInfoValue;
                // With no FLASHFILE_PATH, the file name alone is passed to the copy helper.
                if (!string.IsNullOrEmpty(flashfilePath))
                {
                    // For example, path "C:\\pkgs" and name "a.xml" give "C:\\pkgs\\a.xml".
                    flashfileLocalPath = flashfilePath + "\\" + orderInfoValue;
                }
                string outdownloadedfilename;
                string outdownloadedfilepath;
                // The second check also catches a copy that reports success but leaves no file
                // behind.
                if (!CopyFileHelper.CopyFileFrom(flashfileLocalPath, Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out outdownloadedfilename, out outdownloadedfilepath) || !File.Exists(outdownloadedfilename))
                {
                    string message = string.Format("XML file {0} does not exist, checking default filename {1}",
                       outdownloadedfilename, "flashfile.xml");
                    Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Keeps the directory of the copied name and drops the file part. The net
                    // effect is Substring(0, LastIndexOf("\\")), so "C:\\a\\pkg.xml" becomes
                    // "C:\\a" before flashfile.xml is appended.
                    outdownloadedfilename = outdownloadedfilename.Substring(0, outdownloadedfilename.Length - (outdownloadedfilename.Length - outdownloadedfilename.LastIndexOf("\\")));
                    // If the name has no backslash, LastIndexOf gives -1 and the Substring above
                    // throws, which ends in UnhandledExceptionError rather than the missing-file
                    // code.
                    outdownloadedfilename += "\\" + "flashfile.xml";

                    // Only this fallback name is tried; a second miss ends the test.
                    if (!File.Exists(outdownloadedfilename))
                    {
                        retVal = (int)CfcNexTestErrorCodes.FastbootPackageOrXMLFileOrFileInfoDoesNotExist;
                        message = string.Format("Flash file {0} does not exist", outdownloadedfilename);
                        Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return retVal;
                     }
                }

                string filterString = "/flashing/header/software_version/@version";
                // Malformed XML throws here and is reported as UnhandledExceptionError.
                XDocument x = XDocument.Load(outdownloadedfilename);
                // XPathEvaluate returns object; it is cast to a sequence of attributes and the
                // first one is taken, or null when none exists.
                XAttribute attrib = ((System.Collections.IEnumerable)x.XPathEvaluate(filterString)).Cast<XAttribute>().FirstOrDefault();

                // The XPath expects flashing as the root element; any other layout yields no
                // attribute.
                if (attrib == null)
                {
                    Logger.LogMessage(LogGroup, executeMethod, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/software_version", outdownloadedfilename),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    retVal = (int)CfcNexTestErrorCodes.FastbootPackageOrXMLFileOrFileInfoDoesNotExist;
                    // The error message is the enum name, not the file path logged above.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                    return retVal;
                }

                // Records the XML version as a component even if the phone comparison later fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SWVERSION" + "_FROM_XML", attrib.Value);

                string firmwareFromFastbootXMLFile = attrib.Value;

                
                // Each command failure in this method that throws, rather than returning a code,
                // falls to the general catch, because no TestCommandException handler exists here.
                command.Build("0102", "00" + Conversion.AsciiStringToHexString("ro.product.name") + "00");
                retVal = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retVal != 0)
                {
                    return retVal;
                }
                // A reply shorter than four hex digits makes Substring throw, which is reported as
                // UnhandledExceptionError.
                productFromPhone = Conversion.HexStringToAsciiString(command.TestCommandDataStringHex.Substring(4));
                Logger.LogMessage(LogGroup, executeMethod, string.Format("product name read from phone is {0}", productFromPhone), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                readSwVersion.Option = "FFFF";   //b2b sw version
                // Reads Version here, where the boot check uses VersionInHex.
                retVal = readSwVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                {
                    return retVal;
                }
                // An empty product name would make the Replace below throw ArgumentException, so
                // that case also ends as UnhandledExceptionError.
                Logger.LogMessage(LogGroup, executeMethod,
                    string.Format("sw version from phone is {0}", readSwVersion.Version),
                                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                /*check if product name was removed*/
                swVersionBuildDateStrippedFromPhone = readSwVersion.Version.Replace(productFromPhone, "");
                // Same behaviour as the order test: this error is overwritten when the tail
                // compare passes.
                if (readSwVersion.Version.Equals(swVersionBuildDateStrippedFromPhone, StringComparison.OrdinalIgnoreCase))
                {
                    // Replace is case sensitive while this equality is not, so a product name that
                    // differs from the version text only in case is not removed and lands here.
                    string message = string.Format("product name <{0}> was not found within the sw version string <{1}>", productFromPhone, readSwVersion.Version);
                    Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.BusinessSystemFirmwareValueDoesNotMatchPhoneValue;
                    parametricdata.ErrorMessage = message;
                }

                // Case-sensitive tail compare. The message shows the full phone version, not the
                // stripped one.
                if (!firmwareFromFastbootXMLFile.EndsWith(swVersionBuildDateStrippedFromPhone))
                {
                    // Every occurrence of the product name is removed, not just a prefix. For
                    // example, phone "retailX_1.2" with product "retailX" leaves "_1.2", and XML
                    // "pkg_1.2" passes. If the version is only the product name, the empty
                    // remainder matches any XML value.
                    string message = string.Format("xml file firmware value <{0}> does not match phone value <{1}>",
                        firmwareFromFastbootXMLFile, readSwVersion.Version);
                    Logger.LogMessage(LogGroup, executeMethod, message,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.BusinessSystemFirmwareValueDoesNotMatchPhoneValue;
                    // Overwrites any product-name message set above.
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    #region calculate CRC
                    // The CRC covers the XML firmware string.
                    byte[] strarr = Encoding.ASCII.GetBytes(firmwareFromFastbootXMLFile);
                    Crc32 crc = new Crc32();
                    crc.ComputeHash(strarr);
                    // The reading is the CRC of the XML string, so two packages with the same
                    // version text give the same reading.
                    parametricdata.ResultReading = crc.CrcValue;
                    // ErrorMessage from the product-name check is not cleared here, so it can
                    // remain set on a pass.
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
                // Any code set earlier in the try, including a mismatch, is replaced by this one.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Early returns inside the try also pass through here, so the exit message is
                // logged on every path.
                Logger.LogMessage(LogGroup, executeMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retVal;
        }
    }
}
