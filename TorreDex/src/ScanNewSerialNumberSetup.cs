/*
 * Prompts for the incoming serial number and stores it as serialNumber. It then prompts for the
 * new outgoing number and stores it as transferSerialNumber. Each input gets a check digit if the
 * calculator changes it, and either prompt left blank cancels with an exception. The step returns
 * ErrorStop when both numbers end up equal.
 */
using System;
using System.Collections.Generic;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// This setup is used in repair when a new main board is programmed
    /// It is scanned into IMoto.Cache so it can be made associated to the old main board.
    /// </summary>

    public class ScanNewSerialNumberSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        private const String UNKNOWN = "UNKNOWN";

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            String msg = Moto.Locale.Xlate("Please scan or type the incoming serial number");
            String caption = "Enter Incoming Serial Number for Device ";
            String serialNumber = Moto.User.Input(msg, caption);
            Data.Add(new KeyValuePair<string, string>("InputSerialNumber", serialNumber));

            // Unlike the missing-serial scan, the input is not trimmed before the check digit is
            // applied; trimming is only used for this blank test.
            if (serialNumber.Trim() == String.Empty)
            {
                throw new OperationCanceledException("User canceled process");
            }

            // Add in check digit
            string snWithCheckDigit = Moto.Convert.CalculateCheckDigit(serialNumber);
            if (snWithCheckDigit != serialNumber)
            {
                Moto.Log.Info(TAG, "Added check digit to scanned SN " + serialNumber);
                serialNumber = snWithCheckDigit;
            }
            Data.Add(new KeyValuePair<string, string>("ScannedSerialNumber", serialNumber));

            Moto.Log.Info(TAG, "Transferred serial number: " + serialNumber);
            cache.Store<string>("serialNumber", serialNumber);

            msg = Moto.Locale.Xlate("Please scan or type the new outgoing device serial number");
            caption = "Enter New Outgoing Serial Number for Device ";
            string newSerialNumber = Moto.User.Input(msg, caption);
            Data.Add(new KeyValuePair<string, string>("InputSerialNumber", newSerialNumber));

            if (newSerialNumber.Trim() == String.Empty)
            {
                throw new OperationCanceledException("User canceled process");
            }

            // Add in check digit
            snWithCheckDigit = Moto.Convert.CalculateCheckDigit(newSerialNumber);
            if (snWithCheckDigit != newSerialNumber)
            {
                Moto.Log.Info(TAG, "Added check digit to scanned SN " + newSerialNumber);
                newSerialNumber = snWithCheckDigit;
            }
            // Stored before the equality check, so both numbers are in the cache even when the
            // step stops.
            cache.Store<String>("transferSerialNumber", newSerialNumber);
            Data.Add(new KeyValuePair<string, string>("NewSerialNumber", newSerialNumber));

            // The comparison is made after check digits, so two inputs that differ only by a
            // missing check digit still count as equal.
            if (newSerialNumber == serialNumber)
            {
                Moto.Log.Error(TAG, String.Format("Incoming serial number {0} is equal to new device serial number", serialNumber));
                return StepResult.ErrorStop;
            }

            return StepResult.Success;
        }
    }
}
