/*
 * Sends one GSM pre-distortion calibration call to a native library through unmanaged memory. A
 * result struct and an NV-channel struct are copied into unmanaged buffers and passed by pointer,
 * then read back so the caller's ref arguments hold what the buffers contain afterwards. Before
 * any memory is allocated, the managed sizes are checked using VerifyStructureSize, and a mismatch
 * aborts with a critical TestApplicationException. The NV-channel struct is not marshaled
 * directly: its nested arrays are flattened into QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct on the
 * way in and unflattened on the way out, so the two mappings must stay in step. Both buffers are
 * released in a finally block, and memory usage can optionally be logged around the marshaling.
 */
namespace QMSL_Interfacing
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using testapplication;

#pragma warning restore 1591

    public partial class QMSL
    {
        /// <summary>
        /// This function retrieves the results of a digital pre-distortion processing operation from QMSL.
        /// </summary>
        /// <param name="iNvModeId">NV Mode parameter specifying the mode identifier.</param>
        /// <param name="aGSM_PreDist_Cal">Container for processed results.</param>
        /// <param name="aGSM_PreDist_Cal_NV">Container for NV item data set in the calibration process.</param>
        /// <param name="bCachedByNVManager">Flag passed to QLIB describing whether the results are cached by the NV manager.</param>
        /// <returns>Error code.</returns>
        public static byte QLIB_RFCAL_GSM_Tx_Linear_Process_Swapped_PreDist_Cal_Results(
                ushort iNvModeId,
                ref QMSL_GSM_PreDist_Cal_Result aGSM_PreDist_Cal,
                ref QMSL_GSM_PreDist_Cal_NV_Chan_struct aGSM_PreDist_Cal_NV,
                byte bCachedByNVManager)
        {
            // Holds the status byte from the native call. It is returned unchanged and never
            // inspected here, so deciding whether the call succeeded is left to the caller.
            byte ret;
            IntPtr ptr1 = IntPtr.Zero; // pointer to aGSM_PreDist_Cal
            IntPtr ptr2 = IntPtr.Zero; // pointer to aGSM_PreDist_Cal_NV
            // Everything that allocates or can throw sits inside try, so the finally block below
            // runs on every path. This includes the size check throwing before any buffer exists.
            try
            {
                // Used only to format the memory figure for the optional diagnostic log messages.
                string lDisplay;
                // Flat counterpart of aGSM_PreDist_Cal_NV. This struct, not the nested managed
                // one, is copied into the second native buffer and later read back from it.
                QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct aGSM_PreDist_Cal_NV_Unmanaged_struct = new QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(0);
                // Marshal.SizeOf gives the unmanaged (marshaled) size of the struct. The same
                // number of bytes is later requested from AllocHGlobal for the first buffer.
                int managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_Result_Actual = Marshal.SizeOf(aGSM_PreDist_Cal);
                // Receives a value through the ref argument of the first VerifyStructureSize call;
                // the method does not read it again.
                int managedStructErrorSzCheck_new_QMSL_GSM_PreDist_Cal_Result = int.MinValue;
                // Size of the nested managed NV-channel struct. It is used only in the size check
                // and is not the size allocated for the second buffer.
                int managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_NV_Chan_struct_Actual = Marshal.SizeOf(aGSM_PreDist_Cal_NV);
                // Seeded with int.MinValue and filled through the ref argument of the second
                // VerifyStructureSize call. It is then compared with the flat struct's size, so it
                // is the value that ties the flattened layout to the NV-channel layout.
                int managedStructErrorSzCheck_new_QMSL_GSM_PreDist_Cal_NV_Chan_struct = int.MinValue;
                // This size drives the second AllocHGlobal, because that buffer must hold the flat
                // struct that StructureToPtr writes.
                int managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct_Actual = Marshal.SizeOf(aGSM_PreDist_Cal_NV_Unmanaged_struct);
                // The three tests run left to right with short-circuit ||. A nonzero return from
                // either VerifyStructureSize call rejects the call, and so does a flat-struct size
                // that differs from the value written into the NV-channel ref variable. Example:
                // if the flat struct marshals to N bytes and the second call wrote N, the third
                // test passes; any other value throws. If the first call returns nonzero, the
                // second is skipped and its ref variable keeps int.MinValue, but the exception is
                // raised anyway.
                if (VerifyStructureSize("QMSL_GSM_PreDist_Cal_Result", managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_Result_Actual, ref managedStructErrorSzCheck_new_QMSL_GSM_PreDist_Cal_Result) != 0
                    || VerifyStructureSize("QMSL_GSM_PreDist_Cal_NV_Chan_struct", managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_NV_Chan_struct_Actual, ref managedStructErrorSzCheck_new_QMSL_GSM_PreDist_Cal_NV_Chan_struct) != 0
                    || managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct_Actual != managedStructErrorSzCheck_new_QMSL_GSM_PreDist_Cal_NV_Chan_struct)
                {
                    // Thrown before any AllocHGlobal, so both pointers are still IntPtr.Zero. The
                    // finally block then skips DestroyStructure and only frees zero pointers.
                    throw new TestApplicationException(
                          TestAppErrorCode.QualcommQMSL_StructSiseMismatch,
                          "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of Pre Distortion Structures are MISMATCHED",
                          System.Diagnostics.TraceEventType.Critical);
                }

                // assign members to aGSM_PreDist_Cal_NV_Unmanaged_struct
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].AMAM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfBytes;
                // Second AM-AM leaf of block 0. The five-field pattern repeats with only the Nv
                // index changing.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].AMAM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfBytes;
                // AM-PM leaves copy the AMPM value field instead of AMAM. Otherwise they have the
                // same five-member shape as the AM-AM leaves.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].AMPM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].AMPM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfBytes;
                // Block 1 repeats the same twenty-field sequence for aAMAM_AMPM_NV[1]. Adding or
                // removing a flat field here requires the matching change in the read-back section
                // after the native call.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].AMAM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].AMAM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].AMPM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfBytes;
                // Block 2 is the last one. Only indices 0 to 2 are addressed, so any further
                // aAMAM_AMPM_NV entries in the managed struct are not passed to the library.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].AMAM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].AMAM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].AMPM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfBytes;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].AMPM;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfBytes;
                // The dynamic-range item carries a maximum and a minimum power alongside its own
                // oNVitem, so it adds six flat fields.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.DynamicRangeMaxPow = aGSM_PreDist_Cal_NV.aDyanmicRange.iMaxPower;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.DynamicRangeMinPow = aGSM_PreDist_Cal_NV.aDyanmicRange.iMinPower;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.DynamicRangeNVItemEnum = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.DynamicRangeNVItemName = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.DynamicRangeNVItemItemData = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.DynamicRangeNVItemNOBytes = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfBytes;
                // CalRGIMinPow is the flat slot for aCalRGI.iPredistRGI. The read-back below uses
                // the same pairing in reverse.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.CalRGIMinPow = aGSM_PreDist_Cal_NV.aCalRGI.iPredistRGI;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.CalRGINVItemEnum = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNVenum;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.CalRGINVItemName = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.sNVName;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.CalRGINVItemItemData = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aNVItemData;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.CalRGINVItemNOBytes = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfBytes;
                // The last four members are assigned as whole values without being flattened.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.afreqErrEstimate = aGSM_PreDist_Cal_NV.afreqErrEstimate;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.aDelayEstimate = aGSM_PreDist_Cal_NV.aDelayEstimate;
                aGSM_PreDist_Cal_NV_Unmanaged_struct.aMinPowerInEdgeDuration = aGSM_PreDist_Cal_NV.aMinPowerInEdgeDuration;
                // iHasValidData travels to the library and back with the rest. After the call it
                // holds whatever the second buffer contains.
                aGSM_PreDist_Cal_NV_Unmanaged_struct.iHasValidData = aGSM_PreDist_Cal_NV.iHasValidData;

                // Allocation happens only after the size check and the forward copy have
                // completed. From here on, a failure leaves nonzero pointers for the finally block
                // to release.
                ptr1 = Marshal.AllocHGlobal(managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_Result_Actual);
                // Sized by the flat struct, not the nested one, because the flat type is what
                // StructureToPtr writes into this buffer.
                ptr2 = Marshal.AllocHGlobal(managedStructErrorSzCheck_QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct_Actual);
                // Optional diagnostics, gated by a Testapplication flag, log heap size at
                // checkpoints around the marshaling. They do not change the data passed to the
                // library.
                if (Testapplication.PerformGetTotalMemory)
                {
                    // Each checkpoint logs a labelled marker message first, then the memory figure
                    // as a separate message, both at Information level under the same category.
                    Testapplication.Logger.LogMessage(
                        Testapplication.EQUIP_NAME_FOR_LOGGING,
                        "Qualcomm Gsm Tx Sweep Phasing",
                        "QLIB_RFCAL_GSM_Tx_Linear_Process_Swapped_PreDist_Cal_Results - 1 - Just before GC.GetTotalMemory(false)",
                        System.Diagnostics.TraceEventType.Information);

                    // GetTotalMemory(false) reads the current managed heap size without forcing a
                    // collection.
                    lDisplay = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(false));
                    Testapplication.Logger.LogMessage(
                      Testapplication.EQUIP_NAME_FOR_LOGGING,
                      "Qualcomm Gsm Tx Sweep Phasing",
                      lDisplay,
                      System.Diagnostics.TraceEventType.Information);
                }

                // fDeleteOld is false because the buffer was just allocated and holds no earlier
                // structure whose sub-allocations would need freeing. Writing the caller's result
                // struct also means the buffer starts with those values rather than with
                // uninitialized memory.
                Marshal.StructureToPtr(aGSM_PreDist_Cal, ptr1, false);
                // The flat struct is written here, not aGSM_PreDist_Cal_NV, which is why the
                // field-by-field copy above must finish before this step.
                Marshal.StructureToPtr(aGSM_PreDist_Cal_NV_Unmanaged_struct, ptr2, false);

                // Second checkpoint, logged after both structs have been marshaled.
                if (Testapplication.PerformGetTotalMemory)
                {
                    Testapplication.Logger.LogMessage(
                      Testapplication.EQUIP_NAME_FOR_LOGGING,
                      "Qualcomm Gsm Tx Sweep Phasing",
                      "QLIB_RFCAL_GSM_Tx_Linear_Process_Swapped_PreDist_Cal_Results - 2 - Just before GC.GetTotalMemory(false)",
                      System.Diagnostics.TraceEventType.Information);

                    // Passing true makes GetTotalMemory wait for a garbage collection before
                    // measuring. The logged value therefore excludes collectable objects, and the
                    // call can take noticeably longer.
                    lDisplay = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(true));
                    Testapplication.Logger.LogMessage(
                      Testapplication.EQUIP_NAME_FOR_LOGGING,
                      "Qualcomm Gsm Tx Sweep Phasing",
                      lDisplay,
                      System.Diagnostics.TraceEventType.Information);
                }

                // Third checkpoint, immediately before the native call; it also forces a
                // collection before measuring.
                if (Testapplication.PerformGetTotalMemory)
                {
                    Testapplication.Logger.LogMessage(
                        Testapplication.EQUIP_NAME_FOR_LOGGING,
                        "Qualcomm Gsm Tx Sweep Phasing",
                        "QLIB_RFCAL_GSM_Tx_Linear_Process_Swapped_PreDist_Cal_Results - 3 - Just before GC.GetTotalMemory(false)",
                        System.Diagnostics.TraceEventType.Information);

                    lDisplay = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(true));
                    Testapplication.Logger.LogMessage(
                      Testapplication.EQUIP_NAME_FOR_LOGGING,
                      "Qualcomm Gsm Tx Sweep Phasing",
                      lDisplay,
                      System.Diagnostics.TraceEventType.Information);
                }

                // The bridge receives raw pointers to the two buffers, so the library works on
                // them in place using the sizes checked above. The qmslResource member of this
                // partial class is passed first, and iNvModeId and bCachedByNVManager are
                // forwarded unchanged.
                ret = QMSL_ILBridge._QLIB_RFCAL_GSM_Tx_Linear_Process_Swapped_PreDist_Cal_Results(
                    qmslResource,
                    iNvModeId,
                    ptr1,
                    ptr2,
                    bCachedByNVManager);

                QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct aGSM_PreDist_Cal_NV_Unmanaged_struct_var = new QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(0);
                // Both buffers are read back after the call. aGSM_PreDist_Cal receives the
                // processed results the library wrote into the first buffer.
                aGSM_PreDist_Cal = (QMSL_GSM_PreDist_Cal_Result)Marshal.PtrToStructure(ptr1, typeof(QMSL_GSM_PreDist_Cal_Result));
                // The second buffer is decoded as the flat type it was written with. This
                // read-back runs whatever byte the library returned, so the caller's structs are
                // overwritten even when ret signals an error.
                aGSM_PreDist_Cal_NV_Unmanaged_struct_var = ((QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct)Marshal.PtrToStructure(ptr2, typeof(QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct)));

                // assign members to aGSM_PreDist_Cal_NV
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].AMAM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].AMAM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmamNv1AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].AMPM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].AMPM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes;
                // Block 1 read-back, covering the same twenty fields as the forward copy for
                // aAMAM_AMPM_NV[1].
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].AMAM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].AMAM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmamNv1AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].AMPM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes;
                // Block 2 read-back, the last of the three AM-AM/AM-PM blocks.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].AMAM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].AMAM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmamNv1AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].AMPM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].AMPM = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes;
                // The dynamic-range power limits and NV item are restored from the buffer, so any
                // values the library changed replace the caller's inputs.
                aGSM_PreDist_Cal_NV.aDyanmicRange.iMaxPower = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.DynamicRangeMaxPow;
                aGSM_PreDist_Cal_NV.aDyanmicRange.iMinPower = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.DynamicRangeMinPow;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.DynamicRangeNVItemEnum;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.DynamicRangeNVItemName;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.DynamicRangeNVItemItemData;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.DynamicRangeNVItemNOBytes;
                // iPredistRGI is restored from CalRGIMinPow, matching the forward pairing.
                aGSM_PreDist_Cal_NV.aCalRGI.iPredistRGI = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.CalRGIMinPow;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNVenum = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.CalRGINVItemEnum;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.sNVName = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.CalRGINVItemName;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aNVItemData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.CalRGINVItemItemData;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfBytes = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.CalRGINVItemNOBytes;
                // The four unflattened members are copied back as whole values.
                aGSM_PreDist_Cal_NV.afreqErrEstimate = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.afreqErrEstimate;
                aGSM_PreDist_Cal_NV.aDelayEstimate = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.aDelayEstimate;
                aGSM_PreDist_Cal_NV.aMinPowerInEdgeDuration = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.aMinPowerInEdgeDuration;
                // Last field restored. After this, the ref argument reflects the second buffer's
                // contents in every mapped field.
                aGSM_PreDist_Cal_NV.iHasValidData = aGSM_PreDist_Cal_NV_Unmanaged_struct_var.iHasValidData;
            }
            finally
            {
                // The IntPtr.Zero test skips DestroyStructure when a buffer was never allocated,
                // for example when the size check threw.
                if (ptr1 != IntPtr.Zero)
                {
                    // DestroyStructure releases unmanaged sub-allocations that StructureToPtr may
                    // have made for reference-type fields of the struct, before the block itself
                    // is freed.
                    Marshal.DestroyStructure(ptr1, typeof(QMSL_GSM_PreDist_Cal_Result));
                }
                if (ptr2 != IntPtr.Zero)
                {
                    // Names the flat type because that is the type StructureToPtr wrote into this
                    // buffer, so the fields released are the ones it marshaled.
                    Marshal.DestroyStructure(ptr2, typeof(QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct));
                }
                // FreeHGlobal returns the blocks themselves. It runs after DestroyStructure
                // because the block holds the pointers that call needs. It does nothing for an
                // IntPtr.Zero pointer.
                Marshal.FreeHGlobal(ptr1);
                Marshal.FreeHGlobal(ptr2);
            }

            // Reached only when no exception escaped. The status byte from the bridge is returned
            // as is.
            return ret;
        }
    }
}
