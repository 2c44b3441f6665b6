/*
 * Takes the cached transfer serial number and splits it with the inherited ParseWarrantyResults
 * into primary, secondary and tertiary numbers. It writes those numbers back under the transfer
 * keys for later steps. When a dual serial number is cached but parsing produced no secondary
 * number, the operator must enter one, and a check digit is appended if it is missing.
 */
using System;
using System.Collections.Generic;

using IMoto;
using Moto;


namespace TorreDex
{
	public class FindActiveNewSerialNumberSetup : FindActiveSerialNumberSetup
	{
		private const string UNKNOWN = "UNKNOWN";

		private string TAG
		{
			get { return GetType().FullName; }
		}

		public override StepResult RunTest(IDevice device, ICache cache)
		{
			// A missing key and a blank value both lead to the exception below.
			string serialNumber = cache.Read("transferSerialNumber", string.Empty);

			if (serialNumber.Trim() == String.Empty)
			{
				throw new NotSupportedException("No transfer serial number found");
			}

			// The reads that follow expect the result to hold the serialNumber, dualSerialNumber,
			// triSerialNumber and dateCode keys.
			var parsedWarrantyResults = ParseWarrantyResults(serialNumber, string.Empty);

			serialNumber = parsedWarrantyResults["serialNumber"];
			string secondarySerialNumber = parsedWarrantyResults["dualSerialNumber"];
			string tertiarySerialNumber = parsedWarrantyResults["triSerialNumber"];
			string dateCode = parsedWarrantyResults["dateCode"];

			// Find dual serial number from Rework Data
			if (cache.Read("dualSerialNumber", string.Empty).Trim() != string.Empty)
			{
				// The prompt appears only when the cached dual serial number says a secondary
				// exists and the parsed result has none.
				if (secondarySerialNumber.Trim() == String.Empty)
                {
					string message = Moto.Locale.Xlate("Please scan or type the new outgoing secondary device serial number");
					string title = "Enter New Outgoing Secondary Serial Number for Device ";
					secondarySerialNumber = User.Input(message, title);
					// This is recorded before the cancel check, so a cancelled entry still leaves
					// an empty InputSerialNumber in Data.
					Data.Add(new KeyValuePair<string, string>("InputSerialNumber", secondarySerialNumber));
					if (secondarySerialNumber.Trim() == String.Empty)
					{
						throw new OperationCanceledException("User canceled process");
					}
					// Store check digit
					string secondarySerialNumberWithCheckDigit = Moto.Convert.CalculateCheckDigit(secondarySerialNumber);
					if (secondarySerialNumberWithCheckDigit != secondarySerialNumber)
                    {
						Log.Info(TAG, "Added check digit to scanned SN " + secondarySerialNumber);
						secondarySerialNumber = secondarySerialNumberWithCheckDigit;
					}
				}
			}
			// The parsed primary value replaces the raw transfer serial number read at the top.
			cache.Store("transferSerialNumber", serialNumber);
			cache.Store("transferDualMode", secondarySerialNumber);
			cache.Store("transferTriMode", tertiarySerialNumber);
			return StepResult.Passed;
		}
	}
}
