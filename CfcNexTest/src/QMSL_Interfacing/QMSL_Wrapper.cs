/// @file  QMSL_Wrapper.cs
/// @brief This file acts as C# Wrapper class to access all functionalities of QMSL.dll

using QMSL_Interfacing;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace QMSL_Interfacing
{
    public partial class QMSL
    {
        /// <summary>
		/// Generates the GSM V4 transmit calibration NV data, including the DPD results, through QMSL. The managed structure sizes are \n
		/// first verified against the QMSL dll, then the structures are marshalled to the native call and the NV structure is updated \n
		/// with the values returned by QMSL.
		/// </summary>
		/// <param name="iNvModeId">(Input) valid values are as specified in <see cref="QMSL_DEVICE_TYPE"/></param>
		/// <param name="iChainId">(Input) 0 for Primary chain and 1 for Diversity chain</param>
		/// <param name="aGSM_V4_PCL_Cal">(Input/Output) PCL power backoff values for the MIN_APC, NOM_APC, and MAX_APC levels and frequency in MHz</param>
		/// <param name="aGSM_V4_DPD_Control"> (Input) Structure containing the DPD Input Control Variables</param>
		/// <param name="aGSM_V4_DPD_Data"> (Input/Output) Structure containing the DPD Input + Processed Data</param>
		/// <param name="aGSM_Tx_Cx_Cal_NV"> (Input) Structure containing NV Rev0 header,payload and NV item</param>
		/// <param name="iOrgPayloadSize"> (Input) Tx original NV load size</param>
		/// <param name="bCachedByNVManager"> (Input) Flag to utilize the cached read value by NV manager rather than resending NV_Read</param>
		/// <returns>Status returned by QMSL</returns>
		public static byte QLIB_RFCal_GSM_V4_Cal_Tx_Generate_NV(UInt16 iNvModeId, byte iChainId, ref QMSL_GSM_V4_PCL_Cal_Result aGSM_V4_PCL_Cal, ref QMSL_GSM_EnhLinTx_Cal_Control aGSM_V4_DPD_Control, ref QMSL_GSM_EnhLinTx_Cal_Data aGSM_V4_DPD_Data, ref QMSL_GSM_Tx_Calibration_NV aGSM_Tx_Cx_Cal_NV, UInt32 iOrgPayloadSize, byte bCachedByNVManager)
        {
            // status is assigned only by the native call inside the try. An exception anywhere
            // before that call propagates out of the method, so the return at the end is reached
            // only after QMSL has run and produced a status.
            byte status;
            int iVariantMarkerVersion = 0;
            // The four buffer handles start as IntPtr.Zero so the finally block can free all of
            // them even when an exception stops the method before some are allocated. FreeHGlobal
            // does nothing for IntPtr.Zero.
            IntPtr managedPtr_aGSM_V4_PCL_Cal = IntPtr.Zero;
            IntPtr managedPtr_aGSM_V4_DPD_Control = IntPtr.Zero;
            IntPtr managedPtr_aGSM_V4_DPD_Data = IntPtr.Zero;
            IntPtr managedPtr_aGSM_V4_Tx_Cal_NV = IntPtr.Zero;
            // comparionValue is the shared ref target for every size check except the
            // QMSL_GSM_Tx_Calibration_NV one. That check is given its own variable, so whatever it
            // leaves there is kept for the comparison made inside the try.
            int comparionValue = 0;

            // Starts at Int32.MinValue (-2147483648), a size no structure can have. Unless the
            // QMSL_GSM_Tx_Calibration_NV check stores a size here, the later comparison with the
            // flat Rev0 unmanaged structure cannot match and throws. It is passed to the NV
            // container check, not the PCL check.
            int aGSM_V4_PCL_Cal_unmanaged_size = Int32.MinValue;
            // The three top-level parameter types are checked one by one against the dll, in the
            // order PCL result, DPD control, DPD data. A nonzero result from VerifyStructureSize
            // counts as a mismatch and throws with that type's name before any native memory is
            // allocated.
            if (VerifyStructureSize("QMSL_GSM_V4_PCL_Cal_Result", Marshal.SizeOf(aGSM_V4_PCL_Cal), ref comparionValue) != 0)
            {
                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_V4_PCL_Cal_Result are MISMATCHED", TraceEventType.Critical);
            }
            if (VerifyStructureSize("QMSL_GSM_EnhLinTx_Cal_Control", Marshal.SizeOf(aGSM_V4_DPD_Control), ref comparionValue) != 0)
            {
                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_EnhLinTx_Cal_Control are MISMATCHED", TraceEventType.Critical);
            }
            if (VerifyStructureSize("QMSL_GSM_EnhLinTx_Cal_Data", Marshal.SizeOf(aGSM_V4_DPD_Data), ref comparionValue) != 0)
            {
                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_EnhLinTx_Cal_Data are MISMATCHED", TraceEventType.Critical);
            }
            // When the NV container type mismatches, the nested checks below narrow down which
            // member type differs so that the exception names the most specific one. Every path
            // inside this block ends in a throw, so execution continues past it only when the
            // container size matched.
            if (VerifyStructureSize("QMSL_GSM_Tx_Calibration_NV", Marshal.SizeOf(aGSM_Tx_Cx_Cal_NV), ref aGSM_V4_PCL_Cal_unmanaged_size) != 0)
            {
                // If the Rev0 part mismatches, its header, its variant marker and the payload
                // length constant are checked next. Otherwise the else branch checks the ancillary
                // IQ data type and the NV item type.
                if (VerifyStructureSize("QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type", Marshal.SizeOf(new QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type(0)), ref comparionValue) != 0)
                {
                    if (VerifyStructureSize("QMSL_GSM_Tx_Cal_NV_Header_Type", Marshal.SizeOf(new QMSL_GSM_Tx_Cal_NV_Header_Type(0)), ref comparionValue) != 0)
                    {
                        throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cal_NV_Header_Type are MISMATCHED", TraceEventType.Critical);
                    }
                    else
                    {
                        if (VerifyStructureSize("QMSL_Variant_Marker_Type", Marshal.SizeOf(new QMSL_Variant_Marker_Type(0)), ref comparionValue) != 0)
                        {
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_Variant_Marker_Type are MISMATCHED", TraceEventType.Critical);
                        }
                        else
                        {
                            // Here the payload length constant itself, rather than a structure
                            // size, is handed to VerifyStructureSize. A dll using a different
                            // maximum payload length is therefore reported under that constant's
                            // name.
                            if (VerifyStructureSize("GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE", GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE, ref comparionValue) != 0)
                            {
                                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE are MISMATCHED", TraceEventType.Critical);
                            }
                            // Reached when the Rev0 type mismatched but its header, variant marker
                            // and payload length all matched, so the Rev0 type as a whole is
                            // reported.
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type are MISMATCHED", TraceEventType.Critical);
                        }
                    }
                }
                else
                {
                    if (VerifyStructureSize("QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data", Marshal.SizeOf(new QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data(0)), ref comparionValue) != 0)
                    {
                        throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data are MISMATCHED", TraceEventType.Critical);
                    }
                    else
                    {
                        if (VerifyStructureSize("QMSL_RFCAL_NV_Item", Marshal.SizeOf(new QMSL_RFCAL_NV_Item(0)), ref comparionValue) != 0)
                        {
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_RFCAL_NV_Item are MISMATCHED", TraceEventType.Critical);
                        }
                        else
                        {
                            // Reached when the container mismatched while the Rev0 part, the
                            // ancillary IQ data and the NV item each matched on their own, so only
                            // the container type can be named.
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Calibration_NV are MISMATCHED", TraceEventType.Critical);
                        }
                    }
                }
            }

            try
            {
                // The variant marker version from the caller's NV structure is passed to the
                // constructor of the flat unmanaged structure. The same value is used again when
                // the result is read back after the call, so both instances are built the same
                // way.
                iVariantMarkerVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
                QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct aTx_Cx_Cal_NV_Rev0_Unmanaged_struct = new QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(iVariantMarkerVersion);
                int aTx_Cx_Cal_NV_Rev0_unmanaged_size = Marshal.SizeOf(aTx_Cx_Cal_NV_Rev0_Unmanaged_struct);

                // The flat structure that is actually sent must have the size the NV container
                // check left in aGSM_V4_PCL_Cal_unmanaged_size. For example, 1200 against 1200
                // proceeds, while 1196 against 1200, or anything against the untouched
                // Int32.MinValue, throws.
                if (aTx_Cx_Cal_NV_Rev0_unmanaged_size != aGSM_V4_PCL_Cal_unmanaged_size)
                {
                    throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct Structures are MISMATCHED", TraceEventType.Critical);
                }
                else
                {
                    //no error, ie. unmanaged sizes are same
                }
                // Copies the nested managed members into the flat fields that cross to native
                // code. Each of the four array pairs is read at indices 0, 1 and 2, so every
                // source and target array must hold at least three elements or an
                // IndexOutOfRangeException is thrown inside the try.
                for (int i = 0; i < 3; i++)
                {
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.ChannelList[i] = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[i];
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.DelayEstimate[i] = aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[i];
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.FreqErrEstimate[i] = aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[i];
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.MinPowerInEdgeDuration[i] = aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[i];
                }
                // NV item fields and header scalars are copied one to one under different names in
                // the nested and flat forms. A field added on either side has to be added both
                // here and in the copy back after the call.
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemEnum = aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemName = aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemNOBytes = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemNumOfValidBytesInRFItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.AmamMaxPowerDbm100 = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.ChannelListSize = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.PredistortionRgi = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.VariantMarkerNumElements = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.VariantMarkerVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
                // The payload is copied element by element for the full
                // GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE, not just the bytes in use. Both the
                // caller's aPayload and the flat Payload array must therefore be at least that
                // long.
                for (int i = 0; i < GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE; i++)
                {
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.Payload[i] = aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[i];
                }              

                // Native buffers are allocated only after all copying has succeeded, each sized
                // from the managed parameter it carries. The NV buffer is then filled with the
                // flat Rev0 structure rather than with aGSM_Tx_Cx_Cal_NV itself.
                managedPtr_aGSM_V4_PCL_Cal = Marshal.AllocHGlobal(Marshal.SizeOf(aGSM_V4_PCL_Cal));
                managedPtr_aGSM_V4_DPD_Control = Marshal.AllocHGlobal(Marshal.SizeOf(aGSM_V4_DPD_Control));
                managedPtr_aGSM_V4_DPD_Data = Marshal.AllocHGlobal(Marshal.SizeOf(aGSM_V4_DPD_Data));
                managedPtr_aGSM_V4_Tx_Cal_NV = Marshal.AllocHGlobal(Marshal.SizeOf(aGSM_Tx_Cx_Cal_NV));
                // GetTotalMemory(false) only reads the allocated byte count without collecting,
                // and its result is discarded.
                GC.GetTotalMemory(false);
                // fDeleteOld is false because the buffers come fresh from AllocHGlobal and hold no
                // earlier marshalled contents that would need freeing.
                Marshal.StructureToPtr(aGSM_V4_PCL_Cal, managedPtr_aGSM_V4_PCL_Cal, false);
                Marshal.StructureToPtr(aGSM_V4_DPD_Control, managedPtr_aGSM_V4_DPD_Control, false);
                Marshal.StructureToPtr(aGSM_V4_DPD_Data, managedPtr_aGSM_V4_DPD_Data, false);
                Marshal.StructureToPtr(aTx_Cx_Cal_NV_Rev0_Unmanaged_struct, managedPtr_aGSM_V4_Tx_Cal_NV, false);
                // GetTotalMemory(true) runs a full collection and waits for pending finalizers
                // before returning. The two calls force collection right before the native call,
                // and their returned counts are discarded.
                GC.GetTotalMemory(true);
                GC.GetTotalMemory(true);
                // The native call works on the four unmanaged buffers through the class-wide
                // qmslResource handle and may write results into them in place. The buffers below
                // are read back for any returned status, and the status goes to the caller
                // unchanged.
                status = QMSL_ILBridge._QLIB_RFCal_GSM_V4_Cal_Tx_Generate_NV(qmslResource, iNvModeId, iChainId, managedPtr_aGSM_V4_PCL_Cal, managedPtr_aGSM_V4_DPD_Control, managedPtr_aGSM_V4_DPD_Data, managedPtr_aGSM_V4_Tx_Cal_NV, iOrgPayloadSize, bCachedByNVManager);
                QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct unmanaged_aGSM_V4_Tx_Cal_NV = new QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(iVariantMarkerVersion);
                // PtrToStructure builds a fresh flat structure from the NV buffer, replacing the
                // instance created on the previous line. The values then travel the reverse way of
                // the copy made before the call.
                unmanaged_aGSM_V4_Tx_Cal_NV = (QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct) Marshal.PtrToStructure(managedPtr_aGSM_V4_Tx_Cal_NV, typeof(QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct));
                aGSM_V4_PCL_Cal = (QMSL_GSM_V4_PCL_Cal_Result)Marshal.PtrToStructure(managedPtr_aGSM_V4_PCL_Cal, typeof(QMSL_GSM_V4_PCL_Cal_Result));
                aGSM_V4_DPD_Data = (QMSL_GSM_EnhLinTx_Cal_Data)Marshal.PtrToStructure(managedPtr_aGSM_V4_DPD_Data, typeof(QMSL_GSM_EnhLinTx_Cal_Data));
                // The NV, PCL and DPD data buffers are copied back into their ref parameters. The
                // DPD control buffer is freed without being read, so that ref argument keeps the
                // value it was passed with.
                for (int i = 0; i < 3; i++)
                {
                    // Same three-element bound as on the way in: the flat arrays from the native
                    // side are copied into the caller's arrays at indices 0 to 2 only.
                    aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[i] = unmanaged_aGSM_V4_Tx_Cal_NV.ChannelList[i];
                    aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[i] = unmanaged_aGSM_V4_Tx_Cal_NV.DelayEstimate[i];
                    aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[i] = unmanaged_aGSM_V4_Tx_Cal_NV.FreqErrEstimate[i];
                    aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[i] = unmanaged_aGSM_V4_Tx_Cal_NV.MinPowerInEdgeDuration[i];
                }
                // These writes update the caller's variable because aGSM_Tx_Cx_Cal_NV is a ref
                // parameter. aNVItemData receives the array reference of the freshly marshalled
                // structure instead of being filled element by element, unlike the indexed arrays.
                aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemEnum;
                aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemName;
                aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemItemData;
                aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemNOBytes;
                aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemNumOfValidBytesInRFItemData;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100 = unmanaged_aGSM_V4_Tx_Cal_NV.AmamMaxPowerDbm100;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize = unmanaged_aGSM_V4_Tx_Cal_NV.ChannelListSize;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi = unmanaged_aGSM_V4_Tx_Cal_NV.PredistortionRgi;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements = unmanaged_aGSM_V4_Tx_Cal_NV.VariantMarkerNumElements;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion = unmanaged_aGSM_V4_Tx_Cal_NV.VariantMarkerVersion;
                for (int i = 0; i < GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE; i++)
                {
                    // The whole payload length is copied back, even if the native side filled
                    // fewer bytes. Entries it did not write come back as they were sent.
                    aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[i] = unmanaged_aGSM_V4_Tx_Cal_NV.Payload[i];
                }             
            }
            finally
            {
                // Runs on success and on any exception from the try. Handles still at IntPtr.Zero
                // because an exception came before allocation are ignored by FreeHGlobal.
                Marshal.FreeHGlobal(managedPtr_aGSM_V4_PCL_Cal);
                Marshal.FreeHGlobal(managedPtr_aGSM_V4_DPD_Control);
                Marshal.FreeHGlobal(managedPtr_aGSM_V4_DPD_Data);
                Marshal.FreeHGlobal(managedPtr_aGSM_V4_Tx_Cal_NV);
            }

            // Reached only when no exception occurred, and then holds the status of the native
            // call.
            return status;
        }

        /// <summary>
		/// Generates the GSM Tx DA calibration NV data from the PCL calibration results through QMSL. The managed structure sizes are \n
		/// first verified against the QMSL dll, then the structures are marshalled to the native call and the NV structure is updated \n
		/// with the values returned by QMSL.
		/// </summary>
		/// <param name="iNvModeId">(Input) valid values are as specified in <see cref="QMSL_DEVICE_TYPE"/></param>
		/// <param name="iChainId">(Input) 0 for Primary chain and 1 for Diversity chain</param>
		/// <param name="aGSM_V4_PCL_Cal">(Input/Output) PCL power backoff values for the MIN_APC, NOM_APC, and MAX_APC levels and frequency in MHz</param>
		/// <param name="aGSM_Tx_Cx_Cal_NV"> (Input) Structure containing NV Rev0 header,payload and NV item</param>
		/// <param name="iOrgPayloadSize"> (Input) Tx original NV load size</param>
		/// <param name="bCachedByNVManager"> (Input) Flag to utilize the cached read value by NV manager rather than resending NV_Read</param>
		/// <returns>Status returned by QMSL</returns>
		public static byte QLIB_RFCal_GSM_Tx_DA_Cal_Generate_NV_PCL(UInt16 iNvModeId, byte iChainId, ref QMSL_GSM_V4_PCL_Cal_Result aGSM_V4_PCL_Cal, ref QMSL_GSM_Tx_Calibration_NV aGSM_Tx_Cx_Cal_NV, UInt32 iOrgPayloadSize, byte bCachedByNVManager)
        {
            // Follows the same sequence as the V4 transmit method, but with only the PCL result
            // and the NV structure. The steps are size checks, flattening of the NV structure,
            // native buffers, the call, and the copy back into both ref parameters.
            byte status;
            int iVariantMarkerVersion = 0;
            IntPtr managedPtr_aGSM_V4_PCL_Cal = IntPtr.Zero;
            IntPtr managedPtr_aGSM_V4_Tx_Cal_NV = IntPtr.Zero;
            int comparionValue = 0;

            // Holds Int32.MinValue until the QMSL_GSM_Tx_Calibration_NV check below receives it.
            // The size comparison inside the try passes only if a real size has been stored here.
            int aGSM_V4_PCL_Cal_unmanaged_size = Int32.MinValue;
            // Only QMSL_GSM_V4_PCL_Cal_Result is checked at the top level, since no DPD structures
            // take part in this call.
            if (VerifyStructureSize("QMSL_GSM_V4_PCL_Cal_Result", Marshal.SizeOf(aGSM_V4_PCL_Cal), ref comparionValue) != 0)
            {
                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_V4_PCL_Cal_Result are MISMATCHED", TraceEventType.Critical);
            }
            // All paths inside this block throw, naming the deepest mismatching member type found
            // by the nested checks. Execution continues past the block only when the container
            // size matched.
            if (VerifyStructureSize("QMSL_GSM_Tx_Calibration_NV", Marshal.SizeOf(aGSM_Tx_Cx_Cal_NV), ref aGSM_V4_PCL_Cal_unmanaged_size) != 0)
            {
                if (VerifyStructureSize("QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type", Marshal.SizeOf(new QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type(0)), ref comparionValue) != 0)
                {
                    if (VerifyStructureSize("QMSL_GSM_Tx_Cal_NV_Header_Type", Marshal.SizeOf(new QMSL_GSM_Tx_Cal_NV_Header_Type(0)), ref comparionValue) != 0)
                    {
                        throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cal_NV_Header_Type are MISMATCHED", TraceEventType.Critical);
                    }
                    else
                    {
                        if (VerifyStructureSize("QMSL_Variant_Marker_Type", Marshal.SizeOf(new QMSL_Variant_Marker_Type(0)), ref comparionValue) != 0)
                        {
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_Variant_Marker_Type are MISMATCHED", TraceEventType.Critical);
                        }
                        else
                        {
                            if (VerifyStructureSize("GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE", GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE, ref comparionValue) != 0)
                            {
                                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE are MISMATCHED", TraceEventType.Critical);
                            }
                            // Thrown when the header, variant marker and payload constant all
                            // matched, leaving the Rev0 type itself as the mismatch.
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type are MISMATCHED", TraceEventType.Critical);
                        }
                    }
                }
                else
                {
                    if (VerifyStructureSize("QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data", Marshal.SizeOf(new QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data(0)), ref comparionValue) != 0)
                    {
                        throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data are MISMATCHED", TraceEventType.Critical);
                    }
                    else
                    {
                        if (VerifyStructureSize("QMSL_RFCAL_NV_Item", Marshal.SizeOf(new QMSL_RFCAL_NV_Item(0)), ref comparionValue) != 0)
                        {
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_RFCAL_NV_Item are MISMATCHED", TraceEventType.Critical);
                        }
                        else
                        {
                            throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Calibration_NV are MISMATCHED", TraceEventType.Critical);
                        }
                    }
                }
            }

            try
            {
                iVariantMarkerVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
                QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct aTx_Cx_Cal_NV_Rev0_Unmanaged_struct = new QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(iVariantMarkerVersion);
                int aTx_Cx_Cal_NV_Rev0_unmanaged_size = Marshal.SizeOf(aTx_Cx_Cal_NV_Rev0_Unmanaged_struct);

                // A mismatch with the size the NV container check left behind throws here, before
                // any native memory is allocated, so the finally only sees IntPtr.Zero handles.
                if (aTx_Cx_Cal_NV_Rev0_unmanaged_size != aGSM_V4_PCL_Cal_unmanaged_size)
                {
                    throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct Structures are MISMATCHED", TraceEventType.Critical);
                }
                // The index range 0 to 2 is fixed for the channel list, delay, frequency error and
                // minimum edge power arrays, as in the V4 method.
                for (int i = 0; i < 3; i++)
                {
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.ChannelList[i] = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[i];
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.DelayEstimate[i] = aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[i];
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.FreqErrEstimate[i] = aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[i];
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.MinPowerInEdgeDuration[i] = aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[i];
                }
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemEnum = aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemName = aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemNOBytes = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.NVItemNumOfValidBytesInRFItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.AmamMaxPowerDbm100 = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.ChannelListSize = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.PredistortionRgi = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.VariantMarkerNumElements = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements;
                aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.VariantMarkerVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
                // Full-length payload copy. A shorter aPayload throws IndexOutOfRangeException,
                // which still passes through the finally before leaving the method.
                for (int i = 0; i < GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE; i++)
                {
                    aTx_Cx_Cal_NV_Rev0_Unmanaged_struct.Payload[i] = aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[i];
                }

                // Only two buffers are needed here: the NV buffer receives the flat Rev0
                // structure, and the PCL buffer receives the caller's PCL results.
                managedPtr_aGSM_V4_PCL_Cal = Marshal.AllocHGlobal(Marshal.SizeOf(aGSM_V4_PCL_Cal));
                managedPtr_aGSM_V4_Tx_Cal_NV = Marshal.AllocHGlobal(Marshal.SizeOf(aGSM_Tx_Cx_Cal_NV));
                GC.GetTotalMemory(false);
                Marshal.StructureToPtr(aGSM_V4_PCL_Cal, managedPtr_aGSM_V4_PCL_Cal, false);
                Marshal.StructureToPtr(aTx_Cx_Cal_NV_Rev0_Unmanaged_struct, managedPtr_aGSM_V4_Tx_Cal_NV, false);
                GC.GetTotalMemory(true);
                GC.GetTotalMemory(true);
                // Both buffers may be modified by the native call. Afterwards the NV buffer is
                // read back into the flat form and the PCL buffer straight into aGSM_V4_PCL_Cal,
                // for any returned status.
                status = QMSL_ILBridge._QLIB_RFCal_GSM_Tx_DA_Cal_Generate_NV_PCL(qmslResource, iNvModeId, iChainId, managedPtr_aGSM_V4_PCL_Cal, managedPtr_aGSM_V4_Tx_Cal_NV, iOrgPayloadSize, bCachedByNVManager);
                QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct unmanaged_aGSM_V4_Tx_Cal_NV = new QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(iVariantMarkerVersion);
                unmanaged_aGSM_V4_Tx_Cal_NV = (QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct)Marshal.PtrToStructure(managedPtr_aGSM_V4_Tx_Cal_NV, typeof(QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct));
                aGSM_V4_PCL_Cal = (QMSL_GSM_V4_PCL_Cal_Result)Marshal.PtrToStructure(managedPtr_aGSM_V4_PCL_Cal, typeof(QMSL_GSM_V4_PCL_Cal_Result));
                // The PCL buffer is read back into the caller's aGSM_V4_PCL_Cal, and the NV
                // structure is refreshed below.
                for (int i = 0; i < 3; i++)
                {
                    // The copy back uses the same field pairs as the outward copy in reverse, so
                    // the two lists must stay in step when fields change.
                    aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[i] = unmanaged_aGSM_V4_Tx_Cal_NV.ChannelList[i];
                    aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[i] = unmanaged_aGSM_V4_Tx_Cal_NV.DelayEstimate[i];
                    aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[i] = unmanaged_aGSM_V4_Tx_Cal_NV.FreqErrEstimate[i];
                    aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[i] = unmanaged_aGSM_V4_Tx_Cal_NV.MinPowerInEdgeDuration[i];
                }
                aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemEnum;
                aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemName;
                aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemItemData;
                aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemNOBytes;
                aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData = unmanaged_aGSM_V4_Tx_Cal_NV.NVItemNumOfValidBytesInRFItemData;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100 = unmanaged_aGSM_V4_Tx_Cal_NV.AmamMaxPowerDbm100;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize = unmanaged_aGSM_V4_Tx_Cal_NV.ChannelListSize;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi = unmanaged_aGSM_V4_Tx_Cal_NV.PredistortionRgi;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements = unmanaged_aGSM_V4_Tx_Cal_NV.VariantMarkerNumElements;
                aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion = unmanaged_aGSM_V4_Tx_Cal_NV.VariantMarkerVersion;
                for (int i = 0; i < GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE; i++)
                {
                    // The payload comes back for the full constant length, so entries the native
                    // side left alone keep the values that were sent.
                    aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[i] = unmanaged_aGSM_V4_Tx_Cal_NV.Payload[i];
                }               
            }
            finally
            {
                // Frees both buffers on every exit from the try. A handle left at IntPtr.Zero
                // because an exception came before allocation is ignored.
                Marshal.FreeHGlobal(managedPtr_aGSM_V4_PCL_Cal);
                Marshal.FreeHGlobal(managedPtr_aGSM_V4_Tx_Cal_NV);
            }

            // Reached only after the native call and the copy back have both completed without an
            // exception.
            return status;
        }
    }
}
