/*
 * Shared base for the XO calibration commands. It pins the RF mode to RF common, holds the Version
 * input and the enums that derived commands send, and decodes their common reply.
 * ParseResponseData runs the base parsing, rejects replies shorter than 156 bytes, then reads a
 * state word and three structures from fixed offsets. ToResponseLogs turns the parsed values into
 * text lines by reflection, so its output reflects the reply only after parsing has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using testcommandsharp;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class XoCal : RfCommand
    {
        // inputs

        [TestCommandInput]
        public byte Version { get; set; }

        /// <summary>
        /// This is the decoded form of State. The setter is protected so a derived class can give
        /// it a starting value, as XoCalibration does with Unknown.
        /// </summary>
        [TestCommandOutput]
        public StateType CalibrationState { get; protected set; }

        /// <summary>
        /// The raw state word as received, kept even when it matches no StateType member.
        /// </summary>
        [TestCommandOutput]
        public UInt16 State { get; private set; }

        #region Response packets
        /// <summary>
        /// Values 0 to 6 come from the device. Unknown is also what the parser stores for any word
        /// with no member here, while 0xFFFE maps to NotSupported because it is defined.
        /// </summary>
        public enum StateType : UInt16
        {
            Uncalibrated = 0,
            CoarseTuningCompleted = 1,
            SamplesCaptured = 2,
            C1C2C3Determined = 3,
            FineTuningCompleted = 4,
            FactoryCalCompleted = 5,
            FactoryCalFailed = 6,
            NotSupported = 0xFFFE,
            Unknown = 0xFFFF
        }
        public tcxomgr_cal_fac_data_type NominalCoefficients;
        public tcxomgr_cal_fac_data_type CalibratedCoefficients;
        public tcxomgr_cal_info_type_v2 Tcxomgr_cal_info_pkt;

        #endregion Response packets

        // supporting enums

        public enum Technology : byte
        {
            /// <summary>
            /// Every derived command's Build sends this enum as a single byte.
            /// </summary>
            _1X = 0,
            WCDMA = 1,
            GSM = 2,
            LTE = 3,
            TDSCDMA = 4,
            CDMA_SEC = 5
        }


        /// <summary>
        /// There is no member for value 2. The DC and curve commands send this value as a UInt32.
        /// </summary>
        public enum WriteNv : uint
        {
            NO_UPDATE_NV = 0,
            UPDATE_NV = 1,
            UPDATE_NV_AND_RAM = 3
        }

        public XoCal()
        {
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;

        }
        /// <summary>
        /// The getter is fixed, so every XO command reports the RF common mode whatever value is
        /// assigned to the property.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            }
        }
        protected override void ParseResponseData()
        {
            // The base parsing runs first. The offsets below are absolute indices into
            // ReceivedDataBytes.
            base.ParseResponseData();
            // 156 is one past the last byte read: the failure reason takes bytes 152 to 155, so a
            // shorter reply is rejected before any read could go past the end.
            UInt32 packetLength = 156;
            if (ReceivedDataBytes.Count < packetLength)
            {
                string exceptionText =  "";
                // A short reply raises a comms error and leaves State and all three structures as
                // they were.
                throw new TestCommandException(TestCommandResponseCode.CommsError, this, exceptionText, TraceEventType.Error);
            }

            // The state word sits at offset 10. An undefined value such as 7 keeps its number in
            // State, while CalibrationState becomes Unknown.
            State = ReceivedDataBytes.ToUInt16(10);
            if (Enum.IsDefined(typeof(StateType), State)) 
                CalibrationState = (StateType)State;
            else 
                CalibrationState = StateType.Unknown;

            // Seven 32-bit coefficients are read at 4-byte steps from 12 to 36. The quality
            // indicator and the trim follow as single bytes at 40 and 41, and bytes 42 and 43 are
            // skipped.
            NominalCoefficients.c3 = ReceivedDataBytes.ToInt32(12);
            NominalCoefficients.c2 = ReceivedDataBytes.ToInt32(16);
            NominalCoefficients.c1 = ReceivedDataBytes.ToInt32(20);
            NominalCoefficients.c0 = ReceivedDataBytes.ToInt32(24);
            NominalCoefficients.t0 = ReceivedDataBytes.ToInt32(28);
            NominalCoefficients.t0p = ReceivedDataBytes.ToInt32(32);
            NominalCoefficients.p = ReceivedDataBytes.ToInt32(36);
            NominalCoefficients.ft_qual_ind = (FTM_TCXOMGR_CAL_FT_QUAL_ENUM_TYPE)ReceivedDataBytes[40];
            NominalCoefficients.xo_trim = ReceivedDataBytes[41];

            // The calibrated set uses the same layout 32 bytes later: coefficients from 44 to 68,
            // then bytes 72 and 73, with 74 and 75 skipped.
            CalibratedCoefficients.c3 = ReceivedDataBytes.ToInt32(44);
            CalibratedCoefficients.c2 = ReceivedDataBytes.ToInt32(48);
            CalibratedCoefficients.c1 = ReceivedDataBytes.ToInt32(52);
            CalibratedCoefficients.c0 = ReceivedDataBytes.ToInt32(56);
            CalibratedCoefficients.t0 = ReceivedDataBytes.ToInt32(60);
            CalibratedCoefficients.t0p = ReceivedDataBytes.ToInt32(64);
            CalibratedCoefficients.p = ReceivedDataBytes.ToInt32(68);
            CalibratedCoefficients.ft_qual_ind = (FTM_TCXOMGR_CAL_FT_QUAL_ENUM_TYPE)ReceivedDataBytes[72];
            CalibratedCoefficients.xo_trim = ReceivedDataBytes[73];

            // The info block starts at 76 with four trim bytes, then six UInt32 values from 80 to
            // 100. The initial and final temperature sets follow at 104 and 116, the range minimum
            // and maximum at 128 and 140, and the failure reason at 152.
            Tcxomgr_cal_info_pkt.init_xo_trim = ReceivedDataBytes[76];/* Initial xo_trim value (NV or nominal at FTM_DO_ENH_XO_CALIBRATION only) */
            Tcxomgr_cal_info_pkt.dc_xo_trim = ReceivedDataBytes[77];/* xo_trim value after DC step (0 if failed) */
            Tcxomgr_cal_info_pkt.fin_xo_trim = ReceivedDataBytes[78];/* xo_trim value after FT curve fitting (0 if failed) */
            Tcxomgr_cal_info_pkt.final_xo_trim = ReceivedDataBytes[79];/* Nominal or calibrated xo_trim value as determined by success of the various calibration steps */
            Tcxomgr_cal_info_pkt.init_xo_freqerr = ReceivedDataBytes.ToUInt32(80);/* Initial XO frequency error */
            Tcxomgr_cal_info_pkt.dc_xo_freqerr = ReceivedDataBytes.ToUInt32(84);/* XO frequency error after DC step (0 if failed) */
            Tcxomgr_cal_info_pkt.fin_xo_freqerr = ReceivedDataBytes.ToUInt32(88);/* XO frequency error after FT curve fitting (0 if failed) */
            Tcxomgr_cal_info_pkt.final_xo_freqerr = ReceivedDataBytes.ToUInt32(92);/* Clean-up XO frequency error */
            Tcxomgr_cal_info_pkt.s_ram_cap_cnt = ReceivedDataBytes.ToUInt32(96);/* Number of FT sample sets captured */
            Tcxomgr_cal_info_pkt.freq_est_calc_cnt = ReceivedDataBytes.ToUInt32(100);/* Number of frequency error estimates made during calibration */
            Tcxomgr_cal_info_pkt.init_temp.xo = ReceivedDataBytes.ToInt32(104);
            Tcxomgr_cal_info_pkt.init_temp.pmic = ReceivedDataBytes.ToInt32(108);
            Tcxomgr_cal_info_pkt.init_temp.pa = ReceivedDataBytes.ToInt32(112);
            Tcxomgr_cal_info_pkt.final_temp.xo = ReceivedDataBytes.ToInt32(116);
            Tcxomgr_cal_info_pkt.final_temp.pmic = ReceivedDataBytes.ToInt32(120);
            Tcxomgr_cal_info_pkt.final_temp.pa = ReceivedDataBytes.ToInt32(124);
            Tcxomgr_cal_info_pkt.temp_range.min.xo = ReceivedDataBytes.ToInt32(128);
            Tcxomgr_cal_info_pkt.temp_range.min.pmic = ReceivedDataBytes.ToInt32(132);
            Tcxomgr_cal_info_pkt.temp_range.min.pa = ReceivedDataBytes.ToInt32(136);
            Tcxomgr_cal_info_pkt.temp_range.max.xo = ReceivedDataBytes.ToInt32(140);
            Tcxomgr_cal_info_pkt.temp_range.max.pmic = ReceivedDataBytes.ToInt32(144);
            Tcxomgr_cal_info_pkt.temp_range.max.pa = ReceivedDataBytes.ToInt32(148);
            // The UInt32 is cast straight to the enum, so an unlisted code keeps its number.
            Tcxomgr_cal_info_pkt.fail_reason = (tcxomgr_cal_failure_enum_type)ReceivedDataBytes.ToUInt32(152);

        }

        /// <summary>
        /// Produces one line for the state, then one line per public field of each structure, in
        /// the order GetFields returns them. Nested temperature structures are opened one or two
        /// levels deep so that each line ends in a plain value.
        /// </summary>
        public List<string> ToResponseLogs( )
        {
            List<string> retVal = new List<string>();

            retVal.Add($"Calibration State = {CalibrationState}; State response field value = {State}");

            System.Reflection.FieldInfo[] fields = typeof(tcxomgr_cal_fac_data_type).GetFields();
            foreach (var x in fields)
            {
                retVal.Add($"NominalCoefficients.{x.Name} = {x.GetValue(NominalCoefficients)}");
            }
            fields = typeof(tcxomgr_cal_fac_data_type).GetFields();
            foreach (var x in fields)
            {
                retVal.Add($"CalibratedCoefficients.{x.Name} = {x.GetValue(CalibratedCoefficients)}");
            }
            fields = typeof(tcxomgr_cal_info_type_v2).GetFields();
            foreach (var x in fields)
            {
                // Nested structures are recognised by type name alone. A temperature set expands
                // into lines such as Tcxomgr_cal_info_pkt.init_temp.xo = value.
                if (x.FieldType.Name == typeof(tcxomgr_temp_set_type).Name)
                {
                    System.Reflection.FieldInfo[] temp_fields = typeof(tcxomgr_temp_set_type).GetFields();
                    var temp_struct = x.GetValue(Tcxomgr_cal_info_pkt);
                    foreach (var y in temp_fields)
                    {
                        retVal.Add($"Tcxomgr_cal_info_pkt.{x.Name}.{y.Name} = {y.GetValue(temp_struct)}");
                    }
                }
                else if (x.FieldType.Name == typeof(tcxomgr_cal_temp_range_type).Name)
                {
                    // The range itself holds temperature sets, so each of its fields is opened one
                    // level further, giving names such as Tcxomgr_cal_info_pkt.temp_range.min.pa.
                    var range_struct = x.GetValue(Tcxomgr_cal_info_pkt);
                    foreach (var y in typeof(tcxomgr_cal_temp_range_type).GetFields())
                    {
                        System.Reflection.FieldInfo[] temp_fields = typeof(tcxomgr_temp_set_type).GetFields();
                        var temp_struct = y.GetValue(range_struct);
                        foreach (var z in temp_fields)
                        {
                            retVal.Add($"Tcxomgr_cal_info_pkt.{x.Name}.{y.Name}.{z.Name} = {z.GetValue(temp_struct)}");
                        }
                    }

                }
                else
                {
                    // Every other field prints through its ToString, so an enum such as
                    // fail_reason shows its member name, or its number if unlisted.
                    retVal.Add($"Tcxomgr_cal_info_pkt.{x.Name} = {x.GetValue(Tcxomgr_cal_info_pkt)}");
                }
            }

            return retVal;
        }


    }
}
