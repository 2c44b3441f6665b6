/*
 * Reads single-ended BER sync results with command ID 6. After the base status check passes, it
 * takes total bits and bit errors as 32-bit values from offsets 12 and 16.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class SingleEndedBerGetSyncStatus : SingleEndedBerCommand
    {
        #region constructors

        public SingleEndedBerGetSyncStatus()
        {
            CommandId = 6;
        }
        #endregion

        #region properties
        public UInt32 TotalBits { get; private set; }
        public UInt32 TotalBitErrors { get; private set; }

        #endregion



        protected override void ParseResponseData()
        {
            base.ParseResponseData();


            this.TotalBits = this.ReceivedDataBytes.ToUInt32(12);
            this.TotalBitErrors = this.ReceivedDataBytes.ToUInt32(16);
        }
    }
}
