using System;
using CfcNexTest;
using CfcNexTest.Tests;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;
using IMoto;

namespace TorreDex
{
    /// <summary>
    /// Used to read device attributes
    /// Typically this setup is used in repair to get new device info OOD
    /// </summary>

    public class ReReadDeviceSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Re-reads the device data through the device manager and always reports success.
        /// </summary>
        public override StepResult RunTest(IDevice device, ICache cache)
        {
            deviceManager.ReadDeviceData(device, device.Model);
            return StepResult.Success;

        }
    }
}
