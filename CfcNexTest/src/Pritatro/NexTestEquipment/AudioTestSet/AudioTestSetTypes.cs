using System;
using System.Collections.Generic;

namespace Pritatro.NexTestEquipment.AudioTestSet
{
    /// <summary>
    /// An audio test set as the executive selects it (EquipmentType.AudioTestSet).
    /// </summary>
    public interface IAudioTestSet
    {
    }

    /// <summary>
    /// The capture side: bench microphone, frames, FFT, levels and distortion.
    /// </summary>
    public interface IAudioSignalAnalyzer
    {
        void Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse);
        void Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, int NumberOfAverages);
        void Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, bool CheckCalFileVersion, int NumberOfAverages);
        void Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, bool CheckCalFileVersion);
        bool AnalyzerRunning { get; }
        double EquivNoiseBandwidth { get; }
        void AddFFTData(List<float> fftData);
        double PathCorrectionCalibration(BenchMicrophoneTypes StationMicToUse);
        void SetInputGain(double gain);
        int GetSampleRate();
        int GetSamplesPerFrame();
        void SetChannel(string LeftorRight);
        void StartAnalyzer();
        void StopAnalyzer();
        double MeasureNoiseLevel(int NumberOfNoiseFrames, double NoiseHighLimit);
        void GetConsecutiveFrames(out List<List<double>> ConsecutiveFrames, int NumberofFrames);
        void GetConsecutiveFrames(out List<List<double>> ConsecutiveFrames, int NumberofFrames, bool FrequencyDomain);
        double Calculate_dBSPL(double Value);
        double Calculate_dBFS(double Value);
        void TriggerAmplitudeAndDistortion(int NumberofFrequencies, int NumberofAverages, int AmplitudeThreshold);
        bool WaitForAmplitudeAndDistortionToComplete(int WaitTimeInMS);
        bool FetchAmplitudeAndDistortion(out List<double> AmplitudeResults, out List<double> THDResults, out List<double> HOHDResults, out List<List<double>> SweepRawData, List<int> FrequencyList);
        void GenerateCorrelation(CorrelationInformation CorrInfo, List<double> FrequencyList, List<double> AmplitudeList);
        void NormalizeStation(CorrelationInformation CorrInfo, List<double> FrequencyList, ref List<double> AmplitudeList);
        void NormalizeStationJOT(CorrelationInformation CorrInfo, List<double> FrequencyList, ref List<double> AmplitudeList);
        void SetJotMicSensitivityLevel(double MicSenseLevel);
    }

    /// <summary>
    /// The stimulus side: output device, chirp, wave files and the phone-mic calibration values.
    /// </summary>
    public interface IAudioSignalGenerator
    {
        void Initialize(StimulusSource AudioSource);
        void Initialize(PhoneMicrophoneTypes PhoneMicToUse, StimulusSource AudioSource);
        void Initialize(PhoneMicrophoneTypes PhoneMicToUse, StimulusSource AudioSource, bool CheckCalFileVersion);
        void LoadCalFile(string productname);
        void SetPlayingVolume(double volume);
        void StartSoundCardOutput();
        void StopSoundCardOutput();
        void SetPlayWaveFileName(string filename);
        void StartWav();
        void StopWav();
        void SetSignalOutParameters(int WavAmplitude, int FreqInHz);
        void SetChirpParameters(double amplitude, int freqstart, int freqstop, double duration);
        void StartChirpOutput();
        void StopChirpOutput();
        double GetMicCalFactor(PhoneMicrophoneTypes Microphone, double Frequency);
        double GetMicVolumeFromCalFile(PhoneMicrophoneTypes PhoneMicToUse);
        DateTime GetPhoneMicCalDate(PhoneMicrophoneTypes PhoneMicToUse);
        void UpdateCalFileFrequencyOffsetValues(List<double> FrequencyList, List<double> OffsetList);
        void UpdateCalFileFrequencyOffsetValues(PhoneMicrophoneTypes PhoneMicToUse, List<double> FrequencyList, List<double> AmplitudeList);
        void UpdateMicVolume(double VolumeSetting, PhoneMicrophoneTypes PhoneMicToUse);
        void NormalizeVolume(double MeasuredTotalPower, double CorrelationTotalPower, ref double micVolume, out bool VolumeCalComplete);
        void NormalizeFrequencyResponse(CorrelationInformation CorrInfo, PhoneMicrophoneTypes PhoneMic, List<double> FrequencyList, ref List<double> AmplitudeList);
        void GenerateCorrelation(CorrelationInformation CorrInfo, double TotalAmplitude, List<double> FrequencyList, List<double> AmplitudeNormalized);
        double GetTotalAmplitudeFromCorrelationFile(CorrelationInformation CorrInfo);
    }

    /// <summary>
    /// The value is the rate in Hz.
    /// </summary>
    public enum SampleRateType
    {
        _48khz = 48000
    }

    /// <summary>
    /// The L2 members are the Cube pro inputs, JOT members the JOT bench mic; any other the USB Sound Blaster.
    /// </summary>
    public enum BenchMicrophoneTypes
    {
        L2MIC1,
        L2MIC2,
        L2HeadsetLeft,
        L2HeadsetRight,
        BenchMic,
        JOTBenchMic
    }

    public enum PhoneMicrophoneTypes
    {
        PrimaryMic,
        SecondaryMic,
        HeadsetMic
    }

    public enum StimulusSource
    {
        L2HSMic,
        L2SPK1,
        L2SPK2,
        L2Out4,
        External
    }

    public enum AudioTestSetErrorCode
    {
        NoError = 0,
        InvalidSamplesPerFrameValue,
        AudioCalFileCreationError,
        CalFileVersionNotCorrect,
        StreamStartError,
        StreamStopError,
        CloseStreamError,
        MaxTriesExceeded,
        GetConsecutiveFramesTimedOut,
        CorrelationFileDoesNotExist,
        ErrorOpeningCorrelationFile,
        UnableToUpdateAudioCalFile,
        PortAudioError,
        NoValidDevicesFound,
        NoValidHostFound,
        CallbackSamplesNotEqualToRequestedNumberOfSamples,
        WriteStreamError
    }

    /// <summary>
    /// Where a unit's correlation file is and which of its tests to use.
    /// </summary>
    public class CorrelationInformation
    {
        public string FilePath { get; set; }
        public string UnitID { get; set; }
        public string CorrelationTestName { get; set; }
        public string SystemStationNumber { get; set; }
    }
}

namespace Pritatro.DraleBex.Instruments.AudioTestSet
{
    /// <summary>
    /// The channel of a stereo device that carries the signal.
    /// </summary>
    public enum AudioChannel
    {
        Left,
        Right
    }
}
