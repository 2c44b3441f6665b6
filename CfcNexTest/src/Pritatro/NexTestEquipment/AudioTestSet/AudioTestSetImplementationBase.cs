/*
 * Extends the AudioTestSet root class with no behaviour of its own. It only declares protected
 * state that derived implementations read and set: calibration and correction values, the bench
 * and phone microphones in use, the stimulus source, product and speaker names, and
 * volume-normalization state.
 */
using System.Collections.Generic;

namespace Pritatro.NexTestEquipment.AudioTestSet
{
    public class AudioTestSetImplementationBase : AudioTestSet
    {
        protected AudioCalibration AudioCalibrator;
        protected BenchMicrophoneTypes StationMicInUse;
        protected StimulusSource AudioSource;
        protected double AudioBenchPathCorrectionFactor;
        protected double AudioBenchMicSensitivityFactor;
        protected List<int> AudioBenchOutputFrequency;
        protected List<double> AudioBenchOutputCorrectionFactor;
        protected double MicVolume;
        protected string ProductName;
        protected string SpeakerNameInUse;
        protected PhoneMicrophoneTypes MicInUse;
        /// <summary>
        /// Default calibration file path, assigned each time an instance is built.
        /// </summary>
        protected string AudioCalFilePath = @"c:\prod\config\nextest2010audiocal.cfg";
        protected bool NormalizeWithoutCorrelationFile;
        protected bool TotalPowerWentAboveTarget;
        protected double LastPowerDifference;
    }
}
