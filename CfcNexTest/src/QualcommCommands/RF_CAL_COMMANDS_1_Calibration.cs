/*
 * Builds and parses CDMA calibration V2 requests sent to the FTM diag subsystem. Each subclass
 * constructor picks the calibration sub-command in FtmCmd and sets default inputs. The shared
 * AddHeader writes the header, Build appends that command's request payload, and ParseResponseData
 * reads reply fields at fixed byte offsets. Several commands use a sentinel default, which Build
 * checks so that a required input left unset throws instead of being sent. The caller sets the
 * inputs before the command is built; the output properties hold meaningful values only after a
 * reply has been parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    /// <summary>
    /// Base for CDMA calibration V2 requests; the mode id is fixed to FTM_MODE_CDMA_API_V2 instead
    /// of coming from the shared RF state.
    /// </summary>
    public class RfCalibrationV2 : SubsystemDispatchCommand
    {
        /// <summary>
        /// Private and assigned only in the constructor, so every subclass sends the same mode id.
        /// Subclasses can vary only FtmCmd.
        /// </summary>
        private FTM_Mode_Id_Enum RfModeId { get; set; }
        /// <summary>
        /// Each subclass constructor sets this. It is written as the last 16-bit header field and
        /// is also what OpCode reports.
        /// </summary>
        protected FTM_CDMA_CAL_V2_Cmd_Id_Enum FtmCmd { get; set; }

        public RfCalibrationV2()
        {
            this.OpCodeGroup = testcommandsharp.OpCodeGroupType.QualcommFtmRfCalibrationV2;
            this.SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            this.RfModeId = FTM_Mode_Id_Enum.FTM_MODE_CDMA_API_V2;
        }
        
        protected override void AddHeader()
        {
            // SubsystemCommandCode is set here as well as being written into the packet, so the
            // two always agree.
            this.SubsystemCommandCode = (UInt16)RfModeId;
           
            // Header layout is command code (1 byte), subsystem id (1), mode id (2) and
            // sub-command (2), 6 bytes in all. This is why every reply parser below starts reading
            // at offset 6.
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((Byte)this.SubsystemId);
            SendDataBytes.Add((UInt16)RfModeId);
            this.SendDataBytes.Add((UInt16)this.FtmCmd);
        }

        [testcommandsharp.TestCommandInput]
        public override string OpCode
        {
            // The reported op code is the calibration sub-command, shown as 4 hex digits; for
            // example 0x0012 gives "0012".
            get { return ((UInt16)this.FtmCmd).ToString("X4"); }
            // The empty setter means assigning OpCode has no effect; the value is always derived
            // from FtmCmd.
            protected set { }
        }
    }

    public class CommitRfCalibrationToNv : RfCalibrationV2
    {
        /// <summary>
        /// Both lengths are sent as 0 from the constructor defaults and are overwritten with the
        /// values in the reply.
        /// </summary>
        public UInt16 ReqLength { get; set; }
        public UInt16 RspLength { get; set; }

        private Byte BandClass;
        /// <summary>
        /// The getter passes the stored byte back through convertBandClassToBand, so reading Band
        /// before any assignment converts the 0xff marker.
        /// </summary>
        public Pritatro.NexTestEquipment.TestSet.RfBand Band
        { 
            get
            {
                return this.convertBandClassToBand(BandClass); 
            }
            set
            {
                BandClass = Pritatro.DraleBex.Conversions.Conversion.ConvertRfBandToBandClass(value);
            }
        }

        public Byte CalibrationCount { get; set; }
        /// <summary>
        /// Stays null until a reply has been parsed.
        /// </summary>
        public Int16[] DvgaOffsets { get; set; }

        public CommitRfCalibrationToNv()
        {
            this.FtmCmd = FTM_CDMA_CAL_V2_Cmd_Id_Enum._FTM_CDMA_CAL_V2_COMMIT_NV;
            this.ReqLength = 0;
            this.RspLength = 0;
            // 0xff means no band chosen yet; Build refuses to run until Band has been assigned.
            this.BandClass = 0xff;
        }

        public override int Build()
        {
            if (this.BandClass == 0xff)
            {
                throw new testcommandsharp.TestCommandException(
                    testcommandsharp.TestCommandErrorCode.CommitRfCalibrationToNvSetupErrorBecauseOneSendListIsNull, this,
                    "",
                    TraceEventType.Critical);
            }

            // Payload is two 16-bit lengths followed by one band-class byte, 5 bytes after the
            // header.
            SendDataBytes.Add(this.ReqLength);
            SendDataBytes.Add(this.RspLength);
            SendDataBytes.Add(this.BandClass);

            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Response payload begins after a 6-byte header: lengths at 6 and 8, count at 10, and
            // 16-bit offsets from 11.
            this.ReqLength = ReceivedDataBytes.ToUInt16(6);
            // RspLength is taken from the reply as is. It is not checked against the offsets read
            // below.
            this.RspLength = ReceivedDataBytes.ToUInt16(8);
            this.CalibrationCount = ReceivedDataBytes[10];
            // With CalibrationCount 3, offsets come from bytes 11, 13 and 15; the reply must hold
            // at least 11 + 2 * count bytes.
            this.DvgaOffsets = new Int16[(Int32)CalibrationCount];
            // A CalibrationCount of 0 skips the loop and leaves DvgaOffsets as an empty array, not
            // null.
            for (int i = 0; i < CalibrationCount; i++)
            {
                this.DvgaOffsets[i] = ReceivedDataBytes.ToInt16(11 + 2 * i);
            }
        }
    }

    public class CalibrateDvga : RfCalibrationV2
    {
        public UInt16 ReqLength { get; set; }
        public UInt16 RspLength { get; set; }
        /// <summary>
        /// Defaults to Main. The value is sent as a single byte after the two lengths.
        /// </summary>
        public RxPath Path { get; set; }
        public Int16 InputPower { get; set; }
        /// <summary>
        /// Off by default, which enables the SCC substitution in Build. It applies only to
        /// SimultaneousVoiceDiversity; other paths are sent unchanged either way.
        /// </summary>
        public bool EnforceC3Path { get; set; }
        public Byte CalibrationCount { get; set; }
        public Int16[] DvgaOffsets { get; set; }

        public CalibrateDvga()
        {
            this.FtmCmd = FTM_CDMA_CAL_V2_Cmd_Id_Enum._FTM_CDMA_CAL_V2_CAL_DVGA;
            this.ReqLength = 0;
            this.RspLength = 0;
            this.EnforceC3Path = false;
            this.Path = RxPath.Main;
            // Int16.MinValue means no input power set; Build throws until a real value is given.
            this.InputPower = Int16.MinValue;
        }

        public override int Build()
        {
            if (this.InputPower == Int16.MinValue)
            {
                throw new testcommandsharp.TestCommandException(
                    testcommandsharp.TestCommandErrorCode.CalibrateDvgaSetupErrorBecauseOneSendListIsNull, this,
                    "",
                    TraceEventType.Critical);
            }

            SendDataBytes.Add(this.ReqLength);
            SendDataBytes.Add(this.RspLength);
            // Without EnforceC3Path, the simultaneous-voice diversity path is sent as SCC; only an
            // explicit opt-in sends the path unchanged.
            if (this.Path == RxPath.SimultaneousVoiceDiversity && EnforceC3Path == false)
            {
                SendDataBytes.Add((Byte)RxPath.SCC);
            }
            else
            {
                SendDataBytes.Add((Byte)Path);
            }
            // Power is sent as a signed 16-bit value. Together with the two lengths and the path
            // byte, the payload is 7 bytes.
            SendDataBytes.Add(this.InputPower);

            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Reply layout is the same as for CommitRfCalibrationToNv: lengths at 6 and 8, count
            // at 10, 16-bit offsets from 11. For example, a count of 2 reads offsets from bytes 11
            // and 13.
            this.ReqLength = ReceivedDataBytes.ToUInt16(6);
            this.RspLength = ReceivedDataBytes.ToUInt16(8);
            this.CalibrationCount = ReceivedDataBytes[10];
            this.DvgaOffsets = new Int16[(Int32)CalibrationCount];
            for (int i = 0; i < CalibrationCount; i++)
            {
                this.DvgaOffsets[i] = ReceivedDataBytes.ToInt16(11 + 2 * i);
            }
        }
    }

    public class CalibrateLna : RfCalibrationV2
    {
        public UInt16 ReqLength { get; set; }
        public UInt16 RspLength { get; set; }
        public RxPath Path { get; set; }
        /// <summary>
        /// Cast to a single byte in Build, so only the low 8 bits of the enum value reach the
        /// payload.
        /// </summary>
        public RxActionType LnaStep { get; set; }
        public Int16 InputPower { get; set; }
        public bool EnforceC3Path { get; set; }
        public Byte CalibrationCount { get; set; }
        public Int16[] LnaOffsets { get; set; }

        public CalibrateLna()
        {
            this.FtmCmd = FTM_CDMA_CAL_V2_Cmd_Id_Enum._FTM_CDMA_CAL_V2_CAL_LNA;
            this.ReqLength = 0;
            this.RspLength = 0;
            this.EnforceC3Path = false;
            this.Path = RxPath.Main;
            this.InputPower = Int16.MinValue;
        }

        public override int Build()
        {
            if (this.InputPower == Int16.MinValue)
            {
                throw new testcommandsharp.TestCommandException(
                    testcommandsharp.TestCommandErrorCode.CalibrateLnaSetupErrorBecauseOneSendListIsNull, this,
                    "",
                    TraceEventType.Critical);
            }

            SendDataBytes.Add(this.ReqLength);
            SendDataBytes.Add(this.RspLength);
             if (this.Path == RxPath.SimultaneousVoiceDiversity && EnforceC3Path == false)
            {
                SendDataBytes.Add((Byte)RxPath.SCC);
            }
            else
            {
                SendDataBytes.Add((Byte)Path);
            }
            // LnaStep is inserted between path and power, so this payload is one byte longer than
            // the DVGA one.
            SendDataBytes.Add((Byte)LnaStep);
            // The full payload is 2 + 2 + 1 + 1 + 2 = 8 bytes.
            SendDataBytes.Add(this.InputPower);

            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Parsed with the same offsets as DVGA. The per-step values land in LnaOffsets.
            this.ReqLength = ReceivedDataBytes.ToUInt16(6);
            this.RspLength = ReceivedDataBytes.ToUInt16(8);
            this.CalibrationCount = ReceivedDataBytes[10];
            this.LnaOffsets = new Int16[(Int32)CalibrationCount];
            for (int i = 0; i < CalibrationCount; i++)
            {
                this.LnaOffsets[i] = ReceivedDataBytes.ToInt16(11 + 2 * i);
            }
        }
    }

    public class CalibrateIm2 : RfCalibrationV2
    {
        public UInt16 ReqLength { get; set; }
        public UInt16 RspLength { get; set; }
        public RxPath Path { get; set; }
        /// <summary>
        /// Set only from the reply. It is not part of the request.
        /// </summary>
        public Int16 Suppression { get; set; }
        public Byte CalibrationCount { get; set; }
        public Byte[] Im2_I { get; set; }
        public Byte[] Im2_Q { get; set; }
        public Byte[] Im2_Transconductor { get; set; }

        public CalibrateIm2()
        {
            this.FtmCmd = FTM_CDMA_CAL_V2_Cmd_Id_Enum._FTM_CDMA_CAL_V2_CAL_IM2;
            this.ReqLength = 0;
            this.RspLength = 0;
            // There is no sentinel here, so Build has no precondition and always succeeds with the
            // defaults.
            this.Path = RxPath.Main;
        }

        public override int Build()
        {
            // Payload is the two lengths and the path byte, 5 bytes. Unlike DVGA and LNA,
            // SimultaneousVoiceDiversity is sent as is, with no SCC substitution.
            SendDataBytes.Add(this.ReqLength);
            SendDataBytes.Add(this.RspLength);
            SendDataBytes.Add((Byte)Path);

            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            this.ReqLength = ReceivedDataBytes.ToUInt16(6);
            this.RspLength = ReceivedDataBytes.ToUInt16(8);
            // IM2 has a 16-bit suppression field at 10, which moves the count to 12 and the
            // triplets to 13.
            this.Suppression = ReceivedDataBytes.ToInt16(10);
            // Example: with a count of 2, entry 0 is read from bytes 13–15 and entry 1 from bytes
            // 16–18. The reply must hold at least 13 + 3 × count bytes.
            this.CalibrationCount = ReceivedDataBytes[12];
            this.Im2_I = new Byte[(Int32)CalibrationCount];
            this.Im2_Q = new Byte[(Int32)CalibrationCount];
            this.Im2_Transconductor = new Byte[(Int32)CalibrationCount];
            for (int i = 0; i < CalibrationCount; i++)
            {
                // Each calibration is 3 bytes (I, Q, transconductor); entry i starts at byte 13 +
                // 3i.
                this.Im2_I[i] = ReceivedDataBytes[13 + 3 * i];
                this.Im2_Q[i] = ReceivedDataBytes[14 + 3 * i];
                this.Im2_Transconductor[i] = ReceivedDataBytes[15 + 3 * i];
            }
        }
    }

    public class CalibrateIntelliceiver : RfCalibrationV2
    {
        public UInt16 ReqLength { get; set; }
        public UInt16 RspLength { get; set; }
        public RxPath Path { get; set; }
        public Int16 InputPower { get; set; }
        public Byte Success { get; set; }
        public List<Byte> IntelliceiverBlob { get; set; }

        public CalibrateIntelliceiver()
        {
            this.FtmCmd = FTM_CDMA_CAL_V2_Cmd_Id_Enum._FTM_CDMA_CAL_V2_INTELLICEIVER;
            this.ReqLength = 0;
            this.RspLength = 0;
            this.Path = RxPath.Main;
            this.InputPower = Int16.MinValue;
        }

        public override int Build()
        {
            // Reuses the LNA setup error code when input power is not set.
            if (this.InputPower == Int16.MinValue)
            {
                throw new testcommandsharp.TestCommandException(
                    testcommandsharp.TestCommandErrorCode.CalibrateLnaSetupErrorBecauseOneSendListIsNull, this,
                    "",
                    TraceEventType.Critical);
            }

            SendDataBytes.Add(this.ReqLength);
            SendDataBytes.Add(this.RspLength);
            // Path is sent unchanged here as well; this command has no EnforceC3Path option.
            SendDataBytes.Add((Byte)Path);
            // The payload ends with the signed 16-bit input power, 7 bytes in all.
            SendDataBytes.Add(this.InputPower);

            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            this.ReqLength = ReceivedDataBytes.ToUInt16(6);
            this.RspLength = ReceivedDataBytes.ToUInt16(8);
            // Success is the single byte at offset 10, and the blob starts right after it at 11.
            // With RspLength 20, the blob holds the 9 bytes at offsets 11 through 19.
            this.Success = ReceivedDataBytes[10];
            // Blob length is RspLength - 11, which assumes RspLength counts the whole packet. If
            // RspLength is below 11 or larger than the received data, GetRange throws.
            this.IntelliceiverBlob = ReceivedDataBytes.GetRange(11, RspLength - 11);
        }
    }
}
