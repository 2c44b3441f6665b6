/*
 * Wraps a P2K test command with opcode 0043 that sets or reads a flip state: FlipAction chooses
 * the request, Build sends it as a single byte, and after execution ParseResponseData updates
 * Status only for a read.
 */
using System;

namespace testcommandsharp
{
    #region NexTestInterfacing
    
    public class FLIP : testcommandclass
    {
        #region Enum - FlipState

        public enum FlipState : int
        {
            closed = 0x00,
            open = 0x01
        }

        #endregion

        #region Enum - Action

        public enum Action : int
        {
            SetFlipStateClosed = 0x00,
            SetFlipStateOpen = 0x40,
            GetFlipState = 0x80
        }

        #endregion

        #region Properties

        #region Test Commands - Output
        public FlipState Status { get; set; }
        #endregion

        #region Test Commands - Input

        public Action FlipAction { get; set; }

        #endregion
	
        #endregion

        #region Constructor
            public FLIP()
            {
                OpCodeGroup = OpCodeGroupType.P2K;
                OpCode = "0043";
                this.Status = FlipState.closed;
            }
        #endregion

        public override int Build()
        {
            // Each action goes out as one byte in two hex digits, so GetFlipState is sent as "80"
            // and SetFlipStateOpen as "40".
            return Build(((byte)FlipAction).ToString("X2"));
        }


        protected override void ParseResponseData(string responseData)
        {
            if (FlipAction == Action.GetFlipState)
            {
                // Only a zero first byte means closed; any other value, such as 0x01 or 0xFF, is
                // reported as open.
                if ((byte)GetTestCommandDataByte(0, 1) == (byte)FlipState.closed)
                {
                    this.Status = FlipState.closed;
                }
                else
                {
                    this.Status = FlipState.open;
                }
            }
        }
    }

    #endregion
}
