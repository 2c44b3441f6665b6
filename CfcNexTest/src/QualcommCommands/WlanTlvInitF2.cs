/*
 * Sends the generic NART INIT_F2 command with a device ID as its one extra parameter. The response
 * is checked only by the base class, which requires a matching command ID.
 */
using System.Collections.Generic;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlvInitF2 : WlanTlvGenericNart
    {
        #region Public Properties
        public uint DeviceId { get; set; }
        #endregion Public Properties

        #region Constructors
        public WlanTlvInitF2()
        {
            this.TlvOpCode = WlanTlvOpCodeType._OP_GENERIC_NART_CMD;
            CommandId = GenericNartCommandIdType.INIT_F2;
            this.NumberOfParameters = 2;
        }
        #endregion Constructors

        #region Public Methods
        public override int Build()
        {
            // DeviceId goes at index 1, after the command ID at index 0, which matches
            // NumberOfParameters = 2.
            SendDataBytes.AddRange(ParameterToByteArray(DeviceId, 1, 3, 4));
            return 0;
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();
        }

        #endregion Public Methods
    }
}
