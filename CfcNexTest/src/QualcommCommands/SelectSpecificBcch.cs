/*
 * Requests a specific BCCH for a GSM channel and band, with the payload placed after the shared
 * non-signaling header.
 */
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    public class SelectSpecificBcch : GsmNonSignalingCommand
    {
        // Inputs...
        public ushort Channel { get; set; }
        private RfBand band;
        private FTM_GSM_BER_Band_Enum BandClass { get; set; }

        public RfBand Band
        {
            get { return band; }
            set
            {
                band = value;
                // The band class is derived whenever Band is set, so an unsupported band throws
                // here, after band has already been stored.
                BandClass = ConvertRfBandToRfBandClass(value);
            }
        }


        public SelectSpecificBcch()
        {
            CommandId = FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_SELECT_SPECIFIC_BCCH_REQ;
        }

        public override int Build()
        {
            // The base command header will already be added prior to this procedure call.
            SendDataBytes.Add(Channel);
            // The two-byte channel comes first, then the one-byte band class. If Band was never
            // set, this sends the enum's zero value.
            SendDataBytes.Add((byte)BandClass);

            return (int)TestCommandErrorCode.NoError;
        }
    }
}
