/*
 * Builds the P2K temperature command with opcode 008F and decodes its reply. Build writes the
 * action as four hex digits followed by that action's request data. ParseResponseData reads the
 * reply into the output matching the same action, so TempAction must stay the same between the
 * two.
 */
namespace testcommandsharp
{
    using System;

    public class TEMP : testcommandclass
    {
        public TEMP()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "008F";
        }

        /// <summary>
        /// ReadTemp and ReadThermistors append a four-digit selector, while InterruptLineSelfTest
        /// appends two two-digit bytes. ReadTemp of Ambient gives 00000002, InterruptLineSelfTest
        /// for the secondary sensor gives 00010100, and ReadThermistors of pm_therm (8) gives
        /// 00020008. Other actions return 0 without calling the base Build.
        /// </summary>
        public override int Build()
        {
            switch (this.TempAction)
            {
                case (Action.ReadTemp):
                    return this.Build(((int)this.TempAction).ToString("X4") + ((int)this.TempReadTempRequestData).ToString("X4"));

                case (Action.InterruptLineSelfTest):
                    return this.Build(((int)this.TempAction).ToString("X4") + ((int)this.TempInterruptLineRequestData1).ToString("X2") + ((int)this.TempInterruptLineRequestData2).ToString("X2"));

                case (Action.ReadThermistors):
                    return this.Build(((int)this.TempAction).ToString("X4") + ((int)this.ReadThermistorsRequestData).ToString("X4"));

                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            if (this.TempAction == Action.ReadTemp)
            {
                // The whole data string is read as a signed 16-bit value, so FFF6 becomes -10; a
                // value wider than 16 bits makes Convert throw an OverflowException.
                this.RawTemperatureReading = Convert.ToInt16(this.GetTestCommandDataStringHex(), 16);
            }

            if (this.TempAction == Action.InterruptLineSelfTest)
            {
                // The whole data string is read as one unsigned byte, so the reply must hold no
                // more than two hex digits of value.
                this.InterruptLineRequest = Convert.ToByte(this.GetTestCommandDataStringHex(), 16);
            }

            if (this.TempAction == Action.ReadThermistors)
            {
                // Only the first four bytes (eight hex characters) are read, as a signed 32-bit
                // value.
                this.ReadThermistorReading = Convert.ToInt32(this.GetTestCommandDataStringHex(0, 2 * 4), 16);
            }
        }

        [TestCommandInput]
        public TEMP.Action TempAction { get; set; }

        [TestCommandInput]
        public TEMP.ReadTempRequestData TempReadTempRequestData { get; set; }

        [TestCommandInput]
        public TEMP.InterruptLineRequestData1 TempInterruptLineRequestData1 { get; set; }

        [TestCommandInput]
        public TEMP.InterruptLineRequestData2 TempInterruptLineRequestData2 { get; set; }

        [TestCommandInput]
        public TEMP.ReadThermistorsData ReadThermistorsRequestData { get; set; }

        [TestCommandOutput]
        public short RawTemperatureReading { get; private set; }
        public byte InterruptLineRequest { get; private set; }
        public int ReadThermistorReading { get; private set; }

        public enum Action : int
        {
            ReadTemp = 0, InterruptLineSelfTest = 1, ReadThermistors = 2
        }

        public enum ReadTempRequestData : int
        {
            ApDie = 0, TempSensorDie = 1, Ambient = 2, TempSensorDieSecondary = 3
        }

        public enum InterruptLineRequestData1 : int
        {
            TemperatureSensorDevice = 0, SecondaryTemperatureSensor = 1
        }

        public enum InterruptLineRequestData2 : int
        {
            TestModeDataFormat = 0
        }

        public enum ReadThermistorsData : int
        {
            /// <summary>
            /// Members take implicit values 0 to 10 in declaration order, so reordering them
            /// changes the codes Build sends.
            /// </summary>
            batt_therm,
            chg_therm,
            emmc_ufs_therm,
            msm_therm,
            pa_therm0,
            pa_therm1,
            pchg_therm,
            pcm_therm,
            pm_therm,
            quiet_therm,
            wchg_therm
        }
    }
}
