/*
 * When the device already reports a serial number, stores it and returns Skip. Otherwise it asks
 * the user for one. Empty input cancels with an exception. Exactly 10 characters is treated as a
 * track ID and stored under scannedTrackId without a check digit. Any other input gets a check
 * digit when the calculator changes it. The final value goes into both serialNumber and
 * scannedSerialNumber.
 */
using System;
using System.Collections.Generic;
using IMoto;
using CfcNexTest;
using CfcNexTest.Tests;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;

namespace TorreDex
{
    /// <summary>
    /// Asks the user to scan or type the serial number or track ID when the device
    /// reports no serial number, and places it into the IMoto.cache.
    /// </summary>

    public class ScanMissingSerialNumberSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            string serialNumber = device.SerialNumber;
            string inputSerialNumber = string.Empty;

            // Need to scan serial number
            if (serialNumber.Trim() == string.Empty)
            {

                string msg = Moto.Locale.Xlate("Please scan or type the serial number or track ID of the device");
                string caption = "Enter Serial Number for Device " + device.DeviceIndex;
                inputSerialNumber = Moto.User.Input(msg, caption);
                Data.Add(new KeyValuePair<string, string>("InputSerialNumber", inputSerialNumber));
            }
            else
            {
                Moto.Log.Info(TAG, "Device serial number found, no scan needed");
                cache.Store<string>("serialNumber", serialNumber);
                // Skip still leaves serialNumber stored in the cache.
                return StepResult.Skip;
            }


            // Throw exception if user cancels operation
            if (inputSerialNumber.Trim() == string.Empty)
            {
                // Whitespace-only input counts as a cancel too.
                throw new OperationCanceledException("User canceled process");
            }

            serialNumber = inputSerialNumber.Trim();

            // The length is measured after trimming, so " 0123456789 " counts as 10 characters.
            if (serialNumber.Length == 10) // Track ID currently 10 characters
            {
                cache.Store<string>("scannedTrackId", serialNumber);
                Data.Add(new KeyValuePair<string, string>("ScannedTrackId", serialNumber));
                Moto.Log.Info(TAG, "Scanned Track ID: " + serialNumber);
            }
            else
            {
                // Add in check digit
                string snWithCheckDigit = Moto.Convert.CalculateCheckDigit(serialNumber);
                // The calculator's output replaces the input only when it differs; an input that
                // already ends in its check digit is kept as typed.
                if (snWithCheckDigit != serialNumber)
                {
                    Moto.Log.Info(TAG, "Added check digit to scanned SN " + serialNumber);
                    serialNumber = snWithCheckDigit;
                }
            }
            Data.Add(new KeyValuePair<string, string>("ScannedSerialNumber", serialNumber));

            Moto.Log.Info(TAG, "Scanned serial number: " + serialNumber);
            cache.Store<string>("serialNumber", serialNumber);
            cache.Store<string>("scannedSerialNumber", serialNumber);

            return StepResult.Success;
        }
    }
}
