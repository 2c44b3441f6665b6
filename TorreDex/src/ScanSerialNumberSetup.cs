/*
 * Decides which serial number a device is programmed with and stores it in the cache as
 * serialNumber, with any unused scanned value stored as scannedSerialNumber. Board swap needs an
 * enable code tied to the logged-in user. DirectID use cases take the device's own serial as the
 * scanned value; all others ask the operator for one. The scanned value gets a check digit if it
 * lacks one. It then replaces the device serial for self-transfer, or when the device serial is
 * blank, and in those cases scannedSerialNumber is stored empty.
 */
using System;
using System.Collections.Generic;

using IMoto;
using Moto;


namespace TorreDex
{   
	public class ScanSerialNumberSetup : SetupTest
	{
		private string TAG
		{
			get { return GetType().FullName; }
		}

		public override StepResult RunTest(IDevice device, ICache cache)
        {
			const string UNKNOWN = "UNKNOWN";

			string cachedDeviceSerialNumber = device.SerialNumber;
			string scannedSerialNumber = string.Empty;

			UseCaseData useCaseData = cache.Read<UseCaseData>("useCaseData");
			if (useCaseData.UseCaseName == UseCase.BoardSwap)
			{
				string vpn = CyvaTec.Login.UserName;
				// Example: the user name "ab12" pads to "ab12XXXX", upper-cases to "AB12XXXX" and
				// gives "BSAB12XXXX"; a ten-character name keeps only its first eight characters.
				string expectCode = "BS" + vpn.Trim().PadRight(8, 'X').ToUpperInvariant().Substring(0, 8);
				string secretCode = cache.Read("EnableBoardSwap", UNKNOWN);
				// The cached code, or UNKNOWN when none is cached, must map through
				// SecretCodeCheck to exactly the expected code, otherwise the step throws.
				if (Moto.Security.SecretCodeCheck(secretCode) != expectCode)
				{
					throw new NotSupportedException("Board Swap is not enabled for this account");
				}
			}

			if ((useCaseData.UseCaseName == UseCase.RePackage_DirectID)
				|| (useCaseData.UseCaseName == UseCase.Program_DirectID))
			{
				// Save the serial number into scanned serial number 
				scannedSerialNumber = cachedDeviceSerialNumber;
				// Clearing the device serial sends these cases through the blank-serial branch
				// below. serialNumber then ends up as the device serial with its check digit, and
				// scannedSerialNumber ends up empty.
				cachedDeviceSerialNumber = String.Empty;
			}

			// This is reached with a blank value for every non-DirectID use case, and for DirectID
			// devices whose reported serial is blank.
			if (scannedSerialNumber.Trim() == string.Empty)
			{
				string message = Moto.Locale.Xlate("Please scan or type the original serial number of the device being programmed");
				string title = "Enter Serial Number for Device " + device.DeviceIndex.ToString();
				scannedSerialNumber = User.Input(message, title);
				Data.Add(new KeyValuePair<string, string>("InputSerialNumber", scannedSerialNumber));
			}

			// A blank entry from the prompt counts as a cancel.
			if (scannedSerialNumber.Trim() == string.Empty)
			{
				throw new OperationCanceledException("User canceled process");
			}

			string scannedSerialNumberWithCheckDigit = Moto.Convert.CalculateCheckDigit(scannedSerialNumber);
			if (scannedSerialNumberWithCheckDigit != scannedSerialNumber)
			{
				Log.Info(TAG, "Added check digit to scanned SN " + scannedSerialNumber);
				scannedSerialNumber = scannedSerialNumberWithCheckDigit;
			}

			Data.Add(new KeyValuePair<string, string>("ScannedSerialNumber", scannedSerialNumber));
			Log.Info(TAG, "Scanned serial number: " + scannedSerialNumber);

			// Control "Same_SN" Programming (Scan file only, no data change)
			if (useCaseData.UseCaseName == UseCase.Program_PCB_Self_Transfer)
            {
				// Self-transfer always takes the scanned value, even when the device already
				// reports a serial.
				Log.Info(TAG, "Same_SN programming uses scanned serial number: " + scannedSerialNumber);
				cachedDeviceSerialNumber = scannedSerialNumber;
				scannedSerialNumber = string.Empty;
			}
			else if (cachedDeviceSerialNumber == null || cachedDeviceSerialNumber.Trim() == String.Empty)
			{
				Log.Info(TAG, "PCB SN is blank,Using scanned serial number: " + scannedSerialNumber);
				cachedDeviceSerialNumber = scannedSerialNumber;
				scannedSerialNumber = string.Empty;
			}
			else
			{
				// serialNumber stays the device's own serial, and the scanned value is kept
				// separately as scannedSerialNumber.
				Log.Info(TAG, "Unit already has a serial number,Using PCB existing serial number: " + cachedDeviceSerialNumber);
				Log.Info(TAG, "Not using new serial number");
			}
			
			// Save original serialnumber we scanned into cache
			cache.Store("serialNumber", cachedDeviceSerialNumber);

			// Save the scanned SN as a parameter that can be sent to PCIT in the OrderInfoSetup
			cache.Store("scannedSerialNumber", scannedSerialNumber);		   
			
			return StepResult.Passed;
		}
	}
}
