/*
 * Requests the results of an enhanced calibration sweep and turns the returned bytes into
 * per-segment result objects. Execute sends the request and reads the response status fields;
 * while the device reports that more results remain, it asks again, and each reply's payload is
 * appended to one shared byte buffer. BuildResponseDictionary then walks that buffer using the
 * segment list that was originally sent, since that list decides how many bytes each result type
 * takes. The nested ResponsePayload subclasses each pair a byte layout with typed fields:
 * assigning to data parses bytes, reading data rebuilds them, and dataSize gives the expected
 * length. Execute must run before BuildResponseDictionary, which should be called only once per
 * Execute because it adds to ResponseSegments without clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using LoggingLibrary;

namespace QualcommCommands
{
    public partial class GetCalSweepResultsV4 : RfCommand
    {
        /// <summary>
        /// Sent as zero by Build; after a response it holds the value parsed from that response.
        /// </summary>
        public ushort ReqLength;
        public ushort RspLength;
        /// <summary>
        /// SUCCESS = 0,			    /**<  Status for successful response */
        /// NOT_ALLOC = 0xff,		    /**<  Status for Results allocation failure */
        /// NO_RESULTS_READ = 0xfe,	    /**<  Status for Results read disabled */
        /// EMPTY_BUFFER = 0xfd		    /**<  Status for Results empty buffer */
        /// </summary>
        public byte Status;
        /// <summary>
        /// Bit mask of sweep failures; a nonzero value makes Execute throw with a bit-specific
        /// message.
        /// </summary>
        public UInt64 ErrorCode;
        /// <summary>
        /// Segment that the device reported ErrorCode against, quoted in the Execute exception
        /// text.
        /// </summary>
        public UInt16 ErrorCodeSegmentNumber;
        /// <summary>
        /// Set from each response; Execute keeps requesting more results until it equals 1.
        /// </summary>
        public byte EmptyResBuffer;
        /// <summary>
        /// Number of payload bytes in the current response, copied from it into ResponseData.
        /// </summary>
        public UInt16 PayloadLength;
        /// <summary>
        /// Parsed results keyed by the segment number read from the response data, filled by
        /// BuildResponseDictionary.
        /// </summary>
        public Dictionary<int, EnhancedSweepResponseSegment> ResponseSegments;
        /// <summary>
        /// When false, ParseResponseData starts a fresh buffer; when true, it appends to the buffer
        /// from earlier responses of the same Execute.
        /// </summary>
        bool AppendData;
        /// <summary>
        /// All payload bytes gathered over every response of one Execute, in arrival order.
        /// </summary>
        private List<byte> ResponseData;

        /// <summary>
        /// Selects the get-cal-sweep-results sub-command and creates an empty result dictionary.
        /// </summary>
        public GetCalSweepResultsV4(): base()
        {
            this.ReqLength = 0;
            this.RspLength = 0;
            base.RfSubCommand = FTM_Command_ID_Type._FTM_GET_CAL_SWEEP_RESULTS;
            ResponseSegments = new Dictionary<int, EnhancedSweepResponseSegment>();
        }

        /// <summary>
        /// Marks this as an RF common mode command.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get { return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON; }
        }

        /// <summary>
        /// The request body is two zero ushorts, one for ReqLength and one for RspLength, appended
        /// to SendDataBytes.
        /// </summary>
        public override int Build()
        {
            this.ReqLength = 0;
            this.RspLength = 0;
            this.SendDataBytes.Add(this.ReqLength);
            this.SendDataBytes.Add(this.RspLength);
            return 0;
        }

        /// <summary>
        /// Sends the request, throws if Status or ErrorCode report a failure, then keeps re-sending
        /// until the device reports an empty result buffer. Status, ErrorCode and EmptyResBuffer
        /// are read here after base.Execute, and are only assigned in ParseResponseData.
        /// </summary>
        public override int Execute()
        {
            // Cleared before the first request so that ParseResponseData drops any results left
            // from an earlier Execute.
            AppendData = false;
            base.Execute();
            // Status values and their meanings are listed on the Status field; any other nonzero
            // value throws with an empty explanation.
            if (Status != 0)
            {
                string Explanation = string.Empty;
                if (Status == 0xff)
                {
                    Explanation = "Results allocation failure";
                }
                if (Status == 0xfe)
                {
                    Explanation = "Results read disabled";
                }
                if (Status == 0xfd)
                {
                    Explanation = "Results empty buffer";
                }
                // The exception is raised with TraceEventType.Information even though it stops the
                // command.
                throw new TestCommandException(TestCommandErrorCode.TxSweepCalResponseFailed, this,
                    "ESC Get Response status failure: " + Explanation, TraceEventType.Information);
            }
            // ErrorCode is only tested after Status is zero, because a bad Status has already
            // thrown.
            if (ErrorCode != 0)
            {
                string ErrorCodeExplanation = string.Empty;
                // Each test masks one bit, using Math.Pow(2, n) as the mask and also as the value
                // to compare against. Every match overwrites ErrorCodeExplanation, so with several
                // bits set only the highest one is named: ErrorCode 0x5 sets bits 0 and 2, and the
                // message describes bit 2.
                if ((ErrorCode & (UInt64)Math.Pow(2, 0)) == Math.Pow(2, 0))
                {
                    ErrorCodeExplanation = "Bit 0 – Segment duration overrun. Thus, the Rx or Tx measurement is not aligned with the external measurement tool";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 1)) == Math.Pow(2, 1))
                {
                    ErrorCodeExplanation = "Bit 1 – RFM Mode for the calibration sweep is invalid";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 2)) == Math.Pow(2, 2))
                {
                    ErrorCodeExplanation = "Bit 2 – Configure Radio action failed. Radio could not be tuned to RxTx state on requested device, band and channel";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 3)) == Math.Pow(2, 3))
                {
                    ErrorCodeExplanation = "Bit 3 – Configure Radio OpCode bit is enabled while the CB function is NULL.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 4)) == Math.Pow(2, 4))
                {
                    ErrorCodeExplanation = "Bit 4 – Configure Tx waveform action failed. This indicates that Tx waveform could not be set to requested type";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 5)) == Math.Pow(2, 5))
                {
                    ErrorCodeExplanation = "Bit 5 – Configure Tx waveform OpCode bit is enabled while the CB function is NULL";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 6)) == Math.Pow(2, 6))
                {
                    ErrorCodeExplanation = "Bit 6 – Retune Radio action failed. Radio could not be retuned to RxTx state on requested device, band and channel";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 7)) == Math.Pow(2, 7))
                {
                    ErrorCodeExplanation = "Bit 7 – Retune radio OpCode bit is enabled while the CB function is NULL.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 8)) == Math.Pow(2, 8))
                {
                    ErrorCodeExplanation = "Bit 8 – Configure Tx action failed. Tx radio could not be overridden to given PA State, RGI, and PA Bias";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 9)) == Math.Pow(2, 9))
                {
                    ErrorCodeExplanation = "Bit 9 – Configure Tx OpCode bit is enabled while the CB function is NULL.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 10)) == Math.Pow(2, 10))
                {
                    ErrorCodeExplanation = "Bit 10 – HDET measurement action failed";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 11)) == Math.Pow(2, 11))
                {
                    ErrorCodeExplanation = "Bit 11 – Measure HDET OpCode bit is enabled while the CB function is NULL";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 12)) == Math.Pow(2, 12))
                {
                    ErrorCodeExplanation = "Bit 12 – Rx radio could not be overriden to given LNA state and LNA gain";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 13)) == Math.Pow(2, 13))
                {
                    ErrorCodeExplanation = "Bit 13 – Configure Rx OpCode bit is enabled while the CB function is NULL";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 14)) == Math.Pow(2, 14))
                {
                    ErrorCodeExplanation = "Bit 14 – Rx measurement action failed";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 15)) == Math.Pow(2, 15))
                {
                    ErrorCodeExplanation = "Bit 15 – Measure Rx OpCode bit is enabled while the CB function is NULL";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 16)) == Math.Pow(2, 16))
                {
                    ErrorCodeExplanation = "Bit 16 – Radio tear down failure occured. Radio will not be in sleep state at the end of calibration sweep";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 17)) == Math.Pow(2, 17))
                {
                    ErrorCodeExplanation = "Bit 17 – Radio callback function is NULL. Radio should always be torn down at the end of the sweep.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 18)) == Math.Pow(2, 18))
                {
                    ErrorCodeExplanation = "Bit 18 – Mismatch between the expected number of Tx measurement by ESC common framework and the number of Tx measurement sent by tech specific Tx measurement function";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 19)) == Math.Pow(2, 19))
                {
                    ErrorCodeExplanation = "Bit 19 – Mismatch between the expected number of Rx measurement by ESC common framework and the number of Rx measurement sent by tech specific Rx measurement function";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 20)) == Math.Pow(2, 20))
                {
                    ErrorCodeExplanation = "Bit 20 – Mismatch Tx measurement data returned by tech specific callback funciton is bigger than the max value FTM_CALIBRATION_SEG_TX_BUFF_SIZE_MAX";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 21)) == Math.Pow(2, 21))
                {
                    ErrorCodeExplanation = "Bit 21 – Mismatch Rx measurement data returned by tech specific callback funciton is bigger than the max value FTM_CALIBRATION_SEG_RX_BUFF_SIZE_MAX";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 22)) == Math.Pow(2, 22))
                {
                    ErrorCodeExplanation = "Bit 22 – RxTx results could not be pushed into the results possibly because of buffer overflow";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 23)) == Math.Pow(2, 23))
                {
                    ErrorCodeExplanation = "Bit 23 – Timer installation or update has failed";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 24)) == Math.Pow(2, 24))
                {
                    ErrorCodeExplanation = "Bit 24 – XPT operation has failed. More details on the type of error can be found out by looking at the Error Code in XPT.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 25)) == Math.Pow(2, 25))
                {
                    ErrorCodeExplanation = "Bit 25 – POLLING operation has failed.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 26)) == Math.Pow(2, 26))
                {
                    ErrorCodeExplanation = "Bit 26 – Radio Setup operation has failed.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 27)) == Math.Pow(2, 27))
                {
                    ErrorCodeExplanation = "Bit 27 – Tx override operation has failed.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 28)) == Math.Pow(2, 28))
                {
                    ErrorCodeExplanation = "Bit 28 – Rx measure operation has failed.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 29)) == Math.Pow(2, 29))
                {
                    ErrorCodeExplanation = "Bit 29 – Tx measure operation has failed.";
                }
                if ((ErrorCode & (UInt64)Math.Pow(2, 30)) == Math.Pow(2, 30))
                {
                    ErrorCodeExplanation = "Bit 30 – Data operation has failed.";
                }
                // Bit 31 is the highest bit tested; set bits from 32 to 63 still throw, but with
                // an empty explanation unless a lower bit is also set.
                if ((ErrorCode & (UInt64)Math.Pow(2, 31)) == Math.Pow(2, 31))
                {
                    ErrorCodeExplanation = "Bit 31 – Maximum number of segment error code. This enum should not be used for any purpose other than counting the number of error codes";
                }
                // ErrorCodeSegmentNumber tells which segment of the sweep reported the failure.
                throw new TestCommandException(TestCommandErrorCode.TxSweepCalResponseFailed, this,
                    "ESC Get Response Data command failure on segment " + ErrorCodeSegmentNumber +
                    " with message " + ErrorCodeExplanation,
                    TraceEventType.Information);
            }
            // A reply with EmptyResBuffer equal to 1 ends the loop; any other value requests
            // another block of results.
            while (EmptyResBuffer != 1)
            {
                // Set before each extra request so that ParseResponseData adds the new payload to
                // ResponseData instead of replacing it.
                AppendData = true;
                base.Execute();
            }
            // Reset so a later response parsed outside this loop starts a fresh buffer.
            AppendData = false;
            return 0;
        }

        /// <summary>
        /// Reads the fixed header fields in order, then copies PayloadLength payload bytes into
        /// ResponseData. The header fields are overwritten by every response; only the payload
        /// bytes build up across calls.
        /// </summary>
        protected override void ParseResponseData()
        {
            // Header parsing begins at byte offset 6 of the received data.
            UInt16 Index=6;
            // On the first response of an Execute, both the parsed segments and the raw buffer are
            // reset, so BuildResponseDictionary sees only this run's data.
            if( !AppendData )
            {
                ResponseSegments.Clear();
                ResponseData = new List<byte>();
            }
            // Each multi-byte read moves Index on by the size that NexTestLibrary.GetSize reports
            // for the field just read.
            ReqLength = ReceivedDataBytes.ToUInt16(Index); Index += NexTestLibrary.GetSize(ReqLength);
            RspLength = ReceivedDataBytes.ToUInt16(Index); Index += NexTestLibrary.GetSize(RspLength);
            // Status and EmptyResBuffer are single bytes, so Index moves by one after each.
            Status = ReceivedDataBytes[Index++];
            ErrorCode = ReceivedDataBytes.ToUInt64(Index); Index += NexTestLibrary.GetSize(ErrorCode);
            ErrorCodeSegmentNumber = ReceivedDataBytes.ToUInt16(Index); Index += NexTestLibrary.GetSize(ErrorCodeSegmentNumber);
            EmptyResBuffer = ReceivedDataBytes[Index++];
            PayloadLength = ReceivedDataBytes.ToUInt16(Index); Index += NexTestLibrary.GetSize(PayloadLength);

            // The payload begins right after PayloadLength; only PayloadLength bytes are taken, so
            // any bytes that follow are ignored.
            ResponseData.AddRange(ReceivedDataBytes.GetRange(Index, PayloadLength));
        }

        /// <summary>
        /// Separates out the response data into an object as dictated by the ESC spec
        /// </summary>
        /// <param name="SegmentList">The list of segments that were sent.  This is used to guide how we evaluate the response</param>
        public void BuildResponseDictionary(List<ConfigAndExecuteCalSweep.EnhSweepSegment> SegmentList)
        {
            // Used only to log each segment number as it is parsed.
            LoggingProxy upload = LoggingProxy.CreateLoggingProxy();
            // Read cursor into ResponseData; every branch below must move it exactly past the
            // bytes it consumed, or the next segment header is read from the wrong place.
            int CurrentPosition = 0;
            UInt16 SegmentNumber;
            //Make a dictionary that contains the list of actions so that we can parse the data back out again
            Dictionary<int, ConfigAndExecuteCalSweep.EnhSweepSegment> SegmentActionDictionary = new Dictionary<int, ConfigAndExecuteCalSweep.EnhSweepSegment>();
            // Keys are positions in SegmentList starting at 0, so a segment number read from the
            // response is looked up as a list position. A number outside the list makes the
            // dictionary lookup throw KeyNotFoundException.
            int q = 0;
            foreach (ConfigAndExecuteCalSweep.EnhSweepSegment s in SegmentList)
            {
                SegmentActionDictionary.Add(q++, s);
            }

            // Each pass reads one segment: a ushort segment number, then either a V4 payload list
            // or a V3 length-prefixed block.
            while (CurrentPosition < ResponseData.Count)
            {
                SegmentNumber = (UInt16)ResponseData.ToUInt16(CurrentPosition);
                CurrentPosition += NexTestLibrary.GetSize(SegmentNumber);
                upload.LogMessage("DEBUG", "BUILD_RESPONSE_DICTIONARY", "Adding segment number " + SegmentNumber, TraceEventType.Information);
                // Dictionary.Add throws if the same segment number appears twice, whether in this
                // buffer or from an earlier call that was not followed by a new Execute.
                ResponseSegments.Add(SegmentNumber, new EnhancedSweepResponseSegment());
                ResponseSegments[SegmentNumber].SegmentNumber = SegmentNumber;

                // The layout of the segment's results depends on whether the segment as sent was a
                // V4 segment, not on anything in the response.
                if (SegmentActionDictionary[SegmentNumber].IsSegmentV4)
                {
                    // V4 segments begin with a one-byte count of payloads; each payload then
                    // starts with its result type byte.
                    byte NumPayloads = ResponseData[CurrentPosition++];
                    ResponseSegments[SegmentNumber].NumPayloads = NumPayloads;

                    for (int j = 0; j < NumPayloads; j++)
                    {
                        // The result type byte is peeked and the cursor is not moved, so it stays
                        // at the start of the payload bytes handed to the payload object.
                        int ResultType = (int)ResponseData[CurrentPosition];
                        ResponsePayload CurrentPayload = null;
                        
                        #region "Assign Payload Type"
                        //Based on the action, assign the appropriate enhanced response payload

                        /************************************** Data packets **********************************/
                        if (ResultType == 11)
                        {
                            // Each payload object is built from the matching action stored on the
                            // sent segment under the same key as the result type; if that action
                            // is missing, the lookup throws. Type 11 payloads take all remaining
                            // data, not just dataSize bytes.
                            CurrentPayload = new bit11_DataResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.Data)SegmentActionDictionary[SegmentNumber].segmentActions[11]);
                            // Throws only when the remaining bytes plus 10 fall short of dataSize.
                            // For example, 30 remaining bytes with a dataSize of 38 gives 40,
                            // which is not below 38, so parsing goes on.
                            if ((ResponseData.Count - CurrentPosition) + 10 < CurrentPayload.dataSize)
                            {
                                string errmsg = "Test command did not return the expected amount of data.  Will be unable to properly parse" + Environment.NewLine;
                                errmsg += string.Format("Remaining maximum response data length: {0}, Expected response data length: {1}{2}",
                                    (ResponseData.Count - CurrentPosition) + 10, CurrentPayload.dataSize, Environment.NewLine);
                                // Adds the leftover bytes as two-digit hex values separated by
                                // spaces, so the message shows exactly what could not be parsed.
                                errmsg += "Remaining Response Data: " + String.Join(" ", ResponseData.GetRange(CurrentPosition, ResponseData.Count - CurrentPosition)
                                                                            .ConvertAll<string>(delegate(byte x) { return x.ToString("X2"); }).ToArray());
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, errmsg, TraceEventType.Error);
                            }
                            // Assigning data runs the payload's setData parser on every byte that
                            // is left.
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, ResponseData.Count - CurrentPosition));
                            // Moves past whatever the payload's getData now produces. After this,
                            // any later payload or segment starts where that output ends.
                            CurrentPosition += CurrentPayload.data.Count;
                        }
                            /***************************** Xpt2 Packets *******************************************/
                        else if (ResultType == 13)
                        {
                            // Types 13, 14 and 15 consume exactly dataSize bytes, so more payloads
                            // or segments can follow them.
                            CurrentPayload = new bit13_Xpt2Response((ConfigAndExecuteCalSweep.EnhSweepSegment.Xpt2)SegmentActionDictionary[SegmentNumber].segmentActions[13]);
                            // Checked before GetRange so that a short buffer raises a
                            // TestCommandException instead of a range error.
                            if ((ResponseData.Count - CurrentPosition) < CurrentPayload.dataSize)
                            {
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, "Test command did not return the expected amount of data.  Will be unable to properly parse", TraceEventType.Error);
                            }
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, CurrentPayload.dataSize));
                            CurrentPosition += CurrentPayload.dataSize;
                        }
                            /********************************* Rx Measurement Packets ************************/
                        else if (ResultType == 14)
                        {
                            // Rx measurement results follow the same pattern as type 13: check the
                            // length, then take exactly dataSize bytes.
                            CurrentPayload = new bit14_RxMeasureResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.RxMeasure)SegmentActionDictionary[SegmentNumber].segmentActions[14]);
                            if ((ResponseData.Count - CurrentPosition) < CurrentPayload.dataSize)
                            {
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, "Test command did not return the expected amount of data.  Will be unable to properly parse", TraceEventType.Error);
                            }
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, CurrentPayload.dataSize));
                            CurrentPosition += CurrentPayload.dataSize;
                        }
                            /********************************** Tx Measurement Packets ********************************/
                        else if (ResultType == 15)
                        {
                            // Tx measurement results follow the same pattern as type 13.
                            CurrentPayload = new bit15_TxMeasureResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure)SegmentActionDictionary[SegmentNumber].segmentActions[15]);
                            if ((ResponseData.Count - CurrentPosition) < CurrentPayload.dataSize)
                            {
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, "Test command did not return the expected amount of data.  Will be unable to properly parse", TraceEventType.Error);
                            }
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, CurrentPayload.dataSize));
                            CurrentPosition += CurrentPayload.dataSize;
                        }
                        //Internal Device Cal response packets
                        else if (ResultType == 17)
                        {
                            // Types 17, 18 and 19 check for at least dataSize bytes but then hand
                            // every remaining byte to the payload.
                            CurrentPayload = new bit17_EnhancedInternalCalResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.EnhInternalDevCal)SegmentActionDictionary[SegmentNumber].segmentActions[17]);
                            if ((ResponseData.Count - CurrentPosition) < CurrentPayload.dataSize)
                            {
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, "Test command did not return the expected amount of data.  Will be unable to properly parse", TraceEventType.Error);
                            }
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, ResponseData.Count-CurrentPosition));
                            // Like type 11, the cursor moves by the length of the data the payload
                            // now reports.
                            CurrentPosition += CurrentPayload.data.Count;
                        }
                        //Cal Sequence Build Packets
                        else if (ResultType == 18)
                        {
                            // Cal sequence build results take every remaining byte, as type 17
                            // does.
                            CurrentPayload = new bit18_CalSeqBuildResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.CalSeqBuild)SegmentActionDictionary[SegmentNumber].segmentActions[18]);
                            if ((ResponseData.Count - CurrentPosition) < CurrentPayload.dataSize)
                            {
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, "Test command did not return the expected amount of data.  Will be unable to properly parse", TraceEventType.Error);
                            }
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, ResponseData.Count - CurrentPosition));
                            CurrentPosition += CurrentPayload.data.Count;
                        }
                        //Cal Sequence Executed Packets
                        else if (ResultType == 19)
                        {
                            // Cal sequence execute results take every remaining byte, as type 17
                            // does.
                            CurrentPayload = new bit19_CalSeqExecResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.CalSeqExecute)SegmentActionDictionary[SegmentNumber].segmentActions[19]);
                            if ((ResponseData.Count - CurrentPosition) < CurrentPayload.dataSize)
                            {
                                throw new TestCommandException(TestCommandErrorCode.EscReturnedInsufficientData, this, "Test command did not return the expected amount of data.  Will be unable to properly parse", TraceEventType.Error);
                            }
                            CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, ResponseData.Count - CurrentPosition));
                            CurrentPosition += CurrentPayload.data.Count;
                        }

                        else
                        {
                            // Any result type not handled above stops parsing, because its length
                            // is unknown and the cursor could not be moved correctly.
                            throw new TestCommandException(TestCommandErrorCode.EscInvalidOpcodeCombination, this, "V4 Segment specified but result type not equal to 11,13,14,15", TraceEventType.Error);
                        }
                        #endregion
                        // Payloads are keyed by result type, so a segment that returns two
                        // payloads of the same type throws on the second Add.
                        ResponseSegments[SegmentNumber].PayloadDataList.Add(ResultType, CurrentPayload);

                    }//loop on number of payloads, i.e. for(int j=0; j < NumPayloads; j++)

                }//if is segmentV4
                else if (!SegmentActionDictionary[SegmentNumber].IsSegmentV4)
                {
                    // V3 segments start with a one-byte total length for the block, which is
                    // checked once both measurements are parsed.
                    byte ResponseLength = ResponseData[CurrentPosition++];
                    ResponseSegments[SegmentNumber].ResponseLength = ResponseLength;
                    // Start of the block, used to measure how many bytes the measurements below
                    // consumed.
                    int startPosition = CurrentPosition;

                    ResponsePayload CurrentPayload = null;
                    // The Rx measurement comes before HDET in the block; this order has to match
                    // the bytes the device sends.
                    if (SegmentActionDictionary[SegmentNumber].segmentActions.ContainsKey(6))
                    {
                        CurrentPayload = new bit6_RxMeasResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.RxMeasOnly)SegmentActionDictionary[SegmentNumber].segmentActions[6]);
                        // dataSize here depends on how many Rx devices are flagged on the sent
                        // action.
                        CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, CurrentPayload.dataSize));
                        CurrentPosition += CurrentPayload.dataSize;
                        ResponseSegments[SegmentNumber].PayloadDataList.Add(6, CurrentPayload);
                    }
                    // HDET is parsed after the Rx measurement and only when the sent segment
                    // includes an HDET action.
                    if (SegmentActionDictionary[SegmentNumber].segmentActions.ContainsKey(4))
                    {
                        // The sent HDET action decides whether the low-power reading is present,
                        // which sets the byte count to 2 or 4.
                        CurrentPayload = new bit4_HdetResponse((ConfigAndExecuteCalSweep.EnhSweepSegment.HdetMeasureOnly)SegmentActionDictionary[SegmentNumber].segmentActions[4]);
                        CurrentPayload.data = (ResponseData.GetRange(CurrentPosition, CurrentPayload.dataSize));
                        // Reading dataSize would zero the readings just parsed, so the parsed
                        // payload's own length is used.
                        CurrentPosition += CurrentPayload.data.Count;
                        ResponseSegments[SegmentNumber].PayloadDataList.Add(4, CurrentPayload);
                    }

                    //check that we got the correct amount of data
                    if (CurrentPosition - startPosition != ResponseLength)
                    {
                        // Raised when the bytes consumed differ from ResponseLength. For example,
                        // Rx on two devices (4 bytes) plus HDET without LPM (2 bytes) needs
                        // ResponseLength 6.
                        throw new TestCommandException(TestCommandErrorCode.EscBadResponseDataParsing, this,
                            "V3 Segment response length was unexpected.  Bad parsing is likely",
                            TraceEventType.Error);
                    }
                }
            }
        }

        #region EnhancedSweepResponseSegment Class
        /// <summary>
        /// Reponse data for a specified segment of a cal sweep on a per segment basis
        /// </summary>
        public class EnhancedSweepResponseSegment
        {
            /// <summary>
            /// Copied from the number read from the response data.
            /// </summary>
            public UInt16 SegmentNumber;
            /// <summary>
            /// Set only for V3 segments.
            /// </summary>
            public byte ResponseLength;
            /// <summary>
            /// Set only for V4 segments.
            /// </summary>
            public byte NumPayloads;
            /// <summary>
            /// Keyed by result type for V4 payloads, or by action key 4 or 6 for V3 segments.
            /// </summary>
            public Dictionary<int, ResponsePayload> PayloadDataList;

            public EnhancedSweepResponseSegment()
            {
                PayloadDataList = new Dictionary<int, ResponsePayload>();
            }
        }
        #endregion
        #region bit type specific response data
        /// <summary>
        /// Base for typed result payloads. Subclasses override getDataSize, getData and setData,
        /// and the data and dataSize properties route to those overrides.
        /// </summary>
        public class ResponsePayload
        {
            /// <summary>
            /// Reading data serializes the current fields through getData; assigning data parses
            /// the bytes through setData.
            /// </summary>
            public List<byte> data
            {
                get { return getData(); }
                set { setData(value); }
            }
            /// <summary>
            /// Size of the response packet as dictated by the ESC spec
            /// </summary>
            public int dataSize
            {
                // Computed on every read, so it follows whatever settings the subclass was built
                // with; the setter does nothing.
                get { return getDataSize(); }
                private set { }
            }
            /// <summary>
            /// Converts the class to its ESC data packet return value
            /// </summary>
            /// <returns>Returns the binary packet as a list of bytes</returns>
            protected virtual List<byte> getData()
            {
                // The base type has no fields, so it serializes to an empty list.
                return new List<byte>();
            }
            /// <summary>
            /// Converts a list of bytes into its class equivalent
            /// </summary>
            /// <param name="data">Object to parse to</param>
            protected virtual void setData(List<byte> data) { }
            /// <summary>
            /// This function is meant to be internal to the class in order to set the length of the response packet dependent upon the settings of the response packet
            /// </summary>
            /// <returns>The size of the response packet</returns>
            protected virtual int getDataSize()
            {
                // The base type expects no bytes.
                return 0;
            }
        }
        #region bit4_HdetResponse Class
        /// <summary>
        /// Response data related to the Hdet action of a cal sweep segment
        /// </summary>
        public class bit4_HdetResponse : ResponsePayload
        {
            /// <summary>
            /// First ushort of the payload.
            /// </summary>
            public ushort HdetReading { get; private set; }
            /// <summary>
            /// Second ushort, present only when lpmReadingsExpected is true.
            /// </summary>
            public ushort LpmHdetReading { get; private set; }
            public bool lpmReadingsExpected { get; private set; }
            public bit4_HdetResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.HdetMeasureOnly hdetPayload)
            {
                // The LPM reading is expected whenever the sent HDET action asks for a positive
                // LPM average count.
                this.lpmReadingsExpected = hdetPayload.LpmHdetAvg > 0 ? true : false;
            }

            /// <summary>
            /// Returns 2 bytes for one reading, or 4 bytes when the LPM reading is also expected.
            /// </summary>
            protected override int getDataSize()
            {
                this.HdetReading = 0;
                this.LpmHdetReading = 0;
                if (!lpmReadingsExpected)
                {
                    return sizeof(UInt16);
                }
                else
                {
                    return 2 * sizeof(UInt16);
                }
            }
            /// <summary>
            /// Writes HdetReading, and then LpmHdetReading only if it is expected, so the output
            /// length matches getDataSize.
            /// </summary>
            protected override List<byte> getData()
            {
                List<byte> ret = new List<byte>();
                ret.Add(this.HdetReading);
                if (lpmReadingsExpected)
                {
                    ret.Add(this.LpmHdetReading);
                }
                return ret;
            }
            /// <summary>
            /// Calls getDataSize first, which zeroes both readings; the values parsed afterwards
            /// therefore replace those zeros.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                if (data.Count != getDataSize())
                {
                    // A size mismatch only shows a dialog box; parsing still goes ahead with the
                    // bytes given.
                    MessageBox.Show("Data size is incorrect in bit4_HdetResponse Object.  This message should only appear during code development, contact engineering (RfCommands.cs, bit4_HdetResponse class, setData function", "Error parsing response data", MessageBoxButtons.OK);
                }
                this.HdetReading = data.ToUInt16(0);
                if (lpmReadingsExpected)
                {
                    // The LPM reading sits 2 bytes in, straight after HdetReading.
                    this.LpmHdetReading = data.ToUInt16(2);
                }
            }
        }
        #endregion
        #region bit6_RxMeasResponse Class
        /// <summary>
        /// Response data related to the RxMeasure action of a cal sweep segment
        /// </summary>
        public class bit6_RxMeasResponse : ResponsePayload
        {
            /// <summary>
            /// Readings keyed by Rx device index, from 0 to 7.
            /// </summary>
            public Dictionary<int, short> RxReading { get; private set; }
            /// <summary>
            /// Bit i set means device i sent a reading; only the first 8 of the 16 bits are
            /// checked.
            /// </summary>
            public BitArray RxDevices { get; private set; }
            public bit6_RxMeasResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.RxMeasOnly rxMeas)
            {
                // RxFlag is cast to Int16 and turned into its bytes, so each bit position becomes
                // one BitArray entry.
                RxDevices = new BitArray(BitConverter.GetBytes((Int16)rxMeas.RxFlag));
                RxReading = new Dictionary<int, short>();
            }
            /// <summary>
            /// Two bytes per flagged device among bits 0 to 7. For example, RxFlag 0x05 flags
            /// devices 0 and 2, giving 4 bytes.
            /// </summary>
            protected override int getDataSize()
            {
                int size = 0;
                for (int i = 0; i < 8; i++)
                {
                    if (RxDevices[i] == true)
                    {
                        size += sizeof(short);
                    }
                }
                return size;
            }
            /// <summary>
            /// Writes readings in ascending device order; every flagged device must have an entry
            /// in RxReading, or the lookup throws.
            /// </summary>
            protected override List<byte> getData()
            {
                List<byte> ret = new List<byte>();
                for (int i = 0; i < 8; i++)
                {
                    if (RxDevices[i] == true)
                    {
                        ret.Add(RxReading[i]);
                    }
                }
                return ret;
            }
            /// <summary>
            /// Readings are assigned to flagged devices in ascending order. With RxFlag 0x05, bytes
            /// 0–1 go to device 0 and bytes 2–3 go to device 2. RxReading is not cleared first, so
            /// a second call on the same object throws on the duplicate key.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int startPosition = 0;
                if (data.Count != getDataSize())
                {
                    // Like bit4, a wrong size only shows a dialog and parsing continues.
                    MessageBox.Show("Data size is incorrect in bit6_RxMeasResponse Object.  This message should only appear during code development, contact engineering (RfCommands.cs, bit6_RxMeasResponse class, setData function", "Error parsing response data", MessageBoxButtons.OK);
                }
                for (int i = 0; i < 8; i++)
                {
                    if (RxDevices[i] == true)
                    {
                        RxReading.Add(i, data.ToInt16(startPosition));
                        startPosition += sizeof(Int16);
                    }
                }
            }
        }
        #endregion
        #region bit7_XptResponse class
        /// <summary>
        /// XPT response payload: a 4-byte sub-opcode mask, an 8-byte error code, then one
        /// sub-payload for each set sub-opcode bit from 0 to 4.
        /// </summary>
        public class bit7_XptResponse : ResponsePayload
        {
            /// <summary>
            /// This is the response representation of the return packet from the XptSendData class.  Within the standard ESC
            /// response packet, a somewhat generic class must be filled out that evaluates the data going into and and then
            /// subclasses it properly to give the proper response type
            /// </summary>
            /// <param name="xptSendData">The SendData class that corresponds to this response</param>
            public bit7_XptResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.XptOnly xptSendData)
            {
                // The sub-opcode mask from the sent action decides the expected size; the mask
                // received in the response decides what is parsed.
                this.ExpectedSubOpcode = xptSendData.SubOpCode; //so we know how long to parse

                // Fixed coefficient counts used only by getDataSize for the sub-opcode 2 DPD
                // block.
                this.NumAmAm = 16;
                this.NumAmPm = 16;
                this.NumPhase = 16;
                // Empty until setData reads the values from the response.
                this.SubOpcode = new BitArray(32); //defaulted to 0
                this.ErrorCode = new BitArray(64); //defaulted to 0
                this.XptPayloads = new List<XptResponsePayload>();
            }
            private int NumAmAm;
            private int NumAmPm;
            private int NumPhase;
            private BitArray ExpectedSubOpcode;
            public BitArray SubOpcode { get; private set; }
            public BitArray ErrorCode { get; private set; }
            public List<XptResponsePayload> XptPayloads { get; private set; }
            /// <summary>
            /// 12 bytes cover the 4-byte sub-opcode and the 8-byte error code. Bits 0, 1, 3 and 4
            /// each add one version byte. Bit 2 adds 3 bytes (version, validity, AM-AM count), 64
            /// bytes of AM-AM values, 1 count byte, 64 bytes of AM-PM values, 1 count byte and 64
            /// bytes of phase values, 197 bytes in all. Bits 0 and 2 together give 12 + 1 + 197 =
            /// 210.
            /// </summary>
            protected override int getDataSize()
            {
                int size = 12;
                if (this.ExpectedSubOpcode[0] == true)
                {
                    size++;
                }
                if (this.ExpectedSubOpcode[1] == true)
                {
                    size++;
                }
                if (this.ExpectedSubOpcode[2] == true)
                {
                    size += 3;
                    size += this.NumAmAm * 4;
                    size++;
                    size += this.NumAmPm * 4;
                    size++;
                    size += this.NumPhase * 4;
                }
                if (this.ExpectedSubOpcode[3] == true)
                {
                    size++;
                }
                if (this.ExpectedSubOpcode[4] == true)
                {
                    size++;
                }
                return size;
            }
            /// <summary>
            /// Starts from the base's empty list, then writes the sub-opcode as a uint and the
            /// error code as a ulong, followed by each sub-payload in list order.
            /// </summary>
            protected override List<byte> getData()
            {
                List<byte> ret = base.getData();
                int[] sub = new int[1];
                // The first 32 bits of the mask are packed into one int so it can be written as a
                // 4-byte value.
                this.SubOpcode.CopyTo(sub, 0);

                byte[] err = new byte[8];
                this.ErrorCode.CopyTo(err, 0);

                ret.Add((uint)sub[0]);
                ret.Add(System.BitConverter.ToUInt64(err, 0));
                foreach (XptResponsePayload sO in this.XptPayloads)
                {
                    ret.AddRange(sO.getData());
                }
                return ret;
            }
            /// <summary>
            /// The header is read only when at least 12 bytes exist; if it is missing, both masks
            /// stay zero and no sub-payloads are parsed.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int startPosition = 0;
                base.setData(data);
                UInt32 sub = 0;
                UInt64 err = 0;
                if (data.Count >= 12) //then we have at least the sub opcode and error code info in there
                {
                    sub = data.ToUInt32(startPosition);
                    startPosition += sizeof(UInt32);
                    this.SubOpcode = new BitArray(System.BitConverter.GetBytes(sub));

                    err = data.ToUInt64(startPosition);
                    startPosition += sizeof(UInt64);
                    this.ErrorCode = new BitArray(System.BitConverter.GetBytes(err));
                }

                // The size check is skipped when the device reported an error, because the
                // exception below is thrown either way.
                if (data.Count != getDataSize() && err == 0)
                {
                    MessageBox.Show("Data size is incorrect in bit7_XptResponse Object.  This message should only appear during code development, contact engineering (RfCommands.cs, bit7_XptResponse class, setData function", "Error parsing response data", MessageBoxButtons.OK);
                }

                if (err != 0)
                {
                    // A throwaway GetCalSweepResultsV4 is passed as the command for the exception,
                    // since this nested payload has no link to the command that received it.
                    throw new TestCommandException(TestCommandErrorCode.ErrorCodeReturnedFromXptPacket, new GetCalSweepResultsV4(), "XPT Packet returned error code = " + err, TraceEventType.Error);
                }
                // Sub-payloads from an earlier parse are dropped so that the list matches only
                // this response.
                this.XptPayloads.Clear();
                // Sub-payloads are parsed in bit order from 0 to 4. Each setData returns the bytes
                // it used, which moves startPosition to the start of the next one.
                if (this.SubOpcode[0] == true)
                {
                    XptPayloads.Add(new XptResponsePayload());
                    startPosition += XptPayloads.Last().setData(data.GetRange(startPosition, data.Count - startPosition));
                }
                if (this.SubOpcode[1] == true)
                {
                    XptPayloads.Add(new XptResponsePayload());
                    startPosition += XptPayloads.Last().setData(data.GetRange(startPosition, data.Count - startPosition));
                }
                if (this.SubOpcode[2] == true)
                {
                    // Sub-opcode 2 is the only bit that produces the DPD coefficient payload type.
                    XptPayloads.Add(new XptApplyDpdResponse());
                    startPosition += XptPayloads.Last().setData(data.GetRange(startPosition, data.Count - startPosition));
                }
                if (this.SubOpcode[3] == true)
                {
                    XptPayloads.Add(new XptResponsePayload());
                    startPosition += XptPayloads.Last().setData(data.GetRange(startPosition, data.Count - startPosition));
                }
                if (this.SubOpcode[4] == true)
                {
                    XptPayloads.Add(new XptResponsePayload());
                    startPosition += XptPayloads.Last().setData(data.GetRange(startPosition, data.Count - startPosition));
                }
            }

        }
        #endregion
        #region Xpt SubOpcode Response classes
        /// <summary>
        /// Base XPT sub-opcode result consisting of a single version byte.
        /// </summary>
        public class XptResponsePayload
        {
            public byte Version;
            public virtual List<byte> getData()
            {
                return new List<byte> { this.Version };
            }
            /// <summary>
            /// Returns the number of bytes consumed so that bit7_XptResponse can step to the next
            /// sub-payload.
            /// </summary>
            public virtual int setData(List<byte> data)
            {
                this.Version = data[0];
                return 1;
            }
        }
        public partial class XptApplyDpdResponse : XptResponsePayload
        {
            public byte CoeffValidity;
            public byte NumOfAmAm;
            public List<int> AmAmCoeffs;
            public byte NumOfAmPm;
            public List<int> AmPmCoeffs;
            public byte NumOfPhase;
            public List<Int32> PhaseShifts;

            /// <summary>
            /// Writes the base version byte, then validity, then each count followed by its values.
            /// All three lists must be non-null, or the foreach throws.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> ret = base.getData();
                ret.Add(this.CoeffValidity);
                ret.Add(this.NumOfAmAm);
                // Values are written from the list itself, not limited by NumOfAmAm, so the count
                // and the list length are kept in step by whoever fills them.
                foreach (int coeff in AmAmCoeffs)
                {
                    ret.Add(coeff);
                }
                ret.Add(this.NumOfAmPm);
                foreach (int coeff in AmPmCoeffs)
                {
                    ret.Add(coeff);
                }
                ret.Add(this.NumOfPhase);
                foreach (int coeff in PhaseShifts)
                {
                    ret.Add(coeff);
                }
                return ret;
            }
        }
        #endregion
        #endregion
    }

}
