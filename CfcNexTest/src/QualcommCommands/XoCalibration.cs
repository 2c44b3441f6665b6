/*
 * Sends the single XO calibration sub-command at version 3, where Command picks coarse
 * calibration, sample collection or curve calibration. Build writes one reserved word and then a
 * structure of the caller's inputs, which also carries the Version inherited from XoCal. XoCal's
 * parser decodes the reply.
 */
using System;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class XoCalibration : XoCal
    {
        public XoCalibration()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_XO_CALIBRATION;
            // Version is sent inside the request structure here, so changing it after construction
            // changes what Build sends.
            Version = 0x03;

            // The state starts as Unknown, so a command whose reply was never parsed does not
            // report Uncalibrated, the enum's zero.
            CalibrationState = StateType.Unknown;
        }
        // inputs

        [TestCommandInput]
        public XoCalCommandType Command { get; set; }

        [TestCommandInput]
        public Technology SendTechnology { get; set; }

        [TestCommandInput]
        public UInt32 RxFrequency { get; set; }

        [TestCommandInput]
        public UInt32 FrequencyOffset { get; set; }

        [TestCommandInput]
        public UInt32 TemperatureSpan { get; set; }

        [TestCommandInput]
        public UInt16 MinFTSamples { get; set; }

        [TestCommandInput]
        public UInt16 MaxFtSamples { get; set; }

        [TestCommandInput]
        public UInt16 SubstageTime { get; set; }

        [TestCommandInput]
        public UInt16 Timeout { get; set; }

        [TestCommandInput]
        public UpdateNvType UpdateNv { get; set; }
        
        [TestCommandInput]
        public UInt16 TemperatureGradientTimeout { get; set; }

        [TestCommandInput]
        public CrystalPackageType CrystalPackage { get; set; }

        // supporting enums
        public enum XoCalCommandType : UInt16
        {
            CoarseCal = 1,
            CollectSamples = 2,
            FtCurveCal = 3
        }
        public enum UpdateNvType : byte
        {
            DoNotRecord = 0,
            RecordToRam = 1,
            RecordToRamAndNv = 3
        }
        public enum CrystalPackageType : byte
        {
            TCXOMGR_XTAL_2016 = 1,/* crystal package length is 20.16mm */
            TCXOMGR_XTAL_2520 = 2,/* crystal package length is 25.20mm */
            XTAL_2016_38_4_MHZ = 3,/* 20.16mm package 38.4MHz XO */
            XTAL_1612_38_4_MHZ = 4/* 16.12mm package 38.4MHz XO */
        }

        // build sending bits
        public override int Build()
        {

            // reserved value
            SendDataBytes.Add((UInt16)0);

            // structure packet
            SendDataBytes.Add((UInt16)12); // packet length
            // Command goes out as a UInt16 holding the enum value; for example, FtCurveCal is sent
            // as 3.
            SendDataBytes.Add((UInt16)Command); // uint16
            SendDataBytes.Add(Version); // uint8
            SendDataBytes.Add((byte)SendTechnology); // uint8
            SendDataBytes.Add(RxFrequency); // uint32
            SendDataBytes.Add(FrequencyOffset); // uint32
            SendDataBytes.Add(TemperatureSpan); // uint32
            SendDataBytes.Add(MinFTSamples); // uint16
            SendDataBytes.Add(MaxFtSamples); // uint16
            SendDataBytes.Add(SubstageTime); // uint16
            SendDataBytes.Add(Timeout); // uint16
            // The NV choice is a single byte here, whereas the DC and curve commands send their
            // WriteNv setting as 32 bits.
            SendDataBytes.Add((byte)UpdateNv); // uint8
            // This zero word sits between the update flag and the gradient timeout; removing it
            // shifts the last two fields.
            SendDataBytes.Add((UInt16)0); // gap, 16 bits
            SendDataBytes.Add(TemperatureGradientTimeout);
            // The package enum starts at 1, so a property left unset sends 0, which no member
            // names.
            SendDataBytes.Add((byte)CrystalPackage);
            return 0;
        }
    }
}
