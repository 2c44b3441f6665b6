/*
 * Sends a P2K test command with opcode 0063 for an I2C read or write whose fields are supplied as
 * ready-made hex strings, then decodes a length-prefixed list of bytes from the reply.
 */
using System;
using System.Collections.Generic;

namespace testcommandsharp
{
    public class RDWR_I2C : testcommandclass
    {
        #region Properties

        public string RDWR_I2C_BUS { get; set; }

        public string RDWR_I2C_Action { get; set; }

        public string RDWR_I2C_Address { get; set; }

        public string RDWR_I2C_NUM_WRITE { get; set; }

        public string RDWR_I2C_WR_DATA { get; set; }

        public string RDWR_I2C_NUM_READ { get; set; }

        public UInt16 RDWR_I2C_RESPONSE_LENGTH { get; set; }

        public List<byte> RDWR_I2C_RESPONSE_DATA { get; set; }
        #endregion

        #region Constructor

        public RDWR_I2C()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0063";
        }

        #endregion

        #region Build and Execute

        public override int Build()
        {
            // Fields are joined with no formatting or padding, so each must already hold hex
            // digits of the expected width; a null one adds nothing.
            return Build(this.RDWR_I2C_BUS + this.RDWR_I2C_Action + this.RDWR_I2C_Address + this.RDWR_I2C_NUM_WRITE + this.RDWR_I2C_WR_DATA + this.RDWR_I2C_NUM_READ);                   
        }

        protected override void ParseResponseData(string responseData)
        {            
            RDWR_I2C_RESPONSE_DATA = new List<byte>();
            // Reply data beginning "0002ABCD" gives length 2 and bytes 0xAB and 0xCD, each read
            // from two hex digits after the four-digit length.
            RDWR_I2C_RESPONSE_LENGTH = Convert.ToUInt16(GetTestCommandDataStringHex(0, 4),16);
            for (int j = 0; j < RDWR_I2C_RESPONSE_LENGTH; j++)
            {
                RDWR_I2C_RESPONSE_DATA.Add(Convert.ToByte(GetTestCommandDataStringHex(4 + 2 * j, 2), 16));
            }
        }

        #endregion
    }

}
