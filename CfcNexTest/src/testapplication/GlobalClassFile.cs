/*
 * Shared enums covering coordination, open or close state, run mode, MTK database, power supplies,
 * equipment, breakpoints and method choices.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Win32;

namespace testapplication
{
    /// <summary>
    /// Uses the same numbers as ConnectionCoordinationType, so a cast between the two keeps its
    /// meaning.
    /// </summary>
    public enum EventCoordination
    {
        Asynchronous = 0,
        Synchronous = 1
    }

    public enum OpenCloseState
    {
        Open,
        Close
    }

    public enum RunningModeType
    {
        Editor,
        ProductionTesting,
        NexTestLite
    }

    public enum MtkDatabaseType
    {
        AP_DB,
        BP_DB
    }

    public enum PowerSupplyType
    {
        Battery,
        Accessory,
        Auxiliary,
        Auxiliary2
    }

    /// <summary>
    /// Numbers are explicit: power supplies are 0, 1, 9 and 10, test sets are 2 to 6, the PC is 7
    /// and the audio test set is 8.
    /// </summary>
    public enum EquipmentType
    {
        BatteryPowerSupply = 0,
        AccessoryPowerSupply = 1,
        TestSet1 = 2,
        TestSet2 = 3,
        TestSet3 = 4,
        TestSet4 = 5,
        TestSet5 = 6,
        PC = 7,
        AudioTestSet = 8,
        AuxiliaryPowerSupply = 9,
        Auxiliary2PowerSupply = 10
    }
 
    /// <summary>
    /// Off is 0 and every other member is a distinct power of two, so levels can be combined with
    /// OR. Critical through Transfer match the values of System.Diagnostics.TraceEventType, and
    /// TestSpecFailures takes 32768.
    /// </summary>
    public enum BreakpointType
    {
        Off = 0,
        Critical = 1,
        Error = 2,
        Warning = 4,
        Information = 8,
        Verbose = 16,
        Start = 256,
        Stop = 512,
        Suspend = 1024,
        Resume = 2048,
        Transfer = 4096,
        TestSpecFailures = 32768
    }

    public enum PritatroUsbDriverVerificationMethod
    {
        ModelFile,
        TecFileParameters
    }

    public enum AdbEnabledDisabledQueryMethod
    {
        TCMD,
        COMPUTER
    }

    public enum BluetoothFirmwareType
    {
            Normal,
            Test
    }
}
