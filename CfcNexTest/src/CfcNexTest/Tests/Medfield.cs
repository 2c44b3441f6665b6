/*
 * Reads hardware identifiers from a phone over AT-style text commands, builds fixed-layout binary
 * records and data blocks, exchanges them with a PKI service, and writes hex data into a device
 * buffer in chunks before asking the phone to flash it. GetHardwareInfo sends a hardware-details
 * query, checks the reply with ValidateAtResponse and parses it into the hardware-info class,
 * whose IDs can feed the certificate records. CollectDataBlock serializes an array of generic data
 * blocks behind a DBS_HEADER, sends the bytes to the PKI service under a lock, and returns the
 * reply as plain hex. ProgramDatablock takes such a hex string, streams it into the buffer named
 * by _MedfieldBufferName, and then issues a flash command. Each record struct serializes by
 * concatenating its byte-array fields in declaration order, so field lengths set in the
 * constructors define the wire layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;

using LoggingLibrary;

using Pritatro.DraleBex.Conversions;

using PnPDeviceManagement;

using testcommandsharp;

namespace CfcNexTest.Tests
{
    public class Medfield : BaseTest
    {
        #region Constants and structs

		protected DisplayProgress _myProgress;
        /// <summary>
        /// Port number that the progress callbacks pass to UpdateTestProgress, so receivers can
        /// tell which port a message belongs to.
        /// </summary>
        protected int _MyPort;
        #region Commands
        protected const int IMEI_DATA_MID  = 0x00010002; // 65538 dec
        protected const int TICK_SYSTEM_VAL= 0x00020000; //dec 131072
        protected const int TICK_SYSTEM_TI = 0x00020001;
        protected const int TICK_SYSTEM_BC = 0x00020002;
        protected const int TICK_SYSTEM_SM = 0x00020003;
        protected const int TICK_SIMLOCK_NO= 0x00020010;
        protected const int TICK_SIMLOCK_NS= 0x00020011;
        protected const int TICK_SIMLOCK_SP= 0x00020012;
        protected const int TICK_SIMLOCK_CP= 0x00020013;
        protected const int TICK_SIMLOCK_SM= 0x00020014;
        protected const int SIMLOCK_DATA_STD = 0x30001; //dec 196609
        #endregion
        protected const int DBS_RESPONSE_HEADER_SIZE = 0x9A;
        protected int _MedfieldBufferSize = 0x1000;
        #region Strings
        /// <summary>
        /// Device-side buffer name used both in each chunk write and in the flash_io command of
        /// ProgramDatablock, so both commands address the same buffer.
        /// </summary>
        protected const string _MedfieldBufferName = "_io.test";
        #endregion

        #endregion

        #region DLL Imports
		#region x86
        /// <summary>
        /// Cdecl matches the calling convention declared on the native imports;
        /// DisplayProgressIntel has this exact signature and reads the first pointer as an ANSI
        /// string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DisplayProgress(IntPtr p,IntPtr pVoid);
		#endregion
		#region dlls

		#region xfstk_wrapper
        /// <summary>
        /// Every string argument is marshalled as ANSI and the int result is the native status. A
        /// delegate passed to native code must stay referenced from managed code for as long as
        /// native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport(@"xfstk_wrapper.dll", EntryPoint = "downloadfwasync", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int downloadfwasync(string fwdnx, string fwimage, string gpflags, string usbsn, int NumberOfRetries, DisplayProgress p);

        /// <summary>
        /// Same shape as downloadfwasync with an extra OS downloader file and OS image; marshalling
        /// is positional, so the parameter order must match the native export exactly.
        /// </summary>
        [DllImport(@"xfstk_wrapper.dll", EntryPoint = "downloadmtfwosasync", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int downloadmtfwosasync(string fwdnx, string fwimage, string osdnx, string osimage, string gpflags, string usbsn, int NumberOfRetries, DisplayProgress p);
        #endregion
		#endregion
        #endregion

		/// <summary>
		/// Progress callback invoked from native code on another thread. It keeps only the text
		/// after the last "--" (for "stage--40%" that is "40%"; with no "--" LastIndexOf gives -1,
		/// so the substring starts at 1 and only the first character is dropped), logs it and
		/// forwards it with _MyPort.
		/// </summary>
		protected void DisplayProgressIntel(IntPtr p,IntPtr pVoid)
        {
            string StringP = Marshal.PtrToStringAnsi(p);
            if (UpdateTestProgress != null) // only send if there is a receiver
            {
				// This routine runs in a different thread and it needs the thread slot data name to work correctly
				if ( ! string.IsNullOrEmpty( ProcessoThreadSlotDataName ))
				{
					// Copies this test's thread-slot name into the callback thread, so the logging
					// proxy attributes these messages to the same test; skipped when no name is
					// set.
					System.Threading.Thread.SetData( System.Threading.Thread.GetNamedDataSlot( LoggingLibrary.LoggingProxy.DEFAULT_THREAD_SLOT_DATA_NAME ), ProcessoThreadSlotDataName );
				}
				Medfield.Logger.LogMessage( LogGroup, "DisplayProgressIntel", StringP.Substring(StringP.LastIndexOf("--") + 2), TraceEventType.Information, AddTimeToLogMessage );
                UpdateTestProgress(_MyPort, StringP.Substring(StringP.LastIndexOf("--") + 2));
            }
        }

        /// <summary>
        /// Checks that the response contains every expected token as a substring, in any order. On
        /// success it returns an empty string and leaves status untouched; otherwise it logs and
        /// returns the error text and sets status. Example: "x OK result_cause = 0" with tokens
        /// "OK" and "result_cause = 0" passes; missing either token fails with InvalidParameter.
        /// </summary>
        protected string ValidateAtResponse(string response, ref int status, params string[] validresponses)
        {
            string errormessage = string.Empty;
            // Null and empty responses both stop here with InvalidResponseLength, before any token
            // is searched.
            if (string.IsNullOrEmpty(response))
            {
                errormessage = string.Format("Phone response is empty");
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, errormessage,
                    TraceEventType.Error, AddTimeToLogMessage);
                status = (int)CfcNexTestErrorCodes.InvalidResponseLength;
                return errormessage;
            }
            // A call with no tokens counts as a caller error, not as an automatic pass.
            if (0 == validresponses.Length)
            {
                errormessage = string.Format("Empty list of responses were provided to the test... we need some guidance");
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, errormessage,
                    TraceEventType.Error, AddTimeToLogMessage);
                status = (int)CfcNexTestErrorCodes.InvalidParameter;
                return errormessage;
            }
            foreach (string ValidResponse in validresponses)
            {
                // IndexOf returns -1 when the token is absent; the first missing token ends the
                // scan, so tokens after it are not reported.
                if (0 > response.IndexOf(ValidResponse))
                {
                    errormessage = string.Format("Expected response token {0} was not found in phone response: {1}", ValidResponse, response);
                    Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, errormessage,
                        TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.InvalidParameter;
                    return errormessage;
                }
            }
            return errormessage;
        }

        /// <summary>
        /// Sends the hardware-details query and fills hwinfo from the reply. It returns 0 on
        /// success, the transport code when Execute fails, the status set by ValidateAtResponse
        /// when "OK" or "result_cause = 0" is missing, or InvalidResponseData when Populate reports
        /// failure. Exceptions map to UnknownReadDataError or UnhandledExceptionError, with the
        /// message stored in parametricdata.
        /// </summary>
        protected int GetHardwareInfo(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, ref MEDFIELD_HW_INFO hwinfo)
        {
            const string sec_hw_droids = "at@sec:hw_details()";

            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int rc = (int)CfcNexTestErrorCodes.UnknownError;
            IAT IAT = new IAT();
            try
            {
                // Action and Data are set before Build, and Build runs before Execute; every send
                // in this class follows that order.
                IAT.IAT_Action = IAT.Action.DataPipe;
                IAT.Data = sec_hw_droids;
                IAT.Build();
                Logger.LogMessage(LogGroup, MethodName, string.Format("Sending {0}", IAT.Data),
                    TraceEventType.Information, AddTimeToLogMessage);
                rc = IAT.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, Medfield.WriteTimeOutInMilliseconds, Medfield.ReadTimeOutInMilliseconds);
                if (0 == rc)
                {
                    // The assignment stores the validation result in ErrorMessage in every case,
                    // so a successful call leaves it empty. On failure rc takes the status that
                    // ValidateAtResponse set.
                    if (string.Empty == (parametricdata.ErrorMessage =
                        ValidateAtResponse(IAT.GetTestCommandDataStringAscii(), ref rc, "OK", "result_cause = 0")))
                    {
                        // The reply text is fetched again for parsing. A parse that throws (a
                        // non-number, too few values, a value above 255) is caught below as
                        // UnhandledExceptionError.
                        if (!hwinfo.Populate(IAT.GetTestCommandDataStringAscii()))
                        {
                            Logger.LogMessage(LogGroup, MethodName,
                                "INTEL_HW_INFO Failed to populate the data structure",
                                TraceEventType.Information, AddTimeToLogMessage);
                            return (int)CfcNexTestErrorCodes.InvalidResponseData;
                        }
                    }
                }
            }
            catch (testcommandsharp.TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.UnknownReadDataError;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }

        /// <summary>
        /// Generic data block made of fixed fields followed by a variable payload. The declared
        /// size covers only the fixed part (2+2+4+16+16+20+16+4 = 80 bytes); Serialize works from
        /// the actual array lengths, not from marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 80)]
        public struct INTEL_GENERIC_DATABLOCK
        {
            public byte[] DataBlock_Type;
            public byte[] FormatVersion;
            public byte[] Length;
            public byte[] ProcessorID;
            public byte[] FlashID;
            public byte[] CustomerSecure_SkeyHash;
            public byte[] Control_Key;
            /// <summary>
            /// Private, so only the constructor sets it; it holds the payload length in big-endian
            /// order.
            /// </summary>
            byte[] IMC_Block_Length;
            public byte[] IMC_BlockData; // The length is determined by the IMC_PAYLOAD_LENGTH constructor argument

            /// <summary>
            /// Allocates every field at its fixed size, then stores the total block length and the
            /// payload length as 4-byte big-endian integers. Example: a payload length of 100 gives
            /// a total of 80 + 100 = 180, stored as 00 00 00 B4, and a payload length of 00 00 00
            /// 64. The IDs, hash, key and payload stay zero until the caller fills them.
            /// </summary>
            public INTEL_GENERIC_DATABLOCK(int IMC_PAYLOAD_LENGTH)
            {
                DataBlock_Type = new byte[2];
                FormatVersion = new byte[2];
                Length = new byte[4];
                ProcessorID = new byte[16];
                FlashID = new byte[16];
                CustomerSecure_SkeyHash = new byte[20]; // secret key hash
                Control_Key = new byte[16];
                IMC_Block_Length = new byte[4];
                IMC_BlockData = new byte[IMC_PAYLOAD_LENGTH];

                // Length.Length is still 4 here because the right-hand sum is computed before
                // Length is replaced.
                Length = BitConverter.GetBytes(sizeof(byte) *
                         (
                         DataBlock_Type.Length +
                         FormatVersion.Length +
                         Length.Length +
                         ProcessorID.Length +
                         FlashID.Length +
                         CustomerSecure_SkeyHash.Length +
                         Control_Key.Length +
                         IMC_Block_Length.Length +
                         IMC_BlockData.Length
                         ));

                IMC_Block_Length = BitConverter.GetBytes(IMC_PAYLOAD_LENGTH);

                // BitConverter produces host byte order. Reversing on little-endian hosts makes
                // both length fields big-endian; CollectDataBlock reverses Length back without
                // checking the host order.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(Length);
                    Array.Reverse(IMC_Block_Length);
                }
            }

            /// <summary>
            /// Concatenates the fields in declaration order into an array of exactly their combined
            /// size. With the constructor's lengths the result is as long as the value stored in
            /// Length. Replacing a field with an array of another size changes the layout, and the
            /// stored Length then no longer matches.
            /// </summary>
            public byte[] Serialize()
            {
                int j = 0;
                byte[] ret = new byte[sizeof(byte) *
                    (
                    DataBlock_Type.Length +
                    FormatVersion.Length +
                    Length.Length +
                    ProcessorID.Length +
                    FlashID.Length +
                    CustomerSecure_SkeyHash.Length +
                    Control_Key.Length +
                    IMC_Block_Length.Length +
                    IMC_BlockData.Length
                )];

                byte[][] TempByteArray = { DataBlock_Type, FormatVersion, Length,
                                            ProcessorID,FlashID, CustomerSecure_SkeyHash,
                                            Control_Key, IMC_Block_Length, IMC_BlockData };

                foreach (byte[] tba in TempByteArray)
                {
                    tba.CopyTo(ret, j);
                    j += tba.Length;
                }

                return ret;
            }
        }
        /// <summary>
        /// Header placed before the concatenated data blocks sent to the PKI service. Its field
        /// arrays add up to 2+1+1+1+1+64+16+40+2 = 128 bytes, the declared size, and Serialize and
        /// the length arithmetic take that size from Marshal.SizeOf of this type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 128)]
        public struct DBS_HEADER
        {

            #region Members

            byte[] TOTAL_LENGTH; // length in bytes of the payload, i.e. from MAGIC_NUMBER to the end of the INITIALIZATION_DATA
            byte[] PROTOCOL_VERSION; // 0x01 is the version number to indicate the current format
            byte[] MESSAGE_ID; // 0x05 means Send INIT
            byte[] SERIAL_NUMBER_TYPE; // 0x01, 0x02, 0x03 for IMEI, ESN and MEID respectively
            byte[] SERIAL_NUMBER_SIZE; // size of the SERIAL_NUBER field
            byte[] SERIAL_NUBER; // text and will be NUL terminated if less than 64
            byte[] CLIENT_NONCE; // random sequence chosen by the device
            byte[] CARRIER_ID;
            byte[] DATA_BLOCK_NUM;

            #endregion Members

            #region Public methods

            /// <summary>
            /// Each field must keep its constructor length; otherwise CopyTo overruns the buffer or
            /// leaves gaps in it.
            /// </summary>
            public byte[] Serialize()
            {
                int j = 0;
                byte[] ret = new byte[Marshal.SizeOf(typeof(DBS_HEADER))];

                byte[][] TempByteArray = {
                                                TOTAL_LENGTH, PROTOCOL_VERSION, MESSAGE_ID,
                                                SERIAL_NUMBER_TYPE, SERIAL_NUMBER_SIZE,
                                                SERIAL_NUBER, CLIENT_NONCE, CARRIER_ID, DATA_BLOCK_NUM
                                            };

                foreach (byte[] tba in TempByteArray)
                {
                    tba.CopyTo(ret, j);
                    j += tba.Length;
                }

                return ret;
            }
            /// <summary>
            /// Builds the header for NumberOfDataBlocks blocks totalling sizeofpayload bytes.
            /// Multi-byte numbers are written big-endian through fixed-width hex text, and
            /// SERIAL_NUMBER_TYPE and CARRIER_ID stay zero. A new random nonce is drawn on every
            /// construction, so two headers built from the same input differ.
            /// </summary>
            public DBS_HEADER(int NumberOfDataBlocks, string serialnumber, int sizeofpayload)
            {
                TOTAL_LENGTH = new byte[2];
                PROTOCOL_VERSION = new byte[1];
                MESSAGE_ID = new byte[1];
                SERIAL_NUMBER_TYPE = new byte[1];
                SERIAL_NUMBER_SIZE = new byte[1];
                SERIAL_NUBER = new byte[64];
                CLIENT_NONCE = new byte[16];
                CARRIER_ID = new byte[40];
                DATA_BLOCK_NUM = new byte[2];

                // Total length is header size plus payload, as four hex digits. Example: 128 + 280
                // = 408 = 0x0198 gives "0198", which becomes the two bytes 01 98. A total above
                // 0xFFFF produces more than four digits and therefore more than two bytes.
                TOTAL_LENGTH = Conversion.HexStringToByteArray((Marshal.SizeOf(typeof(DBS_HEADER)) + sizeofpayload).ToString("X4"));
                PROTOCOL_VERSION = Conversion.HexStringToByteArray("01");
                MESSAGE_ID = Conversion.HexStringToByteArray("05");

                #region Client Nonce

                // Create a source of cryptographically secure random bytes using RNGCryptoServiceProvider
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                // Fill the array with cryptographically secure random bytes
                rng.GetBytes(CLIENT_NONCE);

                #endregion Client Nonce

                #region DATA_BLOCK_NUM

                // Convert the number of Data blocks to 2 byte ASCII hex
                DATA_BLOCK_NUM = Conversion.HexStringToByteArray(NumberOfDataBlocks.ToString("X4"));

                #endregion DATA_BLOCK_NUM

                #region SERIAL_NUMBER

                // The first SN_TEMP allocation is replaced by GetBytes, which turns non-ASCII
                // characters into '?'. The bytes are copied to the start of the 64-byte field,
                // leaving the rest zero, and the size is stored as one byte (15 characters give
                // "0F"). A serial longer than 64 characters makes Array.Copy throw.
                byte[] SN_TEMP = new byte[serialnumber.Length];
                SN_TEMP = Encoding.ASCII.GetBytes(serialnumber); // This is the text serial number, the manufacturer usually writes in pritatro chips
                SERIAL_NUMBER_SIZE = Conversion.HexStringToByteArray(SN_TEMP.Length.ToString("X2"));
                Array.Copy(SN_TEMP, SERIAL_NUBER, SN_TEMP.Length);

                #endregion SERIAL_NUMBER
            }

            #endregion Public methods
        }
        /// <summary>
        /// Certificate record that binds an IMEI to the chip and flash unique IDs. Its field sizes
        /// add up to 84 bytes, the declared size. The type and length fields are fixed hex
        /// constants, the two version fields stay zero, and the IDs and the packed IMEI come from
        /// the constructor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 84)]
        public struct IMC_IMEI_CRT
        {
            byte[] IMEI_CERTIFICATE_TYPE;
            byte[] IMEI_CERTIFICATE_LENGTH;
            byte[] HARDWARE_ID_GROUP_TYPE;
            byte[] HARDWARE_ID_GROUP_LENGTH;
            byte[] HARDWARE_VERSION_TYPE;
            byte[] HARDWARE_VERSION_LENGTH;
            byte[] HARDWARE_VERSION_NUMBER; // Not used currently
            byte[] HARDWARE_VERSION_STRING; // Not used currently
            byte[] HARDWARE_ID_TYPE;
            byte[] HARDWARE_ID_LENGTH;
            byte[] HARDWARE_CHIP_UNIQUE_ID; // CSUID for unique identification of phones
            byte[] HARDWARE_FLASH_UNIQUE_ID;
            byte[] IMEI_DATA_GROUP_TYPE;
            byte[] IMEI_DATA_GROUP_LENGTH;
            byte[] IMEI_I_GROUP_TYPE;
            byte[] IMEI_I_LENGTH;
            byte[] IMEI_I_DATA;

            /// <summary>
            /// The IMEI must have 15 characters. It is uppercased and prefixed to make 16 hex
            /// digits (8 bytes), and then the two nibbles of each byte are swapped. Example:
            /// "123456789012345" gives "A123456789012345", then A1 23 45 67 89 01 23 45, then 1A 32
            /// 54 76 98 10 32 54.
            /// </summary>
            public IMC_IMEI_CRT(string IMEI, byte[] HW_UNIQUE_ID, byte[] HW_FLASH_UNIQUE_ID)
            {
                IMEI_CERTIFICATE_TYPE = new byte[2];
                IMEI_CERTIFICATE_LENGTH = new byte[2];
                HARDWARE_ID_GROUP_TYPE = new byte[2];
                HARDWARE_ID_GROUP_LENGTH = new byte[2];
                HARDWARE_VERSION_TYPE = new byte[2];
                HARDWARE_VERSION_LENGTH = new byte[2];
                HARDWARE_VERSION_NUMBER = new byte[4];
                HARDWARE_VERSION_STRING = new byte[16];
                HARDWARE_ID_TYPE = new byte[2];
                HARDWARE_ID_LENGTH = new byte[2];
                HARDWARE_CHIP_UNIQUE_ID = new byte[16];
                HARDWARE_FLASH_UNIQUE_ID = new byte[16];
                IMEI_DATA_GROUP_TYPE = new byte[2];
                IMEI_DATA_GROUP_LENGTH = new byte[2];
                IMEI_I_GROUP_TYPE = new byte[2];
                IMEI_I_LENGTH = new byte[2];
                IMEI_I_DATA = new byte[8];

                IMEI_CERTIFICATE_TYPE = Conversion.HexStringToByteArray("9999");
                IMEI_CERTIFICATE_LENGTH = Conversion.HexStringToByteArray("5000");
                HARDWARE_ID_GROUP_TYPE = Conversion.HexStringToByteArray("0180");
                HARDWARE_ID_GROUP_LENGTH = Conversion.HexStringToByteArray("3C00");
                HARDWARE_VERSION_TYPE = Conversion.HexStringToByteArray("0100");
                HARDWARE_VERSION_LENGTH = Conversion.HexStringToByteArray("1400");
                HARDWARE_ID_TYPE = Conversion.HexStringToByteArray("0200");
                HARDWARE_ID_LENGTH = Conversion.HexStringToByteArray("2000");
                IMEI_DATA_GROUP_TYPE = Conversion.HexStringToByteArray("0280"); ;
                IMEI_DATA_GROUP_LENGTH = Conversion.HexStringToByteArray("0C00");
                IMEI_I_GROUP_TYPE = Conversion.HexStringToByteArray("0100");
                IMEI_I_LENGTH = Conversion.HexStringToByteArray("0800");

                // The ID arrays are stored by reference, not copied. Each must be 16 bytes to keep
                // the serialized layout at 84 bytes, and later changes to the caller's arrays
                // appear in Serialize.
                HARDWARE_CHIP_UNIQUE_ID = HW_UNIQUE_ID;
                HARDWARE_FLASH_UNIQUE_ID = HW_FLASH_UNIQUE_ID;

                IMEI = IMEI.ToUpper();
                // IMEI is associated to the radio chip in the phone, modem

                IMEI = "A" + IMEI;//对产品而言原有15位，现在16位,多出的A无实际作用
				
				// The check runs after the one-character prefix, so 16 here means 15 input
				// characters, as the message says.
				if (IMEI.Length != 16)
                {
                    throw new ArgumentException("IMEI field must be 15 characters long");
                }
                byte[] imei_digits = new byte[8];

                imei_digits = Conversion.HexStringToByteArray(IMEI);
                for (int i = 0; i < imei_digits.Length; i++)
                {
                    // b is the low nibble shifted up; OR-ing it with the high nibble shifted down
                    // swaps the halves, so 0xA1 becomes 0x1A.
                    byte b = Convert.ToByte((Convert.ToByte(imei_digits[i] & 0x0F) << 4));
                    IMEI_I_DATA[i] = Convert.ToByte((Convert.ToByte(imei_digits[i] >> 4) | b));
                }
            }

            /// <summary>
            /// Writes all 17 fields in order into the 84-byte buffer; the trailing comments give
            /// each field's byte count.
            /// </summary>
            public byte[] Serialize()
            {
                int j = 0;
                byte[] ret = new byte[Marshal.SizeOf(typeof(IMC_IMEI_CRT))];

                byte[][] TempByteArray = {
                                              IMEI_CERTIFICATE_TYPE, //2 0x9999
                                              IMEI_CERTIFICATE_LENGTH, // 2 bytes
                                              HARDWARE_ID_GROUP_TYPE, // 2
                                              HARDWARE_ID_GROUP_LENGTH, // 2
                                              HARDWARE_VERSION_TYPE, // 2
                                              HARDWARE_VERSION_LENGTH, // 2
                                              HARDWARE_VERSION_NUMBER, // 4
                                              HARDWARE_VERSION_STRING, // 16
                                              HARDWARE_ID_TYPE, // 2
                                              HARDWARE_ID_LENGTH, // 2
                                              HARDWARE_CHIP_UNIQUE_ID, // 16
                                              HARDWARE_FLASH_UNIQUE_ID, // 16
                                              IMEI_DATA_GROUP_TYPE, // 2
                                              IMEI_DATA_GROUP_LENGTH, // 2
                                              IMEI_I_GROUP_TYPE, // 2
                                              IMEI_I_LENGTH, // 2
                                              IMEI_I_DATA // 8
                                          };

                foreach (byte[] tba in TempByteArray)
                {
                    tba.CopyTo(ret, j);
                    j += tba.Length;
                }

                return ret;
            }
        }
        /// <summary>
        /// Second certificate record, built from the same two unique IDs, with fixed debug and
        /// software-image group headers. Its fields add up to 88 bytes, the declared size;
        /// HARDWARE_VERSION_NUMBER and HARDWARE_VERSION_STRING stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 88)]
        public struct IMC_RND_CRT
        {
            byte[] RND_CERT_TYPE;
            byte[] RND_CERT_LENGTH;
            byte[] HARDWARE_ID_GROUP_TYPE;
            byte[] HARDWARE_ID_GROUP_LENGTH;
            byte[] HARDWARE_VERSION_TYPE;
            byte[] HARDWARE_VERSION_LENGTH;
            byte[] HARDWARE_VERSION_NUMBER;
            byte[] HARDWARE_VERSION_STRING;
            byte[] HARDWARE_ID_TYPE;
            byte[] HARDWARE_ID_LENGTH;
            byte[] HARDWARE_CHIP_UNIQUE_ID;
            byte[] HARDWARE_FLASH_UNIQUE_ID;
            byte[] DEBUG_GROUP_TYPE;
            byte[] DEBUG_GROUP_LENGTH;
            byte[] JTAG_DEBUG_TYPE;
            byte[] JTAG_DEBUG_LENGTH;
            byte[] TRACE_DEBUG_TYPE;
            byte[] TRACE_DEBUG_LENGTH;
            byte[] SW_IMG_GROUP_TYPE;
            byte[] SW_IMG_GROUP_LENGTH;
            byte[] SW_VERSION_ROLLBACK_TYPE;
            byte[] SW_VERSION_ROLLBACK_LENGTH;


            /// <summary>
            /// Only the two ID arrays vary; they are stored by reference and must be 16 bytes each.
            /// Every other field is a fixed hex constant or left zero, so two instances with the
            /// same IDs serialize identically.
            /// </summary>
            public IMC_RND_CRT(byte[] HW_UNIQUE_ID, byte[] HW_FLASH_UNIQUE_ID)
            {
                RND_CERT_TYPE = new byte[2];
                RND_CERT_LENGTH = new byte[2];
                HARDWARE_ID_GROUP_TYPE = new byte[2];
                HARDWARE_ID_GROUP_LENGTH = new byte[2];
                HARDWARE_VERSION_TYPE = new byte[2];
                HARDWARE_VERSION_LENGTH = new byte[2];
                HARDWARE_VERSION_NUMBER = new byte[4];
                HARDWARE_VERSION_STRING = new byte[16];
                HARDWARE_ID_TYPE = new byte[2];
                HARDWARE_ID_LENGTH = new byte[2];
                HARDWARE_CHIP_UNIQUE_ID = new byte[16];
                HARDWARE_FLASH_UNIQUE_ID = new byte[16];
                DEBUG_GROUP_TYPE = new byte[2];
                DEBUG_GROUP_LENGTH = new byte[2];
                JTAG_DEBUG_TYPE = new byte[2];
                JTAG_DEBUG_LENGTH = new byte[2];
                TRACE_DEBUG_TYPE = new byte[2];
                TRACE_DEBUG_LENGTH = new byte[2];
                SW_IMG_GROUP_TYPE = new byte[2];
                SW_IMG_GROUP_LENGTH = new byte[2];
                SW_VERSION_ROLLBACK_TYPE = new byte[2];
                SW_VERSION_ROLLBACK_LENGTH = new byte[2];

                RND_CERT_TYPE = Conversion.HexStringToByteArray("8888"); // dummy
                RND_CERT_LENGTH = Conversion.HexStringToByteArray("5400");
                HARDWARE_ID_GROUP_TYPE = Conversion.HexStringToByteArray("0180");
                HARDWARE_ID_GROUP_LENGTH = Conversion.HexStringToByteArray("3C00");
                HARDWARE_VERSION_TYPE = Conversion.HexStringToByteArray("0100");
                HARDWARE_VERSION_LENGTH = Conversion.HexStringToByteArray("1400");
                HARDWARE_ID_TYPE = Conversion.HexStringToByteArray("0200");
                HARDWARE_ID_LENGTH = Conversion.HexStringToByteArray("2000");
                HARDWARE_CHIP_UNIQUE_ID = HW_UNIQUE_ID;
                HARDWARE_FLASH_UNIQUE_ID = HW_FLASH_UNIQUE_ID;
                DEBUG_GROUP_TYPE = Conversion.HexStringToByteArray("0380");
                DEBUG_GROUP_LENGTH = Conversion.HexStringToByteArray("0800");
                JTAG_DEBUG_TYPE = Conversion.HexStringToByteArray("0100");
                JTAG_DEBUG_LENGTH = Conversion.HexStringToByteArray("0000");
                TRACE_DEBUG_TYPE = Conversion.HexStringToByteArray("0300");
                TRACE_DEBUG_LENGTH = Conversion.HexStringToByteArray("0000");
                SW_IMG_GROUP_TYPE = Conversion.HexStringToByteArray("0580");
                SW_IMG_GROUP_LENGTH = Conversion.HexStringToByteArray("0400");
                SW_VERSION_ROLLBACK_TYPE = Conversion.HexStringToByteArray("0100");
                SW_VERSION_ROLLBACK_LENGTH = Conversion.HexStringToByteArray("0000");
            }

            /// <summary>
            /// Writes the 22 fields in declaration order into the 88-byte buffer, the same
            /// concatenation the other records use.
            /// </summary>
            public byte[] Serialize()
            {
                int j = 0;
                byte[] ret = new byte[Marshal.SizeOf(typeof(IMC_RND_CRT))];

                byte[][] TempByteArray = {
                                              RND_CERT_TYPE,
                                              RND_CERT_LENGTH,
                                              HARDWARE_ID_GROUP_TYPE,
                                              HARDWARE_ID_GROUP_LENGTH,
                                              HARDWARE_VERSION_TYPE,
                                              HARDWARE_VERSION_LENGTH,
                                              HARDWARE_VERSION_NUMBER,
                                              HARDWARE_VERSION_STRING,
                                              HARDWARE_ID_TYPE,
                                              HARDWARE_ID_LENGTH,
                                              HARDWARE_CHIP_UNIQUE_ID,
                                              HARDWARE_FLASH_UNIQUE_ID,
                                              DEBUG_GROUP_TYPE,
                                              DEBUG_GROUP_LENGTH,
                                              JTAG_DEBUG_TYPE,
                                              JTAG_DEBUG_LENGTH,
                                              TRACE_DEBUG_TYPE,
                                              TRACE_DEBUG_LENGTH,
                                              SW_IMG_GROUP_TYPE,
                                              SW_IMG_GROUP_LENGTH,
                                              SW_VERSION_ROLLBACK_TYPE,
                                              SW_VERSION_ROLLBACK_LENGTH,
                                          };

                foreach (byte[] tba in TempByteArray)
                {
                    tba.CopyTo(ret, j);
                    j += tba.Length;
                }

                return ret;
            }
        }

        /// <summary>
        /// Four one-byte fields, marshalled by value as a 4-byte record. Only TICKET_ID is set, so
        /// Serialize yields the ticket type followed by three zero bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4)]
        public struct IMC_SL_TICK
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] TICKET_ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] MINUTE_CNT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] PWR_ON_CNT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] TICKET_VER;

            public IMC_SL_TICK(byte IMC_TICKET_TYPE)
            {
                TICKET_ID = new byte[1];
                MINUTE_CNT = new byte[1];
                PWR_ON_CNT = new byte[1];
                TICKET_VER = new byte[1];
                TICKET_ID[0] = IMC_TICKET_TYPE;
            }

            public byte[] Serialize()
            {
                int j = 0;
                byte[] ret = new byte[Marshal.SizeOf(typeof(IMC_SL_TICK))];

                byte[][] TempByteArray = {
                                              TICKET_ID,
                                              MINUTE_CNT,
                                              PWR_ON_CNT,
                                              TICKET_VER
                                          };

                foreach (byte[] tba in TempByteArray)
                {
                    tba.CopyTo(ret, j);
                    j += tba.Length;
                }

                return ret;
            }
        }

        /// <summary>
        /// Same layout and behaviour as IMC_SL_TICK: a 4-byte record whose first byte is the
        /// constructor's ticket type and whose other three bytes are zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4)]
        public struct IMC_SYS_TICK
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] TICKET_ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] MINUTE_CNT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] PWR_ON_CNT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            byte[] TICKET_VER;

            public IMC_SYS_TICK(byte IMC_TICKET_TYPE)
            {
                TICKET_ID = new byte[1];
                MINUTE_CNT = new byte[1];
                PWR_ON_CNT = new byte[1];
                TICKET_VER = new byte[1];
                TICKET_ID[0] = IMC_TICKET_TYPE;
            }

            public byte[] Serialize()
            {
                int j = 0;
                byte[] ret = new byte[Marshal.SizeOf(typeof(IMC_SYS_TICK))];

                byte[][] TempByteArray = {
                                              TICKET_ID,
                                              MINUTE_CNT,
                                              PWR_ON_CNT,
                                              TICKET_VER
                                          };

                foreach (byte[] tba in TempByteArray)
                {
                    tba.CopyTo(ret, j);
                    j += tba.Length;
                }

                return ret;
            }
        }

        /// <summary>
        /// Holds the identifiers and hashes parsed from the hardware-details reply: two 16-byte IDs
        /// and three 20-byte hashes, 92 bytes in all. Only Populate writes them.
        /// </summary>
        public class MEDFIELD_HW_INFO
        {
            private byte[] HWID_BB;
            private byte[] HWID_FC;
            private byte[] HASH_GPUK;
            private byte[] HASH_MPUK;
            private byte[] HASH_SPUK;

            public MEDFIELD_HW_INFO()
            {
                HWID_BB = new byte[16];
                HWID_FC = new byte[16];
                HASH_GPUK = new byte[20];
                HASH_MPUK = new byte[20];
                HASH_SPUK = new byte[20];
            }
            /// <summary>
            /// Gathers the text of every {...} group in reading order, joins the groups with commas
            /// and splits them into decimal values, which fill the five fields 16, 16, 20, 20 and
            /// 20 at a time. Example: "{1,2}{255}" becomes "1,2,255" and yields bytes 01 02 FF. The
            /// reply needs at least 92 values, each from 0 to 255. Fewer values, non-numbers,
            /// larger values or a reply with no braces throw instead of returning false.
            /// </summary>
            public bool Populate(string s)
            {
                StringBuilder sb = new StringBuilder();
                int start = -1;
                int end = -1;
				string[] ss;
                // collect the contents of every {...} group as one comma separated list
                while (true)
                {
                    start = s.IndexOf("{", start + 1);
                    if (0 > start)
                    {
                        break;
                    }
                    // The closing brace is searched from the opening one, so each group ends at
                    // the first "}" after its "{" and nesting is not recognised.
                    end = s.IndexOf("}", start);
                    sb.Append(s.Substring(start + 1, end - start - 1));
                    sb.Append(",");
                }
                // remove the last comma
                sb.Replace(",", string.Empty, sb.ToString().LastIndexOf(","), 1);
                // StringSplitOptions.None keeps empty entries, so an empty "{}" group yields an
                // empty value that int.Parse rejects.
                ss = sb.ToString().Split(new string[] { "," }, StringSplitOptions.None);

                int offset = 0;
                for (int i = 0; HWID_BB.Length > i; ++i)
                {
                    // int.Parse reads decimal, ToString("X") writes hex, and Convert.ToByte reads
                    // it back in base 16, so the byte equals the decimal value: "171" gives "AB"
                    // gives 0xAB.
                    HWID_BB[i] = Convert.ToByte(int.Parse(ss[i + offset]).ToString("X"), 16);
                }
                offset += HWID_BB.Length;

                for (int i = 0; HWID_FC.Length > i; ++i)
                {
                    HWID_FC[i] = Convert.ToByte(int.Parse(ss[i + offset]).ToString("X"), 16);
                }
                offset += HWID_FC.Length;

                for (int i = 0; HASH_GPUK.Length > i; ++i)
                {
                    HASH_GPUK[i] = Convert.ToByte(int.Parse(ss[i + offset]).ToString("X"), 16);
                }
                offset += HASH_GPUK.Length;

                for (int i = 0; HASH_MPUK.Length > i; ++i)
                {
                    HASH_MPUK[i] = Convert.ToByte(int.Parse(ss[i + offset]).ToString("X"), 16);
                }
                offset += HASH_MPUK.Length;

                for (int i = 0; HASH_SPUK.Length > i; ++i)
                {
                    HASH_SPUK[i] = Convert.ToByte(int.Parse(ss[i + offset]).ToString("X"), 16);
                }

                return true;
            }
            /// <summary>
            /// Returns the internal array itself, not a copy, so a caller that modifies it changes
            /// this object; an unknown enum value gives an empty array.
            /// </summary>
            public byte[] GetFieldBytes(HW_INFO_FIELD eFiledName)
            {
                switch (eFiledName)
                {
                    case HW_INFO_FIELD.HWID_BB: return HWID_BB;
                    case HW_INFO_FIELD.HWID_FC: return HWID_FC;
                    case HW_INFO_FIELD.HASH_GPUK: return HASH_GPUK;
                    case HW_INFO_FIELD.HASH_MPUK: return HASH_MPUK;
                    case HW_INFO_FIELD.HASH_SPUK: return HASH_SPUK;
                    default: return new byte[] { }; // shouldnt happen
                }
            }

            /// <summary>
            /// Same lookup as GetFieldBytes, but as uppercase hex without separators:
            /// BitConverter.ToString gives "01-AB-FF", and removing the dashes gives "01ABFF".
            /// </summary>
            public string GetFieldHexString(HW_INFO_FIELD eFiledName)
            {
                string sReturn = string.Empty;
                switch (eFiledName)
                {
                    case HW_INFO_FIELD.HWID_BB: sReturn = BitConverter.ToString(HWID_BB); break;
                    case HW_INFO_FIELD.HWID_FC: sReturn = BitConverter.ToString(HWID_FC); break;
                    case HW_INFO_FIELD.HASH_GPUK: sReturn = BitConverter.ToString(HASH_GPUK); break;
                    case HW_INFO_FIELD.HASH_MPUK: sReturn = BitConverter.ToString(HASH_MPUK); break;
                    case HW_INFO_FIELD.HASH_SPUK: sReturn = BitConverter.ToString(HASH_SPUK); break;
                    default: sReturn = string.Empty; break;
                }

                if (string.IsNullOrEmpty(sReturn))
                {
                    return sReturn;
                }

                sReturn = sReturn.Replace("-", "");
                return sReturn;
            }
            public enum HW_INFO_FIELD { HWID_BB, HWID_FC, HASH_GPUK, HASH_MPUK, HASH_SPUK };
        }

        /// <summary>
        /// Concatenates the serialized blocks, puts a DBS_HEADER in front, and sends the result to
        /// the PKI service. On success it stores the reply in responsefromphone as uppercase hex
        /// without separators and returns GenericNoError. On failure it returns
        /// PkiDataRequestToPkiServerFailed and leaves responsefromphone unchanged. Calls that share
        /// _pkilock run one at a time.
        /// </summary>
        public int CollectDataBlock(INTEL_GENERIC_DATABLOCK[] imc_datablock, string serialnumber, ref string responsefromphone, string rsdLogId)
        {
            lock (_pkilock)
            {
                #region BINARY DATA

                byte[] IMC_COMBINATION_BIN = new byte[0]; // Combination of the multiple blocks, 1 block per segment.
                int RunningTotal = 0;

                // Run all data blocks for IMC and concatenate
                foreach (INTEL_GENERIC_DATABLOCK imc_datablocks in imc_datablock)
                {
                    // Reads the block's stored big-endian total length; reversing gives host order
                    // on a little-endian machine, as in 00 00 00 B4 to B4 00 00 00, which reads as
                    // 180.
                    byte[] ArrayIn = new byte[imc_datablocks.Length.Length];

                    imc_datablocks.Length.CopyTo(ArrayIn, 0);

                    Array.Reverse(ArrayIn);

                    int length = BitConverter.ToInt32(ArrayIn, 0);

                    // The combined buffer grows by each block's length, and the block is copied at
                    // RunningTotal: blocks of 180 and 100 bytes occupy offsets 0-179 and 180-279.
                    Array.Resize(ref IMC_COMBINATION_BIN, IMC_COMBINATION_BIN.Length + length);
                    // http://msdn.microsoft.com/en-us/library/xk975hz3.aspx
                    Array.Copy(imc_datablocks.Serialize(), 0, IMC_COMBINATION_BIN, RunningTotal, length);

                    RunningTotal += length;
                }

                // Combine our multiple blocks
                DBS_HEADER dbsHeader = new DBS_HEADER(imc_datablock.Length, serialnumber, IMC_COMBINATION_BIN.Length);

                // Combine the Header and the first segment
                byte[] returnarray = new byte[Marshal.SizeOf(typeof(DBS_HEADER)) + IMC_COMBINATION_BIN.Length];

                // The header goes at offset 0 and the blocks follow its 128 bytes; in the example
                // above the request is 128 + 280 = 408 bytes, the value written into TOTAL_LENGTH.
                dbsHeader.Serialize().CopyTo(returnarray, 0);
                IMC_COMBINATION_BIN.CopyTo(returnarray, Marshal.SizeOf(typeof(DBS_HEADER)));
                #endregion BINARY DATA
                PkiServiceProxy pkiService = PkiServiceProxy.CreatePkiServiceProxy();
                byte[] DbsResponseFromPhone = null;
                int sizeOfDbsResponse = 0;
                string descriptionOfDbsResponse = string.Empty;
                int statusCode = 0;
                string statusMessage = string.Empty;
                bool failOnPkiValidation = false;
                string pkiLogID = string.Empty;

                bool success = pkiService.RetrieveDbsResponseFor("LATAMBSMIA001", true, serialnumber, serialnumber, "0x01", "0x00", returnarray, rsdLogId,
                    out failOnPkiValidation, out descriptionOfDbsResponse, out DbsResponseFromPhone, out sizeOfDbsResponse, out pkiLogID, out statusCode, out statusMessage);
                if (!success)
                {
                    return (int)CfcNexTestErrorCodes.PkiDataRequestToPkiServerFailed;
                }
                else
                {
                    // BitConverter.ToString yields text like "0A-1B"; dropping the dashes gives
                    // plain hex, the form ProgramDatablock reads two characters at a time.
                    responsefromphone = BitConverter.ToString(DbsResponseFromPhone);
                    responsefromphone = responsefromphone.Replace("-", "");
                    return success ? (int)CfcNexTestErrorCodes.GenericNoError : (int)CfcNexTestErrorCodes.PkiDataRequestToPkiServerFailed;
                }
            }
        }

        /// <summary>
        /// Writes a hex-encoded block to the device buffer in chunks of up to 192 bytes, then
        /// issues flash_io with blockid, the buffer name and the byte count. It returns 0 when
        /// every chunk and the flash command succeed, the transport code when an Execute fails,
        /// InvalidResponseData when a reply lacks the expected tokens, or a code from the catch
        /// blocks.
        /// </summary>
        public int ProgramDatablock(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, string blockid, string datablock)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            StringBuilder dataToSend=new StringBuilder();
            int rc = (int)CfcNexTestErrorCodes.UnknownError;
            // Number of bytes encoded in the hex string, two characters per byte; an odd final
            // character is ignored.
            int mod = datablock.Length / 2;
            IAT IAT = new IAT();

            int OffsetFromStart;
            int OffsetToEnd;
            int packetsize = 192;

            try
            {

                int[] datatosend = new int[mod];
                for (int i = 0; i < mod; i++)
                {
                    // Each byte is kept as an int and later sent as decimal text, so "FF" becomes
                    // 255.
                    datatosend[i] = Convert.ToInt32(datablock.Substring(i * 2, 2), 16);
                }

                int AlreadySend = 0;
                OffsetFromStart = 0;
				// Inclusive end index of the first chunk: the last byte when the block is shorter
				// than one packet, otherwise 191. An empty block gives -1, builds an empty chunk
				// and throws when the trailing comma is removed, so it ends in the general catch.
				OffsetToEnd=((mod) < packetsize ? (mod) - 1 : packetsize - 1);
                do
                {
                    // Clears the builder for each chunk so that values from the previous chunk are
                    // not sent again.
                    dataToSend.Length=0;
                    for (int i = OffsetFromStart; i < OffsetToEnd + 1; i++)
                    {
                        dataToSend.Append(datatosend[i].ToString(""));
                        dataToSend.Append(",");
                    }
					// remove the last comma
                    dataToSend.Replace(",", string.Empty, dataToSend.ToString().LastIndexOf(","), 1);
                    // The command reads at@sec:<buffer>[ start,end]={v,...} with inclusive indices
                    // and decimal values; the doubled braces produce literal braces. For a
                    // 400-byte block the first chunk is [ 0,191].
                    IAT.Data = string.Format("at@sec:{0}[ {1},{2}]={{{3}}}", _MedfieldBufferName, OffsetFromStart.ToString(), OffsetToEnd.ToString(), dataToSend);
                    IAT.Build();
                    Logger.LogMessage(LogGroup, MethodName, string.Format("Sending {0}", IAT.Data),
                        TraceEventType.Information, AddTimeToLogMessage);
                        rc = IAT.Execute(portNumber,
                            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                            WriteTimeOutInMilliseconds,
                            ReadTimeOutInMilliseconds);

                    // A nonzero rc skips the reply check and ends the loop through its condition,
                    // and the flash command below is then not sent.
                    if (0 == rc)
                    {
                        string AtResponse = IAT.GetTestCommandDataStringAscii();
                        if (String.IsNullOrEmpty(AtResponse) || 0 > AtResponse.LastIndexOf("OK"))
                        {
                            Logger.LogMessage(LogGroup, MethodName,
                                string.Format("Data transfer to the phone failed. Response from phone: {0}", AtResponse),
                                TraceEventType.Information, AddTimeToLogMessage);
                            return (int)CfcNexTestErrorCodes.InvalidResponseData;
                        }
                    }
                    // Advances past the chunk just sent. For 400 bytes the chunks are 0-191,
                    // 192-383, then 384-399, where AlreadySend + 192 is no longer below 400 and
                    // the end index is clamped to mod - 1.
                    AlreadySend += OffsetToEnd - OffsetFromStart + 1;
                    OffsetFromStart = AlreadySend;
					
					OffsetToEnd = AlreadySend + packetsize < mod ? OffsetToEnd + packetsize : mod - 1;
                }
                while ((0 == rc) && (AlreadySend < mod));

				if ( 0 == rc )
				{
					// Runs only after all chunks have succeeded. It asks the device to flash mod
					// bytes from the buffer into blockid, and success requires both "OK" and
					// "result_cause = 0" in the reply.
					IAT.Data = string.Format("at@sec:flash_io(32,{0},{1},{2})", blockid, _MedfieldBufferName, mod);
					IAT.Build();
					Logger.LogMessage(LogGroup, MethodName, string.Format("Sending {0}", IAT.Data), TraceEventType.Information, AddTimeToLogMessage);
					rc = IAT.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
					if (0 == rc)
					{
						string AtResponse = IAT.GetTestCommandDataStringAscii();
						if (String.IsNullOrEmpty(AtResponse) || 0 > AtResponse.LastIndexOf("OK") || 0 > AtResponse.LastIndexOf("result_cause = 0"))
						{
							Logger.LogMessage(LogGroup, MethodName,
                                string.Format("{0} command failed. Response from phone: {1}", IAT.Data, AtResponse.Replace(Environment.NewLine, string.Empty)),
                                TraceEventType.Information, AddTimeToLogMessage);
                            return (int)CfcNexTestErrorCodes.InvalidResponseData;
						}
					}
				}
            }
            catch (testcommandsharp.TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // A transport exception here maps to a fixed numeric code instead of a named error
                // code.
                rc = -7739944;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }

        /// <summary>
        /// Returns the full pathname to the local file. Reads the file name and repository location stored
        /// in DownloadSet and copies the file locally.
        /// </summary>
        /// <param name="columnvalue"></param>
        /// <param name="localfilepathname"></param>
        /// <returns></returns>
        protected int GetLocalFilePath(string columnvalue, ref string localfilepathname)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;

            const string ParametricColumnHeader = "FILE_NAME";
            const string CategoryColumnName = "CATEGORY";
            string CategoryColumnValue = string.Empty;
            string FileName = string.Empty;

            ParametricDataStruct returnparamdata=new ParametricDataStruct();

            // Two lookups in the download set, both keyed by CATEGORY = columnvalue: FILE_NAME
            // gives the file name and FILE_PATH gives the repository folder. A failure code from
            // either lookup is returned unchanged, and no copy is attempted.
            int rc = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CategoryColumnName, columnvalue, ParametricColumnHeader,
                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE,
                                        ref returnparamdata, out FileName);
            if (rc != (int)CfcNexTestErrorCodes.GenericNoError) // always check for an error that may have been returned on a function call
            {
                return rc;
            }

            const string REPOSITORY_LOCATION = "FILE_PATH";
            rc = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CategoryColumnName, columnvalue, REPOSITORY_LOCATION, //"FILE_PATH"
                                            CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                            CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnQCOM_MBN_FILE,
                                            ref returnparamdata, out CategoryColumnValue);
            if (rc != (int)CfcNexTestErrorCodes.GenericNoError) // always check for an error that may have been returned on a function call
            {
                return rc;
            }

            string filepath = FileName;
            // An empty FILE_PATH leaves the bare file name; otherwise the two are joined with a
            // backslash, so "fw" and "a.bin" give "fw\a.bin".
            if (!string.IsNullOrEmpty(CategoryColumnValue))
            {
                filepath = CategoryColumnValue + "\\" + FileName;
            }

			string _filepath = string.Empty;
			string errMsg = string.Empty;
			// CopyFileFrom returns the local path through _filepath and reports progress through
			// DisplyMessageFromCopyFileHelper. A failed copy or a missing local file returns a
			// fixed numeric code and sets localfilepathname to empty.
			if ( !CopyFileHelper.CopyFileFrom(filepath, Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out _filepath, out errMsg) || !File.Exists(_filepath) )
			{
				rc = -7739827;
				string message = string.Format("Flash file {0} does not exist", _filepath);
				Logger.LogMessage(LogGroup, MethodName, message, TraceEventType.Error, AddTimeToLogMessage);
              	returnparamdata.ErrorMessage = message;
				localfilepathname = "";
				return rc;
			}
			// On success rc still holds GenericNoError from the second lookup.
			localfilepathname = _filepath;
            return rc;
        }
		/// <summary>
		/// Forwards copy-progress text to UpdateTestProgress, tagged with _MyPort; does nothing
		/// when no receiver is attached.
		/// </summary>
		protected void DisplyMessageFromCopyFileHelper( string message )
        {
			if (UpdateTestProgress != null) // only send if there is a receiver
            {
                UpdateTestProgress(_MyPort, message);
            }
		}
    }
}
