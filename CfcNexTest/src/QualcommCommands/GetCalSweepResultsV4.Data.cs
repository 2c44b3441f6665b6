using System;
using System.Collections;
using System.Collections.Generic;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public partial class GetCalSweepResultsV4 : RfCommand
    {
        /// <summary>
        /// Number of Tx devices a Tx measure segment can address (one bit each in its device mask).
        /// </summary>
        public enum NumOfTxDevices
        {
            Max = 8,
        }

        public partial class XptApplyDpdResponse : XptResponsePayload
        {
            /// <summary>
            /// Reads the fields in the order getData writes them and returns the number of bytes
            /// read.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                this.CoeffValidity = data[index++];
                this.NumOfAmAm = data[index++];
                this.AmAmCoeffs = new List<int>();
                for (int i = 0; i < this.NumOfAmAm; i++)
                {
                    this.AmAmCoeffs.Add(data.ToInt32(index));
                    index += sizeof(Int32);
                }
                this.NumOfAmPm = data[index++];
                this.AmPmCoeffs = new List<int>();
                for (int i = 0; i < this.NumOfAmPm; i++)
                {
                    this.AmPmCoeffs.Add(data.ToInt32(index));
                    index += sizeof(Int32);
                }
                this.NumOfPhase = data[index++];
                this.PhaseShifts = new List<Int32>();
                for (int i = 0; i < this.NumOfPhase; i++)
                {
                    this.PhaseShifts.Add(data.ToInt32(index));
                    index += sizeof(Int32);
                }
                return index;
            }
        }

        #region bit11_DataResponse Class
        /// <summary>
        /// Response of the Data action (result type 11): a 7-byte header (result type, version,
        /// data action, status) followed by data records, each a DataTypeBase.
        /// </summary>
        public class bit11_DataResponse : ResponsePayload
        {
            public byte ResultType { get; private set; }
            public byte Version { get; private set; }
            public uint DataAction { get; private set; }
            public byte Status { get; private set; }
            public List<DataTypeBase> Records { get; private set; }

            private ConfigAndExecuteCalSweep.EnhSweepSegment.Data dataSendData;

            public bit11_DataResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.Data DataSendData)
            {
                dataSendData = DataSendData;
                Records = new List<DataTypeBase>();
            }

            /// <summary>
            /// The size the Data action of the request expects back.
            /// </summary>
            protected override int getDataSize()
            {
                return dataSendData.ResponseSize;
            }

            protected override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(ResultType);
                data.Add(Version);
                data.Add(DataAction);
                data.Add(Status);
                foreach (DataTypeBase record in Records)
                {
                    data.AddRange(record.getData());
                }
                return data;
            }

            /// <summary>
            /// Reads the header, then one record after another while a whole record header is
            /// left. Each record is decoded by the class of its result type and ends where its
            /// header's length says.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int index = 0;
                ResultType = data[index++];
                Version = data[index++];
                DataAction = data.ToUInt32(index);
                index += sizeof(UInt32);
                Status = data[index++];

                Records.Clear();
                while (data.Count - index >= DataTypeBase.HeaderSize)
                {
                    List<byte> recordData = data.GetRange(index, data.Count - index);
                    DataTypeBase record = DataResultType.CreateRecord((DataResultType.ResultTypes)recordData[0]);
                    record.setData(recordData);
                    Records.Add(record);
                    index += DataTypeBase.HeaderSize + record.DataLength;
                }
            }
        }
        #endregion

        #region Data record classes
        /// <summary>
        /// Result types of the records of a Data response.
        /// </summary>
        public class DataResultType
        {
            public enum ResultTypes : byte
            {
                MaxBiasAptLinearizerCalibration = 0,
                MaxBiasAptFreqCompCalibration,
                ThermRead,
                FreqCompChannelList,
                xPTVolterraData,
                xptDpdData,
                txFbrxDebugInfo,
                rxFreqComp,
                fbrxGainCal,
                fbrxDcCal,
                xptMode,
                xptStg1Pwr,
                xptStg1DpdRes,
                xptMlineResultTable,
                xptSelectCalcOrMeas,
                xptSlope,
                xptMlineDebugMask,
                xptCompPts,
                xptEtDelay,
                fdRxRsbData,
                ip2ResultPerBw,
            }

            /// <summary>
            /// Creates the record class of a result type; the class has the result type's name.
            /// An unknown result type gives a plain record that only holds its header.
            /// </summary>
            public static DataTypeBase CreateRecord(ResultTypes resultType)
            {
                Type recordType = Enum.IsDefined(typeof(ResultTypes), resultType)
                    ? typeof(GetCalSweepResultsV4).GetNestedType(resultType.ToString())
                    : typeof(DataTypeBase);
                return (DataTypeBase)Activator.CreateInstance(recordType, resultType);
            }
        }

        /// <summary>
        /// One record of a Data response. Its 4-byte header holds the result type, the data type
        /// and the length of the record's data after the header.
        /// </summary>
        public class DataTypeBase
        {
            public const int HeaderSize = 4;

            public enum DataTypes : byte
            {
                TX_EPT_VOLTERRA_DATA = 0,
                TX_ET_VOLTERRA_DATA = 1,
            }

            public DataResultType.ResultTypes ResultType { get; set; }
            public DataTypes DataType { get; set; }
            public UInt16 DataLength { get; set; }

            public DataTypeBase(DataResultType.ResultTypes resultType)
            {
                ResultType = resultType;
            }

            public virtual List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add((byte)ResultType);
                data.Add((byte)DataType);
                data.Add(DataLength);
                return data;
            }

            /// <summary>
            /// Reads the header and returns the index just past it.
            /// </summary>
            public virtual int setData(List<byte> data)
            {
                ResultType = (DataResultType.ResultTypes)data[0];
                DataType = (DataTypes)data[1];
                DataLength = data.ToUInt16(2);
                return HeaderSize;
            }
        }

        public partial class MaxBiasAptLinearizerCalibration : DataTypeBase
        {
            public uint ReferenceChannel { get; set; }
            public uint UpperBoundChannel { get; set; }
            public byte PaState { get; set; }
            public byte WaveformType { get; set; }
            /// <summary>
            /// Bits 0 to 6 say which fields every linearizer entry holds: RGI, bias, ICQ, power,
            /// IQ offset, frequency comp index and DPD index.
            /// </summary>
            public BitArray LinearizerTableEntry { get; set; }
            public uint _LinearizerTableEntry
            {
                get
                {
                    int[] bits = new int[1];
                    LinearizerTableEntry.CopyTo(bits, 0);
                    return (uint)bits[0];
                }
                set
                {
                    LinearizerTableEntry = new BitArray(BitConverter.GetBytes(value));
                }
            }
            public byte NumberOfLinearizerEntries { get; set; }
            public List<UInt16> Rgis { get; set; }
            public List<UInt16> Biases { get; set; }
            public List<UInt16> ICQs { get; set; }
            public List<Int16> Powers { get; set; }
            public List<byte> IqOffsets { get; set; }
            public List<UInt16> FcompIdxs { get; set; }
            public List<UInt16> DpdIdxs { get; set; }

            public MaxBiasAptLinearizerCalibration(DataResultType.ResultTypes resultType) : base(resultType)
            {
                _LinearizerTableEntry = 0;
                Rgis = new List<ushort>();
                Biases = new List<ushort>();
                ICQs = new List<ushort>();
                Powers = new List<short>();
                IqOffsets = new List<byte>();
                FcompIdxs = new List<ushort>();
                DpdIdxs = new List<ushort>();
            }

            /// <summary>
            /// Writes the fields in the order setData reads them.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(ReferenceChannel);
                data.Add(UpperBoundChannel);
                data.Add(PaState);
                data.Add(WaveformType);
                data.Add(_LinearizerTableEntry);
                data.Add(NumberOfLinearizerEntries);
                for (int i = 0; i < NumberOfLinearizerEntries; i++)
                {
                    if (LinearizerTableEntry[0]) data.Add(Rgis[i]);
                    if (LinearizerTableEntry[1]) data.Add(Biases[i]);
                    if (LinearizerTableEntry[2]) data.Add(ICQs[i]);
                    if (LinearizerTableEntry[3]) data.Add(Powers[i]);
                    if (LinearizerTableEntry[4]) data.Add(IqOffsets[i]);
                    if (LinearizerTableEntry[5]) data.Add(FcompIdxs[i]);
                    if (LinearizerTableEntry[6]) data.Add(DpdIdxs[i]);
                }
                return data;
            }
        }
        #endregion
    }
}
