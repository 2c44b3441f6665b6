/*
 * Drives the signal-generator side of the test set. It selects the output device, loads and checks
 * the calibration file, builds a linear frequency sweep and plays it in a loop, sets the output
 * volume, and maintains microphone calibration and correlation data. StartChirpOutput builds the
 * buffer, opens a blocking output stream and starts LoopBuffer on its own thread; StopChirpOutput
 * clears ChirpActiveEvent, joins that thread and closes the stream, so the two must be called in
 * that order. The calibration methods share AudioCalibrator, ProductName and MicInUse with the
 * analyzer part, and the correlation methods share one cached CorrelationFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Pritatro.DraleBex.Instruments.AudioTestSet;
using Pritatro.NexTestEquipment.AudioTestSet;
using System.Diagnostics;
using System.Windows.Forms;
using PortAudioSharp;
using System.Management;
using testapplication;
using System.Reflection;

using Pritatro.DraleBex.ModelInfo;

namespace Pritatro.NexTestEquipment.AudioTestSet.PortAudioInterface
{
    public partial class PortAudioAudioTestSet : AudioTestSetImplementationBase, IAudioTestSet, IAudioSignalGenerator
    {
        /// <summary>
        /// Initializes the Audio Test Set
        /// </summary>
        /// <param name="PhoneMicToUse">The phone microphone to be used.</param>
        /// <param name="Source">The stimulus source.</param>
        void IAudioSignalGenerator.Initialize(PhoneMicrophoneTypes PhoneMicToUse, StimulusSource Source)
        {
            // The two-argument form always turns on the calibration-file version check.
            AudioSignalGenerator.Initialize(PhoneMicToUse, Source, true);
        }

        /// <summary>
        /// Records the phone mic and the source, and assigns the output device unless in virtual
        /// mode. It then reads the product name, loads the cal file and makes sure the product has
        /// an entry. With CheckCalFileVersion set, any XmlVersion other than 2.0 throws.
        /// </summary>
        void IAudioSignalGenerator.Initialize(PhoneMicrophoneTypes PhoneMicToUse, StimulusSource Source, bool CheckCalFileVersion)
        {
            MicInUse =  PhoneMicToUse;            
            string calfilestatus=null;
            string mName = null;
            AudioSource = Source;
            if (!VirtualMode)
                AssignOutputDevice(AudioSource);
            StringBuilder sb = new StringBuilder(1024);

            ProductName = ModelInfoApi.GetModelInfo("AUDIO_FAMILY", out mName);
            ProductType product = new ProductType();
            product.Name = ProductName;
            ProductMicrophoneType prodMic = new ProductMicrophoneType();
            LoadCalFile();

            // A missing product is added and the file is reread from AudioCalFilePath, after which
            // the product must be found. A read error or a product that is still missing shows a
            // message box and throws AudioCalFileCreationError.
            if (!AudioCalibrator.ProductExists(ProductName, out product))
            {
                // create a new one
                AudioCalibrator.CreatNewProductInFile(ProductName);
               
                // Attempt to open the file again
                AudioCalibrator = AudioCalibration.FromFile(AudioCalFilePath, out calfilestatus);
                if (!string.IsNullOrEmpty(calfilestatus))
                {
                    MessageBox.Show("Error reading cal file after creating new product " + calfilestatus);
                    throw new AudioTestSetException(AudioTestSetErrorCode.AudioCalFileCreationError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }
                if (!AudioCalibrator.ProductExists(ProductName, out product))
                {
                    MessageBox.Show("still can't find product product " + calfilestatus);
                    throw new AudioTestSetException(AudioTestSetErrorCode.AudioCalFileCreationError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }
            }


            if (CheckCalFileVersion && AudioCalibrator.XmlVersion != 2.0)
                throw new AudioTestSetException(AudioTestSetErrorCode.CalFileVersionNotCorrect, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                 
        }

        /// <summary>
        /// Switches only the output device and leaves the calibration state untouched.
        /// </summary>
        void IAudioSignalGenerator.Initialize(StimulusSource Source)
        {
            if (!VirtualMode)
                AssignOutputDevice(Source);
        }

        /// <summary>
        /// The given name is used only when no ProductName is set yet; the cal file is then loaded
        /// if it is not already in memory.
        /// </summary>
        void IAudioSignalGenerator.LoadCalFile(string productname)
        {
            if (string.IsNullOrEmpty(ProductName))
                ProductName = productname;
            LoadCalFile();
        }

        /// <summary>
        /// Sets the volume for the port audio ouput device.
        /// </summary>
        /// <param name="volume">Volume to set the test set to.</param>
        void IAudioSignalGenerator.SetPlayingVolume(double volume)
        {
            // The level is clamped to 0..1 first, so 1.3 becomes 1 and -0.2 becomes 0.
            if (volume < 0)
                volume = 0;

            if (volume > 1.0)
                volume = 1;

            // Full scale for both channels. On XP the mixer is set to this level, and the wave
            // output level then carries the requested volume.
            VOLUME v;
            v.left=65535;
            v.right=65535;

            // On XP the level goes through WinMM. Off Windows, with AUDIO_VOLUME_FILE set, a line
            // such as volume 0.5 is written with invariant formatting, where 1 becomes 1.0. Every
            // other case, including off Windows without the variable, goes through the NAudio
            // endpoint search.
            if (OperatingSystem == OS.WindowsXP)
            {
                MixerInfo mixerInfo = GetMixerControls();
                SetVolume(mixerInfo, v);
                // The level is scaled to 16 bits and copied into both halves. For 0.5, 65535 * 0.5
                // = 32767.5 is truncated to 32767 = 0x7FFF, so the packed value is 0x7FFF7FFF.
                uint usVolume = (uint)(65535 * volume) & 0xffff;
                uint volumeAllChannels = usVolume | (usVolume << 16);
                int result = WaveOutSetVolume(IntPtr.Zero, volumeAllChannels);
            }
            else if (OperatingSystem == OS.NotWindows && Environment.GetEnvironmentVariable("AUDIO_VOLUME_FILE") != null)
            {
                // Off Windows the output device's volume control is the level file the setting AUDIO_VOLUME_FILE names.
                System.IO.File.WriteAllText(Environment.GetEnvironmentVariable("AUDIO_VOLUME_FILE"), "volume " + volume.ToString("0.0####", System.Globalization.CultureInfo.InvariantCulture) + "\n");
            }
            else
            {
                Log("SetPlayingVolume", "Finding device that controls volume.", TraceEventType.Information);                              
                // Only active render endpoints are enumerated.
                NAudio.CoreAudioApi.MMDeviceCollection AudioDevices = new NAudio.CoreAudioApi.MMDeviceEnumerator().EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
                Log("SetPlayingVolume", "Found " + AudioDevices.Count.ToString() + " devices.", TraceEventType.Information);               
                Log("SetPlayingVolume", "Looking for the device that contains '" + SelectedOutputDevice.FriendlyName.Trim() + "' in the name.", TraceEventType.Information);
                for (int i = 0; i < AudioDevices.Count; i++)
                {
                    NAudio.CoreAudioApi.MMDevice tmp = AudioDevices[i];                    
                    Log("SetPlayingVolume", "Checking device " + tmp.FriendlyName, TraceEventType.Information);

                    // The first endpoint whose name contains the selected output's FriendlyName,
                    // and does not contain Digital, gets the scalar level. If none matches,
                    // nothing changes apart from the log.
                    if (tmp.FriendlyName.Contains(SelectedOutputDevice.FriendlyName.Trim()) && tmp.FriendlyName.Contains("Digital") == false)
                    {   
                        Log("SetPlayingVolume", "Setting volume for " + tmp.FriendlyName + "to " + volume.ToString(), TraceEventType.Information);                      
                        tmp.AudioEndpointVolume.MasterVolumeLevelScalar = (float)volume;
                        break;
                    }
                }
            }

            Log("SetPlayingVolume", "Playing volume set", TraceEventType.Information);
        }

        /// <summary>
        /// Stores the sweep parameters for the next StartChirpOutput. An amplitude above 100 is
        /// taken as a 16-bit count and scaled to full scale, so 16383 becomes 16383 / 32767 ≈ 0.5;
        /// values up to 100 are kept as given.
        /// </summary>
        void IAudioSignalGenerator.SetChirpParameters(double amplitude, int freqstart, int freqstop, double duration)
        {
            chirpStartFreq = freqstart;
            chirpStopFreq = freqstop;
            chirpAmp = amplitude;
            if (chirpAmp > 100.0)
                chirpAmp = chirpAmp / 32767.0;

            chirpDuration = duration / 1000.0;  // convert mSec. to Sec.

            Log("Chirp", "Chirp parameters set", TraceEventType.Information);
        }

        /// <summary>
        /// Builds one sweep cycle and plays it in a loop. The sample count is the duration times
        /// the rate, for example 0.02 s * 48000 = 960, so the duration must give at least one
        /// sample. The frequency moves linearly from start to stop, and the phase is accumulated
        /// sample by sample so the waveform stays continuous as the frequency changes.
        /// </summary>
        void IAudioSignalGenerator.StartChirpOutput()
        {
            int j;
            int samplesPerCycle = (int)(chirpDuration * (int)SampleRate);
            int samples = samplesPerCycle;
            chirpBuffer = new List<float>();

            float[] phase = new float[samples];            
            int freq = chirpStartFreq;
            int deltaFreq = Math.Abs(chirpStartFreq - chirpStopFreq);

            int exponent;
            double phase_next;            
            phase[samples - 1] = 0.0f;
            phase[0] = 0.0f;
            // The first sample already advances the phase by one step at the start frequency,
            // instead of starting at zero.
            phase_next = (2.0 * Math.PI * chirpStartFreq / (int)SampleRate) + 0.00;

            // Subtracting one cycle whenever the phase passes 2π keeps it in range. One
            // subtraction is enough because a single step stays below 2π for any frequency under
            // the sample rate.
            if (phase_next > (2.0 * Math.PI)) { phase_next = phase_next - (2.0 * Math.PI); }
            phase[0] = (float)phase_next;

            chirpBuffer.Add((float)(chirpAmp * Math.Sin(phase[0])));

            for (int i = 1; i < samples; i++)
            {
                // For 0 ≤ i < samplesPerCycle this rounds back to i itself, so exponent is simply
                // the sample index.
                exponent = (int)Math.Floor((((i / ((double)samplesPerCycle)) % 1.0) * samplesPerCycle) + 0.5);

                if (chirpStartFreq < chirpStopFreq)
                {                    
                    // The arithmetic is integer: with start 100, stop 3900 and 960 samples, sample
                    // 480 gives 480 * 3800 / 960 + 100 = 2000 Hz.
                    freq = exponent * deltaFreq / samplesPerCycle + chirpStartFreq;                                
                }
                else
                {
                    // A falling sweep takes the same step downwards from the start frequency.
                    freq = chirpStartFreq - exponent * deltaFreq / samplesPerCycle;
                }

                phase_next = (2.0 * Math.PI * freq / (int)SampleRate) + phase[i - 1];                

                if (phase_next > (2.0 * Math.PI)) { phase_next = phase_next - (2.0 * Math.PI); }

                phase[i] = (float)phase_next;
                chirpBuffer.Add((float)(chirpAmp * Math.Sin(phase[i])));
            }

            // On a stereo device a zero is inserted beside every sample, interleaving a silent
            // channel. For [a,b,c] and the left channel, inserting at 3, 2, 1 gives [a,0,b,0,c,0].
            // For the right channel, inserting at 2, 1, 0 gives [0,a,0,b,0,c].
            if (SelectedOutputDevice.IsStereo)
            {
                if (ChannelToUse == AudioChannel.Left)
                {
                    for (j = samples; j > 0; j--)
                    {                        
                        chirpBuffer.Insert(j, 0.0f);
                    }
                }
                else
                {
                    for (j = (samples - 1); j >= 0; j--)
                    {                        
                        chirpBuffer.Insert(j, 0.0f);
                    }
                }
            }

            // The stream and thread are created only when no chirp is active, so a repeated start
            // does not open a second stream.
            if (!ChirpActiveEvent.WaitOne(0))
            {
                // The whole buffer length is given as the frames-per-buffer hint, so each
                // Pa_WriteStream in LoopBuffer writes one complete cycle.
                OutputStream = PortAudioOpenOutputStream((UInt32)chirpBuffer.Count);
                if (PortAudio.Pa_StartStream(OutputStream) != PortAudio.PaError.paNoError)
                {
                    throw new AudioTestSetException(AudioTestSetErrorCode.StreamStopError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }

                // The event is set before the thread starts because LoopBuffer exits as soon as it
                // finds the event clear.
                ChirpActiveEvent.Set();
                chirpThread = new Thread(() => LoopBuffer(chirpBuffer));
                chirpThread.Priority = ThreadPriority.AboveNormal;
                chirpThread.Start();
            }

            Log("Chirp", "Chirp output started", TraceEventType.Information);
        }

        /// <summary>
        /// Must follow StartChirpOutput, because it joins chirpThread and stops OutputStream.
        /// Resetting the event makes LoopBuffer leave after its current write, and the join waits
        /// for that before Pa_StopStream and Pa_CloseStream, so no write is still running against a
        /// stopped stream.
        /// </summary>
        void IAudioSignalGenerator.StopChirpOutput()
        {
            ChirpActiveEvent.Reset();
            chirpThread.Join();

            if (PortAudio.Pa_StopStream(OutputStream) != PortAudio.PaError.paNoError)
            {
                throw new AudioTestSetException(AudioTestSetErrorCode.StreamStopError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }

            if (PortAudio.Pa_CloseStream(OutputStream) != PortAudio.PaError.paNoError)
            {
                throw new AudioTestSetException(AudioTestSetErrorCode.StreamStopError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }
            Log("Chirp", "Chirp output stopped", TraceEventType.Information);
        }

        #region DSP2010 Block
         /// <summary>
         /// Looks up the stored offset for the mic at this frequency. NormalizeFrequencyResponse
         /// treats a NaN result as meaning no offset is stored.
         /// </summary>
         double IAudioSignalGenerator.GetMicCalFactor(PhoneMicrophoneTypes Microphone, double Frequency)
         {
            double mvvalue = double.NaN;
            AudioCalibrator.ProductMicrophoneFrequencyOffsetExists(ProductName, Microphone.ToString(), Frequency, out mvvalue);            
            return mvvalue;
         }

        /// <summary>
        /// Reads the volume setting for the product and the given mic from the cal data, and also
        /// keeps it in MicVolume.
        /// </summary>
        double IAudioSignalGenerator.GetMicVolumeFromCalFile(PhoneMicrophoneTypes PhoneMicToUse)
         {
            MicVolume = AudioCalibrator.GetSpeakerVolumeSetting(ProductName, PhoneMicToUse);
            return MicVolume;
         }
        DateTime IAudioSignalGenerator.GetPhoneMicCalDate(PhoneMicrophoneTypes PhoneMicToUse)
         {
             return AudioCalibrator.GetPhoneMicCalDate(ProductName, PhoneMicToUse);
         }

        /// <summary>
        /// Writes the offsets for the mic recorded by Initialize, then saves the open cal file. It
        /// throws when no cal data has been loaded.
        /// </summary>
        void IAudioSignalGenerator.UpdateCalFileFrequencyOffsetValues(List<double> FrequencyList, List<double> OffsetList)
        {
            if (AudioCalibrator != null)
            {
                AudioCalibrator.UpdateMicCalValues(ProductName, MicInUse, FrequencyList, OffsetList);
                AudioCalibrator.SaveOpenCalFile(false); 
            }
            else
                throw new AudioTestSetException(AudioTestSetErrorCode.UnableToUpdateAudioCalFile, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
        }

        /// <summary>
        /// The same update and save, for an explicitly given mic.
        /// </summary>
        void IAudioSignalGenerator.UpdateCalFileFrequencyOffsetValues(PhoneMicrophoneTypes PhoneMicToUse, List<double> FrequencyList, List<double> OffsetList)
        {
            if (AudioCalibrator != null)
            {
                AudioCalibrator.UpdateMicCalValues(ProductName, PhoneMicToUse, FrequencyList, OffsetList);
                AudioCalibrator.SaveOpenCalFile(false); 
            }
            else
                throw new AudioTestSetException(AudioTestSetErrorCode.UnableToUpdateAudioCalFile, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
        }

        /// <summary>
        /// Changes the in-memory cal data only; no save follows here.
        /// </summary>
        void IAudioSignalGenerator.UpdateMicVolume(double VolumeSetting, PhoneMicrophoneTypes PhoneMicToUse)
        {
            AudioCalibrator.SetMicVolume(ProductName, PhoneMicToUse, VolumeSetting);
        }

        /// <summary>
        /// One step of a volume search, called repeatedly with the caller's micVolume. While the
        /// power is below target and has never been above it, the volume rises by 0.05. After the
        /// power first goes above target, each call lowers the volume by 0.01 (0.001 at or below
        /// 0.01) until it falls below. The search then finishes, stepping back up once if the new
        /// shortfall is larger than the last overshoot. A result at or beyond 0 or 1 ends the
        /// search with micVolume set to -1.
        /// </summary>
        void IAudioSignalGenerator.NormalizeVolume(double MeasuredTotalPower, double CorrelationTotalPower, ref double micVolume, out bool VolumeCalComplete)
        {
            double powerDifference = 0.0;
            VolumeCalComplete = false;

            powerDifference = MeasuredTotalPower - CorrelationTotalPower;

            // TotalPowerWentAboveTarget persists across calls and is cleared only when a search
            // completes below the target.
            if (powerDifference > 0)
                TotalPowerWentAboveTarget = true;

            if ((powerDifference < 0) && (TotalPowerWentAboveTarget == false))
            {
                micVolume = micVolume + .05;  // make course adjustments until we get close. 
            }
            else
            {
                if (powerDifference < 0)
                {
                    // For example, differences of -3, +1 and -2 move the volume 0.30 to 0.35
                    // (coarse step), then 0.35 to 0.34 with LastPowerDifference set to 1. On the
                    // third call 1 < 2, so the volume goes back to 0.35 and the search completes.
                    if (LastPowerDifference < Math.Abs(powerDifference))
                    {  // don't allow a slight overshoot - reset the last value to the proper value
                        if (micVolume < .01)
                        {
                            micVolume = micVolume + .001;  // increment to a lower number at the end to avoid large increments.
                        }
                        else
                            micVolume = micVolume + .01;
                    }
                    VolumeCalComplete = true;
                    TotalPowerWentAboveTarget = false;
                }
                else
                {
                    if (micVolume <= .01)
                        micVolume = micVolume - .001;
                    else
                        micVolume = micVolume - .01;
                }
                LastPowerDifference = powerDifference;
            }

            if ((micVolume >= 1) || (micVolume <= 0))
            {
                VolumeCalComplete = true;
                micVolume = -1;
            }
        }

        /// <summary>
        /// Makes the phone-mic response match the correlation curve and stores the correction. The
        /// stored cal offset is first removed from each measured level. The difference to the
        /// correlation value, rounded to 0.01 dB, becomes the new offset, and the measured level is
        /// replaced by the offset-free level plus the new offset. For example, amplitude -30,
        /// stored offset 2 and correlation -27.5 give -32, a new offset of 4.5 and a final
        /// amplitude of -27.5.
        /// </summary>
        void IAudioSignalGenerator.NormalizeFrequencyResponse(CorrelationInformation CorrInfo, PhoneMicrophoneTypes PhoneMic, List<double> FrequencyList, ref List<double> AmplitudeList)
        {
            int i = 0;
            string errorMessage = string.Empty;
            double correlationVal = double.NaN;
            List<double> MicCalOffset = new List<double>();
            List<double> micNormalization = new List<double>();
            List<double> updatedNormalization = new List<double>();


            TestType CorrelationTestType = null;

            // The correlation file is opened once and then cached for the other correlation calls;
            // errorMessage is filled only when the file is opened here.
            if (CorrelationFile == null)
                CorrelationFile = CorrelationData.OpenCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, out errorMessage);

            if (!string.IsNullOrEmpty(errorMessage))
                throw new AudioTestSetException(AudioTestSetErrorCode.ErrorOpeningCorrelationFile, errorMessage, TraceEventType.Error);

            // The frequency is truncated to an integer for the cal lookup, so 1000.7 Hz is looked
            // up as 1000.
            for (i = 0; i < FrequencyList.Count; i++)
            {
                // get the value for the mic from the cal file
                MicCalOffset.Add(AudioSignalGenerator.GetMicCalFactor(PhoneMic, (int)FrequencyList[i]));                

                if (double.IsNaN(MicCalOffset[i]))                
                {
                    //there is nothing to store, the cal file value is 0.0 and the spec is acutally what is in the phone.                     
                    micNormalization.Add(AmplitudeList[i]);                                                                               
                }
                else
                {
                    //we want to normalize the mic (so we get can just use the spec) so subtract from the phone mic reading the value from the cal file.             
                    micNormalization.Add(AmplitudeList[i] - MicCalOffset[i]);                    
                }                                                  
            }

            // The test entry is fetched once and reused for every frequency lookup below.
            CorrelationFile.RetrieveInformation(CorrInfo.CorrelationTestName, out CorrelationTestType);

            for (i = 0; i < FrequencyList.Count; i++)
            {
                // Get dB value from correlation file
                CorrelationFile.GetFrequencyOffsetValue(CorrelationTestType, FrequencyList[i], out correlationVal);

                // normalize back to the correlation value

                updatedNormalization.Add(Math.Round(correlationVal - micNormalization[i], 2));

                AmplitudeList[i] = micNormalization[i] + updatedNormalization[i];
            }

            //now that we have the final frequency response normalized we then save the diff values to the cal file
            AudioSignalGenerator.UpdateCalFileFrequencyOffsetValues(PhoneMic, FrequencyList, updatedNormalization);
       }

        /// <summary>
        /// Adds this unit's total amplitude, labelled Total Power, and its normalized response
        /// under the test name and station number, then saves the correlation file. It throws when
        /// the file could not be opened.
        /// </summary>
        void IAudioSignalGenerator.GenerateCorrelation(CorrelationInformation CorrInfo, double TotalAmplitude, List<double> FrequencyList, List<double> AmplitudeNormalized)
        {
            string errorMessage = string.Empty;
            string stationNumber = Testapplication.StationNumber;

            if (CorrelationFile == null)
                CorrelationFile = CorrelationData.OpenCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, out errorMessage);

            if (CorrelationFile == null)
            {
                throw new AudioTestSetException(AudioTestSetErrorCode.CorrelationFileDoesNotExist, errorMessage, TraceEventType.Error);
            }

            CorrelationFile.UnitID = CorrInfo.UnitID;
            CorrelationFile.AddInformation(stationNumber, CorrInfo.CorrelationTestName, TotalAmplitude, "Total Power", FrequencyList, AmplitudeNormalized);

            CorrelationFile.SaveCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, false);
        }

        /// <summary>
        /// Returns the stored total amplitude of the test. It returns -999.0 when normalization is
        /// set to skip the correlation file or the test is absent, and in that case drops the
        /// cached file so the next call reopens it.
        /// </summary>
        double IAudioSignalGenerator.GetTotalAmplitudeFromCorrelationFile(CorrelationInformation CorrInfo)
        {
            string errorMessage = string.Empty;
            TestType CorrelationTestType = null;

            if (CorrelationFile == null)
                CorrelationFile = CorrelationData.OpenCorrelationFile(CorrInfo.FilePath, CorrInfo.UnitID, out errorMessage);
            
            if (!string.IsNullOrEmpty(errorMessage))
                throw new AudioTestSetException(AudioTestSetErrorCode.ErrorOpeningCorrelationFile, errorMessage, TraceEventType.Error);

              if (NormalizeWithoutCorrelationFile || (!CorrelationFile.TestExists(CorrInfo.CorrelationTestName, out CorrelationTestType)))
               {
                  CorrelationFile = null;
                  return -999.0;
                } 

            CorrelationFile.RetrieveInformation(CorrInfo.CorrelationTestName, out CorrelationTestType);
            
            return CorrelationTestType.Value;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs on chirpThread and rewrites the whole buffer through the blocking stream for as
        /// long as ChirpActiveEvent stays set. On a stereo device the list is interleaved, so the
        /// frame count is half its length: 1920 floats give 960 frames.
        /// </summary>
        private void LoopBuffer(List<float> Buffer)
        {
            UInt32 loopedTime = (UInt32)Buffer.Count;            
            if (SelectedOutputDevice.IsStereo)
            {
                loopedTime = loopedTime / 2;
            }

            while (ChirpActiveEvent.WaitOne(0))
            {
                // Pa_WriteStream blocks until the device has room for the data, which paces the
                // loop at the playback rate.
                PAerr = PortAudio.Pa_WriteStream(OutputStream, Buffer.ToArray(), loopedTime);

                if (PAerr != PortAudio.PaError.paNoError)
                {
                    new AudioTestSetException(AudioTestSetErrorCode.WriteStreamError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// The same update and save as UpdateCalFileFrequencyOffsetValues, for MicInUse.
        /// </summary>
        private void UpdateCalFileMicValues(List<double> FrequencyList, List<double> OffsetList)
        {
              if (AudioCalibrator != null)
            {
                AudioCalibrator.UpdateMicCalValues(ProductName, MicInUse, FrequencyList, OffsetList);
                AudioCalibrator.SaveOpenCalFile(false); 
            }
              else
                  throw new AudioTestSetException(AudioTestSetErrorCode.UnableToUpdateAudioCalFile, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
         }


        /// <summary>
        /// If the calibration file is not already loaded, it is loaded into memory.
        /// </summary>
        private void LoadCalFile()
        {
            // calStatus stays null when the cal data is already loaded, so the recovery branch
            // runs only after a fresh read that reported a problem. That branch writes a blank
            // file at the same path and reads it again; a second failure shows a message box and
            // throws.
            string calStatus = null;

            if (AudioCalibrator == null)
                AudioCalibrator = AudioCalibration.FromFile(AudioCalFilePath, out calStatus);
             

            if (!string.IsNullOrEmpty(calStatus))
            {
                AudioCalibrator.CreateBlankFile(AudioCalFilePath);
                AudioCalibrator = AudioCalibration.FromFile(AudioCalFilePath, out calStatus);
                if (!string.IsNullOrEmpty(calStatus))
                {
                    MessageBox.Show("Error reading cal file " + calStatus);
                    throw new AudioTestSetException(AudioTestSetErrorCode.AudioCalFileCreationError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
                }
            }
   
        }
        #endregion
    }
}
