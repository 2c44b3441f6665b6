/*
 * Captures and analyzes microphone audio for the test set. StartAnalyzer prepares the ring buffer,
 * starts the AnalyzeAudio thread and opens the input stream whose callback fills the buffer.
 * AnalyzeAudio reads the buffer one frame at a time and, when asked through events, stores
 * time-domain frames and Hann-windowed magnitude spectra in capturedTDdata and capturedFFTdata.
 * GetConsecutiveFrames and the trigger, wait and fetch methods are the request and collect sides
 * of that handshake. The remaining methods convert spectra to dB SPL using the bench
 * path-correction and sensitivity factors, and calibrate those factors against measured or
 * correlation data, saving them to the cal file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using Pritatro.DraleBex.Instruments.AudioTestSet;
using Pritatro.NexTestEquipment.AudioTestSet;
using System.Diagnostics;
using PortAudioSharp;
using System.Management;
using System.Runtime.InteropServices;

using testapplication;
using System.Reflection;

namespace Pritatro.NexTestEquipment.AudioTestSet.PortAudioInterface
{
    public partial class PortAudioAudioTestSet : AudioTestSetImplementationBase, IAudioTestSet, IAudioSignalAnalyzer
    {
        #region Members

        /// <summary>
        /// The Hann window's equivalent noise bandwidth in bins, 1.5; FetchAmplitudeAndDistortion
        /// divides summed bin power by it.
        /// </summary>
        double equivNoiseBandwidth = 1.5;
        /// <summary>
        /// Per-frame spectra, each SamplesPerFrame / 2 magnitudes long. AnalyzeAudio appends them,
        /// and GetConsecutiveFrames, FetchAmplitudeAndDistortion and StopAnalyzer clear them.
        /// </summary>
        public List<List<float>> capturedFFTdata = new List<List<float>>();
        /// <summary>
        /// Unwindowed time-domain copies of the same frames, filled only during a consecutive-frame
        /// capture.
        /// </summary>
        public List<List<float>> capturedTDdata = new List<List<float>>();

        /// <summary>
        /// Keeps AnalyzeAudio looping; StopAnalyzer resets it to end the thread.
        /// </summary>
        ManualResetEvent ExecuteAnalysis = new ManualResetEvent(false);
        /// <summary>
        /// Request and completion pair for GetConsecutiveFrames. AnalyzeAudio collects frames while
        /// the first is set, then resets it and sets the second.
        /// </summary>
        ManualResetEvent CaptureConsecutiveFramesEvent = new ManualResetEvent(false);
        ManualResetEvent ConsecutiveFramesCapturedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Request and completion pair for the amplitude-and-distortion capture, used in the same
        /// way.
        /// </summary>
        ManualResetEvent TriggerAmplitudeAndDistortionEvent = new ManualResetEvent(false);
        ManualResetEvent AmplitudeAndDistortionFinishedEvent = new ManualResetEvent(false);

        public Thread analysisThread;

        /// <summary>
        /// Guards RingBuffer, ReadIndex and WriteIndex between the PortAudio callback and
        /// AnalyzeAudio.
        /// </summary>
        private object RingbufferLock = new object();
        /// <summary>
        /// The frequency in Hz that CheckForSignalStart looks for before a distortion capture
        /// begins.
        /// </summary>
        private int SignalStartFrequency;
        /// <summary>
        /// The number of spectrum bins kept per frame, which is half the frame length.
        /// </summary>
        private int SizeOfFrequencyDomain;

        /// <summary>
        /// FramesToCapture is the frame target for whichever capture is running.
        /// </summary>
        private int FramesToCapture;
        /// <summary>
        /// One more than the number of averages, so three averages give four frames per frequency.
        /// </summary>
        private int FramesPerFrequency;

        private bool analyzerRunning = false;
        public volatile bool sigStart = false;
        public volatile bool endAnalysis = false;
        public volatile bool captureConsecutiveFramesFlag = false;
        public uint captureFrameCount = 0;
        /// <summary>
        /// The correlation file, opened on first use by any correlation method and cached across
        /// calls.
        /// </summary>
        private CorrelationData CorrelationFile;


        #endregion

        #region Initialize

        /// <summary>
        /// Forwards with the calibration-file version check turned on.
        /// </summary>
        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse)
        {
            AudioSignalAnalyzer.Initialize(SampleRateSelection, SamplesPerFrameSelection, StationMicToUse, true);
        }

        /// <summary>
        /// Sets the frames per frequency (3 averages give 4), then runs the full initialization
        /// with the version check on.
        /// </summary>
        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, int NumberOfAverages)
        {
            FramesPerFrequency = NumberOfAverages + 1; ;

            AudioSignalAnalyzer.Initialize(SampleRateSelection, SamplesPerFrameSelection, StationMicToUse, true);
        }

        /// <summary>
        /// The same, with the version check chosen by the caller.
        /// </summary>
        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, bool CheckCalFileVersion, int NumberOfAverages)
        {
            FramesPerFrequency = NumberOfAverages + 1; ;

            AudioSignalAnalyzer.Initialize(SampleRateSelection, SamplesPerFrameSelection, StationMicToUse, CheckCalFileVersion);
        }

        /// <summary>
        /// Selects the station mic and input device, reads the product name, fixes the rate and
        /// frame size, and sets the two factors used by Calculate_dBSPL. L2 mics get fixed factors
        /// and never touch the cal file. Other mics take their factors from the cal file, which is
        /// created, or has the mic added, as needed.
        /// </summary>
        void IAudioSignalAnalyzer.Initialize(SampleRateType SampleRateSelection, int SamplesPerFrameSelection, BenchMicrophoneTypes StationMicToUse, bool CheckCalFileVersion)
        {
            bool calFileHasbenchMics = false;
            string CalFileStatus = null;
            string mName = null;

            StringBuilder sb = new StringBuilder(1024);

            StationMicInUse = StationMicToUse;

            if (!VirtualMode)
                AssignInputDevice(StationMicInUse);

            ProductName = Pritatro.DraleBex.ModelInfo.ModelInfoApi.GetModelInfo("AUDIO_FAMILY", out mName);
            SetInputGain(0.5f);

            SampleRate = SampleRateSelection;
            SamplesPerFrame = SamplesPerFrameSelection;

            // With 2048 samples per frame the spectrum keeps 1024 bins, the non-negative half of
            // the FFT.
            SizeOfFrequencyDomain = SamplesPerFrame / 2;

            if (StationMicInUse.ToString().StartsWith("L2"))
            {
                AudioBenchMicSensitivityFactor = 50000 / 1000; // Since L2 level reads in mVolts, we need a conversion factor of 50 uV/mV
                AudioBenchPathCorrectionFactor = 3500;        // We multiply by this value to get the set off at the mic starting to roll off at 20Khz
                // Returning here leaves the cal file unread and its version unchecked for L2 mics.
                return;
            }

            if (AudioCalibrator == null)
                AudioCalibrator = AudioCalibration.FromFile(AudioCalFilePath, out CalFileStatus);

            if (AudioCalibrator != null)
            {
                // A non-empty status means the file could not be read. A new one is created, with
                // the JOT layout for JOT mics, and read again; a second failure throws.
                if (!string.IsNullOrEmpty(CalFileStatus))
                {
                    // create a new one
                    if (StationMicInUse.ToString().Contains("JOT"))
                        AudioCalibrator.CreateNewJOTFile(AudioCalFilePath);
                    else
                        AudioCalibrator.CreateNewFile(AudioCalFilePath);

                   // Attempt to open the file again
                   AudioCalibrator = AudioCalibration.FromFile(AudioCalFilePath, out CalFileStatus);                  
                   if (!string.IsNullOrEmpty(CalFileStatus))
                        throw new AudioTestSetException(AudioTestSetErrorCode.AudioCalFileCreationError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }
                else
                {
                    // Check to see if the mic valid for the cal file that is open. If not add it
                    if (AudioCalibrator.Bench != null)
                    {
                        foreach (BenchMicrophoneType bmt in AudioCalibrator.Bench.BenchMicrophones)
                        {
                            if (bmt.Name == StationMicInUse.ToString())
                                calFileHasbenchMics = true;
                        }
                    }
                    // The mic is looked for, and added if missing, only when the file was read
                    // cleanly.
                    if (!calFileHasbenchMics)
                        AudioCalibrator.AddBenchMicrophone(StationMicInUse);
                }
            }
            else
                throw new AudioTestSetException(AudioTestSetErrorCode.AudioCalFileCreationError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);

            if (CheckCalFileVersion && AudioCalibrator.XmlVersion != 2.0)
                throw new AudioTestSetException(AudioTestSetErrorCode.CalFileVersionNotCorrect, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);

            AudioBenchPathCorrectionFactor = AudioCalibrator.GetBenchPathCorrectionFactor(StationMicInUse);

            // JOT mics are calibrated through the path factor alone. A missing (NaN) factor is
            // first stored as 10.0, and the sensitivity is fixed at 1.0.
            if (StationMicInUse.ToString().Contains("JOT"))
            {
                if (double.IsNaN(AudioBenchPathCorrectionFactor))
                    UpdatePathCorrectionInCalFile(10.0);
                AudioBenchPathCorrectionFactor = AudioCalibrator.GetBenchPathCorrectionFactor(StationMicInUse);

                AudioBenchMicSensitivityFactor = 1.0;
            }
            else
            {
                // A sensitivity below 1.0 is taken to be in inverse form and replaced by its
                // reciprocal, rounded to 0.1, before it is read back; 0.02 becomes 50.0.
                if (AudioCalibrator.GetBenchMicSensitivityFactor(StationMicInUse) < 1.0)
                    UpdateMicSensitivityInCalFile(Math.Round(1 / AudioCalibrator.GetBenchMicSensitivityFactor(StationMicInUse), 1));

                AudioBenchMicSensitivityFactor = AudioCalibrator.GetBenchMicSensitivityFactor(StationMicInUse);
            }
        }

        #endregion

        #region IAudioSignalAnalyzer Methods

        /// <summary>
        /// Lets a caller push a spectrum into the same list that AnalyzeAudio fills.
        /// </summary>
        void IAudioSignalAnalyzer.AddFFTData(List<float> fftData)
        {
            capturedFFTdata.Add(fftData);
        }

        bool IAudioSignalAnalyzer.AnalyzerRunning
        {
            get
            {
                return analyzerRunning;
            }
        }

        double IAudioSignalAnalyzer.EquivNoiseBandwidth
        {
            get
            {
                return equivNoiseBandwidth;
            }
        }

        /// <summary>
        /// Readies the ring buffer and the analysis thread, then opens and starts the input stream.
        /// The list is given its capacity, cleared, and filled with zeros so its Count equals the
        /// capacity, because the callback writes by index and List indexing fails at or past Count.
        /// Indices and events are reset before the stream starts, so the first callback writes at 0
        /// and AnalyzeAudio sees no stale data. It needs the callback created by PreActivationInit
        /// and an assigned input device.
        /// </summary>
        void IAudioSignalAnalyzer.StartAnalyzer()
        {
            Log("StartAnalyzer", "starting analysisThread", TraceEventType.Information);

            // Thirty seconds of samples: at 48000 Hz that is 1440000 slots.
            RingBuffer.Capacity = (int)SampleRate * 30;
            RingBuffer.Clear();
            for (int i = 0; i < RingBuffer.Capacity; i++)
            {
                RingBuffer.Add(0);
            }

            WriteIndex = 0;
            ReadIndex = 0;
            ExecuteAnalysis.Set();
            NewDataAvailableEvent.Reset();
            TriggerAmplitudeAndDistortionEvent.Reset();
            analysisThread = new Thread(() => AnalyzeAudio());
            analysisThread.Priority = ThreadPriority.AboveNormal;
            analysisThread.Start();
            Log("StartAnalyzer", "analysisThread started", TraceEventType.Information);

            #region Open & Start PortAudio InputStream

            Log("StartAnalyzer", "open input stream", TraceEventType.Information); 
            
            InputStream = PortAudioOpenInputStream(this.PAInputCallback);
            PAerr = PortAudio.Pa_StartStream(InputStream);
            if (PAerr != PortAudio.PaError.paNoError)
            {
                Log("StartAnalyzer", "Exception thrown: 'AudioTestSetErrorCode.StreamStartError PAerr' is NOT 0", TraceEventType.Information);                
                throw new AudioTestSetException(AudioTestSetErrorCode.StreamStartError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }

            #endregion

            // Set only once the stream has started successfully.
            analyzerRunning = true;
        }

        /// <summary>
        /// Stops and closes the input stream first so the callback stops writing, then ends and
        /// joins AnalyzeAudio and clears the captured data and the ring buffer. A PortAudio error
        /// does not stop the cleanup; the first error is kept and thrown at the end, and in that
        /// case analyzerRunning stays true.
        /// </summary>
        void IAudioSignalAnalyzer.StopAnalyzer()
        {
            Exception stopError = null;
            // Stop Audio Input Stream
            PAerr = PortAudio.Pa_StopStream(InputStream);
            if (PAerr != PortAudio.PaError.paNoError)
            {
                Log("StopAnalyzer", string.Format("Exception thrown: 'PortAudio.Pa_StopStream(InputStream)' failed with error code {0}", PAerr), TraceEventType.Error);
                stopError = new AudioTestSetException(AudioTestSetErrorCode.StreamStopError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }

                // Close Audio Input Stream
            PAerr = PortAudio.Pa_CloseStream(InputStream);
            if (PAerr != PortAudio.PaError.paNoError)
            {
                Log("StopAnalyzer", string.Format("Exception thrown: 'PortAudio.Pa_CloseStream(InputStream)' failed with error code {0}", PAerr), TraceEventType.Error);
                if (stopError == null)
                {
                    stopError = new AudioTestSetException(AudioTestSetErrorCode.CloseStreamError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }
            }

            Log("StopAnalyzer", "Sending request to stop analysisThread", TraceEventType.Information);
            // With NewDataAvailableEvent reset, the thread reads no further frames and leaves at
            // its next check of ExecuteAnalysis.
            NewDataAvailableEvent.Reset();
            ExecuteAnalysis.Reset();

            Log("StopAnalyzer", "Waiting for analysisThread to stop", TraceEventType.Information);
            analysisThread.Join();
            Log("StopAnalyzer", "analysisThread join has completed", TraceEventType.Information);

            capturedFFTdata.Clear();
            capturedFFTdata.TrimExcess();
            capturedTDdata.Clear();
            capturedTDdata.TrimExcess();
            RingBuffer.Clear();
            RingBuffer.TrimExcess();
                                   
            if (stopError != null)
            {
                throw (stopError);
            }

            analyzerRunning = false;
        }

        /// <summary>
        /// Averages each bin over the requested frames, converts each average to dB SPL, and adds
        /// the bins on a power scale into one level. If that level is above the limit, it waits a
        /// second and measures again. After the loop, a pass count of ten or more throws
        /// MaxTriesExceeded.
        /// </summary>
        double IAudioSignalAnalyzer.MeasureNoiseLevel(int NumberOfNoiseFrames, double NoiseHighLimit)
        {
            int j, index, timesThroughLoop = 0;
            int maxTimesThroughLoop = 10;
            double valueAccumulator = 0;
            double LogNoiseAccumulator = 0;
            double noiseLevel = double.NaN;
            List<double> LogNoiseData = new List<double>();
            List<List<double>> ConsecutiveNoiseFrames = null;       

              

            Log("MeasureNoiseLevel", "Noise Readings", TraceEventType.Information);
            // determine noise level
            do
            {
                ((IAudioSignalAnalyzer)this).GetConsecutiveFrames(out ConsecutiveNoiseFrames, NumberOfNoiseFrames); 

                for (index = 0; index < SizeOfFrequencyDomain; index++)
                {
                    for (j = 0; j < NumberOfNoiseFrames; j++)
                    {
                        // sum up the samples
                        valueAccumulator += ConsecutiveNoiseFrames[j][index];
                    }

                    // The first pass creates one entry per bin; later passes overwrite those
                    // entries in place.
                    if (timesThroughLoop == 0)
                        LogNoiseData.Add(AudioSignalAnalyzer.Calculate_dBSPL(valueAccumulator / NumberOfNoiseFrames));
                    else
                        LogNoiseData[index] = AudioSignalAnalyzer.Calculate_dBSPL(valueAccumulator / NumberOfNoiseFrames);

                    valueAccumulator = 0;
                }
                                
                // calculate total RMS
                LogNoiseAccumulator = 0;
                for (index = 0; index < SizeOfFrequencyDomain; index++)
                {
                    // dB values are added as power: two bins at 60 dB give 10 * log10(2 * 10^6) ≈
                    // 63.01 dB.
                    LogNoiseAccumulator += Math.Pow(10, LogNoiseData[index] / 10.0);
                }
                noiseLevel = 10.0 * Math.Log10(LogNoiseAccumulator);

                timesThroughLoop++;

                string naString = string.Format("{0:F}", noiseLevel);
                Log("MeasureNoiseLevel", naString, TraceEventType.Information);

                if (noiseLevel > NoiseHighLimit)
                    Thread.Sleep(1000);

            } while ((noiseLevel > NoiseHighLimit) && (timesThroughLoop <= maxTimesThroughLoop));

            if (timesThroughLoop >= maxTimesThroughLoop)
                throw new AudioTestSetException(AudioTestSetErrorCode.MaxTriesExceeded, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);

            return noiseLevel;
        }

        /// <summary>
        /// Defaults to frequency-domain frames.
        /// </summary>
        void IAudioSignalAnalyzer.GetConsecutiveFrames(out List<List<double>> ConsecutiveFrames, int NumberofFrames)
        {
            ((IAudioSignalAnalyzer)this).GetConsecutiveFrames(out ConsecutiveFrames, NumberofFrames, true);
        }

        /// <summary>
        /// Asks AnalyzeAudio for NumberofFrames frames and waits up to 10 seconds for them. Each
        /// frame is copied into a new list of doubles, SizeOfFrequencyDomain bins or
        /// SamplesPerFrame samples long. Both capture lists are then cleared, so the next request
        /// starts empty. A timeout throws GetConsecutiveFramesTimedOut, and frames only arrive
        /// while the analyzer is running.
        /// </summary>
        void IAudioSignalAnalyzer.GetConsecutiveFrames(out List<List<double>> ConsecutiveFrames, int NumberofFrames, bool FrequencyDomain)
        {
            ConsecutiveFrames = null;
            FramesToCapture = NumberofFrames;

            // The completion event is reset before the request is raised, so a completion left
            // over from an earlier capture is not mistaken for this one.
            ConsecutiveFramesCapturedEvent.Reset();
            CaptureConsecutiveFramesEvent.Set();

            Log("GetConsecutiveFrames", "Capturing Frames.", TraceEventType.Information);

            if (ConsecutiveFramesCapturedEvent.WaitOne(10000))
            {
                Log("GetConsecutiveFrames", "ConsecutiveFramesCapturedEvent has been set by analyze audio", TraceEventType.Information);
                ConsecutiveFrames = new List<List<double>>();

                for (int frameCounter = 0; frameCounter < NumberofFrames; frameCounter++)
                {
                    ConsecutiveFrames.Add(new List<double>());
                    if (FrequencyDomain)
                    {
                        for (int i = 0; i < (SizeOfFrequencyDomain); i++)
                        {
                            ConsecutiveFrames[frameCounter].Add(capturedFFTdata[frameCounter][i]);
                        }
                    }
                    else
                    {

                        for (int i = 0; i < (SamplesPerFrame); i++)
                        {
                            ConsecutiveFrames[frameCounter].Add(capturedTDdata[frameCounter][i]);
                        }
                    }

                }
            }
            else
            {
                Log("Exception thrown: GetConsecutiveFrames", "waiting for GetConsecutiveFrames Timed Out was hit", TraceEventType.Information);
                throw new AudioTestSetException(AudioTestSetErrorCode.GetConsecutiveFramesTimedOut, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }

            capturedFFTdata.Clear();
            capturedTDdata.Clear();
        }

        /// <summary>
        /// Plain dB relative to 1.0: 0.5 gives about -6.02 dB.
        /// </summary>
        double IAudioSignalAnalyzer.Calculate_dBFS(double Value)
        {
            return 20 * Math.Log10(Value);
        }

        /// <summary>
        /// Scales the value by path correction over sensitivity and expresses it in dB against 20
        /// µPa, with a floor of 0 dB. For example, 0.01 with factors 3500 and 50 gives 0.7, and 20
        /// * log10(0.7 / 0.00002) ≈ 90.88 dB.
        /// </summary>
        double IAudioSignalAnalyzer.Calculate_dBSPL(double Value)
        {
            double SPLVal = 0;

            SPLVal = Value * AudioBenchPathCorrectionFactor / AudioBenchMicSensitivityFactor;
            if (SPLVal < 0.00002)
                SPLVal = 0.00002;
                return 20 * Math.Log10(SPLVal / 0.00002);
        }




        /// <summary>
        /// Arms the distortion capture. AnalyzeAudio waits for the start frequency to appear, then
        /// collects NumberofFrequencies * (NumberofAverages + 1) spectra; 10 frequencies with 3
        /// averages give 40 frames.
        /// </summary>
        void IAudioSignalAnalyzer.TriggerAmplitudeAndDistortion(int StartFrequency, int NumberofFrequencies, int NumberofAverages)
        {
            SignalStartFrequency = StartFrequency;
            FramesPerFrequency = NumberofAverages + 1;
            FramesToCapture = NumberofFrequencies * FramesPerFrequency;

            AmplitudeAndDistortionFinishedEvent.Reset();

            TriggerAmplitudeAndDistortionEvent.Set();

            Log("TriggerAmplitudeAndDistortion", "Amplitude and Distortion Triggered.", TraceEventType.Information);
        }

        /// <summary>
        /// Polls the completion event every 50 ms until it is set or the time runs out, and returns
        /// whether it was set. The final log line is written in either case.
        /// </summary>
        bool IAudioSignalAnalyzer.WaitForAmplitudeAndDistortionToComplete(int WaitTimeInMS)
        {
            bool done = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {

                if (AmplitudeAndDistortionFinishedEvent.WaitOne(0))
                {
                    done = true;
                }
                Thread.Sleep(50);
            } while ((!done) && (sw.ElapsedMilliseconds < WaitTimeInMS));

            Log("WaitForAmplitudeAndDistortionToComplete", "Amplitude and Distortion Complete.", TraceEventType.Information);

            return done;
        }

        /// <summary>
        /// Turns the captured spectra into per-frequency results. For frequency j it averages
        /// frames j * FramesPerFrequency through j * FramesPerFrequency + FramesPerFrequency - 2
        /// bin by bin, leaving the last frame of each group out; with 4 frames per frequency,
        /// frames 0 to 2 feed frequency 0. For each harmonic it takes the RMS over five bins around
        /// the expected bin. It reports the summed harmonic levels in dB SPL, and THD from the
        /// second harmonic up and HOHD from the tenth up, both as percentages. The return value is
        /// false in every case.
        /// </summary>
        bool IAudioSignalAnalyzer.FetchAmplitudeAndDistortion(out List<double> AmplitudeResults, out List<double> THDResults, out List<double> HOHDResults,out List<List<double>> SweepRawData, List<int> FrequencyList)
        {
            int i; int j; int k;
            int dataCounter = 0;
            int harmonicCounter = 0;
            int frequencyBinPosition = 0;
            double indbSPLValue = 0;
            double totalValue = 0;
            double THDPowerTotal=0, HOHDPowerTotal=0, FundamentalPowerTotal=0; 
            // Bin width in Hz: 48000 / 2048 = 23.4375.
            double freqStepSize = (int)SampleRate / (double)SamplesPerFrame;

            AmplitudeResults = new List<double>();
            THDResults = new List<double>();
            HOHDResults = new List<double>();
            SweepRawData = new List<List<double>>();


            for (j = 0; j < FrequencyList.Count; j++)
            {
                SweepRawData.Add(new List<double>());
                for (i = 0; i < SizeOfFrequencyDomain; i++)
                {
                    indbSPLValue = 0;

                    for (k = 0; k < FramesPerFrequency - 1; k++)
                    {
                        dataCounter = j * FramesPerFrequency + k;
                        indbSPLValue = indbSPLValue + capturedFFTdata[dataCounter][i];
                    }
                    SweepRawData[j].Add(indbSPLValue / (FramesPerFrequency - 1));
                }
            }

            capturedFFTdata.Clear();

            for (j = 0; j < FrequencyList.Count; j++)
            {
                totalValue = 0;
                THDPowerTotal=0;
                HOHDPowerTotal = 0;
                FundamentalPowerTotal = 0;

                harmonicCounter = 1;
                // A 1000 Hz fundamental falls in bin round(1000 / 23.4375) = 43, so bins 41 to 45
                // are read; the fundamental must therefore sit at bin 2 or above.
                frequencyBinPosition = (int)Math.Round((FrequencyList[j] * harmonicCounter / freqStepSize), 0);
                
                do
                {
                    double harmonicValue = 0;
                    harmonicValue += Math.Pow((SweepRawData[j][frequencyBinPosition - 2]), 2);
                    harmonicValue += Math.Pow((SweepRawData[j][frequencyBinPosition - 1]), 2);
                    harmonicValue += Math.Pow((SweepRawData[j][frequencyBinPosition]), 2);
                    harmonicValue += Math.Pow((SweepRawData[j][frequencyBinPosition + 1]), 2);
                    harmonicValue += Math.Pow((SweepRawData[j][frequencyBinPosition + 2]), 2);
                    harmonicValue = Math.Sqrt(harmonicValue / equivNoiseBandwidth);
                    totalValue = totalValue + harmonicValue;

                    // FundamentalPowerTotal collects every harmonic including the first, so the
                    // THD and HOHD ratios below are taken against the whole harmonic power.
                    FundamentalPowerTotal = FundamentalPowerTotal + (Math.Pow(harmonicValue, 2));

                    if (harmonicCounter > 1) { THDPowerTotal = THDPowerTotal + (Math.Pow(harmonicValue, 2)); }

                    if (harmonicCounter > 9) { HOHDPowerTotal = HOHDPowerTotal + (Math.Pow(harmonicValue, 2)); }                   

                    harmonicCounter++;
                    // The loop stops before a harmonic bin reaches SizeOfFrequencyDomain - 3,
                    // which keeps the +2 bin inside the spectrum. For 1000 Hz with 1024 bins,
                    // harmonics 1 to 23 are used, since harmonic 24 would land at bin 1024.
                    frequencyBinPosition = (int)Math.Round((FrequencyList[j] * harmonicCounter / freqStepSize), 0);
                }
                while (frequencyBinPosition < (SizeOfFrequencyDomain - 3));

                AmplitudeResults.Add(AudioSignalAnalyzer.Calculate_dBSPL(totalValue));

                if (THDPowerTotal > 0)
                {
                    // For example, a harmonic power of 0.0001 against a total of 1 gives 100 *
                    // 0.01 / 1 = 1 %.
                    THDResults.Add((100 * Math.Sqrt(THDPowerTotal))/(Math.Sqrt(FundamentalPowerTotal)));
                }
                else
                    THDResults.Add(0.0);

                if (HOHDPowerTotal > 0)
                {
                    HOHDResults.Add((100 * Math.Sqrt(HOHDPowerTotal))/(Math.Sqrt(FundamentalPowerTotal)));
                }
                else
                    HOHDResults.Add(0.0);
                // The raw spectra are converted to dB SPL only after the harmonic sums, which need
                // linear values.
                for (i = 0; i < SizeOfFrequencyDomain; i++)
                    SweepRawData[j][i] = AudioSignalAnalyzer.Calculate_dBSPL(SweepRawData[j][i]);
            }
            return false;
        }

        /// <summary>
        /// Stores this station's measured response under the test name, with a total value of 0 and
        /// an empty label, and saves the correlation file at once.
        /// </summary>
        void IAudioSignalAnalyzer.GenerateCorrelation(CorrelationInformation CorrInfo, List<double> FrequencyList, List<double> AmplitudeList)
        {
            string errorMessage = string.Empty;

            string stationNumber = CorrInfo.SystemStationNumber;

            if (CorrelationFile == null)
                CorrelationFile = CorrelationData.OpenCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, out errorMessage);

            if (CorrelationFile == null)
            {
                throw new AudioTestSetException(AudioTestSetErrorCode.CorrelationFileDoesNotExist, errorMessage, TraceEventType.Error);
            }

            CorrelationFile.UnitID = CorrInfo.UnitID;
            CorrelationFile.AddInformation(stationNumber, CorrInfo.CorrelationTestName, 0, "", FrequencyList, AmplitudeList);

            CorrelationFile.SaveCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, false);
            
        }

        /// <summary>
        /// Fits a new bench mic sensitivity so the station's readings match the correlation file.
        /// Each dB SPL reading is turned back into the raw value that Calculate_dBSPL started from.
        /// For each frequency, the sensitivity that would have produced the correlation level is
        /// worked out. Their mean, rounded to six places, is saved and used to recompute the list;
        /// with a single frequency, the list thereby becomes the correlation level itself.
        /// </summary>
        void IAudioSignalAnalyzer.NormalizeStation(CorrelationInformation CorrInfo, List<double> FrequencyList, ref List<double> AmplitudeList)
        {
            int i = 0;
            double correlationVal = double.NaN;
            double newSensitivityFactor = 0;
            double totalNewSensitivityFactor = 0;

            string errorMessage = string.Empty;

            List<double> correlationSensitivityValue = new List<double>();
            List<double> dacRMSValue=new List<double>();
            
            TestType CorrelationTestType = null;

            if (CorrelationFile == null)
                CorrelationFile = CorrelationData.OpenCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, out errorMessage);

            if (!string.IsNullOrEmpty(errorMessage))
                throw new AudioTestSetException(AudioTestSetErrorCode.ErrorOpeningCorrelationFile, errorMessage, TraceEventType.Error);


            CorrelationFile.RetrieveInformation(CorrInfo.CorrelationTestName, out CorrelationTestType);

            for (i = 0; i < FrequencyList.Count; i++)
            {
                // Get dB FS value from correlation file
                CorrelationFile.GetFrequencyOffsetValue(CorrelationTestType, FrequencyList[i], out correlationVal);

                // Convert to a linear value
                dacRMSValue.Add(Math.Pow(10, AmplitudeList[i] / 20) * 0.00002 * AudioBenchMicSensitivityFactor / AudioBenchPathCorrectionFactor);

                // Calculate mic for this frequency - in mV/uPa
                correlationSensitivityValue.Add(AudioBenchPathCorrectionFactor * dacRMSValue[i] / (Math.Pow(10, correlationVal / 20) * 0.00002));
                totalNewSensitivityFactor += correlationSensitivityValue[i];
            }


            newSensitivityFactor = Math.Round(totalNewSensitivityFactor / FrequencyList.Count, 6);

            UpdateMicSensitivityInCalFile(newSensitivityFactor);
            AudioBenchMicSensitivityFactor = newSensitivityFactor;

            for (i = 0; i < FrequencyList.Count; i++)
                AmplitudeList[i] = AudioSignalAnalyzer.Calculate_dBSPL(dacRMSValue[i]);

        }

        /// <summary>
        /// The JOT form fits the path correction factor instead, with the sensitivity fixed at 1.0.
        /// For each frequency the new factor is the old one times 10^((correlation - measured) /
        /// 20), and the mean, rounded to six places, is saved and applied. For example, measured 90
        /// dB, correlation 94 dB and factor 10 give 10 * 10^0.2 ≈ 15.85.
        /// </summary>
        void IAudioSignalAnalyzer.NormalizeStationJOT(CorrelationInformation CorrInfo, List<double> FrequencyList, ref List<double> AmplitudeList)
        {
            int i = 0;
            double correlationVal = double.NaN;
            double pathCorrectionFactor = AudioBenchPathCorrectionFactor;
            double newPathCorrectionFactor = 0;
            double totalNewPathCorrectionFactor = 0;
            double dacRMSValue = 0;

            string errorMessage = string.Empty;

            List<double> pathCorrectionValue = new List<double>();
            List<double> actualjotmvValue=new List<double>();
            TestType CorrelationTestType = null;
            
            if (CorrelationFile == null)
                CorrelationFile = CorrelationData.OpenCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, out errorMessage);

            if (!string.IsNullOrEmpty(errorMessage))
                throw new AudioTestSetException(AudioTestSetErrorCode.ErrorOpeningCorrelationFile, errorMessage, TraceEventType.Error);

            CorrelationFile.RetrieveInformation(CorrInfo.CorrelationTestName, out CorrelationTestType);

            for (i = 0; i < FrequencyList.Count; i++)
            {
                // Get dB FS value from correlation file
                CorrelationFile.GetFrequencyOffsetValue(CorrelationTestType, FrequencyList[i], out correlationVal);

                // Convert to a linear value
                actualjotmvValue.Add(Math.Pow(10, AmplitudeList[i] / 20) * 0.00002 / pathCorrectionFactor);

                // Calculate rms for this frequency
                dacRMSValue = Math.Pow(10, correlationVal / 20) * 0.00002;

                // Calculate new path correction factor for this frequency
                pathCorrectionValue.Add(dacRMSValue / actualjotmvValue[i]);
                totalNewPathCorrectionFactor += pathCorrectionValue[i];
            }

            newPathCorrectionFactor = Math.Round(totalNewPathCorrectionFactor / FrequencyList.Count, 6);

            UpdatePathCorrectionInCalFile(newPathCorrectionFactor);
            AudioBenchPathCorrectionFactor = newPathCorrectionFactor;

            for (i = 0; i < FrequencyList.Count; i++)
                AmplitudeList[i] = AudioSignalAnalyzer.Calculate_dBSPL(actualjotmvValue[i]);
        }



        /// <summary>
        /// Measures the RMS of 10 raw time-domain frames, averages them, and stores 100 divided by
        /// that average, rounded to 0.01, as the path correction factor; an average RMS of 0.05
        /// gives 2000. XmlVersion is set to 2.0 before saving, which is the version the Initialize
        /// check requires. The factor is written for the mic selected by Initialize.
        /// </summary>
        double IAudioSignalAnalyzer.PathCorrectionCalibration(BenchMicrophoneTypes StationMicToUse)
        {
            int frameCtr, sampleCtr;
            int numberOfFramestoAverage = 10; //per customer request we are going to check 10 frames of data to get an accurate path correction
            double dcVolt, pathcorrectionvalue;
            List<double> absoluteSampleValues = new List<double>();
            List<double> RMSAccumulator = new List<double>();           
            List<List<double>> ConsecutiveSetofFrames = null;
            AudioSignalAnalyzer.GetConsecutiveFrames(out ConsecutiveSetofFrames, numberOfFramestoAverage, false);
            // get sum of samples
            for (frameCtr = 0; frameCtr < numberOfFramestoAverage; frameCtr++)
            {
                for (sampleCtr = 0; sampleCtr < SamplesPerFrame; sampleCtr++)
                {                    
                    absoluteSampleValues.Add(Math.Pow(ConsecutiveSetofFrames[frameCtr][sampleCtr], 2));
                }      
                    // Each frame's RMS is the square root of its mean squared sample, and the
                    // squares list is cleared before the next frame.
                    RMSAccumulator.Add(Math.Pow(absoluteSampleValues.Average(), 0.5));
                    absoluteSampleValues.Clear();
            }

            dcVolt = RMSAccumulator.Average();


            Log("PathCorrectionCalibration", "RMS DAC Value", TraceEventType.Information);
            string dcv = string.Format("{0:F}", dcVolt);
            Log("PathCorrectionCalibration", dcv, TraceEventType.Information);
            pathcorrectionvalue = Math.Round ((100 / dcVolt),2 );            
            // the path correction value is the inverse of the mv/dac value we are trying to store into the cal file        
            Log("PathCorrectionCalibration", "mV/DAC Value to be stored in cal file", TraceEventType.Information);
            string pcv = string.Format("{0:F}", pathcorrectionvalue);
            Log("PathCorrectionCalibration", pcv, TraceEventType.Information);
            AudioCalibrator.XmlVersion = 2.0;
            UpdatePathCorrectionInCalFile(pathcorrectionvalue);
            AudioBenchPathCorrectionFactor = pathcorrectionvalue;

            return pathcorrectionvalue;            
        }
        #endregion

        /// <summary>
        /// Stores the given value as the bench path correction factor of the station microphone and reloads it.
        /// </summary>
        /// <param name="MicSenseLevel"></param>
        void IAudioSignalAnalyzer.SetJotMicSensitivityLevel(double MicSenseLevel)
        {
            //Store the value in the calibration data
            AudioCalibrator.SetBenchPathCorrectionFactor(StationMicInUse, MicSenseLevel);
            AudioBenchPathCorrectionFactor = AudioCalibrator.GetBenchPathCorrectionFactor(StationMicInUse);
        }

        /// <summary>
        /// Continuously analyzes incoming audio and signals when a valid signal is present. 
        /// </summary>
        private void AnalyzeAudio()
        {
            // values in ringbuffer have range -1 to 1
            List<float> samples = new List<float>();
            List<float> logSamples = new List<float>();
            int sampleCtr;
            int frameCount = 0;                                  //current frame counter.
            int currFrameCnt = 0;
            int egcnt = 0;
            bool SignalPresent = false;
            // Each run starts a fresh time-domain log named by station number, holding a header
            // line; every frame read is then appended to it.
            string LogfileName= string.Format("c:\\prod\\log\\TIME_DOMAIN_DATA_{0}.txt",Testapplication.StationNumber);
            Log("AnalyzeAudio", "Audio Analysis has begun", TraceEventType.Information);
            using (StreamWriter TDLogWriter = new StreamWriter(LogfileName, false))
            {
                TDLogWriter.WriteLine("Frame#" + "\t" + "FrameIndex" + "\t" + "sample#" + "\t" + "sample value");
            }
            do
            {
                // Only one frame is taken per pass. If more data is waiting, the event stays set
                // and the next pass reads again without sleeping.
                if (NewDataAvailableEvent.WaitOne(0))
                {
                    Log("AnalyzeAudio", "Waiting for RingbufferLock to be unlocked", TraceEventType.Information);
                    lock (RingbufferLock)
                    {
                        string tmp;
                        Log("AnalyzeAudio", "RingbufferLock read/write", TraceEventType.Information);
                        for (sampleCtr = 0; sampleCtr < SamplesPerFrame; sampleCtr++)
                        {
                            samples.Add(RingBuffer[ReadIndex++]);
                            if (ReadIndex == RingBuffer.Capacity)
                            {                                
                                tmp = string.Format("Resetting ReadIndex to zero. ReadIndex == RingBuffer.Capacity.  ReadIndex = {0}. SamplesPerFrame = {1}", ReadIndex, SamplesPerFrame);
                                Log("AnalyzeAudio", tmp, TraceEventType.Information);
                                ReadIndex = 0;
                            }
                        }
                        tmp = string.Empty;
                        // The event is reset only when the reader has reached the writer, so while
                        // it stays set, unread data remains.
                        if (ReadIndex == WriteIndex)
                        {
                            tmp = "NewDataAvailableEvent is being reset. ";
                            NewDataAvailableEvent.Reset();
                        }

                        tmp = string.Format("{0} ReadIndex ({1}) / WriteIndex ({2})", tmp, ReadIndex, WriteIndex);
                        Log("AnalyzeAudio", tmp, TraceEventType.Information);
                    }

                    // Make a copy of the data for the log file
                    logSamples = samples.ToList();


                    // The time-domain copy and the log copy are taken before
                    // ConvertToFrequencyDomain, which windows samples in place, so both keep the
                    // unwindowed values.
                    if (CaptureConsecutiveFramesEvent.WaitOne(0))
                    {
                            Log("AnalyzeAudio", "Capture Consecutive Frames event is set", TraceEventType.Information);
                            capturedTDdata.Add(samples.ToList());
                            capturedFFTdata.Add(ConvertToFrequencyDomain(samples));
                            frameCount++;
                            Log("AnalyzeAudio", "Captured Frames = " + frameCount.ToString(), TraceEventType.Information);


                            // frameCount is shared by both capture modes and is reset only when a
                            // capture reaches FramesToCapture.
                            if (frameCount >= FramesToCapture)
                            {
                                CaptureConsecutiveFramesEvent.Reset();
                                ConsecutiveFramesCapturedEvent.Set();
                                Log("AnalyzeAudio", "ConsecutiveFramesCapturedEvent has been set ", TraceEventType.Information);
                                frameCount = 0;
                            }

                    }

                    // A distortion capture begins with the first frame that passes
                    // CheckForSignalStart, including that frame. It then takes every following
                    // frame, whatever its content, until FramesToCapture is reached.
                    if (TriggerAmplitudeAndDistortionEvent.WaitOne(0))
                    {
                        if (SignalPresent)
                        {
                            currFrameCnt++;

                            capturedFFTdata.Add(ConvertToFrequencyDomain(samples));
                            
                            frameCount++;
                            if (frameCount >= FramesToCapture)
                            {
                                TriggerAmplitudeAndDistortionEvent.Reset();
                                AmplitudeAndDistortionFinishedEvent.Set();
                                frameCount = 0;
                                SignalPresent=false;
                            }
                        }
                        else if(CheckForSignalStart(samples))
                        {
                            currFrameCnt++;
                            SignalPresent = true;
                            capturedFFTdata.Add(ConvertToFrequencyDomain(samples));

                            frameCount++;
                        }
                    }

                    egcnt++;

                    using (StreamWriter TDLogWriter = new StreamWriter(LogfileName, true))
                    {
                        for (sampleCtr = 0; sampleCtr < logSamples.Count; sampleCtr++)
                        {
                           
                            TDLogWriter.WriteLine("{0}\t{1}\t{2}\t{3}", egcnt, currFrameCnt, sampleCtr, logSamples[sampleCtr]);
                        }
                    }
                }
                else
                {
                    // Sleeping 5 ms when no frame is waiting keeps the idle loop from spinning.
                    Thread.Sleep(5);
                }

                // Both lists are reused across passes, so they are emptied here.
                samples.Clear();
                logSamples.Clear();
            } while (ExecuteAnalysis.WaitOne(0));
            Log("AudioSignalAnalyzer", "Exiting AnalyzeAudio thread.", TraceEventType.Information);
        }

        /// <summary>
        /// Updates the mic sensitivity in memory and then in the file
        /// </summary>
        /// <param name="MicSensitivity">The microphone sensitivity value in mV/uPsi</param>
        private void UpdateMicSensitivityInCalFile(double MicSensitivity)
        {

            // Sets the sensitivity for the current station mic and writes the whole cal file; it
            // throws if no cal data is loaded.
            if (AudioCalibrator != null)
            {
                AudioCalibrator.SetBenchMicSensitivityFactor(StationMicInUse, MicSensitivity);
                AudioCalibrator.ToFile(AudioCalFilePath, false);
            }
            else
                throw new AudioTestSetException(AudioTestSetErrorCode.UnableToUpdateAudioCalFile, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
        }

        /// <summary>
        /// Updates the path correction value in memory and then in the file
        /// </summary>
        /// <param name="PathCorrectionValue"></param>
        private void UpdatePathCorrectionInCalFile(double PathCorrectionValue)
        {
            // Sets the path correction for the current station mic and writes the whole cal file;
            // it throws if no cal data is loaded.
            if (AudioCalibrator != null)
            {
                AudioCalibrator.SetBenchPathCorrectionFactor(StationMicInUse, PathCorrectionValue);
                AudioCalibrator.ToFile(AudioCalFilePath, false);
            }
            else
                throw new AudioTestSetException(AudioTestSetErrorCode.UnableToUpdateAudioCalFile, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
        }

        /// <summary>
        /// Converts a List of samples to the frequency domain
        /// </summary>
        /// <param name="sampleList">A List of Samples in the time domain.</param>
        /// <returns>A list of samples in the frequency domain</returns>
        private List<float> ConvertToFrequencyDomain(List<float> sampleList)
        {
            // Windows the frame, takes the FFT magnitudes and keeps the lower half scaled by √2,
            // turning each positive-frequency magnitude into an RMS value. An unwindowed sine of
            // amplitude 1 gives two bins of 0.5 after the 1/N scaling, and 0.5 * √2 ≈ 0.707.
            List<float> FdomainOut = new List<float>();
            // applyTimeDomainFilter overwrites the list it is given, so the caller's samples are
            // windowed afterwards.
            sampleList = applyTimeDomainFilter(sampleList);
          float[] mag = realFFTmag(sampleList);
            for (int i = 0; i < sampleList.Count / 2; i++)
            {
                FdomainOut.Add((float)Math.Sqrt(2) * mag[i]);
            }
            return FdomainOut;
        }

        /// <summary>
        /// Checks to see if a signal is present by detecting it's expected frequency. 
        /// </summary>
        /// <param name="samples">the list of data coming in</param>
        private bool CheckForSignalStart(List<float> samples)
        {            
            int zeroCrossingSigStart = 0;
            int zeroCrossingCtr = 0;
            int maxCrossingDist = 0;
            string ZCString;

            // The expected count of upward zero crossings in one frame uses integer division: 1000
            // Hz * 2048 / 48000 = 42, truncated from 42.67.
            float numExpected = SignalStartFrequency * SamplesPerFrame / (int)SampleRate;
            // The widest allowed gap between crossings is one period in samples plus one: 48000 /
            // 1000 = 48, so 49.
            int expectedmaxCrossingDistance = (int)Math.Round(((int)SampleRate / (double)SignalStartFrequency))+1;
          
            // guard against detecting a minus slope  
            for (int i = 1; i < samples.Count; i++)
            {
                // Only rising crossings are counted, one per cycle, and the gap counter measures
                // the samples between them.
                if ((samples[i] >= 0) && (samples[i - 1] < 0))
                {
                    zeroCrossingSigStart++;
                    if (zeroCrossingCtr > maxCrossingDist)
                        maxCrossingDist = zeroCrossingCtr;                 
                    zeroCrossingCtr = 0;
                }
                zeroCrossingCtr++;
            }
            
            ZCString = string.Format("Zero Crossings ({0}), Expected ({1}).    Max Gap ({2}), Allowed ({3})", zeroCrossingSigStart, numExpected, maxCrossingDist, expectedmaxCrossingDistance);
            Log("AnalyzeAudio", ZCString, TraceEventType.Information);
            // A frame is accepted only when the crossing count is within 2 of the expected count
            // and no gap is wider than allowed; a missing cycle makes a gap too wide.
            if ((Math.Abs(numExpected - zeroCrossingSigStart) > 2) || (maxCrossingDist > expectedmaxCrossingDistance))
            {                
                return false;
            }

            return true;
  
        }

        private void SetInputGain(double gain)
        {
            if (gain < 0)
                gain = 0;

            if (gain > 1.0)
                gain = 1.0;
        }

        private SampleRateType GetSampleRate()
        {
            return SampleRate;
        }

        private int GetSamplesPerFrame()
        {
            return SamplesPerFrame;
        }

        /// <summary>
        /// Applies a Hann window in place. For k = 0 and 1 the sum gives 0.5 - 0.5 * cos(2πi / (N -
        /// 1)), so the first and last samples become 0 and samples near the middle are kept nearly
        /// unchanged. Dividing by the coefficient sum, 1.0, leaves the scale as it is.
        /// </summary>
        private List<float> applyTimeDomainFilter(List<float> samples)
        {
            int i;
            int k;
            double S1;
            double[] coeff = { .5, .5 }; //Hann 

            double corrVolt = 0;
            List<double> filterList = new List<double>();
            double exponent;
            double K1;


            corrVolt = coeff.Sum();

            for (int j = 0; j < coeff.Count(); j++)
            {
                filterList.Add(coeff[j]);
            }

            if (filterList.Count > 0)
            {
                for (i = 0; i < samples.Count; i++)
                {
                    S1 = 0;
                    K1 = 2.0 * (Math.PI) * i / ((samples.Count) - 1.0);
                    for (k = 0; k < filterList.Count; k++)
                    {
                        exponent = Math.Pow(-1.0, k);
                        S1 = S1 + (exponent * filterList[k] * Math.Cos(k * K1));
                    }
                    samples[i] = (float)((samples[i] / corrVolt) * S1);
                }
            }

            return samples;
        }

        /// <summary>
        /// Packs the real samples into an interleaved real/imaginary array, runs a forward FFT of
        /// that length in place, and returns each bin's magnitude divided by the sample count.
        /// </summary>
        private float[] realFFTmag(List<float> samples)
        {
            float[] testdata = new float[(samples.Count) * 2];
            float[] mag = new float[(samples.Count)];
            // Initial Data
            for (int i = 0; i < samples.Count; i++)
            {
                testdata[i * 2] = (float)samples[i];
                testdata[i * 2 + 1] = (float)0.0;
            }

            Exocortex.DSP.Fourier.FFT(testdata, samples.Count, Exocortex.DSP.FourierDirection.Forward);


            for (int m = 0; m < samples.Count; m++)
            {
                mag[m] = ((float)(Math.Sqrt(testdata[m * 2] * testdata[m * 2] + testdata[m * 2 + 1] * testdata[m * 2 + 1]))) / samples.Count;
            }
            return mag;
        }

    }
}
