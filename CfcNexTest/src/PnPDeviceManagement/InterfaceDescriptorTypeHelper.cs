using System.Reflection;
using System.IO.Ports;
using System;
using System.Timers;

namespace PnPDeviceManagement
{
    public sealed class InterfaceDescriptorTypeHelper
    {
        public enum TextEncoding { ASCII, BigEndianUnicode, Unicode, UTF32, UTF7, UTF8 };

        // do not edit value start at 0 and then increase sequencially, always append to the end
        public enum INTERFACE_DESCRIPTOR_TYPE
        {
            UNKNOWN                 = -1,
            MODEM                   = 0,
            AT                      = 1,
            DIAGNOSTIC              = 2,
            NETWORK                 = 3,
            FLASH                   = 4,
            FLASH_AP                = 5,
            FLASH_BP                = 6,
            SECURE_FLASH_AP         = 7,
            SECURE_FLASH_BP         = 8,
            BOOT                    = 9,
            USB_HUB                 = 10,
            USB_MASS_STORAGE        = 11,
            PLAN                    = 12,
            ADB                     = 13,
            CSR                     = 14,
            QCOM_BLANK_FLASH        = 15,
            INTEL_BLANK_FLASH       = 16,
            USB_INTERFACE_DEVICE    = 17,
            WPD                     = 18,
            MTK_BOOTROM_PORT        = 19,
            MTK_DA_HS_PORT          = 20,
            MTK_AT_COMPORT          = 21,
            MTK_PRELOAD_PORT        = 22,
            MTK_META_PORT           = 23,
            MTK_MASS_STORAGE        = 24,
            CFC_EXTENDER_BOX        = 25,
            USB_SCU                 = 26,
            TI_BLANK_FLASH          = 27,
            QCOM_HID                = 28,
            PELRIVEX_FTM_INTERFACE       = 29,
            DISK_DRIVE              = 30,
            MTP                     = 31,
            QPST                    = 32,
            FTDI                    = 33,
            SERIAL                  = 34,
            DIAGNOSTIC_5G           = 35,
        }

        private static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        private static string LogGroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        public static INTERFACE_DESCRIPTOR_TYPE DetermineInterfaceDescriptorType(PnPDeviceInterface devInterface)
        {
            string strLoggingMethodName = MethodInfo.GetCurrentMethod().Name;
            string tempStr = string.Empty;

            if ((devInterface == null) || (devInterface.UsbConfiguration == null))
            {
                return INTERFACE_DESCRIPTOR_TYPE.UNKNOWN;
            }

            // see if the device is FTDI device, all we need to check is the service name
            string configDesc = devInterface.UsbConfiguration.Description?.ToLower();
            if (String.IsNullOrEmpty(configDesc))
            {
                configDesc = string.Empty;
            }

            string service = devInterface.UsbConfiguration.Service;
            if (String.IsNullOrEmpty(service))
            {
                service = string.Empty;
            }

            if (service.Equals("ftdibus", StringComparison.OrdinalIgnoreCase))
            {
                return INTERFACE_DESCRIPTOR_TYPE.FTDI;
            }

            // devinces for TI blank flash
            if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_0451") != -1) && (service.Equals("motdev", StringComparison.OrdinalIgnoreCase)) &&
                (devInterface.PnPDbccName.ToLower().IndexOf("{4e1e1e15-52d7-11d4-852d-00105aa6f80b}") != -1))
            {
                return INTERFACE_DESCRIPTOR_TYPE.TI_BLANK_FLASH;
            }

