/*
 * Requests the event mask: Build sends a pad byte and a 16-bit reserved field after the command
 * code. ParseResponseData reads an error code at byte 1 and a 16-bit bit count at byte 4, then
 * copies the mask bytes that follow from byte 6.
 */
namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using testcommandsharp;

    public class GetMaskRequest : QualcommCommand
    {
        #region Propperties
        public byte Pad { get; set; }

        public ushort Reserved { get; set; }

        public byte ErrorCode { get; set; }

        public ushort NumBits { get; set; }

        public List<byte> Mask { get; set; }
        #endregion Properties
        #region Constructors
        public GetMaskRequest()
            : base()
        {
            this.CommandCode = (byte)QualcommCommands.Constants.CommandCodes.EVENT_GET_MASK;
            // Reserved is set to zero here, while Pad keeps its default of zero unless a caller
            // sets it.
            this.Reserved = 0;
        }
        #endregion Constructors
        #region Methods

        public override Int32 Build()
        {
            this.SendDataBytes.Add(this.Pad);
            
            this.SendDataBytes.Add(this.Reserved);

            return (int)Constants.CommandCodeParameters.QC_STATUS_SUCCESS;
        }

        protected override void ParseResponseData()
        {
            // A response shorter than 6 + ceil(NumBits / 8) bytes makes GetRange throw.
            this.ErrorCode = ReceivedDataBytes.ElementAt(1);

            this.NumBits = ReceivedDataBytes.ToUInt16(4);

            // The mask holds NumBits / 8 bytes, rounded up so a partial last byte is kept;
            // for example 1000 bits give 125 bytes.
            Mask = ReceivedDataBytes.GetRange(6, (this.NumBits + 7) / 8);
        }
        #endregion Methods
    }
}
