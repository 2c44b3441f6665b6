/*
 * Builds the request for the _FTM_DO_RSB_TXLO_CAL sub-command under the common RF mode and decodes
 * its reply. Build appends seven fields to SendDataBytes in a fixed order. ParseResponseData later
 * reads status bytes at fixed offsets of ReceivedDataBytes into the two output properties.
 */
using System;

using testcommandsharp;
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;

namespace QualcommCommands
{
    public class DoRsbTxLoCal : RfCommand
    {
        [TestCommandInput]
        public UInt16 Cmd_len { get; private set; }
        [TestCommandInput]
        public UInt16 Cmd_crc { get; private set; }
        [TestCommandInput]
        public FTM_RF_Mode_Enum Band { get; set; }
        [TestCommandInput]
        public byte OverrideSTG { get; private set; }
        [TestCommandInput]
        public byte Device { get; set; }
        [TestCommandInput]
        public byte DivDevice { get; set; }
        [TestCommandInput]
        public bool ExitRequired { get; set; }

        [TestCommandOutput]
        public PassFailEnum PassFail { get; set; }
        [TestCommandOutput]
        public TxLoRsbStatusEnum CalStatus { get; set; }

        public enum PassFailEnum : byte { Pass = 0, Fail = 1 }
        public enum TxLoRsbStatusEnum : sbyte
        {
            RsbIqCaptureFailure = -4, RsbLinkManagerConnectionFailure = -3, TxLoIqCaptureFailure = -2, TxLoLinkManagerConnectionFailure = -1,
            UnsupportedBand = 0, Success = 1
        }

        public DoRsbTxLoCal()
        {
            // Cmd_len, Cmd_crc and OverrideSTG have private setters and are set nowhere else in
            // this class, so they always go out as zero.
            this.Cmd_len = 0x00;
            this.Cmd_crc = 0x00;
            this.OverrideSTG = 0x00;
            this.RfSubCommand = FTM_Command_ID_Type._FTM_DO_RSB_TXLO_CAL;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            }
        }

        public override int Build()
        {
            SendDataBytes.Add(Cmd_len);
            SendDataBytes.Add(Cmd_crc);
            // The enum is narrowed through ushort to byte, which keeps only the low eight bits; a
            // value of 0x0105 would go out as 0x05.
            SendDataBytes.Add((byte)(ushort)Band);
            SendDataBytes.Add(OverrideSTG);
            SendDataBytes.Add(Device);
            SendDataBytes.Add(DivDevice);
            if (ExitRequired == true)
            {
                SendDataBytes.Add((byte)0x01);
            }
            else
            {
                SendDataBytes.Add((byte)0x00);
            }
            return (int)TestCommandErrorCode.OK;
        }

        protected override void ParseResponseData()
        {
            if (ReceivedDataBytes[10] == 0x00)
            {
                PassFail = PassFailEnum.Fail;
            }
            else
            {
                PassFail = PassFailEnum.Pass;
            }

            // Casting the raw byte to this sbyte-backed enum reinterprets it as signed, so 0xFF
            // becomes -1 (TxLoLinkManagerConnectionFailure) and 0xFC becomes -4
            // (RsbIqCaptureFailure); bytes outside -4 to 1 give unnamed enum values.
            CalStatus = (TxLoRsbStatusEnum)ReceivedDataBytes[12];
        }
    }
}