            // devinces for MTK device
            if (devInterface.PnPDbccName.ToLower().IndexOf("vid_0e8d") != -1)
            {
                // if the device is MTK, see if this is MTK bootrom port
                if ((service.Equals("usbser", StringComparison.OrdinalIgnoreCase)) || (service.Equals("wdm_usb", StringComparison.OrdinalIgnoreCase)))
                {
                    if (configDesc.IndexOf("mtk usb port", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_BOOTROM_PORT;
                    }

                    if(configDesc.IndexOf("Gadget CDC VCOM", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_AT_COMPORT;
                    }

                    if (configDesc.IndexOf("Preloader USB VCOM", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_PRELOAD_PORT;
                    }

                    if (configDesc.IndexOf("USB VCOM", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_META_PORT;
                    }
                }
            }

            if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_22b8") != -1))
            {
                // ss_usbcomx now using USB serial device driver, need to check use service name usbser
                // if the device is MTK, USB serial driver
                if ((service.Equals("usbser", StringComparison.OrdinalIgnoreCase)))
                {
                    if (configDesc.IndexOf("Gadget CDC VCOM", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_AT_COMPORT;
                    }

                    if (configDesc.IndexOf("Preloader USB VCOM", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_PRELOAD_PORT;
                    }

                    if (configDesc.IndexOf("PreLoader USB VCOM Port", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_PRELOAD_PORT;
                    }
                }
                // if the device is MTK, WDM Serial driver, need to check use service name wdm_usb
                if ((service.Equals("wdm_usb", StringComparison.OrdinalIgnoreCase)))
                {
                    if (configDesc.IndexOf("Preloader USB VCOM", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_PRELOAD_PORT;
                    }

                    if (configDesc.IndexOf("USB VCOM", StringComparison.OrdinalIgnoreCase) != -1 && devInterface.PnPDbccName.ToLower().IndexOf("&mi_02") != -1)
                    {
                        return INTERFACE_DESCRIPTOR_TYPE.MTK_META_PORT;
                    }
                }
            }

            // device inteface for Intel blank flash interface
            if (devInterface.PnPDbccName.ToLower().IndexOf("vid_8086") != -1)
            {
                if ((service.Equals("libusb0", StringComparison.OrdinalIgnoreCase) || (service.Equals("isocusb", StringComparison.OrdinalIgnoreCase))))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.INTEL_BLANK_FLASH;
                }
            }

            if (devInterface.PnPDbccName.ToLower().Contains("vid_0471") && (service.Equals("d12test", StringComparison.OrdinalIgnoreCase)))
            {
                return INTERFACE_DESCRIPTOR_TYPE.USB_SCU;
            }

            // device inteface for the device using the usb composite driver
            if ((service.Equals("usbccgp", StringComparison.OrdinalIgnoreCase)) ||
                (devInterface.PnPDbccName.ToLower().IndexOf("{a5dcbf10-6530-11d2-901f-00c04fb951ed}") != -1))
            {
                if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_05c6&pid_f006") != -1) && (service.Equals("hidusb", StringComparison.OrdinalIgnoreCase)))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.QCOM_HID;
                }

                if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_17ef&pid_7993") != -1) && (devInterface.InterfaceDescriptor.ToLower().Equals("mtp")))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.MTP;
                }

                if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_22b8&pid_64b4") != -1) && (devInterface.InterfaceDescriptor.ToLower().Equals("mass storage")))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.MTK_MASS_STORAGE;
                }

                if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_22b8") != -1) && (service.Equals("usbstor", StringComparison.OrdinalIgnoreCase)))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.USB_MASS_STORAGE;
                }

                if ((devInterface.PnPDbccName.ToLower().IndexOf("vid_2047&pid_0300") == -1) && (devInterface.PnPDbccName.ToLower().IndexOf("vid_2a19&pid_0c03") == -1))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.USB_INTERFACE_DEVICE;
                }
            }

            // configDesc contains Diagnostic, some devices send back USB Serial instead of Diagnostic
            if ((configDesc.IndexOf(" diagnostic", StringComparison.OrdinalIgnoreCase) != -1) || (configDesc.IndexOf(" diag port", StringComparison.OrdinalIgnoreCase) != -1))
            {
                if (devInterface.PnPDbccName.ToLower().IndexOf("pid_9008") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH;
                }
                else if (devInterface.PnPDbccName.ToLower().IndexOf("pid_90d9") != -1 && devInterface.PnPDbccName.ToLower().IndexOf("&mi_00") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
                }
                else if (devInterface.PnPDbccName.ToLower().IndexOf("pid_90d9") != -1 && devInterface.PnPDbccName.ToLower().IndexOf("&mi_01") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G;
                }
                else if (devInterface.PnPDbccName.ToLower().IndexOf("pid_90e5") != -1 && devInterface.PnPDbccName.ToLower().IndexOf("&mi_00") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
                }
                else if (devInterface.PnPDbccName.ToLower().IndexOf("pid_90e5") != -1 && devInterface.PnPDbccName.ToLower().IndexOf("&mi_01") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G;
                }
                else
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
                }
            }

            if ((configDesc.IndexOf("networking", StringComparison.OrdinalIgnoreCase) != -1) || 
                (service.Equals("motousbnet", StringComparison.OrdinalIgnoreCase)) || (service.Equals("mot3gdcnet", StringComparison.OrdinalIgnoreCase)) || (configDesc.IndexOf("plan network", StringComparison.OrdinalIgnoreCase) != -1 && service.Equals("motcdcecm", StringComparison.OrdinalIgnoreCase)))
            {
                return INTERFACE_DESCRIPTOR_TYPE.NETWORK;
            }
            if (configDesc.IndexOf("modem", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return INTERFACE_DESCRIPTOR_TYPE.MODEM;
            }

            if (configDesc.IndexOf(" at ", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return INTERFACE_DESCRIPTOR_TYPE.AT;
            }

            if (service.Equals("usbhub", StringComparison.OrdinalIgnoreCase))
            {
                return INTERFACE_DESCRIPTOR_TYPE.USB_HUB;
            }

            if (service.Equals("usbstor", StringComparison.OrdinalIgnoreCase))
            {
                return INTERFACE_DESCRIPTOR_TYPE.USB_MASS_STORAGE;
            }

            if ((service.Equals("motandroidusb", StringComparison.OrdinalIgnoreCase)) || 
                (service.Equals("WinUSB", StringComparison.OrdinalIgnoreCase)) ||
                (service.Equals("androidusb", StringComparison.OrdinalIgnoreCase)))
            {
                return INTERFACE_DESCRIPTOR_TYPE.ADB;
            }

            if ((service.Equals("csrbc", StringComparison.OrdinalIgnoreCase)) && (devInterface.PnPDbccName.ToLower().IndexOf("\\vid_22b8&pid_ffff\\") == -1))
            {
                return INTERFACE_DESCRIPTOR_TYPE.CSR;
            }

            if ((service.Equals("silabser", StringComparison.OrdinalIgnoreCase)) || (service.Equals("slabser", StringComparison.OrdinalIgnoreCase)))
            {
                return INTERFACE_DESCRIPTOR_TYPE.CFC_EXTENDER_BOX;
            }

            if (service.Equals("usbser", StringComparison.OrdinalIgnoreCase))
            {
                if (devInterface.PnPDbccName.ToLower().IndexOf("vid_2047&pid_0300") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.CFC_EXTENDER_BOX;
                }
                else if (devInterface.PnPDbccName.ToLower().IndexOf("vid_2a19&pid_0c03") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.SERIAL;
                }
            }

            // device inteface for Qualcom QDLoader device
            if (devInterface.PnPDbccName.ToLower().IndexOf("vid_05c6") != -1)
            {
                if ((service.Contains("cmnxusbser")) || (configDesc.IndexOf("qdloader", StringComparison.OrdinalIgnoreCase) != -1) || 
                    (devInterface.ProductDescriptor != null && devInterface.ProductDescriptor.ToUpper().Equals("QHSUSB_DLOAD") == true))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH;
                }
            }

            if (devInterface.PnPDbccName.ToLower().IndexOf("{86e0d1e0-8089-11d0-9ce4-08003e301f73}") != -1)
            {
                if (service.Equals("Ser2pl", StringComparison.OrdinalIgnoreCase))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.SERIAL;
                }

                if (devInterface.PnPDbccName.ToLower().IndexOf("vid_05c6&pid_9008") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH;
                }

                if (devInterface.PnPDbccName.ToLower().IndexOf("vid_05c6&pid_901d") != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
                }

                if (service.Equals("qcusbser", StringComparison.OrdinalIgnoreCase))
                {
                    return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
                }
            }

            // ss_usbcomx now using USB serial device driver, need to check use service name usbser
            // at this point it should be all Serial device driver
            if ((service.Equals("usbser", StringComparison.OrdinalIgnoreCase)) || service.Equals("Ser2pl", StringComparison.OrdinalIgnoreCase))
            {
                return INTERFACE_DESCRIPTOR_TYPE.SERIAL;
            }

            if (devInterface.PnPDbccName.ToLower().IndexOf("vid_0489") != -1)
            {
                if (configDesc.IndexOf("ftm", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return INTERFACE_DESCRIPTOR_TYPE.PELRIVEX_FTM_INTERFACE;
                }
            }

            if (service.Equals("WUDFRd", StringComparison.OrdinalIgnoreCase))
            {
                return INTERFACE_DESCRIPTOR_TYPE.WPD;
            }

            if (service.Equals("disk", StringComparison.OrdinalIgnoreCase))
            {
                return INTERFACE_DESCRIPTOR_TYPE.DISK_DRIVE;
            }

            // device inteface for QDLoader device
            if ((service.Equals("leusbser", StringComparison.OrdinalIgnoreCase)) || (service.Equals("qcusbser", StringComparison.OrdinalIgnoreCase)))
            {
                return INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC;
            }

            return INTERFACE_DESCRIPTOR_TYPE.UNKNOWN;
        }
    }
}
