/*
 * Configures a single-ended BER run with command ID 0, sending a PN sequence, a BER mode, an
 * inversion flag and two 16-bit acquisition thresholds.
 */
using System;
using testcommandsharp;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public  class SingleEndedBerConfig : SingleEndedBerCommand
    {
        #region Enum Definitions
        /// <summary>
        /// Only these values are named, but any byte cast into these enums is sent unchanged.
        /// </summary>
        public enum PnType : byte
        {
            PN9 = 0x01,
            PN15 = 0x03
        }


        public enum BerModeType : byte
        {
            AcquireRun = 1,
            Auto = 3

        }


        public enum InvertMode : byte
        {
            Off = 0,
            On = 1

        }


        #endregion

        public SingleEndedBerConfig()
        {
            CommandId = 0;
        }//SingleEndedBerConfig








        public PnType PnSequence { get; set; }
        public BerModeType BerMode { get; set; }
        public InvertMode InvertPnSequence { get; set; }
        public UInt16 AcquisitionThreshold { get; set; }
        public UInt16 AcquisitionLostThreshold { get; set; }

        /// <summary>
        /// The payload is the three enum bytes followed by the two thresholds as 16-bit values, in
        /// the order shown.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add((byte)PnSequence);
            SendDataBytes.Add((byte)BerMode);
            SendDataBytes.Add((byte)InvertPnSequence);
            SendDataBytes.Add(AcquisitionThreshold);
            SendDataBytes.Add(AcquisitionLostThreshold);
            
            return (int)TestCommandErrorCode.NoError;
        }//Build


    }
}
