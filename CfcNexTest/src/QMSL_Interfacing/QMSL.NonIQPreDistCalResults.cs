/*
 * Marshals a GSM pre-distortion calibration result structure and a GSM pre-distortion NV channel
 * structure into native heap memory, calls the native QMSL routine through QMSL_ILBridge, and
 * copies the NV structure's post-call contents back into the caller's ref argument. It first
 * compares structure sizes using VerifyStructureSize and throws on any disagreement, so no native
 * call is made with a mismatched layout. The nested managed NV structure is not sent directly. It
 * is flattened field by field into QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct, and the buffer that
 * comes back is unflattened the same way. Optional memory logging brackets the marshalling, and a
 * finally block releases both native buffers on every exit path.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.Permissions;

namespace QMSL_Interfacing
{

    public partial class QMSL
    {
        #region RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results QMSL

        /// <summary>
        /// Wraps the native pre-distortion processing call. iNvModeId and bCachedByNVManager are
        /// passed through unchanged. aGSM_PreDist_Cal_NV is read before the call and overwritten
        /// from the native buffer afterwards. aGSM_NonIQ_PreDist_Cal is only marshalled in: its
        /// native buffer is freed without being copied back into the argument. The return value is
        /// the native status byte, unchanged.
        /// </summary>
        public static byte QLIB_RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results(
            UInt16 iNvModeId,
            ref QMSL_GSM_NonIQ_PreDist_Cal_Result aGSM_NonIQ_PreDist_Cal,
            ref QMSL_GSM_PreDist_Cal_NV_Chan_struct aGSM_PreDist_Cal_NV,
            byte bCachedByNVManager
            )
        {
            // Assigned only by the native call. Every path that skips the call leaves by an
            // exception, so this is never returned unassigned.
            byte return_value;

            // Both pointers start as IntPtr.Zero so the finally block can tell whether allocation
            // happened. If an exception occurs before allocation, for example during the size
            // check or the flattening, they stay zero and nothing is destroyed.
            IntPtr pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn = IntPtr.Zero;
            IntPtr pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn = IntPtr.Zero;
            // Everything from the size check to the write-back sits inside this try, so any
            // exception still reaches the finally block that releases the native buffers.
            try
            {
                string DebugOutText;


                // This flat copy is what actually goes to native code. The nested managed
                // structure is copied into it below, one member at a time.
                QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct tempPreDist_Cal_NV = new QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(0);

                // Marshal.SizeOf reports the unmanaged (marshalled) size, not the managed size.
                // The same value is used below to size the native result buffer.
                int iManaged_Struct_Size_QMSL_GSM_NonIQ_PreDist_Cal_Result = Marshal.SizeOf(aGSM_NonIQ_PreDist_Cal);
                // int.MinValue acts as a sentinel. If VerifyStructureSize leaves the ref value
                // untouched, it cannot equal any positive size, so the comparison on the flat
                // structure fails and the method throws rather than proceeding.
                int iLocalVariable_QMSL_GSM_NonIQ_PreDist_Cal_Result = int.MinValue;
                int iManaged_Struct_Size_QMSL_GSM_PreDist_Cal_NV_Chan_struct = Marshal.SizeOf(aGSM_PreDist_Cal_NV);
                int iLocalVariable_QMSL_GSM_PreDist_Cal_NV_Chan_struct = int.MinValue;
                // The size of the flat structure, not of the nested Chan structure. This decides
                // how large the native NV buffer is, so it must match the layout written by
                // StructureToPtr.
                int iManaged_Struct_Size_QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct = Marshal.SizeOf(tempPreDist_Cal_NV);

                // Any one of three conditions aborts the call: either VerifyStructureSize call
                // returns nonzero, or the flat structure's marshalled size differs from the size
                // written back into iLocalVariable_QMSL_GSM_PreDist_Cal_NV_Chan_struct. The ||
                // operator short-circuits, so the second call is skipped when the first already
                // failed.
                if ((VerifyStructureSize("QMSL_GSM_NonIQ_PreDist_Cal_Result", iManaged_Struct_Size_QMSL_GSM_NonIQ_PreDist_Cal_Result, ref iLocalVariable_QMSL_GSM_NonIQ_PreDist_Cal_Result) != 0) ||
                    (VerifyStructureSize("QMSL_GSM_PreDist_Cal_NV_Chan_struct", iManaged_Struct_Size_QMSL_GSM_PreDist_Cal_NV_Chan_struct, ref iLocalVariable_QMSL_GSM_PreDist_Cal_NV_Chan_struct) != 0) ||
                    (iManaged_Struct_Size_QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct != iLocalVariable_QMSL_GSM_PreDist_Cal_NV_Chan_struct))
                {
                    // Thrown before any allocation, so the finally block sees two zero pointers
                    // and frees nothing that matters. The Critical trace level travels with the
                    // exception.
                    throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch,
                        "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of Pre Distortion Structures are MISMATCHED",
                        TraceEventType.Critical);
                }

                //Populate the contents of tempPreDist_Cal_NV
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].AMAM;
                // Each NV item contributes five flat fields: the calibration value itself, then
                // its enum, name, data and byte count. The flat name encodes the path, so
                // AmamAmpmNV0AmamNv0... maps to aAMAM_AMPM_NV[0].aAMAM_NV[0].
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfBytes;
                // Second AMAM entry of group 0. The flattening always reads exactly indices 0 and
                // 1 of aAMAM_NV, so a shorter or null array throws here, inside the try, before
                // any native memory exists.
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].AMAM;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfBytes;

                // The AMPM half of group 0 follows the same five-field pattern, taken from
                // aAMPM_NV[0] and aAMPM_NV[1] instead of aAMAM_NV.
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].AMPM;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfBytes;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].AMPM;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfBytes;

                // Group 1. For example, AmamAmpmNV1AmpmNv0Ampm below takes
                // aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM.
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].AMAM;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfBytes;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].AMAM;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfBytes;

                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfBytes;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].AMPM;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfBytes;

                // Group 2 is the last. Altogether, three groups times two AMAM and two AMPM
                // entries gives 12 entries of five fields each, or 60 assignments, and
                // aAMAM_AMPM_NV must have at least three elements.
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].AMAM;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfBytes;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].AMAM;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfBytes;

                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].AMPM;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfBytes;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].AMPM;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNVenum;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.sNVName;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aNVItemData;
                tempPreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfBytes;

                // The dynamic range entry has two power values plus the usual four NV item fields.
                // The managed member is spelled aDyanmicRange and must be referenced with that
                // spelling.
                tempPreDist_Cal_NV.DynamicRangeMaxPow = aGSM_PreDist_Cal_NV.aDyanmicRange.iMaxPower;
                tempPreDist_Cal_NV.DynamicRangeMinPow = aGSM_PreDist_Cal_NV.aDyanmicRange.iMinPower;
                tempPreDist_Cal_NV.DynamicRangeNVItemEnum = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNVenum;
                tempPreDist_Cal_NV.DynamicRangeNVItemName = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.sNVName;
                tempPreDist_Cal_NV.DynamicRangeNVItemItemData = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aNVItemData;
                tempPreDist_Cal_NV.DynamicRangeNVItemNOBytes = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfBytes;

                // The managed iPredistRGI is stored in the flat field CalRGIMinPow. The write-back
                // below reverses this same pairing, so the two must be changed together.
                tempPreDist_Cal_NV.CalRGIMinPow = aGSM_PreDist_Cal_NV.aCalRGI.iPredistRGI;
                tempPreDist_Cal_NV.CalRGINVItemEnum = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNVenum;
                tempPreDist_Cal_NV.CalRGINVItemName = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.sNVName;
                tempPreDist_Cal_NV.CalRGINVItemItemData = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aNVItemData;
                tempPreDist_Cal_NV.CalRGINVItemNOBytes = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfBytes;

                // These three members are copied as whole values, not expanded field by field like
                // the NV items.
                tempPreDist_Cal_NV.afreqErrEstimate = aGSM_PreDist_Cal_NV.afreqErrEstimate;
                tempPreDist_Cal_NV.aDelayEstimate = aGSM_PreDist_Cal_NV.aDelayEstimate;
                tempPreDist_Cal_NV.aMinPowerInEdgeDuration = aGSM_PreDist_Cal_NV.aMinPowerInEdgeDuration;

                // Copied in and read back after the call, so the native routine's value for this
                // flag is what the caller ends up seeing.
                tempPreDist_Cal_NV.iHasValidData = aGSM_PreDist_Cal_NV.iHasValidData;

                //Allocate memory in the unmanaged memory for the two Managed Structures that have to copied and moved to native buffer
                pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn = Marshal.AllocHGlobal(iManaged_Struct_Size_QMSL_GSM_NonIQ_PreDist_Cal_Result);
                // Sized from the flat structure, because that is the structure marshalled into
                // this buffer. If this allocation throws, the first pointer is already set, and
                // the finally block releases it.
                pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn = Marshal.AllocHGlobal(iManaged_Struct_Size_QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct);

                // Diagnostic logging only. When PerformGetTotalMemory is false, none of these
                // blocks affect the marshalling or the native call.
                if (testapplication.Testapplication.PerformGetTotalMemory)
                {
                    testapplication.Testapplication.Logger.LogMessage(testapplication.Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", "QLIB_RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results - 1 - Just before GC.GetTotalMemory(false)", TraceEventType.Information);
                    // GetTotalMemory(false) reports the current estimate without forcing a
                    // collection.
                    DebugOutText = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(false));
                    testapplication.Testapplication.Logger.LogMessage(testapplication.Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", DebugOutText, TraceEventType.Information);
                }

                //copying the managed structure contents to unmanged structures
                Marshal.StructureToPtr(aGSM_NonIQ_PreDist_Cal, pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn, false);
                // The third argument, false, tells StructureToPtr not to free old contents first.
                // That is required here because freshly allocated HGlobal memory holds no earlier
                // structure. This second copy must finish before the native call.
                Marshal.StructureToPtr(tempPreDist_Cal_NV, pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn, false);

                if (testapplication.Testapplication.PerformGetTotalMemory)
                {
                    testapplication.Testapplication.Logger.LogMessage(testapplication.Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", "QLIB_RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results - 2 - Just before GC.GetTotalMemory(false)", TraceEventType.Information);
                    // Passing true forces a full garbage collection before the total is read, so
                    // this logging step can be noticeably slower than the first one.
                    DebugOutText = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(true));
                    testapplication.Testapplication.Logger.LogMessage(testapplication.Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", DebugOutText, TraceEventType.Information);
                }

                // Has the same condition and effect as the block above: a third log line and a
                // second forced-collection memory reading, taken just before the native call.
                if (testapplication.Testapplication.PerformGetTotalMemory)
                {

                    testapplication.Testapplication.Logger.LogMessage(testapplication.Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", "QLIB_RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results - 3 - Just before GC.GetTotalMemory(false)", TraceEventType.Information);
                    DebugOutText = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(true));
                    testapplication.Testapplication.Logger.LogMessage(testapplication.Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", DebugOutText, TraceEventType.Information);
                }

                //Call QMSL
                return_value = QMSL_ILBridge._QLIB_RFCAL_GSM_Tx_Linear_Process_NonIQ_PreDist_Cal_Results(qmslResource, iNvModeId, pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn, pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn, bCachedByNVManager);

                //Update the Managed Structures
                QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct aUnmanaged_PreDist_Cal_NV = new QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(0);
                // Reads the native-modified NV buffer into a new flat structure. This replaces the
                // instance built with the constructor on the line before, so only the values from
                // the buffer matter.
                aUnmanaged_PreDist_Cal_NV = (QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct)Marshal.PtrToStructure(pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn, typeof(QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct));

                // The write-back mirrors the flattening field for field, so an added flat field
                // needs a line in both sections. The same index limits apply: three groups, with
                // entries 0 and 1 in each.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].AMAM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].AMAM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmamNv1AmamNVItemNOBytes;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].AMPM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].AMPM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].AMAM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].AMAM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmamNv1AmamNVItemNOBytes;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].AMPM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].AMAM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].AMAM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmamNv1AmamNVItemNOBytes;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].AMPM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].AMPM = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes;

                // The dynamic range values and their NV item metadata are restored from the buffer
                // the same way.
                aGSM_PreDist_Cal_NV.aDyanmicRange.iMaxPower = aUnmanaged_PreDist_Cal_NV.DynamicRangeMaxPow;
                aGSM_PreDist_Cal_NV.aDyanmicRange.iMinPower = aUnmanaged_PreDist_Cal_NV.DynamicRangeMinPow;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.DynamicRangeNVItemEnum;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.DynamicRangeNVItemName;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.DynamicRangeNVItemItemData;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.DynamicRangeNVItemNOBytes;

                // CalRGIMinPow is copied back into iPredistRGI, reversing the pairing used before
                // the call.
                aGSM_PreDist_Cal_NV.aCalRGI.iPredistRGI = aUnmanaged_PreDist_Cal_NV.CalRGIMinPow;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNVenum = aUnmanaged_PreDist_Cal_NV.CalRGINVItemEnum;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.sNVName = aUnmanaged_PreDist_Cal_NV.CalRGINVItemName;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aNVItemData = aUnmanaged_PreDist_Cal_NV.CalRGINVItemItemData;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfBytes = aUnmanaged_PreDist_Cal_NV.CalRGINVItemNOBytes;

                aGSM_PreDist_Cal_NV.afreqErrEstimate = aUnmanaged_PreDist_Cal_NV.afreqErrEstimate;
                aGSM_PreDist_Cal_NV.aDelayEstimate = aUnmanaged_PreDist_Cal_NV.aDelayEstimate;
                aGSM_PreDist_Cal_NV.aMinPowerInEdgeDuration = aUnmanaged_PreDist_Cal_NV.aMinPowerInEdgeDuration;

                // Written last. If an exception occurs earlier in the write-back, the caller's
                // structure is left partly updated, but the buffers are still freed.
                aGSM_PreDist_Cal_NV.iHasValidData = aUnmanaged_PreDist_Cal_NV.iHasValidData;
            }
            finally
            {
                // DestroyStructure releases any memory the marshaller allocated for reference-type
                // fields inside the buffer. It uses the same type that StructureToPtr wrote, which
                // for the NV buffer is the flat unmanaged structure.
                if (pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn != IntPtr.Zero)
                    Marshal.DestroyStructure(pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn, typeof(QMSL_GSM_NonIQ_PreDist_Cal_Result));
                if (pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn != IntPtr.Zero)
                    Marshal.DestroyStructure(pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn, typeof(QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct));

                // FreeHGlobal does nothing for IntPtr.Zero, so these calls need no guard. They run
                // after DestroyStructure because the buffer must still exist while its contents
                // are destroyed.
                Marshal.FreeHGlobal(pQMSL_GSM_NonIQ_PreDist_Cal_Result_PtrIn);
                Marshal.FreeHGlobal(pQMSL_GSM_PreDist_Cal_NV_Chan_struct_PtrIn);
            }

            // Reached only when the try completes. Exceptions from the size check, flattening,
            // marshalling or write-back propagate to the caller after cleanup.
            return return_value;
        }


        #endregion

    }
}
