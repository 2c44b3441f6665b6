using System;
using System.Collections.Generic;

namespace Pritatro.NexTestEquipment.TestSet
{
    /// <summary>
    /// Receive measurement settings. The lists are expected to hold one entry per measurement step,
    /// so entries at the same index describe one step.
    /// </summary>
    public class RxMeasurementParameters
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
        public List<double> DownLinkPower { get; set; }
        /// <summary>
        /// number of slots to be measured in a frame/burst
        /// </summary>
        public List<int> CountOfSlot { get; set; }
        /// <summary>
        /// Length of the Measurement in frames
        /// </summary>
        public List<int> LenthOfStep { get; set; }

        /// <summary>
        /// Every list starts empty rather than null, so callers can add to them directly. The class
        /// has no scalar fields and therefore no unset sentinel values.
        /// </summary>
        public RxMeasurementParameters()
        {
            Band = new List<RfBand>();
            Channel = new List<UInt16>();
            Frequency = new List<double>();
            DownLinkPower = new List<double>();
            CountOfSlot = new List<int>();
            LenthOfStep = new List<int>();
        }
    }
}
