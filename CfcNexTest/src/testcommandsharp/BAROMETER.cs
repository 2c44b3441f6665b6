using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// Turns the barometer on or off, or reads the pressure.
    /// </summary>
    public class BAROMETER : testcommandclass
    {
        /// <summary>
        /// Types of controls used to turn the Barometer sensor ON/OFF and for requesting the reading.
        /// </summary>
        public enum Action
        {
            Set = 0x00,
            ReadPressure = 0x01
        }

        public enum State
        {
            DisableBarometerSensor = 0x00,
            EnableBarometerSensor = 0x01
        }

        public enum Status
        {
            Success = 0x00,
            Fail = 0x01
        }

        /// <summary>
        /// Controls the state that the sensor should be in
        /// </summary>
        [TestCommandInput]
        public Action BarometerAction { get; set; }
        /// <summary>
        /// The status of the output sensor
        /// </summary>
        [TestCommandInput]
        public State BarometerState { get; set; }

        /// <summary>
        /// Status of the pressure sensor
        /// </summary>
        [TestCommandOutput]
        public Status BarometerStatus { get; private set; }
        /// <summary>
        /// Value obtained by the pressure sensor
        /// </summary>
        [TestCommandOutput]
        public int Pressure { get; private set; }

        public BAROMETER()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K; //set test commands specific payload
            this.OpCode = "0098";
        }

        /// <summary>
        /// Packing the payload data with test command parameters 
        /// </summary>
        /// <returns>The result of the build: 0 if successful. Non-zero if not.</returns>
        public override int Build()
        {
            switch (BarometerAction)
            {
                case Action.Set:
                    return Build(((int)BarometerAction).ToString("X2") +
                                 ((int)BarometerState).ToString("X2"));
                case Action.ReadPressure:
                    return Build(((int)BarometerAction).ToString("X2"));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Parsing the response data in the test command
        /// </summary>
        /// <param name="responseData"></param>
        protected override void ParseResponseData(string responseData)
        {

            // The pressure is only updated when byte 0 is 0. Otherwise the previous value is kept,
            // and BarometerStatus reports Fail.
            BarometerStatus = (GetTestCommandDataByte(0, 1) == 0) ? Status.Success : Status.Fail;
            if ((BarometerAction == Action.ReadPressure) && (GetTestCommandDataByte(0, 1) == 0))
            {
                // Reads 4 bytes from byte offset 1; the byte order depends on
                // GetTestCommandDataByte.
                Pressure = GetTestCommandDataByte(1, 4);
            }
        }
    }
}
