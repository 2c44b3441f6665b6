/*
 * Runs a cache-fuse provisioning exchange between a phone in fastboot and the native qcom-certicom
 * library. A fastboot OEM command fetches a hex payload from the phone. The library turns that
 * payload into an encrypted payload, which is written to a timestamped .bin file under
 * C:\prod\codeplugs\cid_prov and then flashed to the cache_fuse partition. A second OEM command
 * fetches another hex payload, which is passed with the phone UID to the library's log call. The
 * library calls run in the order Create, Send_Keys, Send_Logs, and Destroy runs in a finally that
 * covers everything from Create onward; the outer finally frees the unmanaged buffers once the
 * outer try has been entered.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "BQCFVF", Name = "BLOW_QCOM_CACHE_FUSES_VIA_FASTBOOT", Group = "FLASH", CqaGroup = "Reflash", Description = "Blows cache fuses on qcom chips via fastboot and using authentication and signing from a qcom server")]
    public class BlowQcomCacheFusesViaFastboot : BaseTest
    {
        /// <summary>
        /// Field initializers run inside this class's constructor, so the current method's
        /// declaring type is this class and the log group is its name, even for an instance of a
        /// derived type.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        //qcom certicom dependency
        [DllImport(@"qcom-certicom-v1.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static int APPLIANCE_Create(IntPtr qcom_logfilename, IntPtr cert_logfilename);

        /// <summary>
        /// Destroy is called from a finally even when Create itself returned an error, so its
        /// result is checked through its own destroy_errorcode.
        /// </summary>
        [DllImport(@"qcom-certicom-v1.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static int APPLIANCE_Destroy();

        /// <summary>
        /// Execute passes the 4-byte size block as the first argument and the 1024-byte buffer as
        /// the third. After the call it reads a length from the size block and copies that many
        /// bytes out of the buffer.
        /// </summary>
        [DllImport(@"qcom-certicom-v1.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static int APPLIANCE_Send_Keys(IntPtr param_acc_enc_payload_size, IntPtr acc_public_keys, IntPtr acc_encrypted_fct);

        /// <summary>
        /// Execute passes the ANSI phone UID string first, then the 146-byte decoded log response,
        /// with that byte count as the explicit size.
        /// </summary>
        [DllImport(@"qcom-certicom-v1.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static int APPLIANCE_Send_Logs(IntPtr uid, IntPtr response_bytes, UInt32 response_size);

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

        /// <summary>
        /// Returns ExecutionPassed only when every step succeeds. A library failure puts the
        /// library's raw code in ResultReading and returns QcomCacheReflashCannotExecuteCommand.
        /// Fastboot OEM failures map to the FastbootOEM codes, and a flash failure returns the
        /// flasher's own code.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int cfc_errorcode = (int)CfcNexTestErrorCodes.ExecutionPassed;

            // A fixed 1024-byte output buffer for Send_Keys; the length the library reports is
            // used as-is when copying out of it.
            IntPtr param_acc_enc_payload_size_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * 1024);
            // Receives the 32-bit payload length that is read back after Send_Keys succeeds.
            IntPtr payload_size_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
            // These pointers start at Zero, so the outer finally frees only the ones that actually
            // get allocated on the path taken.
            IntPtr accessoryPublicKeys_ptr = IntPtr.Zero;
            IntPtr oemresponsebytes_ptr = IntPtr.Zero;
            IntPtr phoneuid_ptr = IntPtr.Zero;
            IntPtr logfilename_ptr = IntPtr.Zero;
            IntPtr certlogfilename_ptr = IntPtr.Zero;

            string oemresponse = string.Empty;

            //folder where file is to be backed up
            string parentdirectoryuncpath = @"C:\prod\codeplugs\cid_prov";

            // cid prov file name
            string backupfilename = $@"{CurrentPhoneIdentifiers.PhoneTrackId}_port{portNumber}_{DateTime.Now.ToString("yyyyMMddHHmmss")}_qcom_key.bin";
            // The name has the form <PhoneTrackId>_port<port>_<yyyyMMddHHmmss>_qcom_key.bin. A
            // second run on the same port within the same second reuses the name, and
            // FileMode.Create below overwrites that file.
            string backupfile = $@"{parentdirectoryuncpath}\{backupfilename}";

            // Creates the cid_prov folder when it is absent and does nothing when it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(backupfile));

            // Opened before the try so the outer finally can dispose it on every path; the file
            // stays empty unless Send_Keys succeeds.
            FileStream fs = new FileStream(backupfile, FileMode.Create, FileAccess.Write);

            try
            {
                //the accessory doesnt support multiple commands at a given time, so we need to synchronize all communications with the device
                lock (_genericscreenlock)
                {
                    //set the oem command to execute
                    FastBootOEMGetResponseApi oemcache = new FastBootOEMGetResponseApi();
                    oemcache.UpdateFrom(this);
                    // The session_id request is the first of two OEM commands sent through this
                    // same helper instance; the log command reuses it later.
                    oemcache.OemCommand = "cache_fuse session_id";

                    // execute the oem command
                    cfc_errorcode = oemcache.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                    // Any non-zero code from the helper is replaced by FastbootOEMReturnedError;
                    // the helper's own code appears only in the log line.
                    if (cfc_errorcode != 0)
                    {
                        Logger.LogMessage(LogGroup, methodname, $"fastboot oem request failed with return code {cfc_errorcode}", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        cfc_errorcode = (int)CfcNexTestErrorCodes.FastbootOEMReturnedError;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                        return cfc_errorcode;
                    }

                    try
                    {

                        oemresponse = oemcache.OemResponse;
                        // The payload is the text between the first INFO and the first OKAY, with
                        // every INFO removed. For "INFOab12OKAY", startindex is 0 and endindex is
                        // 8, Substring gives "INFOab12" and Replace leaves "ab12". A missing
                        // marker gives an index of -1, and Substring then throws into the catch
                        // below.
                        int startindex = oemresponse.IndexOf("INFO", 0);
                        int endindex = oemresponse.IndexOf("OKAY", 0);

                        // Keeps the raw response so the log line below can show both the indexes
                        // and the unparsed text.
                        string tempstring = oemresponse;
                        oemresponse = oemresponse.Substring(startindex, endindex - startindex);
                        oemresponse = oemresponse.Replace("INFO", "");

                        Logger.LogMessage(LogGroup, methodname, $"start index: {startindex}, end index: {endindex}, pre-parse string: {tempstring}", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        Logger.LogMessage(LogGroup, methodname, $"phone OEM response: {oemresponse}", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                        Logger.LogMessage(LogGroup, methodname, $"fastboot OEM response is invalid", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        cfc_errorcode = (int)CfcNexTestErrorCodes.FastbootOEMResponseInvalid;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                        return cfc_errorcode;
                    }

                    // The finally of this try calls Destroy on every path that reaches it,
                    // including Create's own failure, each early return and any caught exception.
                    try
                    {

                        try
                        {
                            //setup logging
                            logfilename_ptr = Marshal.StringToHGlobalAnsi(@"c:\prod\bin\qcom_log.txt");
                            certlogfilename_ptr = Marshal.StringToHGlobalAnsi(@"c:\prod\bin\cert_log.txt");
                            // A zero return is treated as success; the first non-zero library code
                            // stops the sequence and Destroy still runs.
                            cfc_errorcode = BlowQcomCacheFusesViaFastboot.APPLIANCE_Create(logfilename_ptr, certlogfilename_ptr);

                            if (cfc_errorcode != 0)
                            {
                                // The library's raw code goes into ResultReading with
                                // TestHasVariableResultReading set, while the returned value is
                                // the test's own QcomCacheReflashCannotExecuteCommand.
                                parametricdata.TestHasVariableResultReading = true;
                                string tempmsg = $"qcom create api returned error code {cfc_errorcode}";
                                Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                parametricdata.ErrorMessage = tempmsg;
                                parametricdata.ResultReading = cfc_errorcode;
                                cfc_errorcode = (int)CfcNexTestErrorCodes.QcomCacheReflashCannotExecuteCommand;
                                return cfc_errorcode;
                            }

                            Logger.LogMessage(LogGroup, methodname, $"Appliance created", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                            //convert hex string to byte array
                            byte[] input = Conversion.HexStringToByteArray(oemresponse);

                            //set response
                            accessoryPublicKeys_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(input[0]) * input.Length);
                            // The decoded bytes go to unmanaged memory for Send_Keys. An empty
                            // decode makes the input[0] in the SizeOf call above throw, and that
                            // exception lands in the generic catch below.
                            Marshal.Copy(input, 0, accessoryPublicKeys_ptr, input.Length);

                            // Up to 146 bytes are accepted here, whereas the log response later
                            // must be exactly 146 bytes.
                            if (input.Length > 146)
                            {
                                Logger.LogMessage(LogGroup, methodname, $"fastboot OEM response is invalid, length greater then 146B", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                cfc_errorcode = (int)CfcNexTestErrorCodes.FastbootOEMResponseInvalid;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                                return cfc_errorcode;
                            }

                            cfc_errorcode = BlowQcomCacheFusesViaFastboot.APPLIANCE_Send_Keys(payload_size_ptr, accessoryPublicKeys_ptr, param_acc_enc_payload_size_ptr);

                            if (cfc_errorcode != 0)
                            {
                                parametricdata.TestHasVariableResultReading = true;
                                string tempmsg = $"qcom send keys api returned error code {cfc_errorcode}";
                                Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                parametricdata.ErrorMessage = tempmsg;
                                parametricdata.ResultReading = cfc_errorcode;
                                cfc_errorcode = (int)CfcNexTestErrorCodes.QcomCacheReflashCannotExecuteCommand;
                                return cfc_errorcode;
                            }

                            Logger.LogMessage(LogGroup, methodname, $"keys retrieved", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                            if (param_acc_enc_payload_size_ptr != IntPtr.Zero)
                            {
                                // Reads the length the library wrote. For a reported 96, exactly
                                // 96 bytes are copied from the 1024-byte buffer and written to the
                                // backup file.
                                Int32 size = Marshal.ReadInt32(payload_size_ptr);
                                byte[] registerValues = new byte[size];
                                Marshal.Copy(param_acc_enc_payload_size_ptr, registerValues, 0, size);

                                fs.Write(registerValues, 0, registerValues.Length);
                                // Closing flushes the bytes to disk before the flasher reads the
                                // file; the Dispose in the outer finally is then harmless on the
                                // closed stream.
                                fs.Close();
                            }
                            else
                            {
                                // api is invalid
                                string tempmsg = $"qcom api returned null response pointer";
                                Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                parametricdata.ErrorMessage = tempmsg;
                                cfc_errorcode = (int)CfcNexTestErrorCodes.QcomCacheReflashCannotExecuteCommand;
                                return cfc_errorcode;
                            }

                            //now send payload back to device
                            FastBootFlashSingleFileApi fbflasher = new FastBootFlashSingleFileApi();
                            fbflasher.UpdateFrom(this);
                            // Flashes the backup file just written, so the encrypted payload
                            // reaches the cache_fuse partition.
                            fbflasher.localfilename = backupfile;
                            fbflasher.partition = "cache_fuse";
                            fbflasher.MD5 = String.Empty;

                            cfc_errorcode = fbflasher.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                            // Unlike the OEM and library steps, a flash failure returns the
                            // flasher's own code unchanged, with no remapping.
                            if (cfc_errorcode != 0)
                            {
                                Logger.LogMessage(LogGroup, methodname, $"fastboot flash of cache_fuse failed with return code {cfc_errorcode}", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                return cfc_errorcode;
                            }

                            //final step now is to send the logs to the device
                            oemresponse = string.Empty;
                            // Only the command text changes; the helper keeps whatever context the
                            // first call gave it.
                            oemcache.OemCommand = "cache_fuse log";

                            cfc_errorcode = oemcache.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                            // This checks the log command's result. The flash result was checked
                            // above.
                            if (cfc_errorcode != 0)
                            {
                                Logger.LogMessage(LogGroup, methodname, $"fastboot oem request failed with return code {cfc_errorcode}", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                cfc_errorcode = (int)CfcNexTestErrorCodes.FastbootOEMReturnedError;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                                return cfc_errorcode;
                            }

                            try
                            {
                                oemresponse = oemcache.OemResponse;
                                // Same INFO/OKAY extraction as for the session_id response, so a
                                // missing marker again returns FastbootOEMResponseInvalid.
                                int startindex = oemresponse.IndexOf("INFO", 0);
                                int endindex = oemresponse.IndexOf("OKAY", 0);

                                string tempstring = oemresponse;
                                oemresponse = oemresponse.Substring(startindex, endindex - startindex);
                                oemresponse = oemresponse.Replace("INFO", "");

                                Logger.LogMessage(LogGroup, methodname, $"start index: {startindex}, end index: {endindex}, pre-parse string: {tempstring}", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                                Logger.LogMessage(LogGroup, methodname, $"phone OEM response: {oemresponse}", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                            }
                            catch (Exception)
                            {
                                Logger.LogMessage(LogGroup, methodname, $"fastboot OEM response is invalid", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                cfc_errorcode = (int)CfcNexTestErrorCodes.FastbootOEMResponseInvalid;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                                return cfc_errorcode;
                            }

                            //now send log data
                            byte[] phoneUId_b16_ptr = Conversion.HexStringToByteArray(oemresponse);
                            // Copies the decoded log response to unmanaged memory; an empty decode
                            // makes the SizeOf index throw into the generic catch below.
                            phoneuid_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(phoneUId_b16_ptr[0]) * phoneUId_b16_ptr.Length);
                            Marshal.Copy(phoneUId_b16_ptr, 0, phoneuid_ptr, phoneUId_b16_ptr.Length);

                            // The phone UID string is marshaled as ANSI text and becomes the first
                            // Send_Logs argument.
                            oemresponsebytes_ptr = Marshal.StringToHGlobalAnsi(CurrentPhoneIdentifiers.PhoneUID);

                            // Exactly 146 bytes are required. Any other length returns
                            // FastbootOEMResponseInvalid before the library is called, and the
                            // buffers allocated above are freed by the outer finally.
                            if (phoneUId_b16_ptr.Length != 146)
                            {
                                Logger.LogMessage(LogGroup, methodname, $"fastboot OEM response is invalid, length not 146B", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                cfc_errorcode = (int)CfcNexTestErrorCodes.FastbootOEMResponseInvalid;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), cfc_errorcode);
                                return cfc_errorcode;
                            }

                            UInt32 oemrespsize = (UInt32)phoneUId_b16_ptr.Length;

                            cfc_errorcode = BlowQcomCacheFusesViaFastboot.APPLIANCE_Send_Logs(oemresponsebytes_ptr, phoneuid_ptr, oemrespsize);

                            if (cfc_errorcode != 0)
                            {
                                parametricdata.TestHasVariableResultReading = true;
                                string tempmsg = $"qcom send logs api returned error code {cfc_errorcode}";
                                Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                parametricdata.ErrorMessage = tempmsg;

                                parametricdata.ResultReading = cfc_errorcode;
                                cfc_errorcode = (int)CfcNexTestErrorCodes.QcomCacheReflashCannotExecuteCommand;
                                return cfc_errorcode;
                            }

                            Logger.LogMessage(LogGroup, methodname, $"logs sent", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        }
                        catch (Exception e)
                        {
                            // Exceptions inside the library sequence are logged and mapped to
                            // GenericCfcNexTestExceptionError without leaving the lock, and
                            // Destroy still runs afterwards.
                            Logger.LogMessage(LogGroup, methodname, $"Exception raised", TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            string tempmsg = $"Exception Message {e.Message}, Stack Trace {e.StackTrace}";
                            Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            parametricdata.ErrorMessage = e.Message;
                            cfc_errorcode = (int)CfcNexTestErrorCodes.GenericCfcNexTestExceptionError;
                        }
                    }
                    finally
                    {
                        // destroy cert logs and cid response
                        int destroy_errorcode = BlowQcomCacheFusesViaFastboot.APPLIANCE_Destroy();

                        // A Destroy failure overwrites the error message and result reading. It
                        // changes the returned code only when the try fell through; an early
                        // return has already fixed the value it returns before this finally runs.
                        if (destroy_errorcode != 0)
                        {
                            parametricdata.TestHasVariableResultReading = true;
                            string tempmsg = $"qcom destroy api returned error code {destroy_errorcode}";
                            Logger.LogMessage(LogGroup, methodname, tempmsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            parametricdata.ErrorMessage = tempmsg;
                            parametricdata.ResultReading = destroy_errorcode;
                            
                            cfc_errorcode = (int)CfcNexTestErrorCodes.QcomCacheReflashCannotExecuteCommand;
                        }

                        // Logged whether or not Destroy succeeded.
                        Logger.LogMessage(LogGroup, methodname, $"Appliance destroyed", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    }
                }

            }
            catch (TestCommandException e)
            {
                // A TestCommandException raised anywhere in the try maps to
                // QcomCacheReflashCannotExecuteCommand; any other exception maps to the generic
                // code below.
                parametricdata.ErrorMessage = e.Message;
                cfc_errorcode = (int)CfcNexTestErrorCodes.QcomCacheReflashCannotExecuteCommand;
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
                //release the backup file handle if it is still open
                fs.Dispose();

                //release the unmanaged memory passed to the qcom api
                if (accessoryPublicKeys_ptr != IntPtr.Zero)
                {
                    // Each buffer is freed only if it was allocated. The two allocated at the
                    // start are non-zero here, because AllocHGlobal throws rather than returning
                    // Zero.
                    Marshal.FreeHGlobal(accessoryPublicKeys_ptr);
                }

                if (param_acc_enc_payload_size_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(param_acc_enc_payload_size_ptr);
                }

                if (payload_size_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(payload_size_ptr);
                }

                if (oemresponsebytes_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(oemresponsebytes_ptr);
                }

                if (phoneuid_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(phoneuid_ptr);
                }

                if (logfilename_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(logfilename_ptr);
                }

                if (certlogfilename_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(certlogfilename_ptr);
                }

                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached after a caught exception or when every step succeeded; early returns inside
            // the try have already left with their own codes.
            return cfc_errorcode;
        }
    }
}
