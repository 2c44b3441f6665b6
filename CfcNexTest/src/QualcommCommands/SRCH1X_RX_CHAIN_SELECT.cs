/*
 * Selects which receive chain the 1x searcher uses. The choice is sent as a single-byte payload
 * under subsystem command code 0xe2.
 */
using testcommandsharp;

namespace QualcommCommands
{
    public class SRCH1X_RX_CHAIN_SELECT : SubsystemDispatchCommand
    {
        public enum RxChainType : byte
        {
            /// <summary>
            /// Let RF driver selects the chain
            /// </summary>
            SRCHRDIV_OVERRIDE_CHAIN_NONE = 0,

            /// <summary>
            /// Use RX1
            /// </summary>
            SRCHRDIV_OVERRIDE_CHAIN_0,

            /// <summary>
            /// Use RX2
            /// </summary>
            SRCHRDIV_OVERRIDE_CHAIN_1,

            /// <summary>
            /// Use both chains in diversity mode
            /// </summary>
            SRCHRDIV_OVERRIDE_CHAIN_BOTH
        }

        [TestCommandInput]
        public RxChainType RxChain { get; set; }

        public SRCH1X_RX_CHAIN_SELECT()
        {
            OpCodeGroup = testcommandsharp.OpCodeGroupType.Qualcomm;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_SRCH1X;
            SubsystemCommandCode = 0xe2;
            // Unless the caller overrides it, both chains are requested in diversity mode.
            RxChain = RxChainType.SRCHRDIV_OVERRIDE_CHAIN_BOTH;
        }

        /// <summary>
        /// Adds nothing of its own and keeps the base header unchanged.
        /// </summary>
        protected override void AddHeader()
        {
            base.AddHeader();
        }

        public override int Build()
        {
            // The enum's underlying type is byte, so the cast yields exactly one payload byte, for
            // example 3 for SRCHRDIV_OVERRIDE_CHAIN_BOTH.
            SendDataBytes.Add((byte)RxChain);          
            return 0;
        }

        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // Reports the subsystem command code as four hex digits, so 0xe2 becomes "00E2".
                // The setter ignores any value.
                return SubsystemCommandCode.ToString("X4");
            }
            protected set
            {
            }
        }

    }
}
