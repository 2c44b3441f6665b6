/*
 * Wraps two native GSM Tx calibration NV-generation calls. Each one compares marshaled struct
 * sizes through VerifyStructureSize, then copies the caller's QMSL_GSM_Tx_Calibration_NV field by
 * field into a flat QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct. It marshals that struct and the
 * other inputs into HGlobal buffers and calls through QMSL_ILBridge with the shared qmslResource
 * handle. Afterwards it copies the flat struct back into the caller's ref argument. Any size
 * mismatch ends in a TestApplicationException before unmanaged memory is allocated, and finally
 * blocks free the buffers even when copying or the native call throws. The file also declares the
 * logging callback type and the bit flags that go with it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using testapplication;

namespace QMSL_Interfacing
{
  public partial class QMSL
  {
    /// <summary>
    /// Native session handle passed as the first argument to both native calls in this file; it
    /// starts as IntPtr.Zero and is not assigned in this file.
    /// </summary>
    private static IntPtr qmslResource = IntPtr.Zero;
    private static IntPtr userHandle = IntPtr.Zero;
    /// <summary>
    /// Optional log callback using the delegate declared below; it starts null and is not invoked
    /// in this file.
    /// </summary>
    public static QMSL.LoggingHandlerType LoggingHandler = (QMSL.LoggingHandlerType) null;
    public static uint ConnectedComPort = 0;

    /// <summary>
    /// The NV struct goes in, the native call may rewrite it in the unmanaged buffer, and the
    /// rewritten fields come back into aGSM_Tx_Cx_Cal_NV. aGSM_DA_Cal is only marshaled in and
    /// never read back, so it is unchanged on return. The native byte result is returned as-is.
    /// </summary>
    public static byte QLIB_RFCal_GSM_Tx_DA_Cal_Generate_NV(ushort iNvModeId, byte iChainId, ref QMSL_GSM_DA_Cal_Result aGSM_DA_Cal, ref QMSL_GSM_Tx_Calibration_NV aGSM_Tx_Cx_Cal_NV, uint iOrgPayloadSize, byte bCachedByNVManager)
    {
      byte result;
      int iVersion = 0;
      IntPtr daCalResultPtr = IntPtr.Zero;
      IntPtr txCalNvPtr = IntPtr.Zero;
      int structSize = 0;
      // Starts at int.MinValue, so unless VerifyStructureSize writes a size through the ref, the
      // size comparison inside the try block fails, because Marshal.SizeOf never returns a
      // negative value.
      int nvStructSize = int.MinValue;
      // A nonzero return from VerifyStructureSize counts as a mismatch; all of these checks run
      // before any unmanaged memory is allocated.
      if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_DA_Cal_Result), Marshal.SizeOf<QMSL_GSM_DA_Cal_Result>(aGSM_DA_Cal), ref structSize) != 0)
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_DA_Cal_Result are MISMATCHED", TraceEventType.Critical);
      // When the whole NV struct size disagrees, the nested checks probe its parts only to pick a
      // more specific message. Every branch ends in a throw, so execution continues past this
      // block only on a match.
      if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_Calibration_NV), Marshal.SizeOf<QMSL_GSM_Tx_Calibration_NV>(aGSM_Tx_Cx_Cal_NV), ref nvStructSize) != 0)
      {
        // The Rev0 part mismatched, so its header, variant marker and payload length are checked
        // in turn. The first failure names that part; if none fails, the Rev0 message is thrown.
        if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type), Marshal.SizeOf<QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type>(new QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type(0)), ref structSize) != 0)
        {
          if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_Cal_NV_Header_Type), Marshal.SizeOf<QMSL_GSM_Tx_Cal_NV_Header_Type>(new QMSL_GSM_Tx_Cal_NV_Header_Type(0)), ref structSize) != 0)
            throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cal_NV_Header_Type are MISMATCHED", TraceEventType.Critical);
          if (QMSL.VerifyStructureSize(nameof (QMSL_Variant_Marker_Type), Marshal.SizeOf<QMSL_Variant_Marker_Type>(new QMSL_Variant_Marker_Type(0)), ref structSize) != 0)
            throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_Variant_Marker_Type are MISMATCHED", TraceEventType.Critical);
          // The payload is checked as a bare length of 5680, the same count the copy loops below
          // use.
          if (QMSL.VerifyStructureSize(nameof (GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE), 5680, ref structSize) != 0)
            throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE are MISMATCHED", TraceEventType.Critical);
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type are MISMATCHED", TraceEventType.Critical);
        }
        // Rev0 matched, so the ancillary IQ data and the NV item are checked next; if both pass,
        // the whole-struct message is still thrown.
        if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data), Marshal.SizeOf<QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data>(new QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data(0)), ref structSize) != 0)
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data are MISMATCHED", TraceEventType.Critical);
        if (QMSL.VerifyStructureSize(nameof (QMSL_RFCAL_NV_Item), Marshal.SizeOf<QMSL_RFCAL_NV_Item>(new QMSL_RFCAL_NV_Item(0)), ref structSize) != 0)
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type are MISMATCHED", TraceEventType.Critical);
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Calibration_NV are MISMATCHED", TraceEventType.Critical);
      }
      try
      {
        // The caller's variant marker version is passed to the flat struct's constructor.
        iVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
        QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct nvStruct = new QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(iVersion);
        // The flat struct's marshaled size must equal the value VerifyStructureSize wrote into
        // nvStructSize, so that the bytes written into txCalNvPtr have the reported size.
        if (Marshal.SizeOf<QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct>(nvStruct) != nvStructSize)
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct Structures are MISMATCHED", TraceEventType.Critical);
        // Element-wise copies fill the flat struct's own arrays; indexes 0 to 2 must exist on both
        // sides, or an IndexOutOfRangeException is thrown.
        for (int index = 0; index < 3; ++index)
        {
          nvStruct.ChannelList[index] = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[index];
          nvStruct.DelayEstimate[index] = aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[index];
          nvStruct.FreqErrEstimate[index] = aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[index];
          nvStruct.MinPowerInEdgeDuration[index] = aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[index];
        }
        // The NV item arrays are assigned by reference, not copied; StructureToPtr copies their
        // contents later. aRFNVItemData is not carried across in either direction.
        nvStruct.NVItemEnum = aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum;
        nvStruct.NVItemName = aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName;
        nvStruct.NVItemItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData;
        nvStruct.NVItemNOBytes = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes;
        nvStruct.NVItemNumOfValidBytesInRFItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData;
        nvStruct.AmamMaxPowerDbm100 = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100;
        nvStruct.ChannelListSize = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize;
        nvStruct.PredistortionRgi = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi;
        nvStruct.VariantMarkerNumElements = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements;
        nvStruct.VariantMarkerVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
        // The payload is copied one element at a time, so both arrays need at least 5680 elements.
        for (int index = 0; index < 5680; ++index)
          nvStruct.Payload[index] = aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[index];
        // Allocation comes only after the copies succeed. An earlier failure leaves both pointers
        // at IntPtr.Zero, which FreeHGlobal in the finally block skips.
        daCalResultPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_GSM_DA_Cal_Result>(aGSM_DA_Cal));
        // This buffer is sized from QMSL_GSM_Tx_Calibration_NV but is written with the flat
        // struct, whose size was compared against nvStructSize above.
        txCalNvPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_GSM_Tx_Calibration_NV>(aGSM_Tx_Cx_Cal_NV));
        // The return value is discarded; with false, GetTotalMemory only reads the current heap
        // size.
        GC.GetTotalMemory(false);
        // fDeleteOld is false because the buffers are freshly allocated and hold no earlier
        // structure to release.
        Marshal.StructureToPtr<QMSL_GSM_DA_Cal_Result>(aGSM_DA_Cal, daCalResultPtr, false);
        Marshal.StructureToPtr<QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct>(nvStruct, txCalNvPtr, false);
        // With true, GetTotalMemory may run a full collection before it returns; both results are
        // discarded.
        GC.GetTotalMemory(true);
        GC.GetTotalMemory(true);
        // The native call gets the unmanaged copies. The NV buffer serves as both input and
        // output, and its contents are read back next.
        result = QMSL_ILBridge._QLIB_RFCal_GSM_Tx_DA_Cal_Generate_NV(QMSL.qmslResource, iNvModeId, iChainId, daCalResultPtr, txCalNvPtr, iOrgPayloadSize, bCachedByNVManager);
        // PtrToStructure builds a new flat struct with fresh arrays from whatever the native call
        // left in the buffer, whatever result byte it returned.
        QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct nvResult = (QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct) Marshal.PtrToStructure(txCalNvPtr, typeof (QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct));
        // These values are copied into the caller's existing arrays in place, so other references
        // to those arrays see the new values.
        for (int index = 0; index < 3; ++index)
        {
          aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[index] = nvResult.ChannelList[index];
          aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[index] = nvResult.DelayEstimate[index];
          aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[index] = nvResult.FreqErrEstimate[index];
          aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[index] = nvResult.MinPowerInEdgeDuration[index];
        }
        // Here the caller's NV item array fields are replaced by nvResult's new arrays instead of
        // being filled in place.
        aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum = nvResult.NVItemEnum;
        aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName = nvResult.NVItemName;
        aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData = nvResult.NVItemItemData;
        aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes = nvResult.NVItemNOBytes;
        aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData = nvResult.NVItemNumOfValidBytesInRFItemData;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100 = nvResult.AmamMaxPowerDbm100;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize = nvResult.ChannelListSize;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi = nvResult.PredistortionRgi;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements = nvResult.VariantMarkerNumElements;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion = nvResult.VariantMarkerVersion;
        for (int index = 0; index < 5680; ++index)
          aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[index] = nvResult.Payload[index];
      }
      finally
      {
        // This runs on every exit from the try block, including the size-mismatch throw inside it.
        Marshal.FreeHGlobal(daCalResultPtr);
        Marshal.FreeHGlobal(txCalNvPtr);
      }
      return result;
    }

    /// <summary>
    /// The flow is the same as the DA variant, with four more inputs: two QMSL_DA_Measurement
    /// arrays laid out back to back in unmanaged memory, plus the control and data structs. Only
    /// aGSM_Tx_Cx_Cal_NV is read back; the measurement arrays, control and data stay as the caller
    /// passed them.
    /// </summary>
    public static byte QLIB_RFCal_GSM_Tx_Enh_Cal_Generate_NV(ushort iNvModeId, byte iChainId, uint numGsmMeas, ref QMSL_DA_Measurement[] gsmMeas, uint numEdgeMeas, ref QMSL_DA_Measurement[] edgeMeas, ref QMSL_GSM_EnhLinTx_Cal_Control aGSM_EnhLinTx_Control, ref QMSL_GSM_EnhLinTx_Cal_Data aGSM_EnhLinTx_Data, ref QMSL_GSM_Tx_Calibration_NV aGSM_Tx_Cx_Cal_NV, uint iOrgPayloadSize, byte bCachedByNVManager)
    {
      byte result;
      int iVersion = 0;
      IntPtr gsmMeasPtr = IntPtr.Zero;
      IntPtr edgeMeasPtr = IntPtr.Zero;
      IntPtr controlPtr = IntPtr.Zero;
      IntPtr dataPtr = IntPtr.Zero;
      IntPtr txCalNvPtr = IntPtr.Zero;
      int structSize = 0;
      int nvStructSize = int.MinValue;
      // The size is taken from one QMSL_DA_Measurement element, and that is the value compared
      // and later multiplied by the element count to size each buffer.
      if (QMSL.VerifyStructureSize(nameof (QMSL_DA_Measurement), Marshal.SizeOf<QMSL_DA_Measurement>(), ref structSize) != 0)
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_DA_Measurement are MISMATCHED", TraceEventType.Critical);
      if (QMSL.VerifyStructureSize(nameof (QMSL_DA_Measurement), Marshal.SizeOf<QMSL_DA_Measurement>(), ref structSize) != 0)
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_DA_Measurement are MISMATCHED", TraceEventType.Critical);
      // Control and data are checked using the marshaled sizes of the caller's instances.
      if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_EnhLinTx_Cal_Control), Marshal.SizeOf<QMSL_GSM_EnhLinTx_Cal_Control>(aGSM_EnhLinTx_Control), ref structSize) != 0)
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_EnhLinTx_Cal_Control are MISMATCHED", TraceEventType.Critical);
      if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_EnhLinTx_Cal_Data), Marshal.SizeOf<QMSL_GSM_EnhLinTx_Cal_Data>(aGSM_EnhLinTx_Data), ref structSize) != 0)
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_EnhLinTx_Cal_Data are MISMATCHED", TraceEventType.Critical);
      // The same nested probing as in the DA method; any mismatch here ends in a throw.
      if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_Calibration_NV), Marshal.SizeOf<QMSL_GSM_Tx_Calibration_NV>(aGSM_Tx_Cx_Cal_NV), ref nvStructSize) != 0)
      {
        if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type), Marshal.SizeOf<QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type>(new QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type(0)), ref structSize) != 0)
        {
          if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_Cal_NV_Header_Type), Marshal.SizeOf<QMSL_GSM_Tx_Cal_NV_Header_Type>(new QMSL_GSM_Tx_Cal_NV_Header_Type(0)), ref structSize) != 0)
            throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cal_NV_Header_Type are MISMATCHED", TraceEventType.Critical);
          if (QMSL.VerifyStructureSize(nameof (QMSL_Variant_Marker_Type), Marshal.SizeOf<QMSL_Variant_Marker_Type>(new QMSL_Variant_Marker_Type(0)), ref structSize) != 0)
            throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_Variant_Marker_Type are MISMATCHED", TraceEventType.Critical);
          if (QMSL.VerifyStructureSize(nameof (GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE), 5680, ref structSize) != 0)
            throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE are MISMATCHED", TraceEventType.Critical);
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type are MISMATCHED", TraceEventType.Critical);
        }
        if (QMSL.VerifyStructureSize(nameof (QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data), Marshal.SizeOf<QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data>(new QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data(0)), ref structSize) != 0)
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data are MISMATCHED", TraceEventType.Critical);
        if (QMSL.VerifyStructureSize(nameof (QMSL_RFCAL_NV_Item), Marshal.SizeOf<QMSL_RFCAL_NV_Item>(new QMSL_RFCAL_NV_Item(0)), ref structSize) != 0)
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_NV_Rev0_Type are MISMATCHED", TraceEventType.Critical);
        throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Calibration_NV are MISMATCHED", TraceEventType.Critical);
      }
      try
      {
        iVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
        QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct nvStruct = new QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(iVersion);
        if (Marshal.SizeOf<QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct>(nvStruct) != nvStructSize)
          throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct Structures are MISMATCHED", TraceEventType.Critical);
        for (int index = 0; index < 3; ++index)
        {
          nvStruct.ChannelList[index] = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[index];
          nvStruct.DelayEstimate[index] = aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[index];
          nvStruct.FreqErrEstimate[index] = aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[index];
          nvStruct.MinPowerInEdgeDuration[index] = aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[index];
        }
        nvStruct.NVItemEnum = aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum;
        nvStruct.NVItemName = aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName;
        nvStruct.NVItemItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData;
        nvStruct.NVItemNOBytes = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes;
        nvStruct.NVItemNumOfValidBytesInRFItemData = aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData;
        nvStruct.AmamMaxPowerDbm100 = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100;
        nvStruct.ChannelListSize = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize;
        nvStruct.PredistortionRgi = aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi;
        nvStruct.VariantMarkerNumElements = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements;
        nvStruct.VariantMarkerVersion = aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion;
        for (int index = 0; index < 5680; ++index)
          nvStruct.Payload[index] = aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[index];
        // Each buffer size is taken from the same Marshal.SizeOf expression that the size checks
        // compared, times the element count for the measurement arrays.
        gsmMeasPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_DA_Measurement>() * gsmMeas.Length);
        // Like the GSM buffer, this is sized from the array's Length. numEdgeMeas goes to the
        // native call separately and is not compared with edgeMeas.Length here. A null edgeMeas
        // throws at this point, and the finally block frees the GSM buffer already allocated.
        edgeMeasPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_DA_Measurement>() * edgeMeas.Length);
        controlPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_GSM_EnhLinTx_Cal_Control>(aGSM_EnhLinTx_Control));
        dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_GSM_EnhLinTx_Cal_Data>(aGSM_EnhLinTx_Data));
        txCalNvPtr = Marshal.AllocHGlobal(Marshal.SizeOf<QMSL_GSM_Tx_Calibration_NV>(aGSM_Tx_Cx_Cal_NV));
        GC.GetTotalMemory(false);
        // Element i is written at byte offset i times the element size. For example, with a
        // 40-byte element, index 2 starts at byte 80, which makes the elements contiguous.
        for (int index = 0; index < gsmMeas.Length; ++index)
          Marshal.StructureToPtr<QMSL_DA_Measurement>(gsmMeas[index], gsmMeasPtr + index * Marshal.SizeOf<QMSL_DA_Measurement>(), false);
        for (int index = 0; index < edgeMeas.Length; ++index)
          Marshal.StructureToPtr<QMSL_DA_Measurement>(edgeMeas[index], edgeMeasPtr + index * Marshal.SizeOf<QMSL_DA_Measurement>(), false);
        Marshal.StructureToPtr<QMSL_GSM_EnhLinTx_Cal_Control>(aGSM_EnhLinTx_Control, controlPtr, false);
        Marshal.StructureToPtr<QMSL_GSM_EnhLinTx_Cal_Data>(aGSM_EnhLinTx_Data, dataPtr, false);
        Marshal.StructureToPtr<QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct>(nvStruct, txCalNvPtr, false);
        GC.GetTotalMemory(true);
        GC.GetTotalMemory(true);
        // The counts are passed as given, next to the pointers they describe.
        result = QMSL_ILBridge._QLIB_RFCal_GSM_Tx_Enh_Cal_Generate_NV(QMSL.qmslResource, iNvModeId, iChainId, numGsmMeas, gsmMeasPtr, numEdgeMeas, edgeMeasPtr, controlPtr, dataPtr, txCalNvPtr, iOrgPayloadSize, bCachedByNVManager);
        // The NV buffer is read back whatever result byte came back, as in the DA method.
        QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct nvResult = (QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct) Marshal.PtrToStructure(txCalNvPtr, typeof (QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct));
        for (int index = 0; index < 3; ++index)
        {
          aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelList[index] = nvResult.ChannelList[index];
          aGSM_Tx_Cx_Cal_NV.iqCalData.aDelayEstimate[index] = nvResult.DelayEstimate[index];
          aGSM_Tx_Cx_Cal_NV.iqCalData.afreqErrEstimate[index] = nvResult.FreqErrEstimate[index];
          aGSM_Tx_Cx_Cal_NV.iqCalData.aMinPowerInEdgeDuration[index] = nvResult.MinPowerInEdgeDuration[index];
        }
        aGSM_Tx_Cx_Cal_NV.oNVItem.iNVenum = nvResult.NVItemEnum;
        aGSM_Tx_Cx_Cal_NV.oNVItem.sNVName = nvResult.NVItemName;
        aGSM_Tx_Cx_Cal_NV.oNVItem.aNVItemData = nvResult.NVItemItemData;
        aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfBytes = nvResult.NVItemNOBytes;
        aGSM_Tx_Cx_Cal_NV.oNVItem.iNumOfValidBytesInRFItemData = nvResult.NVItemNumOfValidBytesInRFItemData;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iamamMaxPowerDbm100 = nvResult.AmamMaxPowerDbm100;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iChannelListSize = nvResult.ChannelListSize;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aNvHeader.iPredistortionRgi = nvResult.PredistortionRgi;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iNumElements = nvResult.VariantMarkerNumElements;
        aGSM_Tx_Cx_Cal_NV.nvRev0.aVariantMarker.iVersion = nvResult.VariantMarkerVersion;
        for (int index = 0; index < 5680; ++index)
          aGSM_Tx_Cx_Cal_NV.nvRev0.aPayload[index] = nvResult.Payload[index];
      }
      finally
      {
        // All five buffers are freed; any still at IntPtr.Zero after an early throw are skipped by
        // FreeHGlobal.
        Marshal.FreeHGlobal(gsmMeasPtr);
        Marshal.FreeHGlobal(edgeMeasPtr);
        Marshal.FreeHGlobal(controlPtr);
        Marshal.FreeHGlobal(dataPtr);
        Marshal.FreeHGlobal(txCalNvPtr);
      }
      return result;
    }

    /// <summary>
    /// Callback shape for log output: equipment name, log group, message text and severity.
    /// </summary>
    public delegate void LoggingHandlerType(string equipmentName, string logGroup, string message, TraceEventType eventType);

    /// <summary>
    /// Every value except LOG_NOTHING and LOG_ALL is a single bit, so flags combine with OR; for
    /// example, LOG_IO | LOG_ERR = 1 + 16 = 17.
    /// </summary>
    public enum LoggingFlags : uint
    {
      LOG_NOTHING = 0,
      LOG_IO = 1,
      LOG_FN = 2,
      LOG_RET = 4,
      LOG_INF = 8,
      LOG_ERR = 16, // 0x00000010
      LOG_C_HIGH_LEVEL_START = 512, // 0x00000200
      LOG_C_HIGH_LEVEL_STOP = 16384, // 0x00004000
      LOG_IO_AHDLC = 32, // 0x00000020
      LOG_FN_AHDLC = 64, // 0x00000040
      LOG_RET_AHDLC = 128, // 0x00000080
      LOG_INF_AHDLC = 256, // 0x00000100
      LOG_IO_DEV = 1024, // 0x00000400
      LOG_FN_DEV = 2048, // 0x00000800
      LOG_RET_DEV = 4096, // 0x00001000
      LOG_INF_DEV = 8192, // 0x00002000
      /// <summary>
      /// Sets bits 0 to 15, which covers every flag above; the highest of them is 16384, bit 14.
      /// </summary>
      LOG_ALL = 65535, // 0x0000FFFF
    }
  }
}
