/*
 * Kinds of RF and current measurement, numbered 0 to 19 in declared order. None is 0, so an unset
 * value means no measurement.
 */
namespace testapplication
{
    public enum MeasurementType
    {
        None,
        TxStatus,
        RxStatus,
        TxPower,
        RxPower,
        TxEVM,
        ACLR,
        RxFrequencyError,
        TxFrequencyError,
        AbsoluteTxOnCurrent,
        AbsoluteTxOffCurrent,
        RelativeTxOnCurrent,
        ModuleDrainCurrent,
        ModuleOffCurrent,
        RxSensitivity,
        RxBER,
        RxBLER,
        RxPER,
        RxThroughput,
        TxIqOriginOffset,
    }
}
