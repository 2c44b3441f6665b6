/*
 * Sets the factory flag by running the set-flag test once on the device's port, with a new test
 * command and default parametric data. Status 0 gives Success; any other status gives ErrorStop
 * and is logged.
 */
using System;
using IMoto;
using CfcNexTest.Tests;
using CfcNexTest.DataAccess;

namespace TorreDex
{
    public class SetFactoryFlagsSetup : SetupTest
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
            SetPCBAFlagP2K test = new SetPCBAFlagP2K();
            // Assigned on the SetProductAttributes type before Execute, the same value the
            // clear-flag setup uses.
            SetProductAttributes.FactorySeemLocationInHex = "2726000100000080";
            int status = test.Execute("SetFactoryFlagsSetup", device.PortNumber, testCommand, ref data);
            if (status != 0)
            {
                retResult = StepResult.ErrorStop;
                Moto.Log.Info(TAG, "Fail to set factory flag - status: " + status);
            }
            else
            {
                Moto.Log.Info(TAG, "Factory flag set successfully");
                retResult =  StepResult.Success;
            }

            return retResult;
        }
    }
}
