/*
 * Unpacks an RF sensor calibration response into nine integer fields, each read with
 * GetTestCommandDataByte from consecutive offsets 4 to 14.
 */
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class BatchCalibrateRfSensor : Batch
    {
        public int LengthOfResponse { get; private set; }
        public int CalibrationComplete { get; private set; }
        public int IDACValue { get; private set; }
        public int CompensationIDACValue { get; private set; }

        public int BaseLineResultAfterCalibration { get; private set; }

        public int TempSensorIDAC { get; private set; }
        public int TempSensorCompensationIDAC { get; private set; }
        public int OffsetCorrection { get; private set; }
        public int SlopeCorrection { get; private set; }

        protected override void ParseUnsolicitedResponseData()
        {
            // Layout by byte offset: 4 is the length, 5 the completion flag, and 6 and 7 the two
            // IDAC values. 8-9 is the baseline, 10 and 11 the temperature-sensor IDAC values,
            // 12-13 the offset correction and 14 the slope correction. Offsets 0 to 3 are not
            // read.
            this.LengthOfResponse = GetTestCommandDataByte(4,1);
            this.CalibrationComplete = GetTestCommandDataByte(5,1);
            this.IDACValue = GetTestCommandDataByte(6,1);
            this.CompensationIDACValue = GetTestCommandDataByte(7, 1);
            this.BaseLineResultAfterCalibration = GetTestCommandDataByte(8,2);
            this.TempSensorIDAC = GetTestCommandDataByte(10,1);
            this.TempSensorCompensationIDAC = GetTestCommandDataByte(11,1);
            this.OffsetCorrection = GetTestCommandDataByte(12,2);
            this.SlopeCorrection = GetTestCommandDataByte(14,1);

        }
    }
}
