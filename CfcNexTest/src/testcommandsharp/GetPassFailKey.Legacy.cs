/*
 * Asks for key input and classifies the last key press against caller-supplied pass and fail keys.
 * The constructor stores both key strings and resets Status to NONE and KeyResponse to empty.
 * Build sends the action as one byte. ParseResponseData acts only for GetLastKeyPress: it compares
 * the returned hex field with the keys and records the raw reply.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class GetPassFailKeyLegacy : testcommandclass
    {
        #region Inputs

        public Action GetPasFailKeyAction { get; set; }

        /// <summary>
        /// The implicit values 0 to 3 become the single payload byte.
        /// </summary>
        public enum Action
        {
            GetLastKeyPress = 0x00,
            EnableFastKeys,
            ReturnAllkeys,
            DisableFastKeys
        }

        public string PassKey { get; set; }

        public string FailKey { get; set; }
        #endregion

        #region Outputs


        public KeyStatus Status { get; set; }

        public enum KeyStatus
        {
            NONE,
            PASS,
            FAIL
        }

       
        [TestCommandOutput]
        public string KeyResponse { get; set; }

	
        #endregion

        public GetPassFailKeyLegacy(string PassKey, string FailKey)
        {
            this.PassKey = PassKey; 
            this.FailKey = FailKey; 

            this.Status = KeyStatus.NONE  ;

            this.KeyResponse = string.Empty;

            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "003F";
        }

        public override int Build()
        {
            // All four actions use the same payload shape, their own value alone, so
            // DisableFastKeys gives "03". Only values outside the enum reach the return of 0.
            switch (GetPasFailKeyAction)
            {
                case Action.GetLastKeyPress:
                    return Build(((int)GetPasFailKeyAction).ToString("X2"));
                case Action.ReturnAllkeys:
                    return Build(((int)GetPasFailKeyAction).ToString("X2"));
                case Action.DisableFastKeys:
                    return Build(((int)GetPasFailKeyAction).ToString("X2"));
                case Action.EnableFastKeys:
                    return Build(((int)GetPasFailKeyAction).ToString("X2"));
                default:
                    break;
            }

            return 0;
        }

        protected override void ParseResponseData(string responseData)
        {
            // Other actions leave the outputs untouched. When neither key matches, Status and
            // KeyResponse keep their earlier values, which are NONE and empty on a fresh instance.
            switch (GetPasFailKeyAction)
            {
                case Action.GetLastKeyPress:
                    // FailKey is checked first, so if both keys are equal the result is FAIL. The
                    // comparison is exact and case-sensitive, so the key strings must match the
                    // returned hex text character for character.
                    if (GetTestCommandDataStringHex(0, 2) == FailKey)
                    {
                        Status = KeyStatus.FAIL;
                        KeyResponse = ReceiveString;
                    }
                    else if (GetTestCommandDataStringHex(0, 2) == PassKey)
                    {
                        Status = KeyStatus.PASS;
                        KeyResponse = ReceiveString;
                    }
                    break;
               }
            
        }

    }
}
