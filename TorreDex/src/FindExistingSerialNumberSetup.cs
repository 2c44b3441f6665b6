/*
 * Collects up to two extra serial numbers from device data, checking ESN, IDEN, SERIAL_NUMBER_2
 * and MEID in that order. The first value that differs from the primary becomes the dual number.
 * Later values that differ from both the primary and the dual become the tri number, and a later
 * one overwrites an earlier one. All three are stored, with empty strings when absent.
 */
using System;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// Collects the serial number and the dual and tri serial numbers
    /// programmed in the device and places them into the IMoto.cache.
    /// </summary>

    public class FindExistingSerialNumberSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            String serialNumber = cache.Read<string>("serialNumber", device.SerialNumber);
            String dualSerialNumber = String.Empty;
            String triSerialNumber = String.Empty;
            if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_ESN))
            {
                String esn = device.Data[DeviceDataType.SERIAL_NUMBER_ESN];
                // Comparisons are exact and case-sensitive. ESN, checked first, can only become
                // the dual number.
                if (esn != serialNumber)
                {
                    dualSerialNumber = esn;
                }
            }
            // For example, with primary P, ESN E, IDEN P, SERIAL_NUMBER_2 E and MEID M, the result
            // is dual E and tri M; IDEN and SERIAL_NUMBER_2 are ignored.
            if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_IDEN))
            {
                String iden = device.Data[DeviceDataType.SERIAL_NUMBER_IDEN];
                if (iden != serialNumber)
                {
                    if (dualSerialNumber == String.Empty)
                    {
                        dualSerialNumber = iden;
                    }
                    else if (iden != dualSerialNumber)
                    {
                        triSerialNumber = iden;
                    }
                }
            }
            if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_2))
            {
                String dual = device.Data[DeviceDataType.SERIAL_NUMBER_2];
                if (dual != serialNumber)
                {
                    if (dualSerialNumber == String.Empty)
                    {
                        dualSerialNumber = dual;
                    }
                    else if (dual != dualSerialNumber)
                    {
                        triSerialNumber = dual;
                    }
                }
            }
            if (device.Data.ContainsKey(DeviceDataType.SERIAL_NUMBER_MEID))
            {
                String meid = device.Data[DeviceDataType.SERIAL_NUMBER_MEID];
                if (meid != serialNumber)
                {
                    if (dualSerialNumber == String.Empty)
                    {
                        dualSerialNumber = meid;
                    }
                    else if (meid != dualSerialNumber)
                    {
                        triSerialNumber = meid;
                    }
                }
            }
            // Stored even when unchanged, so a value left in the cache by an earlier step is
            // overwritten.
            cache.Store<string>("serialNumber", serialNumber);
            cache.Store<string>("dualSerialNumber", dualSerialNumber);
            cache.Store<string>("triSerialNumber", triSerialNumber);

            return StepResult.Success;
        }
    }
}
