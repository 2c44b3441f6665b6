/*
 * Base for single-ended BER commands on the FTM subsystem. It replaces the dispatch header with
 * one that carries the SE-BER mode and a per-command CommandId. It then checks that the reply
 * echoes that ID with a zero response ID and a zero status. Subclasses set CommandId in their
 * constructor and may add payload through Build or extra fields through ParseResponseData, calling
 * the base parser first.
 */
using System;
using System.Linq;
using testcommandsharp;
using System.Diagnostics;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;


namespace QualcommCommands
{
    /// <summary>
    /// Base class for SingleEndedBer commands
    /// </summary>
    public class SingleEndedBerCommand : SubsystemDispatchCommand
    {
        #region constructors

        public SingleEndedBerCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommSingleEndedBer;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;

            // The mode value doubles as SubsystemCommandCode, so the inherited header check
            // compares reply bytes 2-3 against it.
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_SE_BER;
            SubsystemCommandCode = (UInt16)RfModeId;
        }//SingleEndedBerCommand

        #endregion

        #region Test Input Declarations
        // ************************************************************************************
        // *                         #INPUT DECLARATIONS                                      *
        // ************************************************************************************     

        /// <summary>
        /// Command ID for this command
        /// </summary>
        protected UInt16 CommandId { get; set; }


        /// <summary>
        /// SingleEndedBer Mode
        /// </summary>
        protected FTM_Mode_Id_Enum RfModeId { get; set; }


        #endregion

        #region Test Output Declarations
        // ************************************************************************************
        // *                         #OUTPUT DECLARATIONS                                     *
        // ************************************************************************************     
        






        /// <summary>
        /// Response id returned in response byte stream
        /// </summary>
        public UInt16 ResponseId { get; private set; }


        /// <summary>
        /// Response Command id returned in response byte stream
        /// </summary>
        public UInt16 ResponseCommandId { get; private set; }


        /// <summary>
        /// Response Sub Command Mode Id returned in response byte stream
        /// </summary>
        public UInt16 ResponseSubCommandId{ get; private set; }


        /// <summary>
        /// Command status returned in response byte stream
        /// </summary>
        public UInt16 Status { get; private set; }


        #endregion

        #region Build, AddHeader, ParseResponse

        /// <summary>
        /// This header replaces the dispatch one without calling the base. It writes the command
        /// code, the subsystem byte, the mode word, the CommandId word and a 32-bit zero.
        /// </summary>
        protected override void AddHeader()
        {
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId); 
            SendDataBytes.Add((UInt16)RfModeId);
            SendDataBytes.Add(CommandId);
            SendDataBytes.Add((UInt32)0);  // Null
        }



        /// <summary>
        /// The dispatch checks run first. After them, 12 bytes are needed to cover the mode echo
        /// and the response ID, command ID, sub-command ID and status words.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            //Parse Header Data
            base.ParseResponseHeaderAndValidate();
            
            //Check recieved data cound
            if (ReceivedDataBytes.Count < 12)
            {
                throw new TestCommandException(TestCommandResponseCode.LengthRecievedDataLessThenExpected, this, "", TraceEventType.Error);
            }

            //Parse recieved Data
            ResponseId = this.ReceivedDataBytes.ToUInt16(4);
            // These reply words follow the 4-byte header: the response ID at offset 4, the command
            // ID at 6 and the sub-command ID at 8. The sub-command ID is only recorded.
            ResponseCommandId = this.ReceivedDataBytes.ToUInt16(6);
            ResponseSubCommandId = this.ReceivedDataBytes.ToUInt16(8);

            //Check response byte values
            if (ResponseId != 0)
            {
                throw new TestCommandException(TestCommandResponseCode.UnitReturnedFailResponseIdInTestCommandResponse, this, "", TraceEventType.Error);
            }
            // A reply for a different CommandId throws, just as a nonzero ResponseId does above.
            if (ResponseCommandId != this.CommandId)
            {
                throw new TestCommandException(TestCommandResponseCode.CmdSpecificError, this, "", TraceEventType.Error);
            } 

        }
        #endregion



        #region Command OpCode
        /// <summary>
        /// Reports CommandId as four hex digits, so ID 6 gives "0006". The setter discards any
        /// value.
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                return CommandId.ToString("X4");
            }
            protected set
            {
                return;
            }


        }
        #endregion


        /// <summary>
        /// Status sits at offset 10, inside the 12 bytes already guaranteed. A nonzero value
        /// throws, so subclass parsing placed after this call runs only on success.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            //Get recieved Data
            Status = this.ReceivedDataBytes.ToUInt16(10);

            if (Status!=0)
            {
                throw new TestCommandException(TestCommandResponseCode.UnitReturnedFailStatusInTestCommandResponse, this, "", TraceEventType.Error);
            }
        }//ParseResponseData

    } //SingleEndedBerCommand
}
