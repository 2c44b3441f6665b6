#pragma warning disable 108
#pragma warning disable 105

namespace QMSL_Interfacing
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Define all GSM cal related structures
    /// </summary>

    [Serializable()]
    public class QLIBRFCAL_GSM_Tx_CalData : ISerializable
    {
        public ushort iNvModeId { get; set; }
        public QMSL_GSM_DA_Cal_Result DaCalResult { get; set; }
        public QMSL_GSM_PreDist_Cal_Result PreDistResult { get; set; }
        public QMSL_GSM_NonIQ_PreDist_Cal_Result NonIQPreDistResult { get; set; }
        public QMSL_GSM_DA_Cal_NV_struct[] DaCalNV { get; set; }
        public QMSL_GSM_PreDist_Cal_NV_Chan_struct PreDistNV { get; set; }

        public QLIBRFCAL_GSM_Tx_CalData()
        {
            this.iNvModeId = 0;
            this.DaCalResult = new QMSL_GSM_DA_Cal_Result(0);
            this.PreDistResult = new QMSL_GSM_PreDist_Cal_Result(0);
            this.NonIQPreDistResult = new QMSL_GSM_NonIQ_PreDist_Cal_Result(0);
            // Exactly three NV entries are created, so a channelindex passed to the populate
            // methods must be 0 to 2.
            this.DaCalNV = new QMSL_GSM_DA_Cal_NV_struct[3];
            this.DaCalNV[0] = new QMSL_GSM_DA_Cal_NV_struct(0);
            this.DaCalNV[1] = new QMSL_GSM_DA_Cal_NV_struct(0);
            this.DaCalNV[2] = new QMSL_GSM_DA_Cal_NV_struct(0);
            this.PreDistNV = new QMSL_GSM_PreDist_Cal_NV_Chan_struct(0);
        }

        /// <summary>
        /// Replaces the whole entry at channelindex. An index outside 0 to 2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void PopulateQMSL_GSM_DA_Cal_NV(int channelindex, QMSL_GSM_DA_Cal_NV_struct data)
        {
            this.DaCalNV[channelindex] = data;
        }

        /// <summary>
        /// Merges a result that holds a single channel at index 0 into slot channelindex of the
        /// accumulated result. The per-range settings and the measurement mapping are taken from
        /// the latest call and overwrite the earlier values.
        /// </summary>
        public void PopulateQMSL_GSM_DA_Cal_Result(int channelindex, QMSL_GSM_DA_Cal_Result data)
        {
            QMSL_GSM_DA_Cal_Result outData = new QMSL_GSM_DA_Cal_Result(0);
            outData = this.DaCalResult;

            outData.iChannel[channelindex] = data.iChannel[0];
            outData.iFreqMapping[channelindex] = data.iFreqMapping[0];
            // The channel count comes from the highest slot written, so channels must be filled in
            // ascending order. For example, filling slot 2 sets the count to 3, and a later call
            // for slot 0 drops it back to 1.
            outData.iNumChannels = (uint)(channelindex + 1);
            outData.iNumMeasuredTxGainStates = data.iNumMeasuredTxGainStates;
            outData.iNumTxPowerMeasurementsPerRange = data.iNumTxPowerMeasurementsPerRange;
            outData.iSaturationDetectionWindow = data.iSaturationDetectionWindow;

            // Copies the full 8 x 32 block of power and RGI values for each of the four tables.
            // The source is always read from its channel-0 plane.
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 32; j++)
                {
                    outData.aiGSMTxPowerMeas[channelindex, i, j] = data.aiGSMTxPowerMeas[0, i, j];
                    outData.aiEDGETxPowerMeas[channelindex, i, j] = data.aiEDGETxPowerMeas[0, i, j];
                    outData.aiGSMTxRGI[channelindex, i, j] = data.aiGSMTxRGI[0, i, j];
                    outData.aiEDGETxRGI[channelindex, i, j] = data.aiEDGETxRGI[0, i, j];

                }
                outData.aiTxMeasToNVMapping[i] = data.aiTxMeasToNVMapping[i];

            }

            // Stores the merged result back through the property so the change is also kept if the
            // result type is copied by value.
            this.DaCalResult = outData;
        }
        #region ISerializable Members
        /// <summary>
        /// The key names and types must match those written in GetObjectData, or GetValue throws
        /// SerializationException when the file is read.
        /// </summary>
        public QLIBRFCAL_GSM_Tx_CalData(SerializationInfo info, StreamingContext ctxt)
        {
            this.iNvModeId = (ushort)info.GetValue("iNvModeId", typeof(ushort));
            this.DaCalResult = (QMSL_GSM_DA_Cal_Result)info.GetValue("DaCalResult", typeof(QMSL_GSM_DA_Cal_Result));
            this.PreDistResult = (QMSL_GSM_PreDist_Cal_Result)info.GetValue("PreDistResult", typeof(QMSL_GSM_PreDist_Cal_Result));
            this.DaCalNV = (QMSL_GSM_DA_Cal_NV_struct[])info.GetValue("DaCalNV", typeof(QMSL_GSM_DA_Cal_NV_struct[]));
            this.PreDistNV = (QMSL_GSM_PreDist_Cal_NV_Chan_struct)info.GetValue("PreDistNV", typeof(QMSL_GSM_PreDist_Cal_NV_Chan_struct));
        }

        /// <summary>
        /// The names added here are the file format. Renaming one breaks loading of files that were
        /// saved before the change.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("iNvModeId", this.iNvModeId);
            info.AddValue("DaCalResult", this.DaCalResult);
            info.AddValue("PreDistResult", this.PreDistResult);
            info.AddValue("DaCalNV", this.DaCalNV);
            info.AddValue("PreDistNV", this.PreDistNV);
        }
        //Binary Serialize
        public static void SerializeToBinary(QLIBRFCAL_GSM_Tx_CalData parameters, string binaryFile)
        {
            // FileMode.Create replaces any existing file at this path.
            System.IO.FileStream fs = new System.IO.FileStream(binaryFile, System.IO.FileMode.Create);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(fs, parameters);
            fs.Close();
        }
        /// <summary>
        /// The result is returned through ref, so the caller's reference is replaced only if
        /// deserialization succeeds.
        /// </summary>
        public static void DeserializeFromBinary(ref QLIBRFCAL_GSM_Tx_CalData parameters, string binaryFile)
        {
            System.IO.FileStream fs = new System.IO.FileStream(binaryFile, System.IO.FileMode.Open);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder limits which types the file may create. Any other type name in the stream
            // aborts the load with SerializationException.
            formatter.Binder = new CalDataBinder();
            parameters = (QLIBRFCAL_GSM_Tx_CalData)(formatter.Deserialize(fs));
            fs.Close();
        }

        // Only calibration data types, enums, strings and primitives may be read back
        private sealed class CalDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a name that cannot be resolved yields null and is
                // rejected below instead of raising a load error.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in calibration data: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their innermost element type. For example, ushort[,,] is
                // checked as ushort, and a struct array as that struct.
                while (type.IsArray)
                {
                    type = type.GetElementType();
                }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
                {
                    return true;
                }
                // Any type from this assembly is accepted, so every type defined here can be
                // rebuilt from a file.
                return type.Assembly == typeof(QLIBRFCAL_GSM_Tx_CalData).Assembly;
            }
        }
        #endregion
    }

    /// <summary>
    /// Pack = 1 leaves no padding, so the native size is 2 + 8 + 2 + 2 + 8 = 22 bytes. The field
    /// order must match the native layout.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_DA_Measurement
    {
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 chan;
        /// <summary>
        /// The enum is marshalled as 8 bytes, whatever its managed underlying type is.
        /// </summary>
        [MarshalAs(UnmanagedType.I8)]
        public QMSL_GSM_Polar_Cal_Frequency freqMapping;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 pa;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 rgi;
        [MarshalAs(UnmanagedType.R8)]
        public double power;

        /// <summary>
        /// A struct cannot declare a parameterless constructor, so the unused int selects this
        /// initialising one.
        /// </summary>
        public QMSL_DA_Measurement(int value) //use dummy integer var to make a different constructor
        {
            this.chan = 0;
            this.freqMapping = 0;
            this.pa = 0;
            this.rgi = 0;
            this.power = 0.0;
        }
    }

    /// <summary>
    /// With Pack = 1 the native size is 1 + 5 x 2 + 64 x 2 + 64 x 2 = 267 bytes. Both arrays must
    /// hold exactly 64 entries to match SizeConst.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_EnhLinTx_Cal_Control
    {
        [MarshalAs(UnmanagedType.U1)]
        public Byte iTxNvContainer;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 iAlgType;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 bDoPiecewiseAdaptation;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 bDoSlopeCorrection;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 bDoPowerAdaptation;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 bSlopeCorrAlignLow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] bSlopeCorrUseDutPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] bSlopeCorrUseCharPoint;

        /// <summary>
        /// Creating the struct with default leaves both arrays null, so use this constructor before
        /// marshalling.
        /// </summary>
        public QMSL_GSM_EnhLinTx_Cal_Control(int value)
        {
            this.iTxNvContainer = 0;
            this.iTxNvContainer = 0;
            this.iAlgType = 0;
            this.bDoPiecewiseAdaptation = 0;
            this.bDoSlopeCorrection = 0;
            this.bDoPowerAdaptation = 0;
            this.bSlopeCorrAlignLow = 0;
            this.bSlopeCorrUseDutPoint = new UInt16[64];
            this.bSlopeCorrUseCharPoint = new UInt16[64];
        }
    }

    /// <summary>
    /// Each per-channel array has SizeConst 3, so the managed arrays must have length 3.
    /// iNumChannels tells how many of those slots hold data.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_EnhLinTx_Cal_Data
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint iNumChannels;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I8)]
        public QMSL_GSM_Polar_Cal_Frequency[] iFreqMapping;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iCalRgi;
        [MarshalAs(UnmanagedType.R4)]
        public float dDacScale;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_EnhLinTx_Cal_CharCurve[] aCharCurves;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_EnhLinTx_Cal_DigGainTable[] aCharDigGain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_EnhLinTx_Cal_DigGainTable[] aDutDigGain;


        public QMSL_GSM_EnhLinTx_Cal_Data(int value)
        {
            this.iNumChannels = 0;
            this.iFreqMapping = new QMSL_GSM_Polar_Cal_Frequency[3];
            this.iCalRgi = 0;
            this.dDacScale = 0;
            this.aCharCurves = new QMSL_GSM_EnhLinTx_Cal_CharCurve[3];
            this.aCharDigGain = new QMSL_GSM_EnhLinTx_Cal_DigGainTable[3];
            this.aDutDigGain = new QMSL_GSM_EnhLinTx_Cal_DigGainTable[3];
            // Each slot is filled with a constructed instance, so nested arrays inside the curve
            // and gain tables are allocated rather than null.
            for (uint i = 0; i < 3; i++)
            {
                this.aCharCurves[i] = new QMSL_GSM_EnhLinTx_Cal_CharCurve(0);
                this.aCharDigGain[i] = new QMSL_GSM_EnhLinTx_Cal_DigGainTable(0);
                this.aDutDigGain[i] = new QMSL_GSM_EnhLinTx_Cal_DigGainTable(0);
            }
        }
    }

    /// <summary>
    /// Native layout is the three nested structs followed by a 4-byte int, with no padding between
    /// them.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Tx_Calibration_NV
    {
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type nvRev0;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data iqCalData;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oNVItem;
        [MarshalAs(UnmanagedType.I4)]
        public int iHasValidData;

        /// <summary>
        /// The byte parameter only exists to give the struct an initialising constructor.
        /// </summary>
        public QMSL_GSM_Tx_Calibration_NV(byte value)
        {
            this.nvRev0 = new QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type(0);
            this.iqCalData = new QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data(0);
            this.oNVItem = new QMSL_RFCAL_NV_Item(0);
            this.iHasValidData = 0;
        }
    }

    /// <summary>
    /// Layout is the 10-byte header, then the 4-byte marker, then the 5680-byte payload, which is
    /// 5694 bytes in all.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type
    {
        // Generic header common to all types and versions of the cal data
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_GSM_Tx_Cal_NV_Header_Type aNvHeader;

        // Information about which elements of the payload are populated
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_Variant_Marker_Type aVariantMarker;

        // Bulk of data stored for this version of the cal NV
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5680, ArraySubType = UnmanagedType.U1)]
        public Byte[] aPayload;

        /// <summary>
        /// The value is passed on to the nested constructors, which ignore it.
        /// </summary>
        public QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type(int value)
        {
            this.aNvHeader = new QMSL_GSM_Tx_Cal_NV_Header_Type(value);
            this.aVariantMarker = new QMSL_Variant_Marker_Type(value);

            // The payload length must stay 5680 to match SizeConst.
            this.aPayload = new byte[5680];
            for (int i = 0; i < aPayload.Length; i++)
            {
                aPayload[i] = 0;
            }
        }
    }

    //This structure is used for determining which blocks of cal data are available in a heterogeneous cal payload
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_Variant_Marker_Type
    {
        //Allows us to determine which of the NV structures are packed into the aPayload
        //might not seem useful now since there is no update in revision no in the header
        //but its present for a reason 
        [MarshalAs(UnmanagedType.U2)]
        public ushort iVersion;

        //bit mask indicating which data types are populated, there can theoretically be 8 per version, this is permanent
        //Bit 0i - Per Channel Data 
        //Bit 1i - IQ Ancillary Data
        //Bit 2i - AMAM (future)
        //Bit 3i - AMPM (future)
        //Bit 4i - Reserved_4
        //Bit 5i - Reserved_5
        //Bit 6i - Reserved_6
        //Bit 7i - Reserved_7
        [MarshalAs(UnmanagedType.U2)]
        public ushort iNumElements; //Redundant, can be calculated

        /// <summary>
        /// Zero in both fields marks no payload blocks as populated.
        /// </summary>
        public QMSL_Variant_Marker_Type(int value)
        {
            this.iVersion = 0;
            this.iNumElements = 0;
        }
    }

    //This header remains the same for all revs and types of cal for QMSL
    //Do not change
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Tx_Cal_NV_Header_Type
    {
        /// <summary>
        /// Counts the entries in iChannelList that are in use. The list has only 3 slots, so a
        /// valid count is 0 to 3.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte iChannelListSize;

        //For 850 GSM we have channels 128 and 251, therefore size is 2 : this is the minimum calibration for 850
        //For 1900 GSM we have channels 512 and 810, therefore size is 2 : this is the minimum calibration for 1900
        //For Dual Band GSM we have channels 128, 251 and 512, 810, therefore size is 4 : it is permissible to calibrate all 4 channels in one NV item
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.U2)]
        public ushort[] iChannelList;

        //iamamMaxPowerDbm100/iPredistortionRgi : are always calibrated for even if the subclass does not do a AMAM respective AMPM calibration
        //because these parameters are needed at the handset side to interpolate between the AMAM/AMPM Curves
        [MarshalAs(UnmanagedType.I2)]
        public short iamamMaxPowerDbm100; //This is the power above which we increase the slew rate of the power ramp to ensure that we don't go into AMAM/AMPM this is in dBM

        /// <summary>
        /// Stored in one byte, so values above 255 cannot be represented.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte iPredistortionRgi; //The TX LNA operates in Range 2 while doing predistortion - this is the technology specific RGI for Range 2

        /// <summary>
        /// With Pack = 1 the header is 1 + 3 x 2 + 2 + 1 = 10 bytes, and iChannelList must keep
        /// exactly 3 entries.
        /// </summary>
        public QMSL_GSM_Tx_Cal_NV_Header_Type(int value)
        {
            this.iChannelListSize = 0;
            this.iChannelList = new ushort[3];
            this.iamamMaxPowerDbm100 = 0;
            this.iPredistortionRgi = 0;
            for (int i = 0; i < iChannelList.Length; i++)
            {
                iChannelList[i] = 0;
            }
        }
    }
}
