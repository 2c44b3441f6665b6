using Pritatro.DraleBex;
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;
using System.Diagnostics;

namespace QualcommCommands
{
    /// <summary>
    /// class method definition FTM_XPT_TX_AGC_OVERRIDE(75/FTM_SET_XPT_TXAGC_OVERRIDE)
    /// </summary>
    public class ftmXptTxAgcOverride : RfCommand
    {
        /// <summary>
        /// Device
        /// </summary>
        public enum device_enum : byte
        {
            Device_0,
            Device_1,
            Device_2,
            Device_3,
            Device_4
        }
        public device_enum device { get; set; }

        /// <summary>
        /// xpt_type_enum read only
        /// </summary>
        public enum xpt_type_enum : byte 
        {
            /// <summary>
            /// Average Power Tracking
            /// </summary>
            APT,
            /// <summary>
            /// envelop power tracking
            /// </summary>
            EPT,
            /// <summary>
            /// enevelope tracking
            /// </summary>
            ET 
        }
        public xpt_type_enum xpt_type { get; set; }

        public enum iq_gain_action_type_enum : byte
        {
            Skip,
            Override,
            Default
        }
        public iq_gain_action_type_enum iq_gain_action_type { get; set; }

        /// <summary>
        /// iq_gain default 4096 - always in 0.0002 normalized float (DAC output)
        /// </summary>
        public uint iq_gain { get; set; }

        public enum env_scale_action_type_enum : byte
        {
            Skip,           //< Skip 
            Override,       //< Override
            Default         //< default
        }
        public env_scale_action_type_enum env_scale_action_type { get; set; }


        /// <summary>
        /// env_scale default 1024 always normalized (DAC output) in 0.02db step
        /// </summary>
        public uint env_scale { get; set; }

        /// <summary>
        /// rgi and smps_bias read back after override register
        /// </summary>
        public ushort rgi { get; set; }
        public ushort smps_bias { get; set; }

        public byte pa_state { get; set; }
        public ushort pa_current { get; set; }

        public enum delay_action_type_enum :byte 
        {
            Skip,           //< Skip 
            Override,       //< Override
            Default         //< default
        }
        public delay_action_type_enum delay_Actiontype { get; set; }

        /// <summary>
        /// delay default 4
        /// </summary>
        public uint delay { get; set; }

        /// <summary>
        /// The Resp Status
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>
        public ftmXptTxAgcOverride()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_XPT_TXAGC_OVERRIDE;
        }
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get { return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON; }
        }
        /// build packet format
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            // Build writes the fields in this fixed order and the firmware reads them by position,
            // so reordering any Add shifts every later field.
            this.SendDataBytes.Add((UInt16)34);  //< Command_id
            this.SendDataBytes.Add((UInt16)11);  //< Packet Length
            this.SendDataBytes.Add((byte)device);  //< device
            this.SendDataBytes.Add((byte)xpt_type);  //< xpt_type
            this.SendDataBytes.Add((byte)iq_gain_action_type);  //< iq_gain_action
            // iq_gain is a uint and is added at its own width, unlike the byte-cast enum fields
            // around it.
            this.SendDataBytes.Add(iq_gain);  //< iq_gain
            this.SendDataBytes.Add((byte)env_scale_action_type);  //< env_scale_action
            this.SendDataBytes.Add(env_scale);  //< env_scale
            this.SendDataBytes.Add(rgi);  //< rgi
            this.SendDataBytes.Add(smps_bias);  //< smps_bias
            // pa_state and pa_current go out between smps_bias and the delay action, so their
            // position matters as much as the commented fields.
            this.SendDataBytes.Add(pa_state);
            this.SendDataBytes.Add(pa_current);
            this.SendDataBytes.Add((byte)delay_Actiontype);  //< delay_action
            this.SendDataBytes.Add(delay);  //< delay
            return 0;
        }

        protected override void ParseResponseData()
        {
            // The status is read from a fixed offset of 10 in the response, and any value other
            // than 1 is treated as a failure.
            Status = ReceivedDataBytes[10]; //< status bit
            if (Status != 1)
            {
                // The exception is raised after Status is set, so callers that catch it can still
                // read the returned byte.
                throw new TestCommandException(TestCommandResponseCode.RfCommandFail, this, " Status byte failed " + this.GetType().Name + "", TraceEventType.Critical);
            }
        }
    }
}
