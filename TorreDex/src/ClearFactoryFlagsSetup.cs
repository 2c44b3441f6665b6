/*
 * Clears the factory flag by running the clear-flag test once on the device's port, with a new
 * test command and default parametric data. Status 0 gives Success and any other status gives
 * ErrorStop.
 */
using System;
using IMoto;
using CfcNexTest.Tests;
using CfcNexTest.DataAccess;

namespace TorreDex
{
    /// <summary>
    /// Used for clearing P2K factory flag at factory setup
    /// </summary>

    public class ClearFactoryFlagsSetup : SetupTest
    {
        private String TAG
        {
            get { return GetType().FullName; }
        }

        public override StepResult RunTest(IDevice device, ICache cache)
        {
            StepResult retResult;

            testcommandsharp.testcommandclass testCommand = new testcommandsharp.testcommandclass();

            ParametricDataStruct data = default(ParametricDataStruct);
            ClearPCBAFlagP2K test = new ClearPCBAFlagP2K();
            // Assigned on the SetProductAttributes type before Execute, so it is in place when the
            // test runs. The set-flag setup assigns the same value.
            SetProductAttributes.FactorySeemLocationInHex = "2726000100000080";
            int status = test.Execute("ClearFactoryFlagsSetup", device.PortNumber, testCommand, ref data);
            if (status != 0)
            {
                retResult = StepResult.ErrorStop;
                Moto.Log.Info(TAG, "Fail to clear factory flag - status: " + status);
            }
            else
            {
                retResult = StepResult.Success;
                Moto.Log.Info(TAG, "Factory flag cleared successfully");
            }
            return retResult;
        }
    }

}
