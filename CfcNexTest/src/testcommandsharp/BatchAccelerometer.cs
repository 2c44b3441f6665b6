/*
 * Decodes an unsolicited accelerometer reply into 30 signed 16-bit readings: an X, Y and Z value
 * for each of five plain tries and five self-test tries. The single parse override reads every
 * value from a fixed byte offset through the inherited GetTestCommandDataByte. Until it runs, the
 * properties keep their default of 0, and their private setters leave that override as the only
 * writer.
 */
using System;
using System.Security;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    /// <summary>
    /// Decodes the same layout as BatchAccelerometerTrim, up to the fifth self-test try and without
    /// the trim values.
    /// </summary>
    public class BatchAccelerometer : Batch
    {
        /// <summary>
        /// The attribute marks only NonSelfTestXAxisDataTry1.
        /// </summary>
        [TestCommandOutput]
        public Int16 NonSelfTestXAxisDataTry1 { get; private set; }
        /// <summary>
        /// The other 29 readings are filled by the same parse in a fixed order: the plain tries as
        /// X, Y, Z groups, then the self-test tries in the same groups.
        /// </summary>
        public Int16 NonSelfTestYAxisDataTry1 { get; private set; }
        public Int16 NonSelfTestZAxisDataTry1 { get; private set; }
        public Int16 NonSelfTestXAxisDataTry2 { get; private set; }
        public Int16 NonSelfTestYAxisDataTry2 { get; private set; }
        public Int16 NonSelfTestZAxisDataTry2 { get; private set; }
        public Int16 NonSelfTestXAxisDataTry3 { get; private set; }
        public Int16 NonSelfTestYAxisDataTry3 { get; private set; }
        public Int16 NonSelfTestZAxisDataTry3 { get; private set; }
        public Int16 NonSelfTestXAxisDataTry4 { get; private set; }
        public Int16 NonSelfTestYAxisDataTry4 { get; private set; }
        public Int16 NonSelfTestZAxisDataTry4 { get; private set; }
        public Int16 NonSelfTestXAxisDataTry5 { get; private set; }
        public Int16 NonSelfTestYAxisDataTry5 { get; private set; }
        public Int16 NonSelfTestZAxisDataTry5 { get; private set; }
        /// <summary>
        /// Self-test values come from blocks 6 to 10 of the reply, after the five plain blocks.
        /// </summary>
        public Int16 SelfTestXAxisDataTry1 { get; private set; }
        public Int16 SelfTestYAxisDataTry1 { get; private set; }
        public Int16 SelfTestZAxisDataTry1 { get; private set; }
        public Int16 SelfTestXAxisDataTry2 { get; private set; }
        public Int16 SelfTestYAxisDataTry2 { get; private set; }
        public Int16 SelfTestZAxisDataTry2 { get; private set; }
        public Int16 SelfTestXAxisDataTry3 { get; private set; }
        public Int16 SelfTestYAxisDataTry3 { get; private set; }
        public Int16 SelfTestZAxisDataTry3 { get; private set; }
        public Int16 SelfTestXAxisDataTry4 { get; private set; }
        public Int16 SelfTestYAxisDataTry4 { get; private set; }
        public Int16 SelfTestZAxisDataTry4 { get; private set; }
        public Int16 SelfTestXAxisDataTry5 { get; private set; }
        public Int16 SelfTestYAxisDataTry5 { get; private set; }
        public Int16 SelfTestZAxisDataTry5 { get; private set; }
        /// <summary>
        /// Each try takes a 10-byte block with X, Y and Z at offsets 4, 6 and 8 within it. The
        /// self-test tries start at byte 54.
        /// </summary>
        protected override void ParseUnsolicitedResponseData()
        {
            // The Int16 cast keeps the sign of the 16-bit reading, so 0x8000 becomes -32768.
            this.NonSelfTestXAxisDataTry1 = (Int16)GetTestCommandDataByte(4,2);
            // Y and Z each sit two bytes after the previous axis, so the three 2-byte reads fill
            // bytes 4 to 9 of a block without overlap, and bytes 0 to 3 of each block are never
            // read.
            this.NonSelfTestYAxisDataTry1 = (Int16)GetTestCommandDataByte(6,2);
            this.NonSelfTestZAxisDataTry1 = (Int16)GetTestCommandDataByte(8,2);
            // Try 2 begins at byte 10, so its X is at 10 + 4 = 14, and each later try adds 10.
            this.NonSelfTestXAxisDataTry2 = (Int16)GetTestCommandDataByte(14, 2);
            this.NonSelfTestYAxisDataTry2 = (Int16)GetTestCommandDataByte(16, 2);
            this.NonSelfTestZAxisDataTry2 = (Int16)GetTestCommandDataByte(18, 2);
            this.NonSelfTestXAxisDataTry3 = (Int16)GetTestCommandDataByte(24, 2);
            this.NonSelfTestYAxisDataTry3 = (Int16)GetTestCommandDataByte(26, 2);
            this.NonSelfTestZAxisDataTry3 = (Int16)GetTestCommandDataByte(28, 2);
            this.NonSelfTestXAxisDataTry4 = (Int16)GetTestCommandDataByte(34, 2);
            this.NonSelfTestYAxisDataTry4 = (Int16)GetTestCommandDataByte(36, 2);
            this.NonSelfTestZAxisDataTry4 = (Int16)GetTestCommandDataByte(38, 2);
            this.NonSelfTestXAxisDataTry5 = (Int16)GetTestCommandDataByte(44, 2);
            this.NonSelfTestYAxisDataTry5 = (Int16)GetTestCommandDataByte(46, 2);
            this.NonSelfTestZAxisDataTry5 = (Int16)GetTestCommandDataByte(48, 2);
            // Five plain blocks take 5 × 10 = 50 bytes, so the X value of self-test try 1 is at 50
            // + 4 = 54.
            this.SelfTestXAxisDataTry1 = (Int16)GetTestCommandDataByte(54,2);
            this.SelfTestYAxisDataTry1 = (Int16)GetTestCommandDataByte(56, 2);
            this.SelfTestZAxisDataTry1 = (Int16)GetTestCommandDataByte(58, 2);
            this.SelfTestXAxisDataTry2 = (Int16)GetTestCommandDataByte(64, 2);
            this.SelfTestYAxisDataTry2 = (Int16)GetTestCommandDataByte(66, 2);
            this.SelfTestZAxisDataTry2 = (Int16)GetTestCommandDataByte(68, 2);
            // For example, self-test try 3 is block 8, which starts at 70, so its X reads bytes 74
            // and 75.
            this.SelfTestXAxisDataTry3 = (Int16)GetTestCommandDataByte(74, 2);
            this.SelfTestYAxisDataTry3 = (Int16)GetTestCommandDataByte(76, 2);
            this.SelfTestZAxisDataTry3 = (Int16)GetTestCommandDataByte(78, 2);
            this.SelfTestXAxisDataTry4 = (Int16)GetTestCommandDataByte(84, 2);
            this.SelfTestYAxisDataTry4 = (Int16)GetTestCommandDataByte(86, 2);
            this.SelfTestZAxisDataTry4 = (Int16)GetTestCommandDataByte(88, 2);
            // The last read covers bytes 98 and 99, the end of the tenth block, so this layout
            // spans 100 data bytes.
            this.SelfTestXAxisDataTry5 = (Int16)GetTestCommandDataByte(94, 2);
            this.SelfTestYAxisDataTry5 = (Int16)GetTestCommandDataByte(96, 2);
            this.SelfTestZAxisDataTry5 = (Int16)GetTestCommandDataByte(98, 2);
        }
    }
}
