/*
 * Defines the root audio test set, which implements the test set, signal analyzer and signal
 * generator interfaces, together with the exception type its members throw. The class itself holds
 * only shared settings: a sample rate, a frame size restricted to power-of-two values, an
 * equipment name, and a logging delegate that Log routes messages through. Every analyzer and
 * generator member is an explicit interface implementation that either does nothing or returns a
 * placeholder such as NaN, Int32.MinValue, false, DateTime.MinValue or null out values. Explicit
 * members are reachable only through an interface reference, and a derived class replaces them
 * only by implementing the interface again.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Pritatro.NexTestEquipment.AudioTestSet
{
    public class AudioTestSet : IAudioTestSet, IAudioSignalAnalyzer, IAudioSignalGenerator
    {
        public SampleRateType SampleRate { get; set; }
        /// <summary>
        /// Only derived classes can assign the handler; while it is null, Log discards every
        /// message.
        /// </summary>
        public LoggingHandler LogHandler { get; protected set; }
        public string EquipmentName { get; protected set; }

        /// <summary>
        /// Starts at 0, a value the setter rejects, so 0 here means no frame size has been set yet.
        /// </summary>
        int _samplesPerFrame;
        public int SamplesPerFrame
        {
            get { return _samplesPerFrame; }
            set
            {
                // A nonzero value passes when ANDing it with itself minus one clears every bit,
                // meaning exactly one bit is set. For example, 1024 & 1023 is 0 and is accepted,
                // while 1000 & 999 is 992 and is rejected. Zero needs its own test because 0 & -1
                // is also 0.
                if ((value != 0) && ((value & (value - 1)) == 0))
                {
                    _samplesPerFrame = value;
                }
                else
                {
                    // The detail text is the name of the running method, the property setter, and
                    // the exception is raised at Error level.
                    throw new AudioTestSetException(AudioTestSetErrorCode.InvalidSamplesPerFrameValue, System.Reflection.MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        public bool PhysicalEquipmentOnline { get; set; }

        /// <summary>
        /// Forwards one message to LogHandler, tagged with the equipment name. With no handler the
        /// call returns without doing anything.
        /// </summary>
        public void Log(string logGroup, string logMessage, TraceEventType logLevel)
        {
            if (LogHandler != null)
            {
                // A null or empty EquipmentName is replaced by a fixed label, so every logged line
                // still carries a source.
                if (String.IsNullOrEmpty(EquipmentName) == true)
                {
                    LogHandler.Invoke("UNKNOWN EQUIPMENT", logGroup, logMessage, logLevel);
                }
                else
                {
                    LogHandler.Invoke(EquipmentName, logGroup, logMessage, logLevel);
                }
            }
        }

        #region AUDIO SIGNAL ANALYZER INTERFACE IMPLEMENTATION

        /// <summary>
        /// All four Initialize overloads are empty, so none of the selections passed in is stored;
        /// SampleRate and SamplesPerFrame keep their prior values.
        /// </summary>
        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse)
        {
        }

        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, int NumberOfAverages)
        {
        }

        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, bool CheckCalFileVersion, int NumberOfAverages)
        {
        }

        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, bool CheckCalFileVersion)
        {
        }

        /// <summary>
        /// Always reports the analyzer as stopped, whether or not StartAnalyzer was called.
        /// </summary>
        bool IAudioSignalAnalyzer.AnalyzerRunning
        {
            get {return false;}
        }

        double IAudioSignalAnalyzer.EquivNoiseBandwidth
        {
            get { return Double.NaN; }
        }

        void IAudioSignalAnalyzer.AddFFTData(List<float> fftData)
        {

        }
        
        double IAudioSignalAnalyzer.PathCorrectionCalibration(BenchMicrophoneTypes StationMicToUse)
        {
            return double.NaN;
        }

        void IAudioSignalAnalyzer.SetInputGain(double gain)
        {

        }

        /// <summary>
        /// Returns Int32.MinValue as a not-available marker rather than the SampleRate property;
        /// GetSamplesPerFrame does the same.
        /// </summary>
        int IAudioSignalAnalyzer.GetSampleRate()
        {
            return Int32.MinValue;
        }

        int IAudioSignalAnalyzer.GetSamplesPerFrame()
        {
            return Int32.MinValue;
        }

        void IAudioSignalAnalyzer.SetChannel(string LeftorRight)
        {

        }

        void IAudioSignalAnalyzer.StartAnalyzer()
        {
        }

        void IAudioSignalAnalyzer.StopAnalyzer()
        {
        }

        /// <summary>
        /// Like the other double-valued members, this returns NaN, and any comparison against NaN
        /// is false.
        /// </summary>
        double IAudioSignalAnalyzer.MeasureNoiseLevel(int NumberOfNoiseFrames, double NoiseHighLimit)
        {
            return Double.NaN;
        }

        /// <summary>
        /// The out list must be assigned before returning, so it is set to null; callers get no
        /// frames from either overload.
        /// </summary>
        void IAudioSignalAnalyzer.GetConsecutiveFrames(out List<List<double>> ConsecutiveFrames, int NumberofFrames)
        {
            ConsecutiveFrames = null;
            NumberofFrames = 0;
        }

        void IAudioSignalAnalyzer.GetConsecutiveFrames(out List<List<double>> ConsecutiveFrames, int NumberofFrames, bool FrequencyDomain)
        {
            ConsecutiveFrames = null;
            NumberofFrames = 0;
        }

        double IAudioSignalAnalyzer.Calculate_dBSPL(double Value)
        {
            return Double.NaN;
        }

        double IAudioSignalAnalyzer.Calculate_dBFS(double Value)
        {
            return Double.NaN;
        }

        void IAudioSignalAnalyzer.TriggerAmplitudeAndDistortion(int NumberofFrequencies, int NumberofAverages, int AmplitudeThreshold)
        {

        }

        /// <summary>
        /// Returns false at once without waiting for the given time.
        /// </summary>
        bool IAudioSignalAnalyzer.WaitForAmplitudeAndDistortionToComplete(int WaitTimeInMS)
        {

            return false;
        }

        /// <summary>
        /// Every out list is null and the method returns false, so a caller must check the result
        /// before using any list.
        /// </summary>
        bool IAudioSignalAnalyzer.FetchAmplitudeAndDistortion(out List<double> AmplitudeResults, out List<double> THDResults, out List<double> HOHDResults, out List<List<double>> SweepRawData, List<int> FrequencyList)
        {
            AmplitudeResults = null;
            THDResults = null;
            HOHDResults = null;
            SweepRawData = null;
            return false;
        }

        void IAudioSignalAnalyzer.GenerateCorrelation(CorrelationInformation CorrInfo, List<double> FrequencyList, List<double> AmplitudeList)
        {

        }

        /// <summary>
        /// The ref amplitude list is left as passed; neither normalize method changes it.
        /// </summary>
        void IAudioSignalAnalyzer.NormalizeStation(CorrelationInformation CorrInfo, List<double> FrequencyList, ref List<double> AmplitudeList)
        {

        }

        void IAudioSignalAnalyzer.NormalizeStationJOT(CorrelationInformation CorrInfo, List<double> FrequencyList, ref List<double> AmplitudeList)
        {

        }

        void IAudioSignalAnalyzer.SetJotMicSensitivityLevel(double MicSenseLevel)
        {
            
        }

        #endregion


        #region AUDIO SIGNAL GENERATOR INTERFACE IMPLEMENTATION

        /// <summary>
        /// Generator members follow the same pattern: the void methods do nothing and the
        /// value-returning ones give placeholders.
        /// </summary>
        void IAudioSignalGenerator.Initialize(StimulusSource AudioSource)
        {

        }

        void IAudioSignalGenerator.Initialize(PhoneMicrophoneTypes PhoneMicToUse, StimulusSource AudioSource)
        {
        }

        void IAudioSignalGenerator.Initialize(PhoneMicrophoneTypes PhoneMicToUse, StimulusSource AudioSource, bool CheckCalFileVersion)
        {
        }

        void IAudioSignalGenerator.LoadCalFile(string productname)
        {
        }

        void IAudioSignalGenerator.SetPlayingVolume(double volume)
        {

        }

        void IAudioSignalGenerator.StartSoundCardOutput()
        {
        }

        void IAudioSignalGenerator.StopSoundCardOutput()
        {
        }

        void IAudioSignalGenerator.SetPlayWaveFileName(string filename)
        {
        }

        void IAudioSignalGenerator.StartWav()
        {
        }

        void IAudioSignalGenerator.StopWav()
        {
        }

        void IAudioSignalGenerator.SetSignalOutParameters(int WavAmplitude, int FreqInHz)
        {
        }

        void IAudioSignalGenerator.SetChirpParameters(double amplitude, int freqstart, int freqstop, double duration)
        {
        }

        void IAudioSignalGenerator.StartChirpOutput()
        {

        }

        void IAudioSignalGenerator.StopChirpOutput()
        {

        }

        double IAudioSignalGenerator.GetMicCalFactor(PhoneMicrophoneTypes Microphone, double Frequency)
        {
            return Double.NaN;
        }

        double IAudioSignalGenerator.GetMicVolumeFromCalFile(PhoneMicrophoneTypes PhoneMicToUse)
        {
            return Double.NaN;
        }

        /// <summary>
        /// DateTime.MinValue stands for no calibration date.
        /// </summary>
        DateTime IAudioSignalGenerator.GetPhoneMicCalDate(PhoneMicrophoneTypes PhoneMicToUse)
        {
            return DateTime.MinValue;
        }

        void IAudioSignalGenerator.UpdateCalFileFrequencyOffsetValues(List<double> FrequencyList, List<double> OffsetList)
        {

        }

        void IAudioSignalGenerator.UpdateCalFileFrequencyOffsetValues(PhoneMicrophoneTypes PhoneMicToUse, List<double> FrequencyList, List<double> AmplitudeList)
        {

        }

        void IAudioSignalGenerator.UpdateMicVolume(double VolumeSetting, PhoneMicrophoneTypes PhoneMicToUse)
        {
        }

        /// <summary>
        /// micVolume is left unchanged and VolumeCalComplete is always false, so this never signals
        /// that volume calibration has finished.
        /// </summary>
        void IAudioSignalGenerator.NormalizeVolume(double MeasuredTotalPower, double CorrelationTotalPower, ref double micVolume, out bool VolumeCalComplete)
        {
            VolumeCalComplete = false;
        }
            

        void IAudioSignalGenerator.NormalizeFrequencyResponse(CorrelationInformation CorrInfo, PhoneMicrophoneTypes PhoneMic, List<double> FrequencyList, ref List<double> AmplitudeList)
        {

        }

        void IAudioSignalGenerator.GenerateCorrelation(CorrelationInformation CorrInfo, double TotalAmplitude, List<double> FrequencyList, List<double> AmplitudeNormalized)
        {

        }

        double IAudioSignalGenerator.GetTotalAmplitudeFromCorrelationFile(CorrelationInformation CorrInfo)
        {
            return Double.NaN;
        }

        #endregion
    }

    /// <summary>
    /// Carries a TraceEventType priority and, when built from an error code, that code both as
    /// ErrorCode and as HResult.
    /// </summary>
    public class AudioTestSetException : Exception
    {
        /// <summary>
        /// Uses the message as given; ErrorCode keeps its default value of zero.
        /// </summary>
        public AudioTestSetException(string message, System.Diagnostics.TraceEventType exceptionPriorityLevel)
            : base(message)
        {
            this.ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        /// <summary>
        /// Builds a message from the code's name, its integer value and the details, separated by
        /// CRLF line breaks. For example, InvalidSamplesPerFrameValue produces its name, its
        /// number, a blank line and then the detail text. HResult is set to the same integer.
        /// </summary>
        public AudioTestSetException(AudioTestSetErrorCode errorCode, string message, System.Diagnostics.TraceEventType exceptionPriorityLevel)
            : base("Audio Test Set error code name: " + errorCode.ToString() + "\r\nAudio Test Set error code: " + ((int)errorCode).ToString() + "\r\n\r\nAudio Test Set error details:\r\n" + message)
        {
            this.HResult = (int)errorCode;
            this.ErrorCode = errorCode;
            this.ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        /// <summary>
        /// Appends the inner exception's message after a blank line and keeps it as InnerException;
        /// inner must not be null because its Message is read while the base message is built.
        /// </summary>
        public AudioTestSetException(AudioTestSetErrorCode errorCode, string message, System.Diagnostics.TraceEventType exceptionPriorityLevel, Exception inner)
            : base("Audio Test Set error code name: " + errorCode.ToString() + "\r\nAudio Test Set error code: " + ((int)errorCode).ToString() + "\r\n\r\nAudio Test Set error details:\r\n" + message + "\r\n\r\n" + inner.Message, inner)
        {
            this.HResult = (int)errorCode;
            this.ErrorCode = errorCode;
            this.ExceptionPriorityLevel = exceptionPriorityLevel;
        }

        public System.Diagnostics.TraceEventType ExceptionPriorityLevel { get; set; }
        public AudioTestSetErrorCode ErrorCode { get; set; }
    }
}
