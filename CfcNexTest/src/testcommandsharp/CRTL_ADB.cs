/*
 * Sets or queries the ADB state. Build chooses a one- or two-byte payload from the action, and the
 * reply is parsed into CRTL_ADB_DataResponse. The input attributes default the action to
 * Set_ADB_State and the data to Disable_ADB.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class CRTL_ADB : testcommandclass
    {
                
        #region Inputs

        [TestCommandInput(DefaultValue = Action.Set_ADB_State)] 
        public Action CRTL_ADB_Action { get; set; }

        public enum Action
        {
            Set_ADB_State = 0x00,
            /// <summary>
            /// Implicitly 0x01, following Set_ADB_State.
            /// </summary>
            Check_ADB_State
        }

        [TestCommandInput(DefaultValue= Data.Disable_ADB)]
        public Data CRTL_ADB_Data { get; set; }
         
        public enum Data
        {
            Disable_ADB = 0x00,
            EnableADB = 0x01
        }
        
        #endregion


        #region Outputs

        [TestCommandOutput]
        public byte CRTL_ADB_DataResponse { get; private set; }

        public enum AdbStateQueryResponse
        {
            ADBIsDisabled = 0x00,
            ADBIsEnabled = 0x01,
            ADBIsUnknown = 0xFF  
        }

        #endregion
        
        
        public CRTL_ADB()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0097";
        }
        
        public override int Build()
        {
            // A query sends only the action byte ("01"). Every other action, including the default
            // Set_ADB_State, appends the data byte, so enabling gives "0001".
            switch (CRTL_ADB_Action)
            {
                case Action.Check_ADB_State:
                    return Build(((int)CRTL_ADB_Action).ToString("X2"));

                default:
                    return Build(((int)CRTL_ADB_Action).ToString("X2") + ((int)CRTL_ADB_Data).ToString("X2"));
            }
        }
        
        protected override void ParseResponseData(string responseData)
        {
            // The returned hex text is parsed base 16 into one byte, and a value above FF would
            // overflow the conversion.
            CRTL_ADB_DataResponse = Convert.ToByte(GetTestCommandDataStringHex(), 16);
        }
    }
}
