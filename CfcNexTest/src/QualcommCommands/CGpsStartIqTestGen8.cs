/*
 * Starts a GPS IQ test with version 50 in the header and a ten-field payload, then checks the
 * device's success flag. The constructor fills defaults for most inputs; SampleCnt1k and
 * Integrations stay 0 unless set. Build writes the fields in a fixed order, which the index
 * comments on the properties follow. ParseResponseData throws when the reply reports failure.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    // GPS Start IQ Test Command
    public class CGpsStartIqTestGen8 : GpsCommand
    {
        [TestCommandInput] public byte TestControl { get; set; }                    // u1_InputParams[0]     (UInt8)
        [TestCommandInput] public ushort Flags { get; set; }                        // UInt16  (2 octet unsigned integer in little endian order)
        [TestCommandInput] public ushort PacketNumber { get; set; }                 // UInt16  (2 octet unsigned integer in little endian order)
        [TestCommandInput] public byte RfStatusLogRateHz { get; set; }              // u1_InputParams[5]     (UInt8)
        [TestCommandInput] public byte CollectMode { get; set; }                    // u1_InputParams[6]     (UInt8)
        [TestCommandInput] public byte GloR1Chan { get; set; }                      // u1_InputParams[7]     (UInt8)
        [TestCommandInput] public byte GloHwChan { get; set; }                      // u1_InputParams[8]     (UInt8)
        [TestCommandInput] public ushort SampleCnt1k { get; set; }                  // UInt16  (2 octet unsigned integer in little endian order)
        [TestCommandInput] public byte Integrations { get; set; }                   // u1_InputParams[11]    (UInt8)
        [TestCommandInput] public int CenterFreqNbiq { get; set; }                  // 4 octet integer in little endian order

        [TestCommandOutput]
        public SuccessFail successFail { get; set; }

        public CGpsStartIqTestGen8()
        {
            SubsystemCommandCode = 101;
            GpsCmdCode = gps_cmd_code_enum_type._GPS_CMD_CODE_GPS_START_IQ_TEST;
            // Overrides the GpsCommand default of 1. The value is written into the header's
            // version byte.
            Version = 50;

            TestControl = 0;
            // The default sets only bit 4.
            Flags = 0x0010;
            PacketNumber = 0;
            RfStatusLogRateHz = 4;
            CollectMode = 1;
            GloR1Chan = 0;
            GloHwChan = 1;
            CenterFreqNbiq = 0;
        }

        public override int Build()
        {
            // Order matters. With two-byte ushorts and a four-byte int, the payload is 16 bytes:
            // TestControl at index 0, RfStatusLogRateHz at 5, Integrations at 11 and
            // CenterFreqNbiq at 12 to 15.
            SendDataBytes.Add(TestControl);
            SendDataBytes.Add(Flags);
            SendDataBytes.Add(PacketNumber);
            SendDataBytes.Add(RfStatusLogRateHz);
            SendDataBytes.Add(CollectMode);
            SendDataBytes.Add(GloR1Chan);
            SendDataBytes.Add(GloHwChan);
            SendDataBytes.Add(SampleCnt1k);
            SendDataBytes.Add(Integrations);
            SendDataBytes.Add(CenterFreqNbiq);

            return (int)TestCommandErrorCode.NoError;
        }

        protected override void ParseResponseData()
        {
            // Offset 5 of the reply holds the result, and only the value 1 is treated as failure.
            successFail = (SuccessFail)ReceivedDataBytes.ToUInt16(5);
            if (successFail == SuccessFail.fail)
            {
                throw new TestCommandException(TestCommandErrorCode.GPSCommandReturnedFailure, this, "GPS_CMD_CODE_GPS_SA_RF_VERIF_MODE_SWITCH command returned failure", TraceEventType.Error);
            }
        }
    }
}
