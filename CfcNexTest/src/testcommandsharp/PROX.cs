/*
 * Builds the P2K proximity sensor command with opcode 0084 and reads the distance reply for query
 * actions. Except for Read_Interrupt_Line, the action code's high nibble picks the sensor (0x0,
 * 0x1 or 0x2) and its low nibble the operation. Build therefore adds a state byte only for the set
 * actions.
 */
namespace testcommandsharp
{
    using System;

    public class PROX : testcommandclass
    {
        public PROX()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0084";
        }

        /// <summary>
        /// SetSecondaryProx with EnableProximitySensor gives 1101, and QueryThirdProx gives 21. Any
        /// action not listed returns 0 without calling the base Build.
        /// </summary>
        public override int Build()
        {
            switch (this.PROXAction)
            {
                case (Action.SetPrimaryProx):
                case (Action.SetSecondaryProx):
                case (Action.SetThirdProx):
                    return this.Build(((int)this.PROXAction).ToString("X2") + ((int)this.ProxSetProxState).ToString("X2"));

                case (Action.QueryPrimaryProx):
                case (Action.QuerySecondaryProx):
                case (Action.QueryThirdProx):
                    return this.Build(((int)this.PROXAction).ToString("X2"));

                case (Action.Read_Interrupt_Line):
                    return this.Build(((int)this.PROXAction).ToString("X2"));

                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            if (this.PROXAction == Action.QueryPrimaryProx
                || this.PROXAction == Action.QuerySecondaryProx
                || this.PROXAction == Action.QueryThirdProx)
            {
                // A first byte of 1, the value of ProximitySensorEnabled, means the value read by
                // GetTestCommandDataByte(1, 4) is stored as the distance. Any other first byte
                // stores -999 instead.
                if (this.GetTestCommandDataByte(0, 1) == 1)
                {
                    this.DistanceRawData = this.GetTestCommandDataByte(1, 4);
                }
                else
                {
                    this.DistanceRawData = -999;
                }
            }
        }

        [TestCommandInput]
        public PROX.Action PROXAction { get; set; }

        [TestCommandInput]
        public PROX.SetProxState ProxSetProxState { get; set; }

        /// <summary>
        /// Set and Read_Interrupt_Line replies leave this unchanged, so it can still hold an
        /// earlier query's value.
        /// </summary>
        [TestCommandOutput]
        public int DistanceRawData { get; private set; }

        public enum Action : int
        {
            SetPrimaryProx = 0, QueryPrimaryProx = 1 , Read_Interrupt_Line = 2,
            SetSecondaryProx = 0x10, QuerySecondaryProx = 0x11,
            SetThirdProx = 0x20, QueryThirdProx = 0x21,
        }

        public enum SetProxState : int
        {
            DisableProximitySensor = 0, EnableProximitySensor = 1
        }

        public enum ProxQueryStatus : int
        {
            ProximitySensorDisabled = 0, ProximitySensorEnabled = 1
        }

        public enum ProxReadInteruptLineStatus : int
        {
            PhysicalLineStateLow = 0, PhysicalLineStateHigh = 1
        }
    }
}
