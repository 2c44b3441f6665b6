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
            File.WriteAllBytes(Loop, new byte[0]);
            File.WriteAllText("/tmp/audio-standin-usb.volume", "volume 1.0\n");
            Environment.SetEnvironmentVariable("AUDIO_VOLUME_FILE", "/tmp/audio-standin-usb.volume");
        }

        /// <summary>What the stand-in's USB Sound Blaster plays and hears (stubs/Audio/alsa/asoundrc).</summary>
        const string Loop = "/tmp/audio-standin-usb.raw";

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
            // PortAudio lists the devices when first initialized; another activation in this process
            // may have done so before the stand-in was set.
            while (PortAudioSharp.PortAudio.Pa_Terminate() == PortAudioSharp.PortAudio.PaError.paNoError)
            {
            }
            GENDEVPROXY proxy = new GENDEVPROXY { name = "AUDIO", list = new List<PARAMETERSPROXY> { new PARAMETERSPROXY { token = "EQUIPMENT_NAME", value = "AudioTestSet" } } };
            Status pre = set.PreActivationInit(proxy, (n, g, m, t) => { });
            return pre == Status.OnLine ? set.PostActivationInit() : pre;
        }

        [Fact]
        public void CalFileIsWrittenAndReadBack()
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
        public void AnalyzerMeasuresTheToneTheGeneratorPlaysAtItsVolume()
        {
            PortAudioAudioTestSet set = new TestSetAt(Path.Combine(dir, "audiocal.cfg"));
            try
            {
                Assert.Equal(Status.OnLine, Activate(set));
                IAudioSignalAnalyzer analyzer = set;
                IAudioSignalGenerator generator = set;
                analyzer.Initialize(SampleRateType._48khz, 2048, BenchMicrophoneTypes.BenchMic, true);
                generator.Initialize(PhoneMicrophoneTypes.PrimaryMic, StimulusSource.External, true);

                // 1500 Hz is bin 64 of a 2048-sample frame: whole periods in every frame and buffer.
                const double amplitude = 0.5;
                generator.SetChirpParameters(amplitude, 1500, 1500, 1024);
                const double volume = 0.5;
                generator.SetPlayingVolume(volume);
                generator.StartChirpOutput();
                while (new FileInfo(Loop).Length == 0)
                    System.Threading.Thread.Sleep(1);
                generator.StopChirpOutput();

                analyzer.StartAnalyzer();
                analyzer.TriggerAmplitudeAndDistortion(1500, 1, 2);
                Assert.True(analyzer.WaitForAmplitudeAndDistortionToComplete(10000));
                List<double> level, thd, hohd;
                List<List<double>> raw;
                // The fetch fills its lists and, as it always does, returns false.
                Assert.False(analyzer.FetchAmplitudeAndDistortion(out level, out thd, out hohd, out raw, new List<int> { 1500 }));
                analyzer.StopAnalyzer();

                // Hann window, single-sided magnitude: A / (2 * sqrt 2) at unit bench factors, re 20 uPa.
                double expected = 20 * Math.Log10(amplitude * volume / (2 * Math.Sqrt(2)) / 0.00002);
                Assert.InRange(level[0], expected - 0.5, expected + 0.5);
                Assert.InRange(thd[0], 0.0, 1.0);
            }
            finally
            {
                PortAudioSharp.PortAudio.Pa_Terminate();
            }
        }

        [Fact]
        public void JotMicOfANewCalFileMeasuresWithThePathCorrectionWrittenForIt()
        {
            string cal = Path.Combine(dir, "audiocal.cfg");
            PortAudioAudioTestSet set = new TestSetAt(cal);
            try
            {
                Assert.Equal(Status.OnLine, Activate(set));
                IAudioSignalAnalyzer analyzer = set;
                analyzer.Initialize(SampleRateType._48khz, 1024, BenchMicrophoneTypes.JOTBenchMic, true);

                // The new JOT file has no path correction; 10.0 is written for it, at unit sensitivity.
                string status;
                Assert.Equal(10.0, AudioCalibration.FromFile(cal, out status).GetBenchPathCorrectionFactor(BenchMicrophoneTypes.JOTBenchMic));
                Assert.Equal(20 * Math.Log10(0.001 * 10.0 / 0.00002), analyzer.Calculate_dBSPL(0.001), 6);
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

namespace Tests
{
    using CfcNexTest.DataAccess;
    using CfcNexTest.Tests;
    using PnPDeviceManagement;
    using testcommandsharp;

    /// <summary>
    /// ElvoVio steps created by name and run as the test executive runs them, against the phone
    /// stand-in (stubs/Phone) on a free 127.0.0.1 port.
    /// </summary>
    [Collection("PnP")]
    public class ElvoVioStepTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "elvovio-" + Guid.NewGuid().ToString("N"));
        readonly Phone.TestCommandServer phone;

        public ElvoVioStepTests()
        {
            NexTest.Host.Link();
            Directory.CreateDirectory(dir);
            string state = Path.Combine(dir, "phone-state.txt");
            File.WriteAllLines(state, new[] { "serial=TST0001", "power=on", "reading:0C2E:01=01", "reading:0035:00=0100",
                "reading:010C:02=9E107D9D372BB6826BD81D3542A419D6", "prop:gsm.serial=TRK0000001", "nv:550=" + Imei });
            phone = new Phone.TestCommandServer(state, 0);
            phone.Start();
            diag = new Phone.DiagServer(state, 0);
            diag.Start();
            string devices = Path.Combine(dir, "pnpdevices.conf");
            File.WriteAllText(devices, $"1 NETWORK 127.0.0.1:{phone.Port}\n1 ADB TST0001\n1 DIAGNOSTIC COM9\n");
            Environment.SetEnvironmentVariable("PNP_DEVICES", devices);
            Environment.SetEnvironmentVariable("PHONE_STATE", state);
            Environment.SetEnvironmentVariable("QMSL_COM9", "127.0.0.1:" + diag.Port);
            testcommandclass.MyManager = new PnPDeviceManager();
            testcommandclass.InitializePNPManager(1, null);
            SetProductAttributes.AdbExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe");
        }

        const string Imei = "083A854200151111010000";
        readonly Phone.DiagServer diag;

        public void Dispose()
        {
            phone.Stop();
            diag.Stop();
            Directory.Delete(dir, true);
        }

        static int Run(string step, string orderTag, string orderValue, string unitField = null, string unitValue = null, Action<BaseTest> set = null)
        {
            BaseTest test = BaseTest.CreateInstance(step);
            test.CurrentPhoneIdentifiers = new PhoneIdentifiers { UsbSerialNumber = "TST0001" };
            set?.Invoke(test);
            NexTestCfcDataToolkit unit = new NexTestCfcDataToolkit();
            unit.OrderInfo.KeyValueList.Add(orderTag, orderValue);
            if (unitField != null)
            {
                unit.UnitDataSet = new CfcDataSet("Unit_Data_Set", new[] { unitField });
                Dictionary<string, string> row = unit.UnitDataSet.NewRow();
                row[unitField] = unitValue;
                unit.UnitDataSet.AddRow(row);
            }
            test.CurrentPhoneUnitData = unit;
            ParametricDataStruct data = new ParametricDataStruct();
            return test.Execute(step, 1, new testcommandclass(), ref data);
        }

        [Fact]
        public void ReadyToShipFuseMustAgreeWithTheOrder()
        {
            Assert.Equal(0, Run("ElvoVio.Tests.VerifyReadyToShipEfuseStatus", "PROGRAM_EFUSE", "YES"));
            Assert.Equal((int)CfcNexTestErrorCodes.LTEBpEfuseProgram2UnexpectedResponseError, Run("ElvoVio.Tests.VerifyReadyToShipEfuseStatus", "PROGRAM_EFUSE", "NO"));
        }

        [Fact]
        public void SubsidyLockAndPersonalizationAreReadFromThePhone()
        {
            Assert.Equal(0, Run("ElvoVio.Tests.VerifyPhysicalSubsidyLockStatusP2K", "ORDER_NUMBER", "ORD0001"));
            Assert.Equal(0, Run("ElvoVio.Tests.ValidatePersonalizationMD5BasedOnPipelineValue", "ORDER_NUMBER", "ORD0001", "AFX_MD5", "9e107d9d372bb6826bd81d3542a419d6"));
            Assert.Equal((int)CfcNexTestErrorCodes.Personalization_Sums_Mismatch, Run("ElvoVio.Tests.ValidatePersonalizationMD5BasedOnPipelineValue", "ORDER_NUMBER", "ORD0001", "AFX_MD5", "00000000000000000000000000000000"));
        }

        [Fact]
        public void AdbAndQmslStepsReadThePhone()
        {
            Assert.Equal(0, Run("ElvoVio.Tests.ReadTrackIDADB", "ORDER_NUMBER", "ORD0001"));
            Assert.Equal((int)CfcNexTestErrorCodes.TrackIDReadInvalidLength, Run("ElvoVio.Tests.ReadTrackIDADB", "ORDER_NUMBER", "ORD0001", set: t => ((ElvoVio.Tests.ReadTrackIDADB)t).TrackIDLength = 8));

            // NV read of item 550: the reply carries the item's 128 data bytes and status 0.
            string request = "262602" + new string('0', 256) + "0000";
            string reply = "262602" + Imei.PadRight(256, '0') + "0000";
            Assert.Equal(0, Run("ElvoVio.Tests.QMSLSendGeneralCommand", "ORDER_NUMBER", "ORD0001", set: t => Diag(t, request, reply)));
            Assert.Equal((int)CfcNexTestErrorCodes.General_Failure, Run("ElvoVio.Tests.QMSLSendGeneralCommand", "ORDER_NUMBER", "ORD0001", set: t => Diag(t, request, reply.Replace(Imei, "083A854200152222020000"))));
        }

        [Fact]
        public void ObdmKeyIsProgrammedThenVerifiedFromThePhone()
        {
            // FTM commands go to the NETWORK interface (the parameter's default), here the diag port.
            SetProductAttributes.FtmInterfaceType = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
            File.WriteAllText(Environment.GetEnvironmentVariable("PNP_DEVICES"), $"1 NETWORK 127.0.0.1:{diag.Port}\n");
            testcommandclass.MyManager = new PnPDeviceManager();
            testcommandclass.InitializePNPManager(1, null);
            Assert.Equal(0, Run("ElvoVio.Tests.ProgramOBDMKey8953FTM", "ORDER_NUMBER", "ORD0001"));
            Assert.Equal(0, Run("ElvoVio.Tests.VerifyOBDMKeyFTM", "ORDER_NUMBER", "ORD0001"));

            // A stored key cut short: its length word no longer counts the bytes after it.
            string state = Path.Combine(dir, "phone-state.txt");
            File.WriteAllLines(state, System.Linq.Enumerable.Select(File.ReadAllLines(state), l => l.StartsWith("obdm:key=") ? l.Substring(0, l.Length - 2) : l));
            Assert.Equal((int)CfcNexTestErrorCodes.ReadNVFailure, Run("ElvoVio.Tests.VerifyOBDMKeyFTM", "ORDER_NUMBER", "ORD0001"));
        }

        static void Diag(BaseTest test, string request, string reply)
        {
            ElvoVio.Tests.QMSLSendGeneralCommand step = (ElvoVio.Tests.QMSLSendGeneralCommand)test;
            step.RequestCommand = request;
            step.ResponseExpected = reply;
            step.SizeOfResponseBuffer = 256;
            step.LenOfStatusCode = 4;
        }
    }
}
