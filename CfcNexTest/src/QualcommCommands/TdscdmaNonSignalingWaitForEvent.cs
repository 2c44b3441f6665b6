using System;
using System.Diagnostics;
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// A specific implementation of a TD-SCDMA "Event Status" (command 0x1295201) packet.
    /// Note this is a non-signaling command - not compatible with FTM_MODE_COMMON commands.
    /// </summary>
    public class TdscdmaNonSignalingWaitForEvent : TdscdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the event to wait for.
        /// </summary>
        public FTM_TDSCDMA_BER_EVENT_STATUS_Enum Event { get; set; }
        /// <summary>
        /// Sets the maximum time, in milliseconds, to wait for an event.  There is an additional 250 ms timeout to receive a response packet.
        /// </summary>
        public uint Timeout { get; set; }

        /// <summary>
        /// Initializes a new instance of the TdscdmaNonSignalingWaitForEvent class.
        /// </summary>
        public TdscdmaNonSignalingWaitForEvent()
            : base() // command packet version is 0.
        {
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_BER_EVENT_STATUS_REQ;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            SendDataBytes.Add((byte)Event);
            // Timeout is a uint, so it is added as four bytes after the one-byte event.
            SendDataBytes.Add(Timeout);

            return 0;
        }

        /// <summary>
        /// Performs additional validation on the command response packet after basic validation is done.  This is where command specific payload data field should be parsed and validated.
        /// </summary>
        protected override void ParseResponseData()
        {
            // The status word sits at bytes 10-11 of the response; any nonzero value fails the
            // wait.
            Status = ReceivedDataBytes.ToUInt16(10);
            if (Status != 0)
            {
                string errorMessage = string.Empty;
                // Codes known to the enum are reported by name, others by raw number, so the
                // message is always readable.
                if (Enum.IsDefined(typeof(FTM_TDSCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum), Status))
                {
                    errorMessage = string.Format(
                        "Failed waiting for TD-SCDMA event '{0}'.  Returned status error code is '{1}'."
                        , Event
                        , (FTM_TDSCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum)Status);
                }
                else
                {
                    errorMessage = string.Format(
                        "Failed waiting for TD-SCDMA event '{0}'.  Returned status error code is '{1}'."
                        , Event
                        , Status);
                }
                // The thrown error carries the event being waited for, so a timeout can be told
                // apart from other failures.
                throw new TestCommandException(TestCommandErrorCode.TdscdmaWaitForEventFailed, this, errorMessage, TraceEventType.Error);
            }
        }
    }
}
