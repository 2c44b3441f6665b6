using System;
using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using testcommandsharp; // Test Command Library namespace.

namespace QualcommCommands
{
    /// <summary>
    /// Command structure to execute wlan PartTestTool.
    /// </summary>
    public class WLAN : SubsystemDispatchCommand
    {
        /// <summary>
        /// Gets or sets ftm_hdr command id.
        /// </summary>
        protected ftm_hdr_cmd_id CommandId { get; set; }

        /// <summary>
        /// Gets or sets Command length.
        /// </summary>
        protected ushort CommandLength { get; set; }

        /// <summary>
        /// Gets or sets module type.
        /// </summary>
        protected ushort ModuleType { get; set; }

        /// <summary>
        /// Gets or sets FTMCmdType.
        /// </summary>
        protected FTMCmdType CommandType { get; set; }

        /// <summary>
        /// Gets or sets PTT Message ID.
        /// </summary>
        protected ushort PttMessageID { get; set; }

        /// <summary>
        /// Gets or sets PTT message length.
        /// </summary>
        protected ushort PttMessageLength { get; set; }

        /// <summary>
        /// Gets or sets PTT message status.
        /// </summary>
        protected UInt32 PttMessageStatus { get; set; }

        /// <summary>
        /// Gets the error code in the response packet.
        /// </summary>
        public int ResponseErrorCode { get; private set; }

        /// <summary>
        /// Constructuer of WLAN command.
        /// </summary>
        public WLAN() // low level subsystem dispatch command
            : base()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmWlan;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            // WLAN sub-command code is fixed here instead of being taken from an RF mode ID.
            SubsystemCommandCode = 22;
            this.CommandId = ftm_hdr_cmd_id.FTM_WLAN_CMD_SYNC;
            this.ModuleType = 2;
            this.PttMessageStatus = 0;
        }

        /// <summary>
        /// Add command header to WLAN command.
        /// </summary>
        protected override void AddHeader()
        {
            // The WLAN fields follow the base subsystem header; their order is the layout the
            // handset expects.
            base.AddHeader();
            SendDataBytes.Add((ushort)CommandId);
            SendDataBytes.Add(CommandLength);
            // Two zero bytes fill this position in every WLAN header.
            SendDataBytes.Add((ushort)0); // reset

            SendDataBytes.Add(ModuleType); // 2- for module type wlan-b
            SendDataBytes.Add((ushort)CommandType);

            // The PTT ID, length and status fields are added only for PTT messages, so start and
            // stop packets are shorter.
            if (this.CommandType == FTMCmdType.WlanPttMessage)
            {
                SendDataBytes.Add(PttMessageID);
                SendDataBytes.Add(PttMessageLength);
                SendDataBytes.Add(PttMessageStatus);
            }
        }

        /// <summary>
        /// Handling errors in phone response.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();
            // The error code is at bytes 10-11 and any nonzero value fails the command; this read
            // has no length check of its own.
            this.ResponseErrorCode = ReceivedDataBytes.ToUInt16(10);
            if (ResponseErrorCode != 0)
            {
                throw new TestCommandException(TestCommandResponseCode.CommandRejectedInvalidParameter, this, string.Format("WLAN command failed due to response has error code field = {0}", ResponseErrorCode), System.Diagnostics.TraceEventType.Error);
            }
        }

        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // PTT messages are identified by their message ID; other commands by their command
                // type.
                if (CommandType == FTMCmdType.WlanPttMessage)
                {
                    return PttMessageID.ToString("X4");
                }
                return ((ushort)CommandType).ToString("X4");
            }
            protected set { }
        }

        #region Support Enum Structure Types
        /// <summary>
        /// FTM cmd type Enum.
        /// </summary>
        protected enum FTMCmdType : ushort
        {
            /// <summary>
            /// FTM start command
            /// </summary>
            WlanFtmStart = 0x0001
          , WlanFtmStop = 0x0002
          , WlanPttMessage = 0x0003
        }

        /// <summary>
        /// FTM cmd header Enum.
        /// </summary>
        protected enum ftm_hdr_cmd_id : ushort
        {
            FTM_WLAN_CMD_SYNC
            , FTM_WLAN_CMD_ASYNC
        }

        /// <summary>
        /// FTM cal Nv field Enum.
        /// </summary>
        public enum NvFieldSelect : uint
        {
            NV_COMMON_PRODUCT_ID
            , NV_COMMON_PRODUCT_BANDS
            , NV_COMMON_NUM_OF_TX_CHAINS
            , NV_COMMON_NUM_OF_RX_CHAINS
            , NV_COMMON_MAC_ADDR
            , NV_COMMON_MFG_SERIAL_NUMBER
            , NV_COMMON_WLAN_NV_REV_ID
        }
        #endregion
    }
}
