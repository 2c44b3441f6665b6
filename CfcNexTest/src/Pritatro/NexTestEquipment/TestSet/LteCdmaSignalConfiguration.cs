namespace Pritatro.NexTestEquipment.TestSet
{
    /// <summary>
    /// Specifies the Cdma radio configuration (RC number) of a traffic channel.
    /// </summary>
    public enum CdmaRadioConfiguration
    {
        RC1 = 1,
        RC2 = 2,
    }

    /// <summary>
    /// Specifies the Lte uplink modulation.  The phone commands map each member to their own code.
    /// </summary>
    public enum LteModulation
    {
        QPSK = 0,
        _16QAM,
        _64QAM,
    }

    /// <summary>
    /// Specifies the Lte TDD special subframe configuration; the value is the configuration number.
    /// </summary>
    public enum LteTddSpecialSubframeConfiguration
    {
        Config0 = 0,
        Config1,
        Config2,
        Config3,
        Config4,
        Config5,
        Config6,
        Config7,
        Config8,
        Config9,
    }

    /// <summary>
    /// Specifies the Lte TDD uplink-downlink (subframe assignment) configuration; the value is the
    /// configuration number.
    /// </summary>
    public enum LteTddUplinkDownlinkConfiguration
    {
        Config0 = 0,
        Config1,
        Config2,
        Config3,
        Config4,
        Config5,
        Config6,
    }
}
