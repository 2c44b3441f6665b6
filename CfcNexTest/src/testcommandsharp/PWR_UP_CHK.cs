/*
 * Asks whether the device has reached its power-up checkpoint. Build sends the single query action
 * as "00", and ParseResponseData turns the reply byte into Power_Up_Checkpoint_Response_Status.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class PWR_UP_CHK : testcommandclass
    {
        
        #region Inputs

        [TestCommandInput]
        public Action PWR_UP_CHKAction { get; set; }

        public enum Action
        {
            Power_Up_Checkpoint_Query = 0x00
        }

        #endregion


        #region  Outputs

        [TestCommandOutput]
        public Power_Up_Checkpoint_Status Power_Up_Checkpoint_Response_Status { get; private set; }

        /// <summary>
        /// 0 means not reached, and the implicit 1 means reached.
        /// </summary>
        public enum Power_Up_Checkpoint_Status
        {
            Checkpoint_not_reached = 0x00,
            Checkpoint_reached
        }

        #endregion


        
        public PWR_UP_CHK()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "009A";
        }

        
        

        public override int Build()
        {
            switch (PWR_UP_CHKAction)
            {
                case Action.Power_Up_Checkpoint_Query:
                    return Build(((int)PWR_UP_CHKAction).ToString("X2"));

                default:
                    break;
            }
            // Only an action value outside the enum gets here, and then nothing is built.
            return 0;
        }

        protected override void ParseResponseData(string responseData)
        {
            switch (PWR_UP_CHKAction)
            {
                case Action.Power_Up_Checkpoint_Query:
                    // The returned hex text is parsed as a byte and cast with no range check, so a
                    // byte other than 0 or 1 gives an unnamed enum value rather than an error.
                    Power_Up_Checkpoint_Response_Status = (Power_Up_Checkpoint_Status)Convert.ToByte(GetTestCommandDataStringHex(0, 2), 16);
                    break;
            }
        }
    }
}
