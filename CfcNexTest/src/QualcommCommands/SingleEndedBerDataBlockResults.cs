/*
 * Plain holder for one BER data block's frame, slot, block number, PN sync state and bit counts,
 * with a tab-separated text form.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class SingleEndedBerDataBlockResults
    {
        #region types

        public enum PnStateType : byte
        {
            OutOfSync = 0,
            InSync =1
        }

        #endregion


        #region fields

        public int DataBlockNumber { get; set; }
        public UInt32 FrameNumber { get; set; }
        public byte SlotNumber { get; set; }
        public PnStateType PnState { get; set; }
        public UInt16 TotalBits { get; set; }
        public UInt16 TotalBitErrors { get; set; }

        #endregion

        #region overrides

        public override string ToString()
        {
            // The column order differs from the property order: frame, slot, block number, PN
            // state, bit errors, then total bits.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",this.FrameNumber, this.SlotNumber, this.DataBlockNumber, this.PnState, this.TotalBitErrors, this.TotalBits);
        }
        #endregion


    }
}
