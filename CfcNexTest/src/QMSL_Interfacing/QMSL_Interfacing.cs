/*
 * Calls a native library routine that processes GSM transmit predistortion calibration results,
 * and translates the nested managed NV data to and from a flat layout the marshaler can copy in
 * one step. The method first checks that the managed structure sizes match what the native side
 * reports. It then copies every leaf of the nested NV structure (three outer table elements, each
 * with two AMAM and two AMPM entries, plus dynamic range, calibration RGI and scalar estimates)
 * into a flat struct. Both the results structure and the flat struct are written to separately
 * allocated unmanaged blocks and the native function is called with the two pointers. Afterwards
 * the flat block is read back and unpacked into the caller's nested structure, and a finally block
 * releases both blocks on every path.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using testapplication;

namespace QMSL_Interfacing
{
    public partial class QMSL
    {
        /// <summary>
        /// Returns the native function's byte result unchanged. iNvModeId and bCachedByNVManager
        /// are passed straight through. aGSM_PreDist_Cal is only sent to the library and is never
        /// updated. aGSM_PreDist_Cal_NV is both sent and overwritten with what the library leaves
        /// in the NV block. A size mismatch throws before any unmanaged memory is allocated, and an
        /// exception thrown after allocation still frees both blocks through the finally clause.
        /// </summary>
        public static byte QLIB_RFCAL_GSM_Tx_Linear_Process_PreDist_Cal_Results(ushort iNvModeId,ref QMSL_GSM_PreDist_Cal_Result aGSM_PreDist_Cal, ref QMSL_GSM_PreDist_Cal_NV_Chan_struct aGSM_PreDist_Cal_NV, byte bCachedByNVManager)
        {
            // allocate pointers and marshal not supported in structures having array of objects
            // However,marshalling of individual structures is supported
            byte retVal;
            // Starts at IntPtr.Zero so the finally block can tell whether allocation was reached.
            // An exception from the size check or the flattening leaves both pointers zero.
            IntPtr oPredist_Cal_ResultsIntPtr = IntPtr.Zero;
            // Points to the unmanaged copy of the flat NV struct. The library writes its NV
            // results into this same block, and they are read back from it after the call.
            IntPtr oPredist_Cal_NVResultsIntPtr = IntPtr.Zero;
            // Flat struct with one named field per leaf of the nested NV structure. It is built
            // before the size checks because the Marshal.SizeOf call below measures this instance.
            QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct oPredist_Cal_NVResults_Unmanagedstruct = new QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(0);
            // Unmanaged size of the caller's results structure. It is checked against the native
            // expectation and is also the byte count allocated for that structure's block.
            int iPredist_Cal_ResultsSize = Marshal.SizeOf(aGSM_PreDist_Cal);
            // Receives the size the verification call reports for the results structure. Only the
            // verification call's return value decides whether that structure passes, and this
            // value is not read afterwards.
            int iExpected_PredistCalResults = int.MinValue;

            // Size of the nested managed NV structure. It is verified on its own, separately from
            // the flat struct that is actually marshaled.
            int iPredist_Cal_NVResultsSize = Marshal.SizeOf(aGSM_PreDist_Cal_NV);
            // Starts at int.MinValue and is compared with the flat struct's size below.
            // Marshal.SizeOf never returns a negative number, so a value left unset by the
            // verification call fails that comparison and raises the mismatch exception.
            int iExpected_PredistCal_NV = int.MinValue;
            // Size of the flat struct, which is the byte count allocated for the NV block. The
            // check below requires it to equal the size reported for the nested NV structure, so
            // the flat layout occupies exactly as many bytes as the nested layout the native side
            // describes.
            int iMarshalGSM_PreDist_Cal_NV = Marshal.SizeOf(oPredist_Cal_NVResults_Unmanagedstruct);
            // The checks, flattening, allocation, call and read-back all sit in one try block so
            // the finally clause frees the unmanaged blocks whether the method succeeds or throws.
            try
            {
                // Any of three conditions aborts before allocation: a nonzero result from either
                // verification call, or a flat struct size that differs from the expected NV size.
                // For example, an expected size of 1000 bytes against a flat size of 996 throws a
                // critical TestApplicationException carrying the struct-size mismatch code. Both
                // pointers are still zero at that point, so the finally clause frees nothing.
                if ((VerifyStructureSize("QMSL_GSM_PreDist_Cal_Result", iPredist_Cal_ResultsSize, ref iExpected_PredistCalResults) != 0) ||
                    (VerifyStructureSize("QMSL_GSM_PreDist_Cal_NV_Chan_struct", iPredist_Cal_NVResultsSize, ref iExpected_PredistCal_NV) != 0) ||          
                    (iMarshalGSM_PreDist_Cal_NV != iExpected_PredistCal_NV)
                   )
                {
                    // Structure sizes are mismatched, then the marshaling would not happen correctly
                    throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of Pre Distortion Structures are MISMATCHED",
                        System.Diagnostics.TraceEventType.Critical);
                }

                //
                // We would need to marshal the inner structures first,because of the variable length data
                //

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].AMAM;
                // Each table entry sends seven values: its AMAM or AMPM value, then six fields of
                // its oNVitem (enum, name, item data, byte count, RF item data and the count of
                // valid RF bytes). Every group below repeats this pattern in the same order.
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aNVItemData;
                // Each count travels with the data it describes: iNumOfBytes with aNVItemData, and
                // iNumOfValidBytesInRFItemData with aRFNVItemData. Both values of a pair come from
                // the same entry, so they stay consistent in the flat block.
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0AmamNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv0AmamNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfValidBytesInRFItemData;

                // The flat field names encode the source indices. AmamAmpmNV{i} selects
                // aAMAM_AMPM_NV[i], and AmamNv{j} or AmpmNv{j} selects aAMAM_NV[j] or aAMPM_NV[j].
                // An entry added to the mapping needs a matching field group here, in the
                // read-back below and in the flat struct itself.
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].AMAM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1AmamNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmamNv1AmamNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfValidBytesInRFItemData;

                // AMPM entries send the AMPM value where AMAM entries send AMAM. They carry the
                // same six NV item fields.
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].AMPM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0AmpmNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].AMPM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1AmpmNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV0AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfValidBytesInRFItemData;

                // Outer element 1. The caller's structure must hold at least three outer elements,
                // each with at least two AMAM and two AMPM entries. A shorter or null array throws
                // during flattening, before any unmanaged memory exists.
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].AMAM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0AmamNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv0AmamNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].AMAM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1AmamNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmamNv1AmamNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0AmpmNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].AMPM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1AmpmNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV1AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfValidBytesInRFItemData;

                // Outer element 2, the last one flattened. Outer elements past index 2 and inner
                // entries past index 1 are neither sent to the library nor updated afterwards.
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].AMAM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0AmamNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv0AmamNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1Amam = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].AMAM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1AmamNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1AmamNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1AmamNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1AmamNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1AmamNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmamNv1AmamNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].AMPM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0AmpmNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfValidBytesInRFItemData;

                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1Ampm = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].AMPM;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1AmpmNVItemEnum = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1AmpmNVItemName = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1AmpmNVItemItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1AmpmNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.AmamAmpmNV2AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfValidBytesInRFItemData;
                
                // The dynamic range sends two scalar powers, maximum and minimum, followed by the
                // same six NV item fields used by the table entries, all under
                // DynamicRange-prefixed flat names.
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeMaxPow = aGSM_PreDist_Cal_NV.aDyanmicRange.iMaxPower;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeMinPow = aGSM_PreDist_Cal_NV.aDyanmicRange.iMinPower;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeNVItemEnum = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeNVItemName = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeNVItemItemData = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeNVItemNOBytes = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeNVItemRFNVItemData = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.DynamicRangeNVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfValidBytesInRFItemData;

                // The flat field CalRGIMinPow carries aCalRGI.iPredistRGI. The read-back uses the
                // same pairing, so the value round-trips through that field.
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGIMinPow = aGSM_PreDist_Cal_NV.aCalRGI.iPredistRGI;
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGINVItemEnum = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNVenum;
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGINVItemName = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.sNVName;
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGINVItemItemData = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGINVItemNOBytes = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfBytes;
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGINVItemRFNVItemData = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aRFNVItemData;
                oPredist_Cal_NVResults_Unmanagedstruct.CalRGINVItemNumOfValidBytesInRFItemData = aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfValidBytesInRFItemData;

                // These top-level values have no NV item attached and are copied across directly.
                oPredist_Cal_NVResults_Unmanagedstruct.afreqErrEstimate = aGSM_PreDist_Cal_NV.afreqErrEstimate;
                oPredist_Cal_NVResults_Unmanagedstruct.aDelayEstimate = aGSM_PreDist_Cal_NV.aDelayEstimate;
                oPredist_Cal_NVResults_Unmanagedstruct.aMinPowerInEdgeDuration = aGSM_PreDist_Cal_NV.aMinPowerInEdgeDuration;
                // iHasValidData is sent in but is later overwritten with whatever value the
                // library leaves in the block.
                oPredist_Cal_NVResults_Unmanagedstruct.iHasValidData = aGSM_PreDist_Cal_NV.iHasValidData;

                // Allocate pointers for marshalling - each structure need to be allocated separately   
                oPredist_Cal_ResultsIntPtr = Marshal.AllocHGlobal(iPredist_Cal_ResultsSize);
                // The two blocks are allocated separately, one with the results size and one with
                // the flat struct size. AllocHGlobal memory starts uninitialized, so
                // StructureToPtr below is called with fDeleteOld false: the blocks hold no earlier
                // structure to release.
                oPredist_Cal_NVResultsIntPtr = Marshal.AllocHGlobal(iMarshalGSM_PreDist_Cal_NV);
                // Holds each formatted memory reading only while it is logged.
                string strTotMemory;
                // The three memory-logging blocks run only when this flag is set. They read heap
                // figures and write log entries, and nothing they do changes the data passed to
                // the library.
                if (Testapplication.PerformGetTotalMemory == true)
                {
                    // Marks the first checkpoint, taken after allocation and before any structure
                    // is copied into unmanaged memory.
                    Testapplication.Logger.LogMessage(Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing",
                        "QLIB_RFCAL_GSM_Tx_Linear_Process_PreDist_Cal_Results - 1 - Just before GC.GetTotalMemory(false)",
                        System.Diagnostics.TraceEventType.Information);
                    // Get Memory details of garbage collector 
                    strTotMemory = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(false));
                    // GC.GetTotalMemory(false) returns the current estimate without waiting for a
                    // collection, which gives a baseline before the marshaling.
                    Testapplication.Logger.LogMessage(Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing",
                        strTotMemory, System.Diagnostics.TraceEventType.Information);
                }
                // Just marshal the simple structures - Complex structure need to be marshaled inner
                // structures first which are then connected to the outer parent structures
                Marshal.StructureToPtr(aGSM_PreDist_Cal, oPredist_Cal_ResultsIntPtr, false);
                // The results structure has just been copied into its block, and this line copies
                // the flat NV struct into the other. Both copies must happen after allocation and
                // before the native call. Any memory the marshaler allocates for fields inside
                // either block is released by DestroyStructure in the finally clause.
                Marshal.StructureToPtr(oPredist_Cal_NVResults_Unmanagedstruct, oPredist_Cal_NVResultsIntPtr, false);

                // Second checkpoint, taken once both structures are in unmanaged memory.
                if (Testapplication.PerformGetTotalMemory == true)
                {
                    Testapplication.Logger.LogMessage(Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing", "QLIB_RFCAL_GSM_Tx_Linear_Process_PreDist_Cal_Results " +
                        " - 2 -  Just before GC.GetTotalMemory(true)",
                        System.Diagnostics.TraceEventType.Information);
                    // Passing true forces a full collection before the reading. The figure
                    // therefore excludes collectable garbage, but each call pays for a collection
                    // whenever the flag is set.
                    strTotMemory = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(true));
                    Testapplication.Logger.LogMessage(Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing",
                        strTotMemory, System.Diagnostics.TraceEventType.Information);
                }
               // Third checkpoint, taken immediately before the native call.
               if (Testapplication.PerformGetTotalMemory == true)
                {
                    // Get Memory details of garbage collector 
                    Testapplication.Logger.LogMessage(Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing",
                        "QLIB_RFCAL_GSM_Tx_Linear_Process_PreDist_Cal_Results" +
                        " - 3 - Just before GC.GetTotalMemory(false)",
                        System.Diagnostics.TraceEventType.Information);
                    // This reading also passes true, so a second collection is forced before the
                    // value is formatted and logged.
                    strTotMemory = string.Format("Total Memory:\t {0} ", GC.GetTotalMemory(true));
                    Testapplication.Logger.LogMessage(Testapplication.EQUIP_NAME_FOR_LOGGING, "Qualcomm Gsm Tx Sweep Phasing",
                        strTotMemory, System.Diagnostics.TraceEventType.Information);
                }
                // Make the call to the Lib
                retVal = QMSL_ILBridge._QLIB_RFCAL_GSM_Tx_Linear_Process_PreDist_Cal_Results(qmslResource, iNvModeId, oPredist_Cal_ResultsIntPtr,
                                                                                oPredist_Cal_NVResultsIntPtr, bCachedByNVManager);
                // At this point retVal holds the library's status and the NV block holds whatever
                // the library wrote. Nothing here inspects retVal, so the read-back runs for every
                // return value and only the caller decides from the returned byte.
                QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct oPredist_Cal_NVResult_Unmanagedstruct2 = new QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(0);
                // PtrToStructure builds a fresh managed copy of the flat struct from the block the
                // library has just written. That copy replaces the instance constructed on the
                // previous statement.
                oPredist_Cal_NVResult_Unmanagedstruct2 = (QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct)Marshal.PtrToStructure(oPredist_Cal_NVResultsIntPtr,
                                                            typeof(QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct));

                //
                // Get the data back from the IntPtr
                //
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].AMAM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0Amam;
                // The unpacking mirrors the flattening field for field and index for index, so the
                // caller's nested structure ends up reflecting the library's output. The results
                // structure is not read back, and any changes the library made to its block are
                // discarded when that block is freed.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0AmamNVItemName ;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0AmamNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[0].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv0AmamNVItemNumOfValidBytesInRFItemData;

                // Each group restores the same seven values it sent. A field that is flattened but
                // not restored here would silently keep the caller's pre-call value.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].AMAM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1AmamNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMAM_NV[1].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmamNv1AmamNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].AMPM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0AmpmNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[0].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].AMPM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1AmpmNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[0].aAMPM_NV[1].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV0AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData;

                // Outer element 1 read-back, using the same flat names as the flattening for that
                // element.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].AMAM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0AmamNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[0].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv0AmamNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].AMAM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1AmamNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMAM_NV[1].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmamNv1AmamNVItemNumOfValidBytesInRFItemData;


                // The AMPM entries of outer element 1 restore the AMPM value in place of AMAM,
                // followed by the same NV item fields.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].AMPM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0AmpmNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[0].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].AMPM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1AmpmNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[1].aAMPM_NV[1].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV1AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData;

                // Outer element 2 read-back, the last table group.
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].AMAM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.sNVName =oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0AmamNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[0].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv0AmamNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].AMAM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1Amam;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1AmamNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1AmamNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1AmamNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1AmamNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1AmamNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMAM_NV[1].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmamNv1AmamNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].AMPM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0AmpmNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[0].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData;

                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].AMPM = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1Ampm;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1AmpmNVItemEnum;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1AmpmNVItemName;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1AmpmNVItemItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1AmpmNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aAMAM_AMPM_NV[2].aAMPM_NV[1].oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.AmamAmpmNV2AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData;

            
                // The dynamic range powers and NV item come back from the DynamicRange-prefixed
                // flat fields they were sent in.
                aGSM_PreDist_Cal_NV.aDyanmicRange.iMaxPower = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeMaxPow;   
                aGSM_PreDist_Cal_NV.aDyanmicRange.iMinPower = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeMinPow;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeNVItemEnum;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeNVItemName;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeNVItemItemData;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeNVItemNOBytes;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeNVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aDyanmicRange.oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.DynamicRangeNVItemNumOfValidBytesInRFItemData;

                // iPredistRGI is restored from CalRGIMinPow, matching the pairing used during
                // flattening.
                aGSM_PreDist_Cal_NV.aCalRGI.iPredistRGI = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGIMinPow;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNVenum = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGINVItemEnum;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.sNVName = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGINVItemName ;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGINVItemItemData;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfBytes = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGINVItemNOBytes;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.aRFNVItemData = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGINVItemRFNVItemData;
                aGSM_PreDist_Cal_NV.aCalRGI.oNVitem.iNumOfValidBytesInRFItemData = oPredist_Cal_NVResult_Unmanagedstruct2.CalRGINVItemNumOfValidBytesInRFItemData;

                // The scalar estimates come back directly, in the same order they were sent.
                aGSM_PreDist_Cal_NV.afreqErrEstimate = oPredist_Cal_NVResult_Unmanagedstruct2.afreqErrEstimate;
                aGSM_PreDist_Cal_NV.aDelayEstimate = oPredist_Cal_NVResult_Unmanagedstruct2.aDelayEstimate;
                aGSM_PreDist_Cal_NV.aMinPowerInEdgeDuration = oPredist_Cal_NVResult_Unmanagedstruct2.aMinPowerInEdgeDuration;
                // iHasValidData is restored last. It reflects the library's output rather than the
                // caller's input.
                aGSM_PreDist_Cal_NV.iHasValidData = oPredist_Cal_NVResult_Unmanagedstruct2.iHasValidData;
            }
            finally
            {
                // Each DestroyStructure call is guarded so a null pointer is never passed in when
                // an exception came before allocation. DestroyStructure releases memory the
                // marshaler allocated for fields inside a block, but not the block itself.
                if (oPredist_Cal_ResultsIntPtr != IntPtr.Zero)
                    Marshal.DestroyStructure(oPredist_Cal_ResultsIntPtr, typeof(QMSL_GSM_PreDist_Cal_Result));
                // The NV block is destroyed using the flat struct type, the same type it was
                // written with. The nested NV type would describe a different layout.
                if (oPredist_Cal_NVResultsIntPtr != IntPtr.Zero)
                    Marshal.DestroyStructure(oPredist_Cal_NVResultsIntPtr, typeof(QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct));

                // FreeHGlobal releases the blocks themselves, after DestroyStructure has released
                // anything they point to. It does nothing for IntPtr.Zero, so these two calls need
                // no guard.
                Marshal.FreeHGlobal(oPredist_Cal_ResultsIntPtr);
                Marshal.FreeHGlobal(oPredist_Cal_NVResultsIntPtr);
            }
            
            // Returns the native function's byte unchanged. The size mismatch path never reaches
            // this line because it throws before the call.
            return retVal;
        }
    }

}
