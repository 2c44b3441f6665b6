/*
 * Holds one RF calibration NV item in a byte-packed sequential layout, so it marshals as a fixed
 * block of 2 + 50 + 128 + 1 + 3800 + 2 = 3983 bytes.
 */
using System.Runtime.InteropServices;

namespace QMSL_Interfacing
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  [System.Serializable]
  public struct QMSL_RFCAL_NV_Item
  {
    [MarshalAs(UnmanagedType.I2)]
    public short iNVenum;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
    public byte[] sNVName;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
    public byte[] aNVItemData;
    [MarshalAs(UnmanagedType.U1)]
    public byte iNumOfBytes;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
    public byte[] aRFNVItemData;
    [MarshalAs(UnmanagedType.I2)]
    public short iNumOfValidBytesInRFItemData;

    /// <summary>
    /// The value argument is ignored. Each array gets its SizeConst length, because by-value arrays
    /// of another length fail to marshal, and the counters start at zero.
    /// </summary>
    public QMSL_RFCAL_NV_Item(byte value)
    {
      this.sNVName = new byte[50];
      this.aNVItemData = new byte[128];
      this.iNVenum = (short) 0;
      this.iNumOfBytes = (byte) 0;
      this.aRFNVItemData = new byte[3800];
      this.iNumOfValidBytesInRFItemData = (short) 0;
    }
  }
}
