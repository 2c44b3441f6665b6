/*
 * Decodes calibration sweep result payloads from byte lists at fixed offsets.
 * FBRxRsbGetResultResponsePayload.setData walks one payload with a running offset and hands each
 * 15-byte slice of its device-by-gain-state grid to RsbData.setData. It returns the number of
 * bytes it consumed, so a caller can continue after it. The build and execute responses share one
 * 13-byte layout: getData writes it after the base payload bytes and setData reads it back.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QualcommCommands
{
    public partial class GetCalSweepResultsV4 : RfCommand
    {
        #region Sub Classes

        public enum DpdStatus : byte
        {
            [Description("DPD Construction Failed")]
            DpdConstructionFailed = 0,
            [Description("DPD Construction success")]
            DpdConstructionSuccess = 1
        }


        // Payload Types
        public partial class FBRxRsbGetResultResponsePayload
        {
            /// <summary>
            /// Offsets are relative to the start of data: ErrorCode is at 0 and RxRsbFlag at 4, so
            /// count is 6 before the flag-dependent parts. Flags 0 to 2 read the gain-state grid,
            /// flags 2 and 3 read the calibrated-item list, and flag 2 reads both in that order;
            /// any other flag returns 6. A list too short for the indexed reads throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public int setData(List<Byte> data)
            {
                int count = 0;
                ErrorCode = data.ToUInt32(count);
                count = count + 4;
                RxRsbFlag = (ushort)data.ToUInt16(count);
                count = count + 2;

                if (RxRsbFlag == 0 || RxRsbFlag == 1 || RxRsbFlag == 2)
                {
                    DeviceMaskByte = data[count++];
                    NumOfGainStates = data[count++];
                    GainStates = new List<byte>();
                    // Eight gain-state slots are consumed whatever NumOfGainStates holds, so count
                    // is 16 after this loop; slots above NumOfGainStates are stored as zero
                    // instead of being read.
                    for (int gs = 0; gs < 8; gs++)
                    {
                        if (gs > NumOfGainStates)
                        {
                            GainStates.Add(0x0);
                        }
                        else
                        {
                            GainStates.Add(data[count]);
                        }
                        count++;
                    }
                    RsbDataArray = new List<List<RsbData>>(); // Create a new 2-D array of rsbdata each time called
                    // The grid is always 8 devices by 8 gain states, 64 entries of 15 bytes each,
                    // so it moves count from 16 to 976 whether entries are parsed or skipped.
                    // Skipped entries still get a zero-filled RsbData, so every row holds eight
                    // objects and RsbDataArray[dev][gs] is always valid.
                    for (int dev = 0; dev < 8; dev++)
                    {
                        RsbDataArray.Add(new List<RsbData>());
                        for (int gs = 0; gs < 8; gs++)
                        {
                            RsbData obj = new RsbData();
                            if (DeviceMask[dev] == true && gs < NumOfGainStates)
                            {
                                // RsbData.setData receives a copy of the remaining bytes and
                                // returns 15, the size of one entry, so the running offset stays
                                // in step with the fill-byte branch.
                                count = count + obj.setData((data.GetRange(count, data.Count - count)));
                            }
                            else
                            {
                                count = count + 15; // 15 dummy fill bytes as response is fixed size payload + Fill Bytes
                            }
                            RsbDataArray[dev].Add(obj);
                        }
                    }
                }

                if (RxRsbFlag == 2 || RxRsbFlag == 3)
                {
                    // For flag 3 this reads at offset 6, and for flag 2 at 976. Each item takes
                    // three bytes, so flag 3 with 2 items returns 6 + 2 + 6 = 14.
                    NumOfCalibratedItems = data.ToUInt16(count);
                    count = count + 2;
                    Bands = new List<byte>();
                    Devices = new List<byte>();
                    GainStates_RsbFlag2_3 = new List<byte>();

                    for (int i = 0; i < NumOfCalibratedItems; i++)
                    {
                        Bands.Add(data[count++]);             //BAND_CLASS
                        Devices.Add(data[count++]);              //DEVICE_NUMBER
                        GainStates_RsbFlag2_3.Add(data[count++]);         //GAIN_STATE
                    }
                }

                // For flag 2 with N calibrated items the result is 976 + 2 + 3N, for example 984
                // for N = 2.
                return count;
            }
        }
        //Each unit contain 15-byte fixed size , more no needed info excluded
        public class RsbData
        {
            public byte NvActive { get; set; }

            public short SinThetaFinal { get; set; }
            public short CosThetaFinal { get; set; }
            public short GainInvFinal { get; set; }
            public short SinThetaAfterCal { get; set; }
            public short CosThetaAfterCal { get; set; }
            public short GainInvAfterCal { get; set; }

            public byte RsbBeforeCal { get; set; }
            public byte RsbAfterCal { get; set; }

            public RsbData()
            {
                NvActive = 0;
                SinThetaFinal = 0;
                CosThetaFinal = 0;
                GainInvFinal = 0;
                SinThetaAfterCal = 0;
                CosThetaAfterCal = 0;
                GainInvAfterCal = 0;
                RsbBeforeCal = 0;
                RsbAfterCal = 0;
            }
            /// <summary>
            /// Fields are appended in the same order that setData reads them, with the short fields
            /// going through the Int16 overload of Add.
            /// </summary>
            public List<Byte> getData()
            {
                List<byte> Data = new List<byte>();
                Data.Add(NvActive);
                Data.Add(SinThetaFinal);
                Data.Add(CosThetaFinal);
                Data.Add(GainInvFinal);
                Data.Add(SinThetaAfterCal);
                Data.Add(CosThetaAfterCal);
                Data.Add(GainInvAfterCal);
                Data.Add(RsbBeforeCal);
                Data.Add(RsbAfterCal);
                return Data;
            }

            /// <summary>
            /// Reads one 15-byte entry: NvActive at 0, six 16-bit values at 1 to 12, then
            /// RsbBeforeCal at 13 and RsbAfterCal at 14. It always returns 15.
            /// </summary>
            public int setData(List<Byte> data)
            {
                int count = 0;

                NvActive = data[count++];
                SinThetaFinal = data.ToInt16(count);
                count = count + 2;
                CosThetaFinal = data.ToInt16(count);
                count = count + 2;
                GainInvFinal = data.ToInt16(count);
                count = count + 2;
                SinThetaAfterCal = data.ToInt16(count);
                count = count + 2;
                CosThetaAfterCal = data.ToInt16(count);
                count = count + 2;
                GainInvAfterCal = data.ToInt16(count);
                count = count + 2;
                RsbBeforeCal = data[count++];
                RsbAfterCal = data[count++];

                return count;
            }
        }

        // BIT18
        public class bit18_CalSeqBuildResponse : ResponsePayload
        {
            public byte ResultType { get; private set; }    // 0 == build, 1 == execute
            public UInt64 SequenceProcType { get; private set; }
            public UInt16 ResultCategory { get; private set; }
            public UInt16 CategorySpecificResultCode { get; private set; }

            public bit18_CalSeqBuildResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.CalSeqBuild CalSeqBuildObject) : base() { }

            #region Data Size

            /// <summary>
            /// 1 byte of ResultType, plus 8 bytes of SequenceProcType, plus 2 + 2 for the two
            /// UInt16 fields, gives 13, which matches the offsets setData reads.
            /// </summary>
            protected override int getDataSize()
            {
                return 13;
            }

            #endregion

            protected override List<Byte> getData()
            {
                // The base payload's bytes come first, and these four fields are appended after
                // them in the order setData reads them.
                List<Byte> Data = base.getData();
                Data.Add(ResultType);
                Data.Add(SequenceProcType);
                Data.Add(ResultCategory);
                Data.Add(CategorySpecificResultCode);
                return Data;
            }

            /// <summary>
            /// Offsets are ResultType 0, SequenceProcType 1 to 8, ResultCategory 9 to 10 and
            /// CategorySpecificResultCode 11 to 12; the final count of 13 is not returned.
            /// </summary>
            protected override void setData(List<Byte> data)
            {
                int count = 0;
                this.ResultType = data[count++];
                this.SequenceProcType = data.ToUInt64(count);
                count = count + 8;
                this.ResultCategory = data.ToUInt16(count);
                count = count + 2;
                this.CategorySpecificResultCode = data.ToUInt16(count);
                count = count + 2;
            }
        }

        // BIT19
        public class bit19_CalSeqExecResponse : ResponsePayload
        {
            public byte ResultType { get; private set; }    // 0 == build, 1 == execute
            public UInt64 SequenceProcType { get; private set; }
            public UInt16 ResultCategory { get; private set; }
            public UInt16 CategorySpecificResultCode { get; private set; }

            public bit19_CalSeqExecResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.CalSeqExecute CalSeqExecuteObject) : base() { }

            #region Data Size

            /// <summary>
            /// Same 13-byte layout as the build response: 1 + 8 + 2 + 2.
            /// </summary>
            protected override int getDataSize()
            {
                return 13;
            }

            #endregion

            protected override List<Byte> getData()
            {
                List<Byte> Data = base.getData();
                Data.Add(ResultType);
                Data.Add(SequenceProcType);
                Data.Add(ResultCategory);
                Data.Add(CategorySpecificResultCode);
                return Data;
            }

            protected override void setData(List<Byte> data)
            {
                int count = 0;
                this.ResultType = data[count++];
                this.SequenceProcType = data.ToUInt64(count);
                count = count + 8;
                this.ResultCategory = data.ToUInt16(count);
                count = count + 2;
                this.CategorySpecificResultCode = data.ToUInt16(count);
                count = count + 2;
            }
        }

        #endregion Sub Classes
    }
}
