/*
 * Requests the results of a calibration sweep as an RF sub-command and decodes the reply into
 * status fields and a list of per-segment measurement values. Build appends two zero length fields
 * to the outgoing request. Execute runs the base exchange up to three times, throwing when the
 * reply carries a non-zero error code and stopping early once Status is zero. ParseResponseData
 * reads a fixed header from the reply and then walks the variable-length payload segment by
 * segment, and GetResponseDataForSegment returns a copy of one segment's values.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Header fields are overwritten on each parse, and ResponseSegments is cleared and refilled,
    /// so they describe only the latest reply.
    /// </summary>
    public class GetCalSweepResults : RfCommand
    {
        /// <summary>
        /// Sent as zero by Build; after a parse, holds the 16-bit value read from reply offset 6.
        /// </summary>
        public UInt16 ReqLength;
        /// <summary>
        /// Sent as zero by Build; after a parse, holds the 16-bit value read from reply offset 8.
        /// </summary>
        public UInt16 RspLength;
        /// <summary>
        /// Read from reply offset 10; Execute treats zero as the condition to stop retrying.
        /// </summary>
        public Byte Status;
        /// <summary>
        /// Bit field read from reply offset 11; Execute maps bits 0 to 24 to messages and throws if
        /// any bit is set.
        /// </summary>
        public UInt64 ErrorCode;
        /// <summary>
        /// Segment that ErrorCode refers to, read from reply offset 19 and quoted in the exception
        /// text.
        /// </summary>
        public UInt16 ErrorCodeSegmentNumber;
        public Byte EmptyResBuffer;
        /// <summary>
        /// Number of payload bytes after the header, starting at reply offset 24, that
        /// ParseResponseData consumes segment by segment.
        /// </summary>
        public UInt16 PayloadLength;
        public List<EnhancedSweepResponseSegment> ResponseSegments;

        /// <summary>
        /// One decoded payload segment: a 16-bit number, a one-byte length, then that many bytes
        /// read as 16-bit values.
        /// </summary>
        public class EnhancedSweepResponseSegment
        {
            public UInt16 SegmentNumber;
            /// <summary>
            /// Length in bytes, not in values, so a length of 4 gives two entries in ResponseData.
            /// </summary>
            public Byte ResponseLength;
            public List<short> ResponseData;

            public EnhancedSweepResponseSegment()
            {
                ResponseData = new List<short>();
            }
        }

        public GetCalSweepResults() : base()
        {
            ReqLength = 0;
            RspLength = 0;
            // Selects the get-sweep-results sub-command that the base class sends.
            RfSubCommand = FTM_Command_ID_Type._FTM_GET_CAL_SWEEP_RESULTS;
            ResponseSegments = new List<GetCalSweepResults.EnhancedSweepResponseSegment>();
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                // This command is sent in the common RF mode.
                return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            }
        }
        public override int Build()
        {
            // Both lengths are reset to zero before being appended, so a request built after a
            // parse does not carry values read from an earlier reply.
            ReqLength = 0;
            RspLength = 0;
            SendDataBytes.Add(ReqLength);
            SendDataBytes.Add(RspLength);
            return 0;
        }
        /// <summary>
        /// Always returns 0 when it does not throw, even if Status is still non-zero after the last
        /// attempt.
        /// </summary>
        public override int Execute()
        {
            // The condition retries++ < 2 holds for 0 and 1 and fails at 2, so base.Execute runs
            // at most three times.
            int retries = 0;
            do
            {
                base.Execute();
                // ErrorCode and Status are checked only after base.Execute, so they hold values
                // from this attempt's reply as set by ParseResponseData.
                if (this.ErrorCode != 0)
                {
                    // The checks below run in order and each match overwrites message, so with
                    // bits 2 and 10 both set the text names only bit 10.
                    string message = string.Empty;
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 0)))) == (ulong)(Math.Pow(2, 0)))
                    {
                        message = "Bit 0 – Segment duration overrun. Thus, the Rx or Tx measurement is not aligned with the external measurement tool";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 1)))) == (ulong)(Math.Pow(2, 1)))
                    {
                        message = "Bit 1 – RFM Mode for the calibration sweep is invalid";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 2)))) == (ulong)(Math.Pow(2, 2)))
                    {
                        message = "Bit 2 – Configure Radio action failed. Radio could not be tuned to RxTx state on requested device, band and channel";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 3)))) == (ulong)(Math.Pow(2, 3)))
                    {
                        message = "Bit 3 – Configure Radio OpCode bit is enabled while the CB function is NULL.";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 4)))) == (ulong)(Math.Pow(2, 4)))
                    {
                        message = "Bit 4 – Configure Tx waveform action failed. This indicates that Tx waveform could not be set to requested type";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 5)))) == (ulong)(Math.Pow(2, 5)))
                    {
                        message = "Bit 5 – Configure Tx waveform OpCode bit is enabled while the CB function is NULL";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 6)))) == (ulong)(Math.Pow(2, 6)))
                    {
                        message = "Bit 6 – Retune Radio action failed. Radio could not be retuned to RxTx state on requested device, band and channel";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 7)))) == (ulong)(Math.Pow(2, 7)))
                    {
                        message = "Bit 7 – Retune radio OpCode bit is enabled while the CB function is NULL.";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 8)))) == (ulong)(Math.Pow(2, 8)))
                    {
                        message = "Bit 8 – Configure Tx action failed. Tx radio could not be overridden to given PA State, RGI, and PA Bias";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 9)))) == (ulong)(Math.Pow(2, 9)))
                    {
                        message = "Bit 9 – Configure Tx OpCode bit is enabled while the CB function is NULL.";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 10)))) == (ulong)(Math.Pow(2, 10)))
                    {
                        message = "Bit 10 – HDET measurement action failed";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 11)))) == (ulong)(Math.Pow(2, 11)))
                    {
                        message = "Bit 11 – Measure HDET OpCode bit is enabled while the CB function is NULL";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 12)))) == (ulong)(Math.Pow(2, 12)))
                    {
                        message = "Bit 12 – Rx radio could not be overriden to given LNA state and LNA gain";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 13)))) == (ulong)(Math.Pow(2, 13)))
                    {
                        message = "Bit 13 – Configure Rx OpCode bit is enabled while the CB function is NULL";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 14)))) == (ulong)(Math.Pow(2, 14)))
                    {
                        message = "Bit 14 – Rx measurement action failed";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 15)))) == (ulong)(Math.Pow(2, 15)))
                    {
                        message = "Bit 15 – Measure Rx OpCode bit is enabled while the CB function is NULL";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 16)))) == (ulong)(Math.Pow(2, 16)))
                    {
                        message = "Bit 16 – Radio tear down failure occured. Radio will not be in sleep state at the end of calibration sweep";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 17)))) == (ulong)(Math.Pow(2, 17)))
                    {
                        message = "Bit 17 – Radio callback function is NULL. Radio should always be torn down at the end of the sweep.";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 18)))) == (ulong)(Math.Pow(2, 18)))
                    {
                        message = "Bit 18 – Mismatch between the expected number of Tx measurement by ESC common framework and the number of Tx measurement sent by tech specific Tx measurement function";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 19)))) == (ulong)(Math.Pow(2, 19)))
                    {
                        message = "Bit 19 – Mismatch between the expected number of Rx measurement by ESC common framework and the number of Rx measurement sent by tech specific Rx measurement function";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 20)))) == (ulong)(Math.Pow(2, 20)))
                    {
                        message = "Bit 20 – Mismatch Tx measurement data returned by tech specific callback funciton is bigger than the max value FTM_CALIBRATION_SEG_TX_BUFF_SIZE_MAX";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 21)))) == (ulong)(Math.Pow(2, 21)))
                    {
                        message = "Bit 21 – Mismatch Rx measurement data returned by tech specific callback funciton is bigger than the max value FTM_CALIBRATION_SEG_RX_BUFF_SIZE_MAX";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 22)))) == (ulong)(Math.Pow(2, 22)))
                    {
                        message = "Bit 22 – RxTx results could not be pushed into the results possibly because of buffer overflow";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 23)))) == (ulong)(Math.Pow(2, 23)))
                    {
                        message = "Bit 23 – Timer installation or update has failed";
                    }
                    if ((ErrorCode & ((ulong)(Math.Pow(2, 24)))) == (ulong)(Math.Pow(2, 24)))
                    {
                        message = "Bit 32 – Maximum number of segment error code. This enum should not be used for any purpose other than counting the number of error codes";
                    }
                    // Any set bit throws on the first attempt, so error codes are never retried;
                    // only a non-zero Status with a zero ErrorCode leads to another attempt.
                    throw new TestCommandException(TestCommandErrorCode.TxSweepCalResponseFailed, this, "ESC Get Response Data command failure on segment " + ErrorCodeSegmentNumber + " with message " + message, TraceEventType.Information);
                }
                // A zero Status ends the loop early; otherwise the command is sent again until
                // three attempts have run.
                if (Status == 0) break;
            } while (retries++ < 2);
            return 0;
        }
        protected override void ParseResponseData()
        {
            // Clearing first keeps segments from an earlier reply out of the list when the command
            // runs again.
            ResponseSegments.Clear();
            ReqLength = ReceivedDataBytes.ToUInt16(6);
            RspLength = ReceivedDataBytes.ToUInt16(8);
            Status = ReceivedDataBytes[10];
            // Eight bytes, offsets 11 to 18, so the next field starts at offset 19.
            ErrorCode = ReceivedDataBytes.ToUInt64(11);
            ErrorCodeSegmentNumber = ReceivedDataBytes.ToUInt16(19);
            EmptyResBuffer = ReceivedDataBytes[21];
            PayloadLength = ReceivedDataBytes.ToUInt16(22);
            // Counts down the payload bytes still to read, while indx advances through the reply
            // from the start of the payload.
            UInt16 llength = PayloadLength;
            UInt16 indx = 24;
            // Each pass takes 3 header bytes plus ResponseLength bytes. With PayloadLength 7 and a
            // segment length of 4, llength goes 7, 5, 4, 0 and the loop stops after one segment.
            while (llength > 0)
            {
                ResponseSegments.Add(new EnhancedSweepResponseSegment());
                ResponseSegments.Last().SegmentNumber = ReceivedDataBytes.ToUInt16(indx); indx += 2; llength -= 2;
                ResponseSegments.Last().ResponseLength = ReceivedDataBytes[indx]; indx++; llength--;
                // Steps two bytes at a time and reads a signed 16-bit value at each step, without
                // moving indx; indx moves past the data in one step afterward.
                for (int i = 0; i < ResponseSegments.Last().ResponseLength; i+=2)
                {
                    ResponseSegments.Last().ResponseData.Add(ReceivedDataBytes.ToInt16((UInt16)(indx + i)));
                }
                // Moving indx and llength by the whole segment length puts the next segment's
                // number directly after this segment's data.
                indx += ResponseSegments.Last().ResponseLength; llength -= ResponseSegments.Last().ResponseLength;
            }
        }
        /// <summary>
        /// Returns a new list, so changes to it do not affect ResponseSegments.
        /// </summary>
        public List<short> GetResponseDataForSegment(ushort SegmentNumber)
        {
            // If no segment has the requested number, this empty list is returned.
            List<short> data = new List<short>();
            for(int i=0; i<ResponseSegments.Count; i++)
            {
                if(SegmentNumber==ResponseSegments[i].SegmentNumber)
                {
                    data.AddRange(ResponseSegments[i].ResponseData);
                    // Only the first segment with a matching number is copied; a later duplicate
                    // number is ignored.
                    break;
                }
            }
            return data;
        }
    }
}
