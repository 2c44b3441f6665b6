/*
 * Builds the P2K command with opcode AA85 and decodes its one-byte replies. Build writes the
 * action as two hex digits and adds the payload that action needs. ParseResponseData reads the
 * first reply byte into a state or status enum, but only for the tunnel-state query and the ping.
 */
namespace testcommandsharp
{
    using Pritatro.DraleBex.Conversions;
    using System;

    public class IAT : testcommandclass
    {
        public IAT()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "AA85";
        }

        /// <summary>
        /// DataPipe sends the Data string, converted to hex by the library call, after the action
        /// byte 00. Set_AT_TunnelState with Enable gives 0201, and BP_Ping with
        /// ModemPropertyPopulate gives 0301. Any other action value returns 0 without calling the
        /// base Build.
        /// </summary>
        public override int Build()
        {
            switch (this.IAT_Action)
            {
                case (Action.DataPipe):
                    string IATProtocolData = Conversion.AsciiStringToHexString(this.Data);
                    return this.Build(((int)this.IAT_Action).ToString("X2") + IATProtocolData);

                case (Action.Get_AT_TunnelState):
                    return this.Build(((int)this.IAT_Action).ToString("X2"));

                case (Action.Set_AT_TunnelState):
                    return this.Build(((int)this.IAT_Action).ToString("X2") + ((int)this.AtTunnelStateToSet).ToString("X2"));

                case (Action.BP_Ping):
                    return this.Build(((int)this.IAT_Action).ToString("X2") + ((int)this.IAT_Ping_Type).ToString("X2"));
                
                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            // The byte is cast to the enum without a range check, so a reply byte such as 5
            // produces an enum value with no named member.
            if (this.IAT_Action == Action.Get_AT_TunnelState)
            {
                this.AtTunnelStateReturned = (IAtTunnelState)(Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16));
            }
            if (this.IAT_Action == Action.BP_Ping)
            {
                this.IATPingStatusReturned = (IATPingStatus)(Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16));
            }
        }

        [TestCommandInput]
        public IAT.Action IAT_Action { get; set; }
        public IAT.IATPingType IAT_Ping_Type { get; set; }
        [TestCommandInput(DefaultValue = "")]
        public String Data { get; set; }
        public IAT.IAtTunnelState AtTunnelStateToSet { get; set; }

        /// <summary>
        /// Only ParseResponseData fills this, and only for Get_AT_TunnelState; the private setter
        /// stops callers from writing it even though it carries the input attribute.
        /// </summary>
        [TestCommandInput]
        [TestCommandOutput]
        public IAT.IAtTunnelState AtTunnelStateReturned { get; private set; }

        public IAT.IATPingStatus IATPingStatusReturned { get; private set; }

        public enum Action : int
        {
            DataPipe = 0, Get_AT_TunnelState = 1, Set_AT_TunnelState = 2, BP_Ping = 3
        }

        public enum IAtTunnelState : int
        {
            Disable = 0, Enable = 1
        }

        public enum IATPingType : int
        {
            Modem = 0,
            ModemPropertyPopulate = 1
        }

        public enum IATPingStatus : int
        {
            Success = 0, Failed = 1
        }
    }
}
