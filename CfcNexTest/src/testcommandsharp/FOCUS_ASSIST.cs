/*
 * Drives the FOCUS_ASSIST P2K command with opcode 0111. Build encodes the selected Action and its
 * parameters as hex text. ParseResponseData splits the reply into 32-bit results and copies the
 * one that matches the action into a named output. The ResultsEndianType, ResultsStartingBitIndex
 * and ResultsBitRangeLength settings must be set before the reply is parsed, because parsing reads
 * them.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace testcommandsharp
{
    public class FOCUS_ASSIST : testcommandclass
    {
        #region Enums
        /// <summary>
        /// The numeric values become the first payload byte, except OffsetCalibrationWithDistance:
        /// its 0xF1 only selects a branch in Build, which sends 0x01 in its place.
        /// </summary>
        public enum ActionType : byte
        {
            CrosstalkCalibration = 0,
            OffsetCalibration = 1,

            OffsetCalibrationWithDistance = 0xF1,
            ReadDistance = 0x10,
            ReadData = 0x11,
            ReadHallEffectSensorOffset = 0x20
        };

        public enum CalibrationQueryType : byte
        {
            CalibrateOnly = 0x00,
            CalibrateAndStore = 0x01,
        };

        public enum DataType : byte
        {
            XTalkCalDefaultInDevTree = 0x00,
            XTalkCalDataInCalFile = 0x01,
            OffsetCalDataInCalFile = 0x02,
            OriginalSTOffsetCal = 0x03
        };

        public enum ReadDistanceType : byte
        {
            OffsetCalApplied = 0x00,
            XTalkCalAndOffsetCalApplied = 0x01,
        };
        #endregion Enums

        #region Constants
        /// <summary>
        /// Width in bytes of each result in the reply; the reply length must be a whole multiple of
        /// it.
        /// </summary>
        private const int RESULT_BYTE_LENGTH = 4;
        #endregion Constants

        #region TestCommandPropertiesInput
        [TestCommandInput]
        public ActionType Action { get; set; }

        [TestCommandInput]
        public CalibrationQueryType CalibrationQuery { get; set; }

        [TestCommandInput]
        public byte CrosstalkCalDistance { get; set; }

        [TestCommandInput]
        public ReadDistanceType DistanceTypeToRead { get; set; }

        [TestCommandInput]
        public DataType DataTypeToRead { get; set; }

        [TestCommandInput]
        public byte OffsetCalibrationDistance { get; set; }

        #endregion TestCommandPropertiesInput

        #region TestCommandPropertiesOutput
        [TestCommandOutput]
        public int CrosstalkCalibrationValue { get; private set; }

        [TestCommandOutput]
        public int OffsetCalibrationValue { get; private set; }

        [TestCommandOutput]
        public uint Distance { get; private set; }

        [TestCommandOutput]
        public int DataValue { get; private set; }

        [TestCommandOutput]
        public int HallEffectSensorOffset { get; private set; }
        #endregion TestCommandPropertiesOutput

        #region TestCommandProperties
        /// <summary>
        /// Only ParseResponseData reads this, and it applies it before decoding; it has no effect
        /// on the request.
        /// </summary>
        public Pritatro.DraleBex.Conversions.ByteOrder ResultsEndianType { get; set; }

        /// <summary>
        /// List of results which may be processed with a bit extraction and an endian change.
        /// </summary>
        public int ResultsStartingBitIndex { get; set; }
        public int ResultsBitRangeLength { get; set; }

        /// <summary>
        /// List of results which are processed with a bit extraction and an endian change.
        /// </summary>
        public new int[] Results { get; private set; }
        #endregion TestCommandProperties

        #region TestCommandMethods

        #region Constructors
        public FOCUS_ASSIST() : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0111";
            // With a start of 0 and a length of 32, the bit-range step is skipped and each result
            // keeps all 32 bits.
            ResultsStartingBitIndex = 0;
            ResultsBitRangeLength = 32;
        }
        #endregion Constructors

        public override int Build()
        {
            // Sentinels: after a run, an output still at int.MinValue, or Distance still at
            // 2147483647, was not filled by that run's reply.
            CrosstalkCalibrationValue = int.MinValue;
            OffsetCalibrationValue = int.MinValue;
            Distance = (uint)int.MaxValue;
            DataValue = int.MinValue;
            HallEffectSensorOffset = int.MinValue;
            Results = null;
            TestCommandResponseCode rc;

            if ((byte)Action == (byte)ActionType.CrosstalkCalibration)
            {
                // Only distances 4 through 31 are accepted. For example, action 0 with
                // CalibrateAndStore and a distance of 16 builds "000110", while a distance of 3 or
                // 32 throws before anything is built.
                if ((CrosstalkCalDistance >= 0x04) && (CrosstalkCalDistance <= 0x1F))
                {
                    return Build((((byte)Action).ToString("X2")) + (((byte)CalibrationQuery).ToString("X2")) + CrosstalkCalDistance.ToString("X2"));
                }
                else
                {
                    rc = TestCommandResponseCode.CmdCommandNumberOutOfRange;
                    throw new TestCommandException(rc, this, string.Format("Parameter CrosstalkCalDistance value of {0} in units of 100mm " + "is outside valid range of 0x04 to 0x1F.", CrosstalkCalDistance), System.Diagnostics.TraceEventType.Critical);
                }
            }
            else if (Action == ActionType.OffsetCalibration)
            {
                return Build((((byte)Action).ToString("X2")) + (((byte)CalibrationQuery).ToString("X2")));
            }
            else if (Action == ActionType.OffsetCalibrationWithDistance)
            {
                // Sends the OffsetCalibration code 0x01 with the extra distance byte, so
                // CalibrateOnly at distance 10 builds "01000A".
                byte action = 0x01;
                return Build((((byte)action).ToString("X2")) + (((byte)CalibrationQuery).ToString("X2")) + OffsetCalibrationDistance.ToString("X2"));
            }
            else if (Action == ActionType.ReadDistance)
            {
                return Build((((byte)Action).ToString("X2")) + (((byte)DistanceTypeToRead).ToString("X2")));
            }
            else if (Action == ActionType.ReadData)
            {
                return Build((((byte)Action).ToString("X2")) + (((byte)DataTypeToRead).ToString("X2")));
            }
            else if (Action == ActionType.ReadHallEffectSensorOffset)
            {
                // The second byte is always 00 for this action.
                return Build((((byte)Action).ToString("X2")) + ((0x00).ToString("X2")));
            }
            // An action that matches no branch returns 0 without calling Build(string).
            return 0;
        }

        protected override void ParseResponseData(string responseData)
        {
            //  All results are returned as 32-bit signed integers.
            List<Byte> resultBytes = Conversion.HexStringToBytes(Response.Data);
            // A reply of 8 bytes gives two results; a reply of 6 bytes throws here before any
            // result is stored.
            if (resultBytes.Count % RESULT_BYTE_LENGTH != 0)
            {
                TestCommandResponseCode tester = TestCommandResponseCode.CmFingerPrintDeviceErrorNotSpecified;
                throw new TestCommandException(tester, this, string.Format("FOCUS_ASSIST command response data length is {0} bytes which is "+ "NOT a multiple of {1} bytes.  Response length must be a multiple of {1} bytes.", resultBytes.Count, RESULT_BYTE_LENGTH), System.Diagnostics.TraceEventType.Error);
            }
            int numResults = resultBytes.Count / RESULT_BYTE_LENGTH;
            Log("Response", string.Format("Number of results = {0} with a result byte length of {1}.", numResults, RESULT_BYTE_LENGTH), System.Diagnostics.TraceEventType.Information);
            Log("Response", string.Format("Bit range to extract for final results:  Starting bit index = {0} " + "bit length = {1}.", ResultsStartingBitIndex, ResultsBitRangeLength), System.Diagnostics.TraceEventType.Information);

            // Set before the loop, so the chosen byte order is in effect for every ToInt32 call
            // below.
            Conversion.ByteArrayOrder = ResultsEndianType;
            Results = new int[numResults];
            // Result n starts at byte offset n × 4, so the second result reads bytes 4 through 7.
            for (int index = 0; index < numResults; ++index)
            {
                //  All results are returned as 32-bit signed integers.
                Results[index] = resultBytes.ToInt32(index * RESULT_BYTE_LENGTH);
                if (ResultsBitRangeLength < 32)
                {
                    //  Extract only the bit range that was selected.
                    Results[index] = (int)Conversion.GetBitRangeValue(Results[index], ResultsStartingBitIndex, ResultsBitRangeLength);
                }
                Log("Response", string.Format("Result[{0}] = {1}.", index, Results[index]), System.Diagnostics.TraceEventType.Information);
            }

            //  All results are returned as 32-bit signed integers.
            if ((byte)Action == (byte)ActionType.CrosstalkCalibration)
            {
                // Every named output except HallEffectSensorOffset reads the first four bytes
                // directly, so the bit-range settings do not affect them.
                CrosstalkCalibrationValue = resultBytes.ToInt32(0);
            }
            else if (Action == ActionType.OffsetCalibration)
            {
                OffsetCalibrationValue = resultBytes.ToInt32(0);
            }
            else if (Action == ActionType.ReadDistance)
            {
                Distance = resultBytes.ToUInt32(0);
            }
            else if (Action == ActionType.ReadData)
            {
                DataValue = resultBytes.ToInt32(0);
            }
            else if (Action == ActionType.ReadHallEffectSensorOffset)
            {
                // HallEffectSensorOffset is the only named output taken from Results, so it
                // reflects any bit-range extraction. OffsetCalibrationWithDistance matches none of
                // these branches, so its value is available only through Results.
                HallEffectSensorOffset = Results[ 0];
            }
        }
        #endregion TestCommandMethods
    }
}
