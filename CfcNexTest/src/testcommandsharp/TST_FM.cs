/*
 * Drives an FM radio test under P2K opcode 0086. Build puts FMAction in the first byte and adds an
 * argument that depends on the action, and ParseResponseData fills the output that matches the
 * same action. Only GetFrequency and ReadRssiLevel set outputs, so after other actions both
 * outputs keep whatever an earlier parse left there.
 */
using System;

namespace testcommandsharp
{
    public class TST_FM : testcommandclass
    {
        public enum Action
        {
            SetFMDeviceState = 0x00,
            SetFrequency = 0x01,
            GetFrequency = 0x02,
            ReadRssiLevel = 0x03
        }

        [TestCommandInput(DefaultValue = 0)]
        public Action FMAction
        {
            get;
            set;
        }
        public int EnableDisableFM
        {
            get;
            set;
        }
        
        public double SetFMfrequency
        {
            get;
            set;
        }
        [TestCommandOutput]
        public int FMfrequencyResponse
        {
            get;
            private set;
        }
        [TestCommandOutput]
        public int RssiLevelResponse
        {
            get;
            private set;
        }
        public TST_FM()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0086";
        }

        public override int Build()
        {
            switch (FMAction)
            {
                // EnableDisableFM is sent as at least two hex digits. A value over 255 makes the
                // payload longer: 256 becomes "100".
                case Action.SetFMDeviceState: return this.Build(((int)FMAction).ToString("X2") + EnableDisableFM.ToString("X2"));
                // The cast to int drops any fraction before the value goes out as eight hex
                // digits: 1075.9 becomes "00000433".
                case Action.SetFrequency: return this.Build(((int)FMAction).ToString("X2") + ((int)SetFMfrequency).ToString("X8"));
                case Action.GetFrequency: return this.Build(((int)FMAction).ToString("X2"));
                case Action.ReadRssiLevel: return this.Build(((int)FMAction).ToString("X2"));
            }
            return 0;
            
        }

        protected override void ParseResponseData(string responseData)
        {
            if (FMAction == Action.GetFrequency)
            {
                FMfrequencyResponse = Convert.ToInt32(GetTestCommandDataStringHex(), 16);
            }
            if (FMAction == Action.ReadRssiLevel)
            {
                // Only the first eight hex characters, four bytes, are read, even if the reply is
                // longer.
                RssiLevelResponse = Convert.ToInt32(GetTestCommandDataStringHex(0, 8), 16);
            }

        }
    }

}
