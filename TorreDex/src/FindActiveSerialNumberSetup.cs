/*
 * Resolves a device's serial numbers to their active warranty records. Any device serial field
 * reading UNKNOWN aborts the step first. The serial number is then looked up, following swap
 * references past scrapped records, and any dual and tri numbers in the active record are resolved
 * the same way. A scanned number, if present, must resolve to one of the three. The resolved
 * numbers, date code and status code are stored in the cache, and warranty entries are added to
 * Data. Failures surface as exceptions rather than as a failing step result.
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
    /// Retrieves active SNs from UPD and sets up serial number and dual serial number
    /// </summary>

    public class FindActiveSerialNumberSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Marker value compared with the four device serial fields.
        /// </summary>
        private const String UNKNOWN = "UNKNOWN";

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            // Any of the four fields holding the marker throws rather than returning a step
            // result.
            foreach (DeviceDataType t in new List<DeviceDataType>(new DeviceDataType[] { DeviceDataType.SERIAL_NUMBER_ESN, DeviceDataType.SERIAL_NUMBER_2, DeviceDataType.SERIAL_NUMBER_IDEN, DeviceDataType.SERIAL_NUMBER_MEID }))
            {
                if (device.Data.ContainsKey(t) && device.Data[t] == UNKNOWN)
                {
                    throw new NotSupportedException("Unknown device serial number is not supported");
                }
            }
            
            // Falls back to the device's own serial number when the cache has none. An empty
            // scanned number turns off the match check in the parser.
            String serialNumber = cache.Read<string>("serialNumber", device.SerialNumber);
            String scannedSerialNumber = cache.Read<string>("scannedSerialNumber", String.Empty);

            // Failures inside throw NotSupportedException or rethrow lookup errors, so this method
            // only ever returns Success.
            SortedDictionary<string, string> warrantyResults = ParseWarrantyResults(serialNumber, scannedSerialNumber);

            serialNumber = warrantyResults["serialNumber"];
            String dualModeSerialNumber = warrantyResults["dualSerialNumber"];
            String triModeSerialNumber = warrantyResults["triSerialNumber"];
            String dateCode = warrantyResults["dateCode"];
            String statusCode = warrantyResults["statusCode"];

            cache.Store<string>("serialNumber", serialNumber);
            cache.Store<string>("dualSerialNumber", dualModeSerialNumber);
            cache.Store<string>("triSerialNumber", triModeSerialNumber);
            cache.Store<string>("dateCode", dateCode);
            cache.Store<string>("statusCode", statusCode);
            return StepResult.Success;
        }

        /// <summary>
        /// Logic evaluates the UPD results to determine a specific device record.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns>A dictionary with keys for "serialNumber", "dualSerialNumber", "triSerialNumber", "dateCode", and "statusCode".</returns>
        protected SortedDictionary<string, string> ParseWarrantyResults(string serialNumber, string scannedSerialNumber)
        {
            // Kept only for the mismatch message, because serialNumber is replaced by the resolved
            // active number.
            string originalSerialNumber = serialNumber;

            // The record may belong to a different number. For example, a scrapped number A whose
            // swap reference B is active resolves to B.
            SortedDictionary<string, string> activeRecord = FindActiveRecord(serialNumber);
            
            if (!activeRecord.ContainsKey("input_serial_no"))
            {
                throw new NotSupportedException("Could not find a valid UPD record for " + serialNumber);
            }

            // The active serial number is in the input_serial_no field
            serialNumber = activeRecord["input_serial_no"];

            // The manufacture date is in the upd_date_processed field
            // UPD date processed format = "1/4/2010 8:26:35 AM"
            string dateCode = String.Empty;
            if (activeRecord.ContainsKey("upd_date_processed"))
            {
                string updDateProcessed = activeRecord["upd_date_processed"].Trim();
                try
                {
                    // Parsing uses the current culture. A missing field or unparsable text leaves
                    // dateCode empty and does not fail the step.
                    dateCode = DateTime.Parse(updDateProcessed).ToString("MM-dd-yyyy");
                }
                catch (Exception ex)
                {
                    Moto.Log.Error(TAG, "Invalid UPD date processed format " + updDateProcessed);
                    Moto.Log.Verbose(TAG, ex.ToString());
                }
            }

            string dualModeSerialNumber = string.Empty;
            if (activeRecord.ContainsKey("dual_mode_serial_no") && activeRecord["dual_mode_serial_no"] != null
                    && activeRecord["dual_mode_serial_no"].Trim() != string.Empty)
            {
                dualModeSerialNumber = activeRecord["dual_mode_serial_no"].Trim();

                // The dual number is resolved through its own swap chain. If it ends at the same
                // active number as the primary, it is dropped, so it is kept only when distinct.
                SortedDictionary<string, string> dualRecord = FindActiveRecord(dualModeSerialNumber);
                dualModeSerialNumber = dualRecord["input_serial_no"];

                if (dualModeSerialNumber == serialNumber)
                {
                    dualModeSerialNumber = string.Empty;
                }
                else
                {
                    Data.Add(new KeyValuePair<string, string>("WarrantyDualModeSerialNumber", dualModeSerialNumber));

                    Moto.Log.Debug(TAG, "Found dual-mode serial number " + dualModeSerialNumber);
                }
            }

            string triModeSerialNumber = string.Empty;
            if (activeRecord.ContainsKey("tri_mode_serial_no") && activeRecord["tri_mode_serial_no"] != null
                && activeRecord["tri_mode_serial_no"].Trim() != string.Empty)
            {
                triModeSerialNumber = activeRecord["tri_mode_serial_no"].Trim();

                SortedDictionary<string, string> triRecord = FindActiveRecord(triModeSerialNumber);
                triModeSerialNumber = triRecord["input_serial_no"];

                // The tri number is dropped when it resolves to either the primary or the dual
                // number.
                if (triModeSerialNumber == serialNumber || triModeSerialNumber == dualModeSerialNumber)
                {
                    triModeSerialNumber = string.Empty;
                }
                else
                {
                    Moto.Log.Debug(TAG, "Found tri-mode serial number " + triModeSerialNumber);
                }
            }

            if (scannedSerialNumber != string.Empty)
            {
                // Reassigning activeRecord means the returned status code comes from the scanned
                // number's record when there is a scan, and from the primary record otherwise.
                activeRecord = FindActiveRecord(scannedSerialNumber);
                if (!activeRecord.ContainsKey("input_serial_no"))
                {
                    throw new NotSupportedException("Could not find a valid UPD record for scanned serial number");
                }

                string scannedRecordSn = activeRecord["input_serial_no"];
                Moto.Log.Info(TAG, "Found UPD record " + scannedRecordSn);

                // The scan passes if it resolves to any of the three numbers; for example,
                // scanning the dual number is accepted.
                if (scannedRecordSn != serialNumber && scannedRecordSn != dualModeSerialNumber && scannedRecordSn != triModeSerialNumber)
                {
                    ErrorDescription("Scanned SN does not match programmed SN record in UPD");
                    throw new NotSupportedException(String.Format("Scanned serial number {0} does not match programmed serial number {1} record in UPD", scannedSerialNumber, originalSerialNumber));
                }
            }

            Data.Add(new KeyValuePair<string, string>("WarrantySerialNumber", serialNumber));

            // status_code is always present here, because the record lookup throws for records
            // without one.
            return new SortedDictionary<string, string>()
            {
                { "serialNumber", serialNumber },
                { "dualSerialNumber", dualModeSerialNumber },
                { "triSerialNumber", triModeSerialNumber },
                { "dateCode", dateCode },
                { "statusCode", activeRecord["status_code"] }
            };
        }

        /// <summary>
        /// Follows the swap references of scrapped serial numbers until an active record is found.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        private SortedDictionary<string, string> FindActiveRecord(string serialNumber)
        {
            // Loops until an accepted status is seen; every other path throws. The returned record
            // therefore always carries input_serial_no.
            bool found = false;

            SortedDictionary<string, string> foundRecord = new SortedDictionary<string, string>();

            do
            {
                Moto.Log.Debug(TAG, "Looking up warranty info for " + serialNumber);

                SortedDictionary<string, string> result = new SortedDictionary<string, string>();

                try
                {
                    result = CyvaTec.WarrantyRequest(serialNumber);
                }
                catch (Exception ex)
                {
                    // The lookup error is recorded as the step's error description and rethrown
                    // with throw, which keeps the original stack.
                    ErrorDescription(String.Format("Error getting warranty info ({0})", ex.GetType().Name), ex.Message);
                    throw;
                }
               
                // A missing, null or blank status code ends the search with an exception.
                if(!result.ContainsKey("status_code") || result["status_code"] == null || result["status_code"].Trim() == string.Empty)
                {
                    throw new NotSupportedException("No warranty entry found");
                }

                string warrantyStatusCode = result["status_code"];

                Moto.Log.Debug(TAG, "Found warranty status code " + warrantyStatusCode);
                
                // ACT, VOI and BTL are accepted. The record is tagged with the number actually
                // looked up, which may be a swap target rather than the caller's input.
                if (warrantyStatusCode == "ACT" || warrantyStatusCode == "VOI" || warrantyStatusCode == "BTL")
                {
                    found = true;
                    foundRecord = result;
                    result["input_serial_no"] = serialNumber;
                    Moto.Log.Debug(TAG, "Found valid warranty info for " + serialNumber);
                }
                else
                {
                    // scrapped
                    Moto.Log.Assert(TAG, warrantyStatusCode == "SCR", "Status code not recognized, treating as SCR");

                    // Any other status is treated as scrapped; the assert only logs when it is not
                    // SCR. A missing swap_reference_number key makes the indexer throw
                    // KeyNotFoundException.
                    string swapSN = result["swap_reference_number"];

                    // A blank reference, or one equal to the current number, ends the chain with
                    // an exception. Otherwise the trimmed reference is looked up on the next pass.
                    if (swapSN == null || swapSN.Trim() == string.Empty || swapSN == serialNumber)
                    {
                        ErrorDescription("Serial number is scrapped");
                        throw new NotSupportedException("No swap serial number for scrapped SN");
                    }
                    
                    Moto.Log.Info(TAG, "Serial number is scrapped, looking up swapped " + swapSN);
                    serialNumber = swapSN.Trim();
                }

            } while (!found);

            return foundRecord;

        }
    }
}
