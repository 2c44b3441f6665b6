/*
 * Collects the values to encode: the serial number (from the cache, or else the device), the dual
 * serial number if it is non-blank, then any non-blank MAC, Bluetooth and SSF values from device
 * data, in that order. Each value becomes one barcode image, and the images are joined and shown
 * to the user with the port and serial number in the caption. A blank serial number stops with
 * ErrorStop before anything is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// Used to generate and display bar code in a DMV dialog
    /// </summary>

    public class DisplayBarcodeSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            String serial = cache.Read<string>("serialNumber", device.SerialNumber);
            if (serial.Trim() == String.Empty)
            {
                ErrorDescription("No serial number to display");
                return StepResult.ErrorStop;
            }
            
            String dualSerialNumber = cache.Read<string>("dualSerialNumber", String.Empty);
            // The array order sets the order of the extra barcodes after the serial numbers.
            DeviceDataType[] specialTypes = { DeviceDataType.DISPLAY_BARCODE_MAC_ADDRESS, DeviceDataType.DISPLAY_BARCODE_BLUETOOTH_ADDRESS, DeviceDataType.DISPLAY_BARCODE_SSF_VALUE };
            List<string> serialnums = new List<string>();
            serialnums.Add(serial);

            if (dualSerialNumber.Trim() != String.Empty)
            {
                serialnums.Add(dualSerialNumber);
            }
            
            foreach (DeviceDataType item in specialTypes)
            {
                if (device.Data.ContainsKey(item))
                {
                    string value = device.Data[item];
                    // Null or whitespace-only values are skipped, so they produce no empty
                    // barcode.
                    if (value != null && value.Trim() != String.Empty)
                    {
                        serialnums.Add(value);
                    }
                }
            }

            List<Image> barcodes = new List<Image>();
            foreach (string sn in serialnums)
            {
                Image barcode = Moto.Graphics.Barcode(sn);
                barcodes.Add(barcode);
            }

            // The joined image always starts with the serial number's barcode, because the serial
            // is added to the list first.
            Image barcodeImage = Moto.Graphics.JoinImages(barcodes);

            String message = "Device {0} Serial Number {1}";
            Moto.User.ShowImage(String.Format(message, device.PortNumber, serial), barcodeImage);

            return StepResult.Success;
        }
    }
}
