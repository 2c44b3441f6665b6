using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using NexTestEquipmentProxy;
using Pritatro.NexTestEquipment.AudioTestSet;
using Pritatro.NexTestEquipment.AudioTestSet.PortAudioInterface;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The audio test set activated as the test executive does it, over PortAudio's host API here
    /// and the sound hardware stand-in (stubs/Audio), with its calibration file.
    /// </summary>
    public class ElvoVioAudioTests : IDisposable
    {
        /// <summary>The test set with its cal file where the test puts it.</summary>
        class TestSetAt : PortAudioAudioTestSet
        {
            public TestSetAt(string calFile) { AudioCalFilePath = calFile; }
        }

        readonly string dir = Path.Combine(Path.GetTempPath(), "audio-" + Guid.NewGuid().ToString("N"));

        public ElvoVioAudioTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root(), "stubs", "Audio"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static string Root([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }

        static Status Activate(PortAudioAudioTestSet set)
        {
            GENDEVPROXY proxy = new GENDEVPROXY { name = "AUDIO", list = new List<PARAMETERSPROXY> { new PARAMETERSPROXY { token = "EQUIPMENT_NAME", value = "AudioTestSet" } } };
            Status pre = set.PreActivationInit(proxy, (n, g, m, t) => { });
            return pre == Status.OnLine ? set.PostActivationInit() : pre;
        }

        [Fact]
        public void ActivationComesUpOnLineAndCalFileIsWrittenAndReadBack()
        {
            string cal = Path.Combine(dir, "audiocal.cfg");
            PortAudioAudioTestSet set = new TestSetAt(cal);
            try
            {
                Assert.Equal(Status.OnLine, Activate(set));
                Assert.True(set.PhysicalEquipmentOnline);

                IAudioSignalAnalyzer analyzer = set;
                analyzer.Initialize(SampleRateType._48khz, 1024, BenchMicrophoneTypes.BenchMic, true);
                IAudioSignalGenerator generator = set;
                generator.Initialize(PhoneMicrophoneTypes.PrimaryMic, StimulusSource.L2SPK1, true);
                generator.UpdateCalFileFrequencyOffsetValues(new List<double> { 1000, 2000 }, new List<double> { 1.5, -2.5 });

                string status;
                AudioCalibration read = AudioCalibration.FromFile(cal, out status);
                Assert.Equal("", status);
                Assert.Equal(2.0, read.XmlVersion);
                Assert.Equal(1.0, read.GetBenchMicSensitivityFactor(BenchMicrophoneTypes.BenchMic));
                double offset;
                Assert.True(read.ProductMicrophoneFrequencyOffsetExists("", PhoneMicrophoneTypes.PrimaryMic.ToString(), 2000, out offset));
                Assert.Equal(-2.5, offset);
                Assert.Equal(-2.5, generator.GetMicCalFactor(PhoneMicrophoneTypes.PrimaryMic, 2000));
            }
            finally
            {
                PortAudioSharp.PortAudio.Pa_Terminate();
            }
        }

        [Fact]
        public void CalFileThatCannotBeCreatedFailsWithItsErrorCode()
        {
            PortAudioAudioTestSet set = new TestSetAt(Path.Combine(dir, "missing", "audiocal.cfg"));
            try
            {
                Assert.Equal(Status.OnLine, Activate(set));
                AudioTestSetException e = Assert.Throws<AudioTestSetException>(() => ((IAudioSignalAnalyzer)set).Initialize(SampleRateType._48khz, 1024, BenchMicrophoneTypes.BenchMic, true));
                Assert.Equal(AudioTestSetErrorCode.AudioCalFileCreationError, e.ErrorCode);
            }
            finally
            {
                PortAudioSharp.PortAudio.Pa_Terminate();
            }
        }
    }
}
