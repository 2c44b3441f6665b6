using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Base of the fastboot steps: the native fastboot library's entry points and the device filter
    /// the library asks which phone belongs to this step's port. Each call takes a window handle
    /// (DummyWindow) and the filter; 0 is success, any other value is the library's error code.
    /// </summary>
    public class Fastboot : BaseTest
    {
        private const string FastbootLibrary = "fastbootapi.dll";

        /// <summary>
        /// Result readings of the IMEI/MEID condition query: the phone holds the default value, or another one.
        /// </summary>
        protected const int DEFAULT_DATA = 4;
        protected const int FALLOUT_DATA = 5;
        protected const int Success = 0;

        /// <summary>
        /// The library's question for each phone it finds in fastboot mode: is this device (its
        /// serial number) the one on my port?
        /// </summary>
        public delegate bool IsMyDevice([MarshalAs(UnmanagedType.LPStr)] string deviceId);

        /// <summary>
        /// Kept in a field so the delegate stays alive while the native call may invoke it.
        /// </summary>
        protected IsMyDevice _myDevice;
        protected int _MyPortNumber;
        protected string defaultXMLfilename = "flashfile.xml";
        protected int platformType = SetProductAttributes.FastBootClass;

        /// <summary>
        /// True when the device id is the serial number of the phone on this step's port (its ADB
        /// interface, which a phone in fastboot mode also shows).
        /// </summary>
        public bool IsMyFastbootDevice(string deviceId)
        {
            PnPDeviceInterface deviceInterface = testcommandsharp.testcommandclass.MyManager == null || string.IsNullOrEmpty(deviceId) ? null :
                testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(_MyPortNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
            string name = deviceInterface == null ? null : deviceInterface.AdbConfiguration != null ? deviceInterface.AdbConfiguration.UsbSerialNumber : deviceInterface.PnPDbccName;
            return name != null && name.IndexOf(deviceId, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        [DllImport(FastbootLibrary)]
        public static extern int FlashXML(IntPtr xmlFile, uint multiFlashSize, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FlashSingleFile(IntPtr file, IntPtr partition, IntPtr md5, uint multiFlashSize, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int Boot(IntPtr file, IntPtr partition, IntPtr md5, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootGetVar(IntPtr name, StringBuilder value, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootOEM(IntPtr command, StringBuilder response, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootOEMWithAllResponse(IntPtr command, StringBuilder response, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootErasePartition(IntPtr partition, int fastbootClass, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int LoadXML(IntPtr xmlFile, int fastbootClass, IntPtr hwnd);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootReboot(int platformType, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootRebootNoWait(int platformType, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootRebootBootloader(int platformType, IntPtr hwnd, IsMyDevice device);

        [DllImport(FastbootLibrary)]
        public static extern int FastbootRebootBootloaderNoWait(int platformType, IntPtr hwnd, IsMyDevice device);
    }

    /// <summary>
    /// The hidden window whose handle the fastboot library takes; it carries the step, its port and
    /// its logger. Off Windows no window is made (the handle stays zero).
    /// </summary>
    public class DummyWindow : NativeWindow
    {
        public int PnPPortNumber;
        public BaseTest test;
        public LoggingLibrary.LoggingProxy Logger;
        public string LogGroup;
        public string LogMethodName;

        public override void CreateHandle(CreateParams cp)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) base.CreateHandle(cp);
        }

        public override void DestroyHandle()
        {
            if (Handle != IntPtr.Zero) base.DestroyHandle();
        }
    }
}
