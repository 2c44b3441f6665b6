/*
 * Builds the P2K request with opcode 1006, whose payload depends on E_BLERAction, and reads block
 * error and signal results back only for Query. Start sends the full setup, while Query and Stop
 * send the action code alone.
 */
using Pritatro.DraleBex.Conversions;
using System;

    namespace testcommandsharp
    {
    public class E_BLER : testcommandclass
    {
        /// <summary>
        /// Each action value is sent as the first payload byte, written as two hex digits.
        /// </summary>
        public enum Action
        {
            Start = 0x00,
            Query = 0x01,
            Stop = 0x02
        }

         public enum Path
        {
            Main = 0x01,
            Diversity = 0x02,
            Both = 0x03
        }

        [TestCommandInput]
        public Action E_BLERAction { get; set; }
        [TestCommandInput]
        public int EARFCNDownlink { get; set; }
        [TestCommandInput]
        public Path RadioPath { get; set; }
        [TestCommandInput]
        public int CellID { get; set; }
        [TestCommandInput]
        public int PbboostingRSvsDatasymbol { get; set; }
        [TestCommandInput]
        public int PaboostingRSvsDatasymbol { get; set; }
        [TestCommandInput]
        public int C_RNTI { get; set; }
        [TestCommandOutput]
        public int TotalNumberOfTBsReceived { get; private set; }
        [TestCommandOutput]
        public int NumberOfGoodTBs { get; private set; }
        [TestCommandOutput]
        public int LastReceivedWidebandCQI { get; private set; }
        [TestCommandOutput]
        public int RSRP { get; private set; }
        [TestCommandOutput]
        public int RSRQ { get; private set; }

        public E_BLER()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "1006";
        }

        /// <summary>
        /// The Start payload is 20 hex digits: action (2), EARFCNDownlink (4), RadioPath (2),
        /// CellID (4), Pb and Pa boosting (2 each) and C_RNTI (4). For example, EARFCN 1300 becomes
        /// "0514". The format sets only a minimum width, so a value above the width or a negative
        /// one makes the payload longer.
        /// </summary>
        public override int Build()
        {
            switch (this.E_BLERAction)
            {
                case Action.Start:
                    return this.Build((((int)this.E_BLERAction)).ToString("X2")
                                    + this.EARFCNDownlink.ToString("X4")
                                    + ((int)this.RadioPath).ToString("X2")
                                    + this.CellID.ToString("X4")
                                    + this.PbboostingRSvsDatasymbol.ToString("X2")
                                    + this.PaboostingRSvsDatasymbol.ToString("X2")
                                    + this.C_RNTI.ToString("X4"));

                case Action.Query:
                    return this.Build((((int)this.E_BLERAction)).ToString("X2") );

                case Action.Stop:
                    return this.Build((((int)this.E_BLERAction)).ToString("X2"));
            }
            // An action outside the three enum members returns 0 without building a request.
            return 0;
        }

        protected override void ParseResponseData(string responseData)
        {
            if (this.E_BLERAction == Action.Query)
            {
                // Query response layout: bytes 0-3 hold total TBs, 4-7 good TBs, 8 the CQI, 9-10
                // RSRP and 11-12 RSRQ.
                this.TotalNumberOfTBsReceived = GetTestCommandDataByte(0, 4);
                this.NumberOfGoodTBs = GetTestCommandDataByte(4, 4);
                this.LastReceivedWidebandCQI = GetTestCommandDataByte(8, 1);
                this.RSRP = GetTestCommandDataByte(9, 2);
                // RSRP and RSRQ are signed 16-bit values: one of 0x8000 or more has 0x10000 taken
                // off, so 0xFF9C (65436) becomes -100.
                if (0x8000 <= this.RSRP)
                {
                    this.RSRP -= 0x10000;
                }
                this.RSRQ = GetTestCommandDataByte(11, 2);
                if (0x8000 <= this.RSRQ)
                {
                    this.RSRQ -= 0x10000;
                }
            }
        }
    }
}
