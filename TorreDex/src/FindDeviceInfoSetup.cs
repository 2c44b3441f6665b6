/*
 * Looks up warranty data for one device with a single query and no swap following. A dual serial
 * number is taken from device data: the first of SERIAL_NUMBER_2, ESN, IDEN and MEID that differs
 * from the primary. If none differs, the dual comes from the warranty result. The query type comes
 * from the serial number, or is TRACK_ID when a track ID was scanned; in that case serialNumber in
 * the cache is replaced by the serial number the warranty service returns. The step returns
 * ErrorStop when no status code comes back.
 */
using System;
using System.Collections.Generic;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// Used in conjunction with the External Server
    /// It assumes the Device Serial Number had been scanned into the
    /// IMoto.cache and will place the resulting warranty information back into the cache.
    /// Retrieves device associated information with the scanned IMEI or MEID number.    
    /// </summary>

    public class FindDeviceInfoSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Default for the two warranty fields, and also treated as "not found" in the checks
        /// below.
        /// </summary>
        private const String UNKNOWN = "UNKNOWN";

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            String serialNumber = cache.Read<string>("serialNumber", device.SerialNumber);
            String dualSerialNumber = String.Empty;
            // The four fields are tried in that fixed order, comparing trimmed, lowercased text.
            // For example, a primary "abc1" and a SERIAL_NUMBER_2 of "ABC1 " count as equal, so
            // ESN is tried next.
            if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_2) &&
                device.Data[DeviceDataType.SERIAL_NUMBER_2].ToLowerInvariant().Trim() != serialNumber.ToLowerInvariant().Trim())
            {
                dualSerialNumber = device.Data[DeviceDataType.SERIAL_NUMBER_2];
            }
            else if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_ESN) &&
                device.Data[DeviceDataType.SERIAL_NUMBER_ESN].ToLowerInvariant().Trim() != serialNumber.ToLowerInvariant().Trim())
            {
                dualSerialNumber = device.Data[DeviceDataType.SERIAL_NUMBER_ESN];
            }
            else if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_IDEN) &&
                device.Data[DeviceDataType.SERIAL_NUMBER_IDEN].ToLowerInvariant().Trim() != serialNumber.ToLowerInvariant().Trim())
            {
                dualSerialNumber = device.Data[DeviceDataType.SERIAL_NUMBER_IDEN];
            }
            else if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_MEID) &&
                device.Data[DeviceDataType.SERIAL_NUMBER_MEID].ToLowerInvariant().Trim() != serialNumber.ToLowerInvariant().Trim())
            {
                dualSerialNumber = device.Data[DeviceDataType.SERIAL_NUMBER_MEID];
            }
            
            if (dualSerialNumber != String.Empty)
            {
                cache.Store<string>("dualSerialNumber", dualSerialNumber);
            }

            string type = Moto.Convert.ToSerialNumberType(serialNumber).ToString().ToUpperInvariant();
            if (cache.Contains("scannedTrackId"))
            {
                // scannedTrackId is stored by the missing-serial scan step for 10-character input.
                // serialNumber is cleared until the lookup supplies a real one, while the query
                // still uses the local value.
                type = "TRACK_ID";
                cache.Store<string>("serialNumber", String.Empty);
            }

            SortedDictionary<string, string> result = new SortedDictionary<string, string>();

            Moto.Log.Debug(TAG, "Looking up warranty info for " + serialNumber);

            try
            {
                result = CyvaTec.WarrantyRequest(serialNumber, type);
            }
            catch (Exception ex)
            {
                ErrorDescription(String.Format("Error getting warranty info ({0})", ex.GetType().Name), ex.Message);
                throw;
            }

            string warrantyStatusCode = UNKNOWN;
            string warrantySerialNumber = UNKNOWN;

            // TryGetValue sets the out value to null when the key is missing, replacing the
            // UNKNOWN default. The null checks below cover that case, and Data can receive null
            // values.
            result.TryGetValue("status_code", out warrantyStatusCode);
            result.TryGetValue("source_serial_no", out warrantySerialNumber);

            Data.Add(new KeyValuePair<string, string>("WarrantyCode", warrantyStatusCode));
            Data.Add(new KeyValuePair<string, string>("WarrantySerialNumber", warrantySerialNumber));

            // Warranty data only supplies the dual number when the device did not supply one.
            if (dualSerialNumber == String.Empty)
            {
                String warrantyDualSerialNumber = String.Empty;
                result.TryGetValue("dual_mode_serial_no", out warrantyDualSerialNumber);
                if (warrantyDualSerialNumber != null && warrantyDualSerialNumber.Trim() != String.Empty)
                {
                    dualSerialNumber = warrantyDualSerialNumber;
                    Data.Add(new KeyValuePair<string, string>("WarrantyDualModeSerialNumber", dualSerialNumber));
                }
            }

            if (dualSerialNumber != String.Empty)
            {
                cache.Store<string>("dualSerialNumber", dualSerialNumber);
            }

            if (cache.Contains("scannedTrackId"))
            {
                // If either the status or the source serial number is missing or UNKNOWN,
                // serialNumber is stored as empty rather than as a partial result.
                if (warrantyStatusCode == null || warrantyStatusCode.Trim() == String.Empty || warrantyStatusCode == UNKNOWN ||
                    warrantySerialNumber == null || warrantySerialNumber.Trim() == String.Empty || warrantySerialNumber == UNKNOWN)
                {
                    warrantySerialNumber = String.Empty;
                }
                Moto.Log.Debug(TAG, "Setting serial number to " + warrantySerialNumber);
                cache.Store<string>("serialNumber", warrantySerialNumber);
            }

            // Checked after the cache updates, so the dual serial number and the track-ID serial
            // number are stored even when the step stops.
            if (warrantyStatusCode == null || warrantyStatusCode.Trim() == String.Empty || warrantyStatusCode == UNKNOWN)
            {
                ErrorDescription("Warranty data NOT found in UPD");
                return StepResult.ErrorStop;
            }

            return StepResult.Success;
        }
    }
}
