using System;
using System.Diagnostics;
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    // FTM_WCDMA_BER command packet with 5 additional bytes in payload (9 bytes overhead).
    /// <summary>
    /// A specific implementation of a WCDMA "Event Status" (command 16) packet.
    /// </summary>
    public class WcdmaNonSignalingWaitForEvent : WcdmaNonSignalingCommand
    {
        /// <summary>
        /// Sets the event to wait for.  Currently supports FTM_WCDMA_BER_ACQ_CNF event.
        /// </summary>
        public FTM_WCDMA_BER_EVENT_STATUS_Enum Event { get; set; }  // wait for this event
        /// <summary>
        /// Sets the maximum time, in milliseconds, to wait for an event.  There is an additional 250 ms timeout to receive a response packet.
        /// </summary>
        public uint Timeout { get; set; }  // see Event, 0 = only return event status,  != 0 is milliseconds to wait for event

        /// <summary>
        /// Initializes a new instance of the WcdmaNonSignalingWaitForEvent class.
        /// </summary>
        public WcdmaNonSignalingWaitForEvent() : base() // command packet version is 0.
        {
            CommandId = FTM_WCDMA_BER__SubCmd_Id_Enum._FTM_WCDMA_BER_EVENT_STATUS_REQ;
        }

        /// <summary>
        /// Builds the packet to be sent to the phone.
        /// </summary>
        /// <returns>Always returns 0.</returns>
        public override int Build()
        {
            SendDataBytes.Add((byte)Event);
            // A timeout of 0 only returns the current event status; any other value is
            // milliseconds to wait.
            SendDataBytes.Add( Timeout );

            return 0;
        }

        /// <summary>
        /// Does not call the base parser, so this method alone reads and checks the status word.
        /// </summary>
        protected override void ParseResponseData()
        {
            string errorMessage = string.Empty;
            if (ReceivedDataBytes.Count < 12)
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "", System.Diagnostics.TraceEventType.Error);
            }

            Status = ReceivedDataBytes.ToUInt16(10);

            // A defined code that is not success gets an error specific to the event; an undefined
            // code always fails with the generic error.
            if (Enum.IsDefined(typeof(FTM_WCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum), Status))
            {
                FTM_WCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum convertedStatus = (FTM_WCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum)Status;
                if (convertedStatus != FTM_WCDMA_BER_SYNC_STATUS_ERROR_CODE_Enum.FTM_WCDMA_BER_SYNC_STATUS_SUCCESS)
                {
                    TestCommandErrorCode tempTestError = TestCommandErrorCode.WcdmaNonSignalingEventStatusFailed;
                    // The hints are prefixed to the general message, so the event and status code
                    // are always included.
                    if (Event == FTM_WCDMA_BER_EVENT_STATUS_Enum.FTM_WCDMA_BER_START_MODE_CNF)
                    {
                        tempTestError = TestCommandErrorCode.WcdmaStartLayer1FailedDueToEventResponseStatusFailure;
                        errorMessage = "WCDMA start layer 1 failed.  WCDMA layer 1 may already be running.  Try stopping WCDMA layer 1 first and re-run start layer 1 command.  ";
                    }
                    else if (Event == FTM_WCDMA_BER_EVENT_STATUS_Enum.FTM_WCDMA_BER_ACQ_CNF)
                    {
                        tempTestError = TestCommandErrorCode.WcdmaAcquireCellFailedDueToEventResponseStatusFailure;
                        errorMessage = "WCDMA acquire cell failed.  Check to make sure valid WCDMA downlink signal is being received at unit RF port.  ";
                    }
                    else if (Event == FTM_WCDMA_BER_EVENT_STATUS_Enum.FTM_WCDMA_PHYCHAN_ESTABLISHED_IND)
                    {
                        tempTestError = TestCommandErrorCode.WcdmaRmcHandoffStatusFailedDueToEventResponseStatusFailure;
                        errorMessage = "WCDMA RMC handoff failed.  Check to make sure valid WCDMA downlink signal is being received at unit RF port.  ";
                    }
                    errorMessage = string.Format("{0}Failed waiting for WCDMA event '{1}'.  Returned status error code is '{2}'.", errorMessage, Event, convertedStatus);
                    throw new TestCommandException(tempTestError, this, errorMessage, TraceEventType.Error);
                }
            }
            else
            {
                errorMessage = string.Format("Failed waiting for WCDMA event '{0}'.  Returned status error code is '{1}'.", Event, Status);
                throw new TestCommandException(TestCommandErrorCode.WcdmaNonSignalingEventStatusFailed, this, errorMessage, TraceEventType.Error);
            }
        }
    }
}
