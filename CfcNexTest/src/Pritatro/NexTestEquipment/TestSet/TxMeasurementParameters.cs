using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.NexTestEquipment.TestSet;

namespace Pritatro.NexTestEquipment.TestSet
{
    /// <summary>
    /// Transmit measurement settings. The lists are expected to hold one entry per measurement
    /// step, so entries at the same index describe one step.
    /// </summary>
    public class TxMeasurementParameters
    {
        /// <summary>
        /// RF band
        /// </summary>
        public List<RfBand> Band { get; set; }
        /// <summary>
        /// RF channel
        /// </summary>
        public List<UInt16> Channel { get; set; }
        /// <summary>
        /// Frequency in MHz
        /// </summary>
        public List<double> Frequency { get; set; }
        /// <summary>
        /// In general, the Torlalio tool should send this parameter to the BB
        /// The BB may overwrite this value with an internal calculated expected power if needed by the test
        /// Round-Trip Station Offset included
        /// </summary>
        public List<double> ExpectedPower { get; set; }
        /// <summary>
        /// number of slots to be measured in a frame/burst for each Step/ARFCN/Freq.
        /// </summary>
        public List<int> CountOfSlot { get; set; }
        /// <summary>
        /// Length of each measurement step in frames
        /// </summary>
        public int MeasurementStepLength { get; set; }
        /// <summary>
        /// Length of the Measurement in frames
        /// </summary>
        public int MeasurementLength { get; set; }
        /// <summary>
        /// Offset in number of frames of the start of the measurement period, relative to the Trigger Event from the animation
        /// </summary>
        public int MeasurementTriggerOffset { get; set; }
        /// <summary>
        /// The time to delay the trigger event in microseconds
        /// </summary>
        public int MeasurementStartDelay { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so callers can add to them directly.
        /// </summary>
        public TxMeasurementParameters()
        {
            Band = new List<RfBand>();
            Channel = new List<UInt16>();
            ExpectedPower = new List<double>();
            Frequency = new List<double>();
            CountOfSlot = new List<int>();
            // Int32.MinValue marks a frame or delay value that has not been set. Any value above
            // it counts as set, so test for it before using these in timing.
            MeasurementStepLength = Int32.MinValue;
            MeasurementLength = Int32.MinValue;
            MeasurementTriggerOffset = Int32.MinValue;
            MeasurementStartDelay = Int32.MinValue;
        }
    }
}
