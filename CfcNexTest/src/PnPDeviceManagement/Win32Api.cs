using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Windows declarations used by the PnP classes: kernel32 file and device I/O, SetupAPI and
    /// CfgMgr32 device enumeration, user32 device notifications, the USB hub IOCTL structures and
    /// the NexTest external UI posts. The native calls exist only on Windows; callers on other
    /// platforms must not reach them.
    /// </summary>
    internal static class Win32Api
    {
        #region constants

        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        public const int INVALID_HANDLE_VALUE = -1;

        public const int DIGCF_PRESENT = 0x00000002;
        public const int DIGCF_DEVICEINTERFACE = 0x00000010;

        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;

        public const int USB_DEVICE_DESCRIPTOR_TYPE = 0x01;
        public const int USB_CONFIGURATION_DESCRIPTOR_TYPE = 0x02;
        public const int USB_STRING_DESCRIPTOR_TYPE = 0x03;
        public const int USB_INTERFACE_DESCRIPTOR_TYPE = 0x04;
        public const int USB_ENDPOINT_DESCRIPTOR_TYPE = 0x05;

        public const uint IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION = 0x220410;
        public const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 0x220448;

        public const int CR_SUCCESS = 0;

        /// <summary>
        /// Device interface classes watched for arrival and removal: USB device, network adapter,
        /// COM port, modem, disk and portable device.
        /// </summary>
        public static readonly Guid[] GUID_DEVINTERFACES = new Guid[]
        {
            new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"),
            new Guid("AD498944-762F-11D0-8DCB-00C04FC3358C"),
            new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73"),
            new Guid("2C7089AA-2E0E-11D1-B114-00C04FC2AAE4"),
            new Guid("53F56307-B6BF-11D0-94F2-00A0C91EFB8B"),
            new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33"),
        };

        #endregion constants

        #region enums

        public enum DBT_DEVICE : int
        {
            ARRIVAL = DBT_DEVICEARRIVAL,
            REMOVECOMPLETE = DBT_DEVICEREMOVECOMPLETE
        }

        public enum USB_DESCRIPTOR_TYPE : int
        {
            USB_DEVICE_DESCRIPTOR_TYPE = 0x01,
            USB_CONFIGURATION_DESCRIPTOR_TYPE = 0x02,
            USB_STRING_DESCRIPTOR_TYPE = 0x03,
            USB_INTERFACE_DESCRIPTOR_TYPE = 0x04,
            USB_ENDPOINT_DESCRIPTOR_TYPE = 0x05
        }

        public enum USB_SPEED : byte
        {
            UsbLowSpeed = 0,
            UsbFullSpeed = 1,
            UsbHighSpeed = 2,
            UsbSuperSpeed = 3
        }

        public enum usb_transactions_enum : byte
        {
            CONTROL_TRANSACTION = 0,
            ISOCHRONOUS_TRANSACTION = 1,
            BULK_OR_INTR_TRANSACTION = 2
        }

        /// <summary>
        /// Transport error codes, valued as the PnPErrorCode they stand for so CheckPnPError maps them.
        /// </summary>
        public enum ErrorCode : int
        {
            USB_PORT_ERROR_SEND = (int)PnPErrorCode.UnknownSendDataError,
            USB_PORT_ERROR_RECEIVE = (int)PnPErrorCode.UnknownReadDataError,
            NO_DIAG_SERIAL_INTERFACE_TO_READ_FROM = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom,
            TIMEOUT_NO_DATA_READ = (int)PnPErrorCode.NoDataRead,
            TIMEOUT_STOP_FLAG_NOT_FOUND = (int)PnPErrorCode.StopFlagNotFoundInResponseData,
            TIMEOUT_TOTAL_EXPECTED_BYTES_NOT_MET = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead,
            TIMEOUT_UNKNOWN_CONDITION = (int)PnPErrorCode.UnknownReadDataError
        }

        #endregion enums

        #region structures

        [StructLayout(LayoutKind.Sequential)]
        public struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVICE_INTERFACE_DATA
        {
            public int cbSize;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_SETUP_PACKET
        {
            public byte bmRequest;
            public byte bRequest;
            public short wValue;
            public short wIndex;
            public short wLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_DESCRIPTOR_REQUEST
        {
            public int ConnectionIndex;
            public USB_SETUP_PACKET SetupPacket;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct USB_STRING_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string bString;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_COMMON_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_CONFIGURATION_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort wTotalLength;
            public byte bNumInterfaces;
            public byte bConfigurationValue;
            public byte iConfiguration;
            public byte bmAttributes;
            public byte MaxPower;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bInterfaceNumber;
            public byte bAlternateSetting;
            public byte bNumEndpoints;
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
            public byte iInterface;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_ENDPOINT_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bEndPointAddress;
            public byte bmAttributes;
            public ushort wMaxPacketSize;
            public byte bInterval;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_DEVICE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort bcdUSB;
            public byte bDeviceClass;
            public byte bDeviceSubClass;
            public byte bDeviceProtocol;
            public byte bMaxPacketSize0;
            public ushort idVendor;
            public ushort idProduct;
            public ushort bcdDevice;
            public byte iManufacturer;
            public byte iProduct;
            public byte iSerialNumber;
            public byte bNumConfigurations;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_NODE_CONNECTION_INFORMATION_EX
        {
            public int ConnectionIndex;
            public USB_DEVICE_DESCRIPTOR DeviceDescriptor;
            public byte CurrentConfigurationValue;
            public USB_SPEED Speed;
            public byte DeviceIsHub;
            public short DeviceAddress;
            public int NumberOfOpenPipes;
            public int ConnectionStatus;
        }

        /// <summary>
        /// Filter handed to RegisterDeviceNotification; dbcc_name is the first character of the
        /// (unused) name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE2
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_HEADER
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }

        /// <summary>
        /// Vendor driver write request: transfer type byte and 4-byte length, the data follows
        /// (PnPDeviceUsbTransport copies the payload at offset 5).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WRITE_ASYNC_DATA
        {
            public byte bTransferType;
            public uint dwLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct READ_ASYNC_DATA_IN
        {
            public sbyte bTransferType;
            public uint dwLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct READ_ASYNC_DATA_OUT
        {
            public sbyte bTransferType;
            public uint dwLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CLASS_OR_VENDOR_REQUEST_OUT_STRUCT
        {
            public byte bmRequestType;
            public byte bRequest;
            public ushort wValue;
            public ushort wIndex;
            public ushort wLength;
        }

        #endregion structures

        #region kernel32

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes,
            FileMode dwCreationDisposition, FileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Last error of the previous call made through these declarations.
        /// </summary>
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIo(IntPtr hFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetOverlappedResult(IntPtr hFile, ref NativeOverlapped lpOverlapped, out uint lpNumberOfBytesTransferred, bool bWait);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FlushFileBuffers(SafeFileHandle hFile);

        #endregion kernel32

        #region setupapi / cfgmgr32 / user32

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, IntPtr Enumerator, IntPtr hwndParent, int Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid,
            int MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
            IntPtr DeviceInterfaceDetailData, int DeviceInterfaceDetailDataSize, ref int RequiredSize, IntPtr DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
        public static extern int CM_Get_Device_ID(uint dnDevInst, IntPtr Buffer, int BufferLen, int ulFlags);

        [DllImport("cfgmgr32.dll")]
        public static extern int CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, int ulFlags);

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
        public static extern int CM_Locate_DevNode(out uint pdnDevInst, string pDeviceID, int ulFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        #endregion setupapi / cfgmgr32 / user32

        #region NexTest external UI

        public static int ExternalUiPostMessageString(string externalUiName, int msg, int wParam, string lParam)
        {
            return Pritatro.DraleBex.Engine.EngineApi.ExternalUiPostMessageString(externalUiName, msg, wParam, lParam);
        }

        public static int ExternalUiPostMessageInt(string externalUiName, int msg, int wParam, int lParam)
        {
            return Pritatro.DraleBex.Engine.EngineApi.ExternalUiPostMessageInt(externalUiName, msg, wParam, lParam);
        }

        #endregion NexTest external UI
    }
}
