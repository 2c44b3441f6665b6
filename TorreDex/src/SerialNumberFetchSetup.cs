using System;
using System.Collections.Generic;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// This setup step fetches appropriate configuration for OOBA repair.
    /// Use case scenario.
    /// OOBA Repair.
    /// The incoming unit has a new board installed to which the customer SN has been written.
    /// Customer wants to keep their SN.
    /// We fetch the old board and write it on top of the new board.
    /// IMoto.Cache objects.
    /// serialNumber
    /// dualSerialNumber
    /// showSerialLabel
    /// fetchedSerialNumber
    /// fetchedDualSerialNumber
    /// </summary>

    public class SerialNumberFetchSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Fetches the old-board serials for the cached serial and dual serial, falling back to the
        /// cached values only when the service reports them as not found.
        /// </summary>
        public override StepResult RunTest(IDevice device, ICache cache)
        {
            String serialNumber = cache.Read<string>("serialNumber", device.SerialNumber);
            String dualSerialNumber = cache.Read<string>("dualSerialNumber", String.Empty);

            //	'get data from PCBA fetch
            String PcbaSerialNumber = String.Empty;
            String PcbaDualSerialNumber = String.Empty;

            try
            {
                PcbaSerialNumber = CyvaTec.PcbaSerialFetch(serialNumber);
                Moto.Log.Debug(TAG, "Got fetched serial number from network " + PcbaSerialNumber);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("Old SerialNO Not Found"))
                {
                    PcbaSerialNumber = serialNumber;
                    Moto.Log.Debug(TAG, "No fetched serial number found. Using device SN, " + serialNumber);
                }
            }
            
            if (dualSerialNumber != String.Empty)
            {
                try
                {
                    PcbaDualSerialNumber = CyvaTec.PcbaSerialFetch(dualSerialNumber);
                    Moto.Log.Debug(TAG, "Got fetched dual serial number from network " + PcbaDualSerialNumber);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Old Dual SerialNO Not Found"))
                    {
                        PcbaDualSerialNumber = dualSerialNumber;
                        Moto.Log.Debug(TAG, "No fetched dual serial number found. Using UPD SN, " + dualSerialNumber);
                    }
                }
            }

            if (PcbaSerialNumber != String.Empty)
            {
                // Success needs a fetched main serial and, when a dual serial exists, a fetched
                // dual serial as well.
                if (dualSerialNumber == String.Empty || PcbaDualSerialNumber != String.Empty)
                {
                    cache.Store<String>("fetchedSerialNumber", PcbaSerialNumber);
                    cache.Store<String>("fetchedDualSerialNumber", PcbaDualSerialNumber);

                    Data.Add(new KeyValuePair<string, string>("FetchedSerialNumber", PcbaSerialNumber));
                    Data.Add(new KeyValuePair<string, string>("FetchedDualSerialNumber", PcbaDualSerialNumber));

                    return StepResult.Success;
                }
            }
            
            Moto.Log.Error(TAG, "Failed to get fetched serial number for " + serialNumber);
            return StepResult.ErrorStop;
        }
    }
}
