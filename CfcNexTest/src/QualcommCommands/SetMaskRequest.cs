namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using testcommandsharp;
    /// <summary>
    /// SetMaskRequest class
    /// Note: Please disable router SubsystemDispatchService in DIAG: Enable Bits 16 [Subsystem Dispatch Service OPT-OUT], 32 [Router Service OPT-OUT]
    /// </summary>
    public class SetMaskRequest: QualcommCommand
    {
        #region Properties
        public byte Pad { get; set; }

        public ushort Reserved { get; set; }

        public byte ErrorCode { get; set; }
        
        public ushort NumBits { get; set; }

        public List<byte> Mask { get; set; }
        #endregion Properties
        #region Constructors
        public SetMaskRequest() : base()
        {
            this.CommandCode = (byte)QualcommCommands.Constants.CommandCodes.EVENT_SET_MASK;

            this.Reserved = 0;
        }
        #endregion Constructors
        #region Methods
        public override Int32 Build()
        {
            this.SendDataBytes.Add(this.Pad);

            this.SendDataBytes.Add(this.Reserved);

            // NumBits must agree with the length of Mask, which is sent right after it.
            this.SendDataBytes.Add(this.NumBits);

            this.SendDataBytes.AddRange(this.Mask.ToArray());

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        /// <summary>
        /// Enable event by Event id
        /// </summary>
        /// <param name="nEventId">The event id to enable/disable</param>
        /// <param name="bEnableEvent">The flag to indicate whether to enable/disable event</param>
        public void SetEventIdEnable(uint nEventId, bool bEnableEvent, ref List<byte> Mask)
        {
            // Event n lives in byte n / 8, bit n % 8; for example event 19 sets bit 3 (value 8) of
            // byte 2.
            uint byteNo = (nEventId / 8);
            uint maskValue = (uint)Math.Pow(2, nEventId % 8);

            if (bEnableEvent)
            {
                // Add mask to enable event id
                Mask[(int)byteNo] = Convert.ToByte(Mask[(int)byteNo] | maskValue);
            }
            else
            {
                // Remove mask to disable event id
                Mask[(int)byteNo] = Convert.ToByte(Mask[(int)byteNo] & (~maskValue));
            }
        }

        protected override void ParseResponseData()
        {
            this.ErrorCode = ReceivedDataBytes.ElementAt(1);

            this.NumBits = ReceivedDataBytes.ToUInt16(4);

            // The response echoes the mask layout of GetMaskRequest: NumBits at byte 4 and NumBits
            // / 8 bytes, rounded up, from byte 6.
            Mask = ReceivedDataBytes.GetRange(6, (this.NumBits + 7) / 8);
        }
        #endregion Methods
    }
}
