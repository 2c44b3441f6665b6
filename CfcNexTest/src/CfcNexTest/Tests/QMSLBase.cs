using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using PnPDeviceManagement;
using QMSL_Interfacing;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Base of the QMSL steps: opens the QMSL library on the diag COM port of the step's phone and
    /// offers the library calls (handle based) and the NV helpers the steps share. A handle of 0
    /// means no connection.
    /// </summary>
    public class QMSL : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        protected string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// The step result of a QMSL step that passed.
        /// </summary>
        protected const int QMSLPass = 0;

        private const ushort NV_BD_ADDR_I = 447;
        private const ushort NV_UE_IMEI_I = 550;
        private const ushort NV_TRACKID_GSN_I = (ushort)Pritatro.CFCommon.CommandPacket.NVItems.NV_FACTORY_DATA_1_I;
        private const ushort NV_WLAN_MAC_ADDRESS_I = 4678;
        private const int TRACKID_SIZE = 30;
        private const int NV_DONE_S = 0;

        /// <summary>
        /// Connects the QMSL library to the diag port of the phone on the port; 0 when the phone
        /// shows no diag port or the library cannot open it.
        /// </summary>
        public uint ConnectDiagPort(int portNumber)
        {
            return Connect(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC);
        }

        /// <summary>
        /// Connects to the phone's emergency download (firehose) port; 0 when there is none.
        /// </summary>
        public uint ConnectFirehosePort(int portNumber)
        {
            return Connect(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH);
        }

        private uint Connect(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            PnPDeviceInterface deviceInterface = testcommandsharp.testcommandclass.MyManager == null ? null :
                testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, type);
            string portName = deviceInterface == null || deviceInterface.SerialConfiguration == null ? null : deviceInterface.SerialConfiguration.PortName;
            uint comPort;
            if (string.IsNullOrEmpty(portName) || !uint.TryParse(portName.ToUpperInvariant().Replace("COM", string.Empty), out comPort))
            {
                return Definitions.INVALID_OUT_PORT;
            }
            return (uint)QMSL_ILBridge._QLIB_ConnectServer(comPort).ToInt64();
        }

        public void DisconnectDiagPort(uint handle)
        {
            if (handle != Definitions.INVALID_OUT_PORT)
            {
                QMSL_ILBridge._QLIB_DisconnectServer(new IntPtr(handle));
            }
        }

        public static ushort QLIB_SendSync(uint handle, int requestSize, byte[] request, ref short responseSize, byte[] response, long timeout)
        {
            GCHandle requestBytes = GCHandle.Alloc(request, GCHandleType.Pinned);
            GCHandle responseBytes = GCHandle.Alloc(response, GCHandleType.Pinned);
            try
            {
                short size = (short)Math.Min(response.Length, short.MaxValue);
                byte result = QMSL_ILBridge._QLIB_SendSync(new IntPtr(handle), (short)requestSize, requestBytes.AddrOfPinnedObject(), ref size, responseBytes.AddrOfPinnedObject(), timeout);
                responseSize = size;
                return result;
            }
            finally
            {
                requestBytes.Free();
                responseBytes.Free();
            }
        }

        public static ushort QLIB_SendSync(uint handle, int requestSize, byte[] request, ref ushort responseSize, byte[] response, long timeout)
        {
            short size = (short)responseSize;
            ushort result = QLIB_SendSync(handle, requestSize, request, ref size, response, timeout);
            responseSize = (ushort)size;
            return result;
        }

        public static byte QLIB_DIAG_CONTROL_F(uint handle, int mode)
        {
            return QMSL_ILBridge._QLIB_DIAG_CONTROL_F(new IntPtr(handle), mode);
        }

        public static byte QLIB_ChangeFTM_BootMode(uint handle, byte bootMode, byte reset)
        {
            return QMSL_ILBridge._QLIB_ChangeFTM_BootMode(new IntPtr(handle), bootMode, reset);
        }

        public static int QLIB_IsPhoneConnected(uint handle)
        {
            return QMSL_ILBridge._QLIB_IsPhoneConnected(new IntPtr(handle));
        }

        public static int QLIB_IsFTM_Mode(uint handle, ref byte isFtmMode)
        {
            return QMSL_ILBridge._QLIB_IsFTM_Mode(new IntPtr(handle), ref isFtmMode);
        }

        public static ushort QLIB_EFS2_SyncWithWait(uint handle, ref byte status, uint timeout, ref byte syncStatus)
        {
            return QMSL_ILBridge._QLIB_EFS2_SyncWithWait(new IntPtr(handle), ref status, timeout, ref syncStatus);
        }

        public static ushort QLIB_EFS2_DIAG_MAKE_GOLDEN_COPY(uint handle, ref byte status, ref uint efs2Status)
        {
            return QMSL_ILBridge._QLIB_EFS2_DIAG_MAKE_GOLDEN_COPY(new IntPtr(handle), ref status, ref efs2Status);
        }

        public static byte QLIB_QPHONEMS_FireHosePower(uint handle, string mode)
        {
            return QMSL_ILBridge._QLIB_QPHONEMS_FireHosePower(new IntPtr(handle), mode);
        }

        public static void QLIB_DisconnectServer_FireHose(uint handle)
        {
            QMSL_ILBridge._QLIB_DisconnectServer(new IntPtr(handle));
        }

        public static byte QLIB_DIAG_NV_READ_EXT_F(uint handle, int item, byte[] data, ushort context, int size, ref ushort status)
        {
            return QMSL_ILBridge._QLIB_DIAG_NV_READ_EXT_F(new IntPtr(handle), (ushort)item, data, context, size, ref status);
        }

        public static byte QLIB_DIAG_NV_WRITE_EXT_F(uint handle, int item, byte[] data, ushort context, int size, ref ushort status)
        {
            return QMSL_ILBridge._QLIB_DIAG_NV_WRITE_EXT_F(new IntPtr(handle), (ushort)item, data, context, size, ref status);
        }

        /// <summary>
        /// Writes an NV item; 0 when the phone took it, else the NV status (or -1 without a reply).
        /// </summary>
        public int NVWrite(uint handle, int item, byte[] data, int size)
        {
            ushort status = 0;
            if (QLIB_DIAG_NV_WRITE_EXT_F(handle, item, data, 0, size, ref status) == 0)
            {
                return -1;
            }
            return status;
        }

        /// <summary>
        /// Reads an NV item into data; 0 when it was read, else the NV status (or -1 without a reply).
        /// </summary>
        public int NVRead(uint handle, uint item, byte[] data, int size)
        {
            ushort status = 0;
            if (QLIB_DIAG_NV_READ_EXT_F(handle, (int)item, data, 0, size, ref status) == 0)
            {
                return -1;
            }
            return status;
        }

        /// <summary>
        /// Writes the IMEI of a subscription (0 first SIM, 1 second) into NV_UE_IMEI_I: length 8,
        /// then the digits as BCD behind the identity type 0xA, low nibble first; a nibble past the
        /// last digit given (a 14-digit value) is the filler 0xF.
        /// </summary>
        public int WriteIMEI_DualSIM(uint handle, string imei, int subscription)
        {
            if (string.IsNullOrEmpty(imei) || imei.Length > 15)
            {
                return (int)Definitions.ReturnValue.FATALERROR;
            }
            Func<int, int> digit = n => n < imei.Length ? imei[n] - '0' : 0x0F;
            byte[] data = new byte[128];
            data[0] = 8;
            data[1] = (byte)((digit(0) << 4) | 0x0A);
            for (int i = 2; i <= 8; i++)
            {
                data[i] = (byte)((digit(2 * i - 2) << 4) | digit(2 * i - 3));
            }
            ushort status = 0;
            if (QLIB_DIAG_NV_WRITE_EXT_F(handle, NV_UE_IMEI_I, data, (ushort)subscription, data.Length, ref status) == 0)
            {
                return -1;
            }
            return status;
        }

        /// <summary>
        /// The track id: the first 30 characters of the track id / GSN item, without padding.
        /// </summary>
        public int ReadTrackId(uint handle, out string trackId)
        {
            byte[] data = new byte[128];
            int status = NVRead(handle, NV_TRACKID_GSN_I, data, data.Length);
            trackId = status == NV_DONE_S ? Encoding.Default.GetString(data, 0, TRACKID_SIZE).TrimEnd(' ', '\0') : string.Empty;
            return status;
        }

        /// <summary>
        /// The GSN: the 30 characters after the track id in the track id / GSN item.
        /// </summary>
        public void ReadGSN(uint handle, out string gsn)
        {
            byte[] data = new byte[128];
            gsn = NVRead(handle, NV_TRACKID_GSN_I, data, data.Length) == NV_DONE_S ? Encoding.Default.GetString(data, TRACKID_SIZE, TRACKID_SIZE).TrimEnd(' ', '\0') : string.Empty;
        }

        /// <summary>
        /// The WLAN MAC address as 12 hex digits; the item keeps it last byte first.
        /// </summary>
        public void ReadWLan(uint handle, out string macAddress)
        {
            macAddress = ReadAddress(handle, NV_WLAN_MAC_ADDRESS_I, true);
        }

        /// <summary>
        /// The Bluetooth address as 12 hex digits; reversed when the item keeps it last byte first.
        /// </summary>
        public void ReadBluetooth(uint handle, out string address, bool reversed)
        {
            address = ReadAddress(handle, NV_BD_ADDR_I, reversed);
        }

        private string ReadAddress(uint handle, ushort item, bool reversed)
        {
            byte[] data = new byte[128];
            if (NVRead(handle, item, data, data.Length) != NV_DONE_S)
            {
                return string.Empty;
            }
            byte[] address = new byte[6];
            Array.Copy(data, address, address.Length);
            if (reversed)
            {
                Array.Reverse(address);
            }
            return BitConverter.ToString(address).Replace("-", string.Empty);
        }

        /// <summary>
        /// The first length bytes of a hex string, last byte first (the order the address items keep).
        /// </summary>
        public byte[] ConvertStringToByteHex(string hex, int length)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length && 2 * i + 1 < hex.Length; i++)
            {
                bytes[length - 1 - i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Sets the boot mode the phone starts in (0 Android, 1 fast factory/MMI).
        /// </summary>
        public int SetFFBootMode(uint handle, byte bootMode, byte noBootStop)
        {
            return QLIB_ChangeFTM_BootMode(handle, bootMode, noBootStop) != 0 ? QMSLPass : (int)QMSLErrorCodes.SetFFBootModeFail;
        }
    }
}
