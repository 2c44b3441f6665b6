/*
 * Flashes a single image to a blank qcom device over its serial download interface, using the
 * native qboot_v3 library. Execute first resolves the image file in one of two ways. It either
 * takes the first qcom_singleimage element of a flashfile XML named in the order info, after
 * checking the file's MD5 against the XML, or it takes the QCOM_MBN_FILE row of the download set,
 * resolved to a local path through CopyFileHelper. It then finds the QCOM_BLANK_FLASH serial port
 * for the test port, marshals the port path and image path as ANSI strings and calls
 * qb_flash_singleimage, with HandleQbootLog receiving the library's events. MD5 results are cached
 * per path in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using testcommandsharp;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Xml.Linq;
using System.Linq;
using CfcNexTest.Tests;
using System.Management;
using System.Security.Cryptography;

namespace CfcNexTest.Tests
{
    [Test(Code = "QBTBFL", Name = "QBOOT_BLANK_FLASH", Group = "FLASH", CqaGroup = "Reflash", Description = "flashes qcom blank device using qboot.dll")]

    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = false)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = false)]

    public class QbootV3BlankFlash : BaseTest
    {
        
        /// <summary>
        /// Initialized inside this class's constructor, so the log group is this class's name even
        /// for a derived instance.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        // Qboot dependency
        [DllImport(@"qboot_v3.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static int qb_blank_flash(IntPtr dev_name, IntPtr fname_rdl, IntPtr fname_image, on_event pfn, uint flags);

        [DllImport(@"qboot_v3.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static int qb_flash_singleimage(IntPtr dev_name, IntPtr fname_image, uint flags, on_event pfn, IntPtr cookie);

        [DllImport(@"qboot_v3.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static IntPtr qb_describe_error(int err_code);

        /// <summary>
        /// The callback signature the library invokes. HandleQbootLog treats evt as a qb_event
        /// value and data as a null-terminated ANSI string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int on_event(UInt32 evt, IntPtr data, IntPtr cookie);

        /// <summary>
        /// QB_PROGRESS takes the implicit value 1.
        /// </summary>
        public enum qb_event : int
        {
            QB_LOG = 0,
            QB_PROGRESS
        }

        /// <summary>
        /// Bit values that can be OR-ed into QBootFlags; for example QB_DEBUG | QB_ZLP_AWARE is 1 |
        /// 4 = 5.
        /// </summary>
        public enum qb_flags : int
        {
            QB_DEBUG = (1 << 0),
            QB_DUMP_PACKETS = (1 << 1),
            QB_ZLP_AWARE = (1 << 2),
            QB_UFS_LOCK = (1 << 3),
            QB_UFS_FORCE = (1 << 4)
        }



        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        
    


        /// <summary>
        /// Passed unchanged as the flags argument of qb_flash_singleimage; the default 0 sets none
        /// of the qb_flags bits.
        /// </summary>
        [TestParameter(
            DefaultValue = "0",
            Description = "qboot flashing flags"
            )
        ]
        public UInt32 QBootFlags
        {
            get;
            set;
        }

        /// <summary>
        /// Chooses between the two image-lookup branches in Execute: the flashfile XML when true,
        /// the download set when false.
        /// </summary>
        [TestParameter(
            DefaultValue = "false",
            Description = "retrieve qboot images for flashing from main flash XML file, ortherwise retrieved from downloadset"
            )
        ]
        public bool RetrieveImageFilesFromMainFlashXML
        {
            get;
            set;
        }





        /// <summary>
        /// Set by Execute so the copy-helper callback, which receives only a message, can report
        /// progress against the right port.
        /// </summary>
        private int PortNumber { get; set; }
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // When UpdateTestProgress is unassigned, messages are dropped silently.
            if (this.UpdateTestProgress != null)
            {
                this.UpdateTestProgress(this.PortNumber, message);
            }
        }

        /// <summary>
        /// Returns 0 on every path. It skips null data, empty strings and progress events, and logs
        /// the text of every other event.
        /// </summary>
        public int HandleQbootLog(uint evt, IntPtr data, IntPtr cookie)
        {
            int dev_handle = 0;
            if (IntPtr.Zero == data)
                return dev_handle;

            string str = Marshal.PtrToStringAnsi(data);

            if (string.IsNullOrEmpty(str))
                return dev_handle;

            // if log event is progress, exit
            if (evt == (uint)qb_event.QB_PROGRESS)
                return dev_handle;

            string methodname = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodname, str, TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            return dev_handle;
        }

        /// <summary>
        /// Static, so hashes persist across tests and instances; a path keeps its first hash for
        /// the life of the process, even if the file later changes.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
        private static readonly object _genericlock = new object();

        /// <summary>
        /// Returns the MD5 as uppercase hex with the dashes removed. For example, bytes 0A FF
        /// become "0A-FF" and then "0AFF", and a full digest is 32 characters. Execute lowers both
        /// sides before comparing.
        /// </summary>
        public static string ComputeMd5Hash(String filepath)
        {
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(filepath))
                {
                    return computedmd5hash[filepath];
                }
            }

            // Hashing runs outside the lock, so different files can be hashed at once. Two threads
            // hashing the same new path both compute it, and the recheck below skips the second
            // Add.
            MD5 md5 = MD5.Create();
            // Reads the whole file into memory before hashing; a missing file throws to the
            // caller.
            var bytes = File.ReadAllBytes(filepath);
            var hash = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");

            try
            {
                lock (_genericlock)
                {
                    if (!computedmd5hash.ContainsKey(filepath))
                    {
                        computedmd5hash.Add(filepath, hash);
                    }
                }
            }
            catch (Exception)
            {
                //eat exception, we shouldnt fail on this
            }

            return hash;
        }


        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// On a qboot failure, the library's raw code goes in ResultReading and
        /// QbootCannotExecuteCommand is returned; lookup failures return their own specific codes.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int cfc_errorcode = (int)CfcNexTestErrorCodes.ExecutionPassed;

            //flashfile vars
            string flashfilename = string.Empty;
            string flashfile = string.Empty;
            string localflashfilename = string.Empty;
            string localflashfile = string.Empty;
            IntPtr fname_rdl = IntPtr.Zero;
            IntPtr fname_image = IntPtr.Zero;


            this.PortNumber = portNumber;


            on_event myeventhandler = new on_event(this.HandleQbootLog);

            PnPDeviceManagement.PnPDeviceInterface devmgr;

            CopyFileHelper.DisplayMessageToUI disp2UI = DisplyMessageFromCopyFileHelper;

            try
            {
                //verify flashfile exists
                if (RetrieveImageFilesFromMainFlashXML)
                {

                    //if retrieved from main flash xml file
                    string flashfilepath = string.Empty;
                    string flashfilelocalname = string.Empty;

                    //verify order info: flashfiles section
                    cfc_errorcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "FLASHFILE_NAME", false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out string flashfilename_from_downloadset);
                    // FLASHFILE_NAME is required. FLASHFILE_PATH below is optional, and when it is
                    // empty the name is used on its own.
                    if (cfc_errorcode != 0)
                    {
                        return cfc_errorcode;
                    }

                    
                    CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashfilepath);
                    flashfilelocalname = flashfilename_from_downloadset;

                    if (!string.IsNullOrEmpty(flashfilepath))
                    {
                        flashfilelocalname = flashfilepath + "\\" + flashfilename_from_downloadset;
                    }

                    string flashfilemainname = string.Empty;
                    string flashfilemain = string.Empty;

                    string tempfile;

                    // retrieve the flashfile xml file
                    if (!CopyFileHelper.CopyFileFrom(flashfilelocalname, Logger, disp2UI, out flashfilemain, out tempfile) || !File.Exists(flashfilemain))
                    {
                        // When the copy fails or its result is missing, the same directory is
                        // tried once more with the default name flashfile.xml.
                        tempfile = $"XML file {flashfilemain} does not exist, checking default filename flashfile.xml";
                        Logger.LogMessage(LogGroup, methodname, tempfile, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                        // try once more for the default file name
                        localflashfilename = flashfilemain.Substring(0, (flashfilemain.Length - (flashfilemain.Length - flashfilemain.LastIndexOf(@"\"))));
                        // The Substring above reduces to Substring(0, LastIndexOf of the last
                        // backslash). For C:\a\b\ff.xml, with length 13 and the last backslash at
                        // 6, it keeps C:\a\b and gives C:\a\b\flashfile.xml. A path without a
                        // backslash yields -1, and Substring throws into the generic catch.
                        flashfilemain = localflashfilename + @"\flashfile.xml";

                        if (!File.Exists(flashfilemain))
                        {
                            cfc_errorcode = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryItemMissing;
                            tempfile = $"Flash file {flashfilemain} does not exist";
                            Logger.LogMessage(LogGroup, methodname, tempfile, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            parametricdata.ErrorMessage = tempfile;
                            return cfc_errorcode;
                        }
                    }

                    // The directory of the XML file, which is the base for the image file named
                    // inside it.
                    localflashfilename = flashfilemain.Substring(0, flashfilemain.LastIndexOf(@"\"));

                    // Load throws on a missing or malformed file, and that exception ends in the
                    // generic catch.
                    XDocument xmldoc = XDocument.Load(flashfilemain);

                    // this string var contains the MD5 check sum of the respective image file that is required to flash the device
                    string filemd5 = string.Empty;

                    // retrieve the first "qcom_singleimage" xml item
                    flashfilename = string.Empty;
                    // Only the first qcom_singleimage element is used. A missing filename or MD5
                    // attribute makes .Value throw into the generic catch, while empty values are
                    // caught by the check below.
                    foreach (XElement item in xmldoc.Descendants("qcom_singleimage"))
                    {
                        if (item.Name.ToString().Equals("qcom_singleimage", StringComparison.InvariantCultureIgnoreCase))
                        {
                            flashfilename = item.Attribute("filename").Value;
                            filemd5 = item.Attribute("MD5").Value;
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(flashfilename) || string.IsNullOrEmpty(filemd5))
                    {
                        Logger.LogMessage(LogGroup, methodname, $"cannot find \"qcom_singleimage\" xml item in flashfile XML", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        cfc_errorcode = (int)CfcNexTestErrorCodes.CannotObtainFileMd5Hash;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                        return cfc_errorcode;
                    }

                    // The image must sit in the XML's directory, and its computed hash is compared
                    // to the XML's MD5 ignoring case.
                    if (File.Exists(localflashfilename + @"\" + flashfilename))
                    {
                        // calculate MD5 hash for the file to be flashed and see that it matches the original hash of the file
                        string md5 = ComputeMd5Hash(localflashfilename + @"\" + flashfilename);
                        if (!md5.ToLower().Equals(filemd5.ToLower()))
                        {
                            Logger.LogMessage(LogGroup, methodname, $"file MD5 {filemd5.ToLower()} does not match calculated MD5 {md5.ToLower()}", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            cfc_errorcode = (int)CfcNexTestErrorCodes.FileMd5DoesNotMatchExpected;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                            return cfc_errorcode;
                        }

                        localflashfile = localflashfilename + @"\" + flashfilename;
                    }
                    else
                    {
                        // file could not be found
                        Logger.LogMessage(LogGroup, methodname, $"file {localflashfilename + @"\" + flashfilename} does not exist in flashfile package", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        cfc_errorcode = (int)CfcNexTestErrorCodes.CannotFindfileinflashpackage;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                        return cfc_errorcode;
                    }
                }
                else
                {
                    // retrieve filename from DownloadSet
                    // category to be searched for
                    string category = "QCOM_MBN_FILE";

                    //file local info
                    localflashfilename = string.Empty;
                    localflashfile = string.Empty;

                    //name and location of the flash file
                    cfc_errorcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", category, "FILE_NAME", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out flashfilename);

                    // The name and then the path come from the QCOM_MBN_FILE row; each lookup
                    // returns the code that GetDownloadSetData set when a value is missing.
                    if (cfc_errorcode != 0)
                    {
                        return cfc_errorcode;
                    }


                    cfc_errorcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", category, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE, ref parametricdata, out localflashfilename);

                    if (cfc_errorcode != 0)
                    {
                        return cfc_errorcode;
                    }

                    flashfile = flashfilename;
                    // An empty FILE_PATH leaves the bare file name as the source passed to the
                    // copy helper.
                    if (!string.IsNullOrEmpty(localflashfilename))
                    {
                        flashfile = localflashfilename + @"\" + flashfilename;
                    }

                    string retmessage = string.Empty;


                    // The copy helper writes the local path to localflashfile; a failure or a
                    // missing result returns FlashFileDoesNotExist.
                    if (!CopyFileHelper.CopyFileFrom(flashfile, Logger, disp2UI, out localflashfile, out retmessage) || !File.Exists(localflashfile))
                    {
                        cfc_errorcode = (int)CfcNexTestErrorCodes.FlashFileDoesNotExist;
                        string message = $"Flash file {localflashfile} does not exist";
                        Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return cfc_errorcode;
                    }
                }



                //verify serial port
                devmgr = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH);

                // The port must resolve to a QCOM_BLANK_FLASH interface that has a serial port
                // name. Otherwise the test returns before any unmanaged memory is allocated.
                if ((devmgr == null) || (devmgr.SerialConfiguration == null) || string.IsNullOrEmpty(devmgr.SerialConfiguration.PortName))
                {
                    cfc_errorcode = (int)CfcNexTestErrorCodes.InstanceDeviceInterfaceNameMissing;
                    Logger.LogMessage(LogGroup, methodname, "could not obtain handle to QCOM Blank Flash interface", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                    return cfc_errorcode;
                }

                FileInfo flashfileinfo = new FileInfo(localflashfile);
                disp2UI($"flashing {flashfileinfo.Name}");

                // Uses the Win32 device-namespace form of the port, so COM5 becomes \\.\COM5.
                fname_rdl = Marshal.StringToHGlobalAnsi($@"\\.\{devmgr.SerialConfiguration.PortName}");
                fname_image = Marshal.StringToHGlobalAnsi(localflashfile);

                Logger.LogMessage(LogGroup, methodname, $"qboot api flag is {QBootFlags}", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // The current QBootFlags value is the flags argument, log events arrive through
                // HandleQbootLog, and the cookie passed is Zero.
                cfc_errorcode = qb_flash_singleimage(fname_rdl, fname_image, QBootFlags, myeventhandler, IntPtr.Zero);

                if (cfc_errorcode != 0)
                {
                    parametricdata.TestHasVariableResultReading = true;
                    // The description for the code is read as ANSI text and becomes the error
                    // message, while the raw code goes into ResultReading.
                    string message = Marshal.PtrToStringAnsi(qb_describe_error(cfc_errorcode));
                    string tempmsg = $"qboot api returned error code {cfc_errorcode}, error message: {message}";
                    Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    parametricdata.ErrorMessage = message;

                    parametricdata.ResultReading = cfc_errorcode;
        
                    // error in executing an api
                    cfc_errorcode = (int)CfcNexTestErrorCodes.QbootCannotExecuteCommand;

                    return cfc_errorcode;
                }
            }
            catch (TestCommandException e)
            {
                // A TestCommandException maps to QbootCannotExecuteCommand, and any other
                // exception maps to the generic code below.
                parametricdata.ErrorMessage = e.Message;
                cfc_errorcode = (int)CfcNexTestErrorCodes.QbootCannotExecuteCommand;
                string tempmsg = $"TestCommandException ErrorCode {e.ErrorCode}, Message {e.Message}, Stack Trace {e.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, $"Exception raised", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string tempmsg = $"Exception Message {e.Message}, Stack Trace {e.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                cfc_errorcode = (int)CfcNexTestErrorCodes.GenericCfcNexTestExceptionError;
            }
            finally
            {
                //release the unmanaged strings passed to the qboot api
                if (fname_rdl != IntPtr.Zero)
                {
                    // Both strings are freed on every exit from the try, including the early
                    // returns, and only when they were allocated.
                    Marshal.FreeHGlobal(fname_rdl);
                }

                if (fname_image != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fname_image);
                }

                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached after success or after a caught exception; every other path has already
            // returned its own code.
            return cfc_errorcode;
        }
    }
}
