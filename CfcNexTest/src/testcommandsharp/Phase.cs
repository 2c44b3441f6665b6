using System;

namespace testcommandsharp
{
    // Phase Test Command: OPCode 001D --> Used for adjusting hardware phase values
    public class Phase : testcommandclass
    {
        public Phase()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "001D";
        }

        /// <summary>
        /// Packs one control byte as binary: action in 2 bits, record number in 3 bits, mode bits,
        /// then two zero bits.
        /// </summary>
        public override int Build()
        {
            // PadLeft only pads short values; values too big for their field make the string
            // longer, which moves every later bit.
            string record_action = Convert.ToString(Action, 2).PadLeft(2, '0');
            string record_number = Convert.ToString(RecordNumber, 2).PadLeft(3, '0');
            // The mode is not padded, so a mode of 0 or 1 adds one bit and a mode of 2 adds two;
            // for example action 1, record 3, mode 1 gives "01"+"011"+"1"+"00" = 0x2C.
            string record_mode = Convert.ToString(RecordMode, 2);

            string record_action_and_number = record_action + record_number + record_mode + "00";

            // A string longer than 16 bits makes Convert.ToInt16 overflow, and a value above 0xFF
            // prints as more than 2 hex digits.
            string cmd = PhasingParameterID.ToString("X4") + System.Convert.ToInt16(record_action_and_number, 2).ToString("X2") + Data;

            return Build(cmd);
        }

        [TestCommandInput]
        public Int32 PhasingParameterID { set; get; }
        [TestCommandInput]
        public Int32 Action { set; get; } // "00" -> Enter EFS Mode, "01" -> Restore EFS Mode, "10" -> Erase Record
        [TestCommandInput]
        public Int32 RecordNumber { set; get; }
        [TestCommandInput]
        public Int32 RecordMode { set; get; } // RecordMode = 0, (Factory) : Factory records, these records can not be changed unless the parameters are erased
        // RecordMode = 1, (User) : User records, these records have priority over factory records.,
        // if no User records exits and Factory records does exits, the Factory records are used
        // if no User records exits and no Factory records exits, the phase parameters will be incomplate, phase control will only work in uncal mode
        // if only User records exist and no Factory records exist,
        // then there has to be the complete set of phase parameters to allow for a complete phase control, or phase control will only work in uncal mode
        // RecordMode = 2, (Erase Record) Delete user records
        // RecordMode = 15,  (End of file) Commit file changes to Phase Control
        [TestCommandInput]
        public String Data { set; get; }

        /// <summary>
        /// ValidatePHASEResponse base command that this will helper function handles a string of result
        /// </summary>
        public Int32 ValidatePHASEResponse(string PassedInString)
        {
            // A null or empty argument leaves Response.Data unchanged, so it checks the data
            // already held.
            if (String.IsNullOrEmpty(PassedInString) == false)
            {
                if (Response == null)
                {
                    // The response object is created only when none exists, so a response from
                    // Execute is overwritten rather than replaced.
                    Response = new ResponseP2K();
                }

                Response.Data = PassedInString;
            }

            return (ValidatePHASEResponse());
        }

        /// <summary>
        /// based on the set value in the Response.Data it will determine what the response was
        /// </summary>
        public Int32 ValidatePHASEResponse()
        {
            // This overload reads Response.Data without checking Response, so Response must
            // already be set.
            if (!String.IsNullOrEmpty(Response.Data))
            {
                // Each status byte other than 00 maps to its own error code; an unknown byte gets
                // the catch-all code.
                if ("00" == Response.Data.Substring(0, 2))
                {
                    // On status 00 the whole data string is read as one hex number, so the return
                    // value includes any bytes after the status.
                    return Convert.ToInt32(Response.Data, 16);
                }
                else if ("01" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailure01, this);
                }
                else if ("02" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailure02, this);
                }
                else if ("03" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailure03, this);
                }
                else if ("04" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailure04, this);
                }
                else if ("05" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailure05, this);
                }
                else if ("06" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailure06, this);
                }
                else if ("FF" == Response.Data.Substring(0, 2))
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailureFF, this);
                }
                else
                {
                    throw new TestCommandException(TestCommandErrorCode.PHASETCMDStatusFailureUnknown, this);
                }
            }

            else
            {
                throw new TestCommandException(TestCommandResponseCode.NoResponseData, this);
            }
        }
    }
}
