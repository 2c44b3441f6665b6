/*
 * Names twenty-six bench fault categories, implicitly numbered 0 to 25 in declaration order, so
 * No_Trouble_Found is the default zero value.
 */
namespace testapplication
{   
    public enum TestBenchIssue
    {
        No_Trouble_Found,
        Unknown,
        RF_Probe,
        RF_Cable,
        Test_Set,
        Battery_Power_Supply,
        Accessory_Power_Supply,
        Bench_Power_Supply,
        RF_Relay,
        Wiring,
        Fixture,
        /// <summary>
        /// The leading underscore is needed because a C# identifier cannot begin with a digit.
        /// </summary>
        _10MHz_Reference_Signal,
        RF_Calibration,
        Audio_Calibration,
        Operator_Error,
        Computer,
        Network,
        Switch_Control_Unit,
        RF_Interference,
        Audio_Interference,
        Camera,
        Microphone,
        Speaker,
        Test_Software,
        Real_Unit_Failures,
        Auxiliary_Power_Supply
        
    }
}
