/*
 * Adds the generic NART command layer on top of the WLAN TLV. AddHeader appends the command ID as
 * parameter 0 after the base TLV header. Derived commands set CommandId in their constructor and
 * append their own parameters from index 1 in Build. ParseResponseData reads the echoed command ID
 * and data length back, and a generic NART response that does not echo the sent ID makes parsing
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class WlanTlvGenericNart : WlanTlv
    {
        #region Public Properties

        protected GenericNartCommandIdType CommandId { get; set; }

        protected GenericNartCommandIdType ResponseCommandId { get; private set; }

        protected uint ResponseDataLength { get; private set; }

        #endregion Public Properties

        #region Protected Methods
        protected override void AddHeader()
        {
            base.AddHeader();
            // Command ID goes out as parameter index 0, 4 bytes wide, which is why every subclass
            // starts its own parameters at index 1.
            SendDataBytes.AddRange(ParameterToByteArray(CommandId, 0, 3, 4));
        }

        protected override void ParseResponseData()
        {
            object parameterValue = null;
            base.ParseResponseData();

            // Reset first so that a response with another opcode, or with an unknown ID, reports
            // Undefined rather than an ID kept from an earlier parse.
            ResponseCommandId = GenericNartCommandIdType.Undefined;
            if (ResponseTlvOpCode == WlanTlvOpCodeType._OP_GENERIC_NART_RSP)
            {
                // Parameter 0 is taken as the command ID only when it names a defined enum member;
                // otherwise the ID stays Undefined and the comparison below throws.
                if (ResponseParameterValues.TryGetValue(0, out parameterValue) && Enum.IsDefined(typeof(GenericNartCommandIdType), parameterValue))
                {
                    ResponseCommandId = (GenericNartCommandIdType)parameterValue;
                }

                ResponseDataLength = 0;
                if (ResponseParameterValues.TryGetValue(2, out parameterValue))
                {
                    ResponseDataLength = (uint)parameterValue;
                }

                // Checked only for generic NART responses; for example, sending M_RX_DATA_STOP and
                // getting M_RX_DATA_STATUS back throws ParameterValueOutOfRange with both IDs in
                // the message.
                if (CommandId != ResponseCommandId)
                {
                    throw new TestCommandException(TestCommandResponseCode.ParameterValueOutOfRange, this,
                        string.Format("WlanTlvGenericNart response command ID of '{0}' does not match send command ID of '{1}'.",
                            ResponseCommandId, CommandId), TraceEventType.Error);
                }
            }
        }
        #endregion Protected Methods
    }
}
