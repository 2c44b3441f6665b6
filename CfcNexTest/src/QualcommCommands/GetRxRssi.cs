using System;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// A test command class.
    /// </summary>
    public class GetRxRssi : RfCommand
    {
        #region Constructors

        public GetRxRssi()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_GET_RSSI;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only when a response is parsed; before that it stays at its default of zero.
        /// </summary>
        public UInt32 RssiValue { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Build the data bytes to add to the SendData.
        /// </summary>
        public override int Build()
        {
            // Only the two GSM mode IDs are accepted; other modes throw before the request is
            // built.
            if (RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM && RfModeId != FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2)
            {
                throw new TestCommandException(TestCommandResponseCode.BadMode, this, "", TraceEventType.Critical);
            }

            SendDataBytes.Add(((UInt16)0));

            // This is not typically needed as this command does not support asynchronous messages, but we needed to add this since some
            // phones may share the response with another command!
            SendDataBytes.Add(((UInt32)0));

            return 0;
        }

        /// <summary>
        /// Invoke the command through the receive data that was passed in.
        /// </summary>
        protected override void ParseResponseData()
        {
            // The RSSI is a 32-bit value read at offset 8 of the response.
            RssiValue = ReceivedDataBytes.ToUInt32(8);
        }

        #endregion Methods
    }
}
