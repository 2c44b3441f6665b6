/*
 * Defines Common Modem API requests sent through subsystem dispatch. The base class sets the CMAPI
 * subsystem, keeps the base header and reports SubsystemCommandCode as its OpCode. SetRxChain adds
 * a two-byte payload that selects a technology and receive chains.
 */
namespace QualcommCommands
{
    using global::IMoto;
    using Pritatro.DraleBex.Conversions;
    using Pritatro.NexTestEquipment;
    using Pritatro.NexTestEquipment.TestSet;
    using testcommandsharp;

    public class CommonModemApiCommand : SubsystemDispatchCommand
    {
        public enum TechnologySystemMode : byte
        {
            CDMA,
            HDR,
            GSM,
            WCDMA,
            LTE,
            TD_SCDMA
        }

        public CommonModemApiCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommCommonModemApi;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_CMAPI;
        }

        protected override void AddHeader()
        {
            base.AddHeader();
        }

        [TestCommandInput]
        public override string OpCode
        {
            // SetRxChain's code 0x0001 gives "0001".
            get { return this.SubsystemCommandCode.ToString("X4"); }
            protected set { }
        }
    }

    public class SetRxChain : CommonModemApiCommand
    {
        /// <summary>
        /// Values 0 to 3, sent as one byte. Chain0AndChain1 (3) is the constructor default.
        /// </summary>
        public enum ChainType
        {
           NoChain = 0,
           Chain0,
           Chain1,
           Chain0AndChain1
        }

        [TestCommandInput]
        public CommonModemApiCommand.TechnologySystemMode Technology { get; set; }

        [TestCommandInput]
        public ChainType Chain { get; set; }

        public SetRxChain()
        {
            SubsystemCommandCode = 0x0001;
            Chain = ChainType.Chain0AndChain1;
        }

        /// <summary>
        /// Technology first, then Chain, one byte each. An unset Technology goes out as CDMA (0).
        /// </summary>
        public override int Build()
        {
            this.SendDataBytes.Add((byte)Technology);
            this.SendDataBytes.Add((byte)Chain);
            return 0;
        }
    }
}
