using System;
using System.Diagnostics.SymbolStore;

namespace testcommandsharp
{
    /// <summary>
    /// RDWR CPCAP SPI command
    /// </summary>
    public class RDWRSPIWORLD : testcommandclass
    {
        /// <summary>
        /// Specify device to Read or Write
        /// </summary>
        public enum Device
        {
            /// <summary>
            /// Device = CPCAP
            /// </summary>
            CPCAP = 0x00,
            /// <summary>
            /// Device = ATLAS
            /// </summary>
            ATLAS = 0x01,
        }
        /// <summary>
        /// Specify action to be Read or Write
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// Action = Read
            /// </summary>
            Read = 0x00,
            /// <summary>
            /// Action = Write
            /// </summary>
            Write = 0x01,
        }

        /// <summary>
        /// Specify the device
        /// </summary>
        [TestCommandInput]
        public Device RDWRSPIWORLD_Device { get; set; }
        /// <summary>
        /// Specify the action
        /// </summary>
        [TestCommandInput]
        public Action RDWRSPIWORLD_Action { get; set; }
        /// <summary>
        /// Register address
        /// </summary>
        [TestCommandInput]
        public UInt16 RDWRSPIWORLD_Register { get; set; }
        /// <summary>
        /// 16 bit mask if CPCAP
        /// 32 bit mask if Atlas
        /// </summary>
        [TestCommandInput]
        public UInt32 RDWRSPIWORLD_Mask { get; set; }
        /// <summary>
        /// 16-bit data to be written if CPCAP
        /// 32-bit data to be written if ATLAS
        /// </summary>
        [TestCommandInput]
        public UInt32 RDWRSPIWORLD_Data { get; set; }
        /// <summary>
        /// RX Data response of the test command
        /// 
        /// </summary>
        [TestCommandOutput]
        public int RDWRSPIWORLD_Response { get; private set;}
        /// <summary>
        /// Set the Opcode on the constructor to call within the class
        /// </summary>
        public RDWRSPIWORLD() : base()
        {
            // The device, action, register, mask and data are sent as fixed-width hex fields in
            // this order. The mask and data are 4 characters wide for CPCAP and 8 for ATLAS.
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0021";
        }
        /// <summary>
        /// Built as a function to call within the class
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            switch (RDWRSPIWORLD_Device)
            {
                //Device = CPCAP

                case (Device.CPCAP):                                    
                    switch (RDWRSPIWORLD_Action)
                    {   
                        //Action = Read
                        //16-bit CPCAP Register Adress
                        //16-bit CPCAP Mask

                        case (Action.Read):
                        // For example, a CPCAP read of register 0x0010 with mask 0xFFFF gives
                        // "0000" + "00" + "0010" + "FFFF".
                        return Build(
                        ((int)RDWRSPIWORLD_Device).ToString("X4")                   //X4 converts integer to 4-digit hexadecimal string
                        + ((int)RDWRSPIWORLD_Action).ToString("X2")
                        + RDWRSPIWORLD_Register.ToString("X4")
                        + RDWRSPIWORLD_Mask.ToString("X4"));

                        //Action = Write
                        //16-bit CPCAP Register Address
                        //16-bit CPCAP Mask
                        //16-bit CPCAP Data

                        case (Action.Write):
                        // X4 only pads to a minimum width and never truncates. A CPCAP mask or
                        // data value above 0xFFFF would make the field longer and shift every
                        // later field.
                        return Build(
                        ((int)RDWRSPIWORLD_Device).ToString("X4")               
                        + ((int)RDWRSPIWORLD_Action).ToString("X2")

                        + RDWRSPIWORLD_Register.ToString("X4")
                        + RDWRSPIWORLD_Mask.ToString("X4")
                        + RDWRSPIWORLD_Data.ToString("X4"));
                    
                        // An unknown action returns 0, the same as a successful build, but no
                        // request is sent.
                        default:
                        return 0;
                    }
                    
                //Device = ATLAS
                //16-bit OTP Register Address
                //32-bit OTP Mask

                case (Device.ATLAS):                        
                    switch (RDWRSPIWORLD_Action)
                            {
                            case (Action.Read):
                            return Build(
                            ((int)RDWRSPIWORLD_Device).ToString("X4") 
                            + ((int)RDWRSPIWORLD_Action).ToString("X2")
                            + RDWRSPIWORLD_Register.ToString("X4") 
                            + RDWRSPIWORLD_Mask.ToString("X8"));

                        //Action = Write
                        //16-bit Atlas OTP Register Address
                        //32-bit Atlas OTP Mask
                        //32-bit data to be written

                        case (Action.Write):
                            return Build(
                            ((int)RDWRSPIWORLD_Device).ToString("X4") 
                            + ((int)RDWRSPIWORLD_Action).ToString("X2") 
                            + RDWRSPIWORLD_Register.ToString("X4")
                            + RDWRSPIWORLD_Mask.ToString("X8") 
                            + RDWRSPIWORLD_Data.ToString("X8"));
                        
                        default:
                        return 0;
                    }

                default:
                    return 0;

                }
            }

        /// <summary>
        /// function called later in class to parse data
        /// </summary>
        /// <param name="responseData"></param>
            protected override void ParseResponseData(string responseData)
            {
                // The reply width follows the device: 4 hex characters for CPCAP and 8 for ATLAS.
                // If no case matches, the previous response is left as it was.
                switch (RDWRSPIWORLD_Device) //Start switching device type
                {
                //Device = CPCAP
                case Device.CPCAP:
                {
                    // Convert the 4-character hexadecimal sub-string of the response to a 16-bit value
                    RDWRSPIWORLD_Response = Convert.ToInt32(GetTestCommandDataStringHex(0, 4), 16);
                    break;
                }

                //Device = ATLAS
                case Device.ATLAS:
                    {
                        // Convert.ToInt32 with 8 hex characters reads a value of 0x80000000 or
                        // more as a negative number.
                        RDWRSPIWORLD_Response = Convert.ToInt32(GetTestCommandDataStringHex(0, 8), 16);
                        break;
                    }
                }
            }
    }
}
