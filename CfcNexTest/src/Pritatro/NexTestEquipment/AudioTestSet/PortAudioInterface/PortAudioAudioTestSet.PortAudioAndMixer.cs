/*
 * Discovers the audio hardware, maps stimulus sources and bench microphones onto it, opens
 * PortAudio streams and reaches the WinMM mixer for volume. PreActivationInit applies the proxy
 * parameters, detects the operating system and calls PortAudioInit, which fills the input and
 * output device lists from one host API. AssignInputDevice and AssignOutputDevice then pick a
 * listed device and a channel, which the stream openers and the chirp code read.
 * InputStreamCallback runs on PortAudio's thread, copies one channel of each captured buffer into
 * the shared ring buffer under RingbufferLock, and signals NewDataAvailableEvent for the analysis
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pritatro.DraleBex.Instruments.AudioTestSet;
using Pritatro.NexTestEquipment.AudioTestSet;
using System.Diagnostics;
using System.Windows.Forms;
using PortAudioSharp;
using NAudio.CoreAudioApi;
using System.Management;
using System.Runtime.InteropServices;
using System.Reflection;
using testapplication;

namespace Pritatro.NexTestEquipment.AudioTestSet.PortAudioInterface
{
    public partial class PortAudioAudioTestSet : AudioTestSetImplementationBase, IAudioTestSet, IAudioSignalGenerator
    {
        #region IMixer Structures
        /// <summary>
        /// One PortAudio device kept by PortAudioInit. FriendlyName is set only for the device
        /// names PortAudioInit recognizes, and only devices that received one are put in a list.
        /// </summary>
        private class AudioDevice
        {
            public string PaName;
            public string FriendlyName;
            public string VolumeName;
            /// <summary>
            /// The PortAudio device index, passed to Pa_GetDeviceInfo and used as the stream device
            /// when a stream is opened.
            /// </summary>
            public int DeviceIndex;
            /// <summary>
            /// Decides whether streams are opened with two interleaved channels, which the callback
            /// and the chirp buffer must then account for, or with one.
            /// </summary>
            public bool IsStereo;
        }

        /// <summary>
        /// Per-channel levels that SetVolume marshals as two consecutive Int32 values, left first,
        /// matching the two channels it declares.
        /// </summary>
        private struct VOLUME
        {
            public int left;
            public int right;
        }

        /// <summary>
        /// Result of GetMixerControls: the mixer control IDs for volume and mute, plus the volume
        /// control's signed bounds; SetVolume reads only volumeCtl.
        /// </summary>
        private struct MixerInfo
        {
            public UInt32 volumeCtl;
            public UInt32 muteCtl;
            public int minVolume;
            public int maxVolume;
        }

        /// <summary>
        /// WinMM control type codes. Each is a class pattern combined with a units pattern from
        /// MIXERCONTROL_CT, plus a small index; VOLUME is FADER + 1 = 0x50030001, that is
        /// CLASS_FADER | UNITS_UNSIGNED with index 1. GetMixerControls compares against MUTE and
        /// VOLUME by exact equality.
        /// </summary>
        [Flags] private enum MIXERCONTROL_CONTROLTYPE : uint
        {
            CUSTOM = 0,

            BOOLEANMETER = 0x10010000,
            SIGNEDMETER = 0x10020000,
            PEAKMETER = (SIGNEDMETER + 1),
            UNSIGNEDMETER = 0x10030000,
            BOOLEAN = 0x20010000,
            ONOFF = (BOOLEAN + 1),
            MUTE = (BOOLEAN + 2),
            MONO = (BOOLEAN + 3),
            LOUDNESS = (BOOLEAN + 4),
            STEREOENH = (BOOLEAN + 5),
            BASS_BOOST = (BOOLEAN + 0x00002277),

            BUTTON = 0x21010000,
            DECIBELS = 0x30040000,
            SIGNED = 0x30020000,
            UNSIGNED = 0x30030000,
            PERCENT = 0x30050000,
            SLIDER = 0x40020000,
            PAN = (SLIDER + 1),
            QSOUNDPAN = (SLIDER + 2),
            FADER = 0x50030000,
            VOLUME = (FADER + 1),
            BASS = (FADER + 2),
            TREBLE = (FADER + 3),
            EQUALIZER = (FADER + 4),
            SINGLESELECT = 0x70010000,
            MUX = (SINGLESELECT + 1),
            MULTIPLESELECT = 0x71010000,
            MIXER = (MULTIPLESELECT + 1),
            MICROTIME = 0x60030000,
            MILLITIME = 0x61030000,
        }

        /// <summary>
        /// The bit fields that make up a control type. The top nibble is the class, the next nibble
        /// the subclass and the next byte the units, each isolated by its *_MASK value.
        /// </summary>
        [Flags] private enum MIXERCONTROL_CT : uint
        {
            CLASS_MASK = 0xF0000000,
            CLASS_CUSTOM = 0x00000000,
            CLASS_METER = 0x10000000,
            CLASS_SWITCH = 0x20000000,
            CLASS_NUMBER = 0x30000000,
            CLASS_SLIDER = 0x40000000,
            CLASS_FADER = 0x50000000,
            CLASS_TIME = 0x60000000,
            CLASS_LIST = 0x70000000,

            SUBCLASS_MASK = 0x0F000000,
            SC_SWITCH_BOOLEAN = 0x00000000,
            SC_SWITCH_BUTTON = 0x01000000,
            SC_METER_POLLED = 0x00000000,
            SC_TIME_MICROSECS = 0x00000000,
            SC_TIME_MILLISECS = 0x01000000,
            SC_LIST_SINGLE = 0x00000000,
            SC_LIST_MULTIPLE = 0x01000000,

            UNITS_MASK = 0x00FF0000,
            UNITS_CUSTOM = 0x00000000,
            UNITS_BOOLEAN = 0x00010000,
            UNITS_SIGNED = 0x00020000,
            UNITS_UNSIGNED = 0x00030000,
            UNITS_DECIBELS = 0x00040000,
            UNITS_PERCENT = 0x00050000,
        }

        /// <summary>
        /// Managed mirror of the WinMM MIXERCONTROL record, read out of the array that
        /// mixerGetLineControls fills. Its field order and fixed string lengths set its marshalled
        /// size, which GetMixerControls uses as the array stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)] private struct MIXERCONTROL
        {
            public uint cbStruct;
            public uint dwControlID;
            public MIXERCONTROL_CONTROLTYPE dwControlType;
            public uint fdwControl;
            public uint cMultipleItems;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)] public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)] public string szName;
            public BoundsInfo Bounds;
            public MetricsInfo Metrics;

            /// <summary>
            /// The signed and unsigned bounds share offsets 0 and 4, so the same bytes read as
            /// either type; GetMixerControls reads the signed pair for the volume range.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)] public struct BoundsInfo
            {
                [FieldOffset(0)] public Int32 lMinimum;
                [FieldOffset(4)] public Int32 lMaximum;
                [FieldOffset(0)] public UInt32 dwMinimum;
                [FieldOffset(4)] public UInt32 dwMaximum;
                [FieldOffset(8), MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public uint[] dwReserved;
            }

            /// <summary>
            /// cSteps and cbCustomData overlap at offset 0; which one applies depends on the
            /// control type.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)] public struct MetricsInfo
            {
                [FieldOffset(0)] public uint cSteps;
                [FieldOffset(0)] public uint cbCustomData;
                [FieldOffset(4), MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public uint[] dwReserved;
            }
        }

        /// <summary>
        /// Flag values for the mixer calls. The low nibble chooses the query and the high bits name
        /// the kind of object that the handle argument refers to. Several query flags are zero, so
        /// GETLINEINFOF_DESTINATION, GETLINECONTROLSF_ALL and GETCONTROLDETAILSF_VALUE all equal 0.
        /// </summary>
        [Flags] private enum MIXER : uint
        {
            GETLINEINFOF_DESTINATION = 0x00000000,
            GETLINEINFOF_SOURCE = 0x00000001,
            GETLINEINFOF_LINEID = 0x00000002,
            GETLINEINFOF_COMPONENTTYPE = 0x00000003,
            GETLINEINFOF_TARGETTYPE = 0x00000004,
            GETLINEINFOF_QUERYMASK = 0x0000000F,

            GETLINECONTROLSF_ALL = 0x00000000,
            GETLINECONTROLSF_ONEBYID = 0x00000001,
            GETLINECONTROLSF_ONEBYTYPE = 0x00000002,
            GETLINECONTROLSF_QUERYMASK = 0x0000000F,

            GETCONTROLDETAILSF_VALUE = 0x00000000,
            GETCONTROLDETAILSF_LISTTEXT = 0x00000001,
            GETCONTROLDETAILSF_QUERYMASK = 0x0000000F,

            OBJECTF_MIXER = 0x00000000,
            OBJECTF_WAVEOUT = 0x10000000,
            OBJECTF_WAVEIN = 0x20000000,
            OBJECTF_MIDIOUT = 0x30000000,
            OBJECTF_MIDIIN = 0x40000000,
            OBJECTF_AUX = 0x50000000,

            OBJECTF_HANDLE = 0x80000000,
            OBJECTF_HMIXER = (OBJECTF_HANDLE | OBJECTF_MIXER),
            OBJECTF_HWAVEOUT = (OBJECTF_HANDLE | OBJECTF_WAVEOUT),
            OBJECTF_HWAVEIN = (OBJECTF_HANDLE | OBJECTF_WAVEIN),
            OBJECTF_HMIDIOUT = (OBJECTF_HANDLE | OBJECTF_MIDIOUT),
            OBJECTF_HMIDIIN = (OBJECTF_HANDLE | OBJECTF_MIDIIN),
        }

        /// <summary>
        /// Request record for getting or setting control values. cChannels, cbDetails and the
        /// buffer at paDetails together describe the value array; hwndOwner and cMultipleItems
        /// share offset 12 as alternatives.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)] private struct MIXERCONTROLDETAILS
        {
            [FieldOffset(0)] public uint cbStruct;
            [FieldOffset(4)] public uint dwControlID;
            [FieldOffset(8)] public uint cChannels;
            [FieldOffset(12)] public IntPtr hwndOwner;
            [FieldOffset(12)] public uint cMultipleItems;
            [FieldOffset(16)] public uint cbDetails;
            [FieldOffset(20)] public IntPtr paDetails;
        }

        /// <summary>
        /// Managed mirror of the WinMM MIXERLINE record. cbStruct must hold its marshalled size
        /// before mixerGetLineInfo, and dwDestination, left at 0 by GetMixerControls, selects the
        /// first destination line.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)] private struct MIXERLINE
        {
            public uint cbStruct;
            public uint dwDestination;
            public uint dwSource;
            public uint dwLineID;
            public MIXERLINE_LINEF fdwLine;
            public uint dwUser;
            public uint dwComponentType;
            public uint cChannels;
            public uint cConnection;
            public uint cControls;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)] public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)] public string szName;
            public TargetInfo Target;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)] public struct TargetInfo
            {
                public uint dwType;
                public uint dwDeviceID;
                public ushort wMid;
                public ushort wPid;
                public uint vDriverVersion;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)] public string szPname;
            }
        }
        /// <summary>
        /// Request record for mixerGetLineControls. dwControlID and dwControlType overlap at offset
        /// 8, one for a query by ID and the other for a query by type. pamxctrl must point to room
        /// for cControls records of cbmxctrl bytes each.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)] private struct MIXERLINECONTROLS
        {
            [FieldOffset(0)] public uint cbStruct;
            [FieldOffset(4)] public uint dwLineID;
            [FieldOffset(8)] public uint dwControlID;
            [FieldOffset(8)] public uint dwControlType;
            [FieldOffset(12)] public uint cControls;
            [FieldOffset(16)] public uint cbmxctrl;
            [FieldOffset(20)] public IntPtr pamxctrl;
        }
        /// <summary>
        /// Line status bits reported in MIXERLINE.fdwLine.
        /// </summary>
        [Flags] private enum MIXERLINE_LINEF : uint
        {
            ACTIVE = 0x00000001,
            DISCONNECTED = 0x00008000,
            SOURCE = 0x80000000,
        }

        /// <summary>
        /// Fixed character counts of the name fields. They set the marshalled sizes of MIXERLINE
        /// and MIXERCONTROL, so they must agree with the native definitions.
        /// </summary>
        private const int MAXPNAMELEN = 32;
        private const int MIXER_SHORT_NAME_CHARS = 16;
        private const int MIXER_LONG_NAME_CHARS = 64;

        /// <summary>
        /// waveOutSetVolume takes one 32-bit value holding the left level in the low 16 bits and
        /// the right level in the high 16 bits. SetPlayingVolume passes IntPtr.Zero as the device.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveOutSetVolume")] private static extern int WaveOutSetVolume(IntPtr hwo, UInt32 dwVolume);
        /// <summary>
        /// The mixer calls take IntPtr.Zero as the object. With no handle flag in the flag value,
        /// this names mixer device 0 by its identifier.
        /// </summary>
        [DllImport("WinMM.dll", CharSet = CharSet.Auto)] private static extern UInt32 mixerGetLineInfo(IntPtr hmxobj, ref MIXERLINE pmxl, MIXER flags);
        [DllImport("WinMM.dll", CharSet = CharSet.Auto)] private static extern UInt32 mixerGetLineControls(IntPtr hmxobj, ref MIXERLINECONTROLS pmxlc, MIXER flags);
        [DllImport("WinMM.dll", CharSet = CharSet.Auto)] private static extern UInt32 mixerGetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, MIXER flags);
        [DllImport("WinMM.dll", CharSet = CharSet.Auto)] private static extern UInt32 mixerSetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, MIXER flags);

        #endregion

        #region Signal Members

        /// <summary>
        /// Among the Windows versions, only XP is singled out, where volume goes through WinMM.
        /// NotWindows also changes the host API search in PortAudioInit and can send
        /// SetPlayingVolume to a file.
        /// </summary>
        private enum OS { WindowsXP = 0, WindowsVista, Windows7, Windows8, NotWindows }

        /// <summary>
        /// Filled by PortAudioInit from the chosen host API; the Assign methods search them by
        /// FriendlyName.
        /// </summary>
        private List<AudioDevice> InputDevicesList;
        private List<AudioDevice> OutputDevicesList;
        /// <summary>
        /// Current selections made by AssignInputDevice and AssignOutputDevice. The stream openers,
        /// the input callback, the chirp code and SetPlayingVolume all read them, so an Assign call
        /// must come first.
        /// </summary>
        private AudioDevice SelectedInputDevice;
        private AudioDevice SelectedOutputDevice;

        /// <summary>
        /// Signalled while the chirp should play. StartChirpOutput sets it, LoopBuffer keeps
        /// writing while it stays set, and StopChirpOutput resets it to end the loop. It also stops
        /// a second StartChirpOutput from opening another stream.
        /// </summary>
        private ManualResetEvent ChirpActiveEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by InputStreamCallback after each buffer is stored. AnalyzeAudio resets it once its
        /// read position catches up with the write position, and StartAnalyzer and StopAnalyzer
        /// also reset it.
        /// </summary>
        private ManualResetEvent NewDataAvailableEvent = new ManualResetEvent(false);
        /// <summary>
        /// PortAudio stream handles: OutputStream is used by the chirp code, InputStream by
        /// StartAnalyzer and StopAnalyzer.
        /// </summary>
        public IntPtr OutputStream;
        public IntPtr InputStream;
        private Thread chirpThread;
        /// <summary>
        /// Chirp samples built by StartChirpOutput. On a stereo device they are interleaved with
        /// zeros for the unused channel.
        /// </summary>
        private List<float> chirpBuffer = new List<float>();
        /// <summary>
        /// Positions in RingBuffer. InputStreamCallback advances WriteIndex and AnalyzeAudio
        /// advances ReadIndex; both wrap to 0 at the capacity and change only under RingbufferLock,
        /// apart from the resets to 0 in PreActivationInit and StartAnalyzer.
        /// </summary>
        private int WriteIndex;
        private int ReadIndex;
        /// <summary>
        /// StartAnalyzer preallocates it with one zero per slot, so the indexer can write anywhere
        /// below the capacity. It holds thirty seconds of single-channel samples at the current
        /// rate.
        /// </summary>
        private List<float> RingBuffer = new List<float>();
        private PortAudio.PaError PAerr;
        /// <summary>
        /// Both point at this object after PreActivationInit, so calls made through them reach the
        /// class's explicit interface implementations.
        /// </summary>
        private IAudioSignalGenerator AudioSignalGenerator;
        private IAudioSignalAnalyzer AudioSignalAnalyzer;
        /// <summary>
        /// Taken from the VIRTUAL_MODE parameter. It skips device assignment in the Initialize
        /// methods, and lets PreActivationInit report OnLine even when PortAudio finds no usable
        /// devices.
        /// </summary>
        private bool VirtualMode = false;
        /// <summary>
        /// The channel picked by the last Assign call, shared by input and output. The callback
        /// reads it to choose which interleaved channel to keep, and StartChirpOutput reads it to
        /// choose where the zeros go. The external source and the default microphone leave it
        /// unchanged.
        /// </summary>
        private AudioChannel ChannelToUse;
        public bool LegacyMethod = false;

        /// <summary>
        /// Kept in a field so the delegate stays reachable while PortAudio holds the native
        /// callback pointer; a delegate referenced only from native code can be garbage-collected.
        /// </summary>
        private PortAudio.PaStreamCallbackDelegate PAInputCallback;

        /// <summary>
        /// Set by PreActivationInit from WMI. It decides the host API search in PortAudioInit and
        /// the volume method in SetPlayingVolume.
        /// </summary>
        private OS OperatingSystem;

        #region Constants

        private int chirpStartFreq = 100;  // Just some default values
        private int chirpStopFreq = 3900;
        private double chirpAmp = 1.0;
        /// <summary>
        /// In seconds, so the default 0.02 gives 960 samples at a 48000 Hz rate.
        /// </summary>
        private double chirpDuration = .02;
        private object ChirpBufferLock = new object();
        #endregion
        #endregion

        #region PortAudioInterface constructor

        public PortAudioAudioTestSet()
        {
        }
        #endregion

        #region PortAudioInterface Methods

        #region NexTest Interface
        /// <summary>
        /// Prepares the equipment for use. It clears virtual mode, takes the logger, builds empty
        /// device lists, applies the proxy parameters, detects the OS and runs PortAudioInit. It
        /// returns OnLine when devices were found or in virtual mode, and OffLine otherwise; a
        /// Pa_Initialize failure throws instead of returning.
        /// </summary>
        public NexTestEquipmentProxy.Status PreActivationInit(NexTestEquipmentProxy.GENDEVPROXY proxy, LoggingHandler logHandler)
        {
            VirtualMode = false;

            LogHandler = logHandler;
            AudioSignalGenerator = this;
            AudioSignalAnalyzer = this;
            InputDevicesList = new List<AudioDevice>();
            OutputDevicesList = new List<AudioDevice>();

            #region Parse Input parameters
            EquipmentName = proxy.name;
            if (proxy.list != null && proxy.list.Count > 0)
            {
                // Each parameter is looked up by its exact token, and an empty value keeps the
                // current setting.
                NexTestEquipmentProxy.PARAMETERSPROXY dummy = proxy.list.FirstOrDefault(paramproxy => paramproxy.token.Equals("EQUIPMENT_NAME"));
                if (!string.IsNullOrEmpty(dummy.value))
                    this.EquipmentName = dummy.value;

                dummy = proxy.list.FirstOrDefault(paramproxy => paramproxy.token.Equals("CAL_FILE_SUFFIX"));
                // The suffix is spliced between the fixed prefix and .cfg. Without the parameter,
                // AudioCalFilePath keeps whatever value it already had.
                if (!string.IsNullOrEmpty(dummy.value))
                    this.AudioCalFilePath = "c:\\prod\\config\\nextest2010audiocal_" + dummy.value + ".cfg";

               

                dummy = proxy.list.FirstOrDefault(paramproxy => paramproxy.token.Equals("VIRTUAL_MODE"));
                // Any value containing YES, in capitals, turns virtual mode on.
                if (!string.IsNullOrEmpty(dummy.value) && dummy.value.Contains("YES"))
                    VirtualMode = true;
            }
            #endregion

            // Only the first WMI result is used. Anything that is not XP, Vista or 7 is treated as
            // Windows 8 and uses the NAudio volume path.
            // Off Windows there is no WMI; PortAudioInit then takes the host API PortAudio offers.
            OperatingSystem = OS.NotWindows;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                foreach (ManagementObject wmi in searcher.Get())
                {
                    // The caption is matched by substring, so any edition whose name contains the
                    // version text counts.
                    string caption = wmi["Caption"].ToString();
                    if (caption.Contains("Windows XP"))
                    {
                        OperatingSystem = OS.WindowsXP;
                        break;
                    }
                    if (caption.Contains("Windows Vista"))
                    {
                        OperatingSystem = OS.WindowsVista;
                        break;
                    }
                    if (caption.Contains("Windows 7"))
                    {
                        OperatingSystem = OS.Windows7;
                        break;
                    }
                    OperatingSystem = OS.Windows8;
                    break;
                }
            }

            // These defaults are in effect for PortAudioInit; the analyzer's Initialize later
            // replaces both with the caller's selection.
            SampleRate = SampleRateType._48khz;
            SamplesPerFrame = 2048;
            // The write position starts at the front of the ring buffer; StartAnalyzer resets it
            // again before capture.
            WriteIndex = 0;

            AudioTestSetErrorCode pai_error = PortAudioInit();
            if (pai_error == AudioTestSetErrorCode.NoError)
            {                
                // The callback delegate is created only after a successful init, so StartAnalyzer
                // depends on this path having run.
                PAInputCallback = new PortAudio.PaStreamCallbackDelegate(this.InputStreamCallback);                
                PhysicalEquipmentOnline = true;
                return NexTestEquipmentProxy.Status.OnLine;
            }
            else
            {
                // In virtual mode the equipment is reported OnLine, but PhysicalEquipmentOnline is
                // not set.
                if (VirtualMode)
                {
                    return NexTestEquipmentProxy.Status.OnLine;
                }
                return NexTestEquipmentProxy.Status.OffLine;
            }
        }

        public NexTestEquipmentProxy.Status PostActivationInit()
        {
            return NexTestEquipmentProxy.Status.OnLine;
        }

        /// <summary>
        /// Initializes PortAudio, picks one host API and lists the recognized devices under it. It
        /// returns NoValidHostFound when no host matches, NoValidDevicesFound when either list ends
        /// up empty, and NoError otherwise. A Pa_Initialize failure throws PortAudioError.
        /// </summary>
        private AudioTestSetErrorCode PortAudioInit()
        {
            bool MME_Found = false;
            Log("PortAudio", "Initializing PortAudio library...", TraceEventType.Information);
            PAerr = PortAudio.Pa_Initialize();
            if (this.PAerr != PortAudio.PaError.paNoError)
            {
                throw new AudioTestSetException(AudioTestSetErrorCode.PortAudioError, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }
            Log("PortAudio", "...PortAudio library initialized.", TraceEventType.Information);

            PortAudio.PaHostApiInfo hostapiinfo = new PortAudio.PaHostApiInfo();

            int numHosts = PortAudio.Pa_GetHostApiCount();
            int numDevices = PortAudio.Pa_GetDeviceCount();
            hostapiinfo.deviceCount = 0;
            for (int hostcounter = 0; hostcounter < numHosts; hostcounter++)
            {
                hostapiinfo = PortAudio.Pa_GetHostApiInfo(hostcounter);
                // On Windows, the first host API whose name contains MME is taken. Off Windows,
                // the condition is already true for host 0, so the first host API is used.
                if (hostapiinfo.name.Contains("MME") || OperatingSystem == OS.NotWindows)
                {
                    MME_Found = true;
                    break;
                }
            }

            if (MME_Found)
            {
                // The loop passes 0 to deviceCount - 1 of the chosen host to Pa_GetDeviceInfo,
                // which takes global device indices. The listing therefore covers the first
                // deviceCount devices PortAudio reports.
                for (int devicenamecounter = 0; devicenamecounter < hostapiinfo.deviceCount; devicenamecounter++)
                {
                    AudioDevice device = new AudioDevice();                  
                    PortAudio.PaDeviceInfo pinfo = PortAudio.Pa_GetDeviceInfo(devicenamecounter);
                    device.PaName = pinfo.name;
                    device.DeviceIndex = devicenamecounter;
                    // Names of 15 characters or fewer give an empty VolumeName.
                    device.VolumeName = pinfo.name.Remove(Math.Max(0, pinfo.name.Length - 15));

                    // The mono device is recognized by name. On XP any device containing that name
                    // counts; elsewhere only its Line and Speaker endpoints do. The four stereo
                    // names each receive their own FriendlyName, and any other device keeps a null
                    // FriendlyName and is not listed.
                    if ((pinfo.name.Contains("USB Sound Blaster") && OperatingSystem == OS.WindowsXP) || (pinfo.name.Contains("USB Sound Blaster") && pinfo.name.Contains("Line")) || (pinfo.name.Contains("USB Sound Blaster") && pinfo.name.Contains("Speaker")))
                    {
                        device.FriendlyName = "USB Sound Blaster";
                        device.IsStereo = false;
                    }
                    else if (pinfo.name.Contains("Cube pro Analog In 1/2"))
                    {
                        device.FriendlyName = "Cube pro Analog In 1/2";
                        device.IsStereo = true;
                    }
                    else if (pinfo.name.Contains("Cube pro Analog In 3/4"))
                    {
                        device.FriendlyName = "Cube pro Analog In 3/4";
                        device.IsStereo = true;
                    }
                    else if (pinfo.name.Contains("Cube pro Out 1/2"))
                    {
                        device.FriendlyName = "Cube pro Out 1/2";
                        device.IsStereo = true;
                    }
                    else if (pinfo.name.Contains("Cube pro Out 3/4"))
                    {
                        device.FriendlyName = "Cube pro Out 3/4";
                        device.IsStereo = true;
                    }

                    // A device with both input and output channels goes to the input list only,
                    // because of the else.
                    if (pinfo.maxInputChannels > 0 && !string.IsNullOrEmpty(device.FriendlyName))
                    {
                        InputDevicesList.Add(device);
                    }
                    else if (pinfo.maxOutputChannels > 0 && !string.IsNullOrEmpty(device.FriendlyName))
                    {
                        OutputDevicesList.Add(device);
                    }
                }

                // Both directions need at least one recognized device, or the whole init reports
                // failure.
                if (InputDevicesList.Count == 0 || OutputDevicesList.Count == 0)
                    return AudioTestSetErrorCode.NoValidDevicesFound;

            }
            else
                return AudioTestSetErrorCode.NoValidHostFound; 

            return AudioTestSetErrorCode.NoError;
        }

        #endregion

        #endregion

        /// <summary>
        /// Runs on PortAudio's thread once per buffer. It checks that the buffer holds exactly
        /// SamplesPerFrame frames, copies one channel into RingBuffer under RingbufferLock, and
        /// sets NewDataAvailableEvent. For a stereo device with 2048 frames, the loop walks 4096
        /// interleaved floats from index 0 (left) or 1 (right) in steps of 2, so 2048 samples are
        /// stored either way.
        /// </summary>
        public unsafe PortAudio.PaStreamCallbackResult InputStreamCallback(
              IntPtr inputBuffer, IntPtr outputBuffer,
              UInt32 samplesAvailable, ref PortAudio.PaStreamCallbackTimeInfo timeInfo,
              PortAudio.PaStreamCallbackFlags callbackFlags, IntPtr userData)
        {                        
            string str;
            int StartingPoint = 0;
            int Stepping = 1;            
            int numSamples = SamplesPerFrame;
            
            if (SelectedInputDevice.IsStereo)
            {
                if (ChannelToUse == AudioChannel.Left)
                    StartingPoint = 0;
                else
                    StartingPoint = 1;

                Stepping = 2;
                numSamples = SamplesPerFrame * 2;
            }
            else
            {
                StartingPoint = 0;
                Stepping = 1;
            }

            // The input stream is opened with SamplesPerFrame frames per buffer, so any other
            // count is logged and thrown as an error.
            if (samplesAvailable != (UInt32)SamplesPerFrame)
            {
                str = string.Format("Exception thrown: AudioTestSetErrorCode.CallbackSamplesNotEqualToRequestedNumberOfSamples. samplesAvailable = {0}, SamplesPerFrame = {1}", samplesAvailable, SamplesPerFrame);
                Log("PortAudio_InputStreamCallback", str, TraceEventType.Information);
                throw new AudioTestSetException(AudioTestSetErrorCode.CallbackSamplesNotEqualToRequestedNumberOfSamples, MethodBase.GetCurrentMethod().Name, TraceEventType.Error);
            }

            // The stream uses paFloat32, so the buffer is read directly as floats with no
            // conversion.
            float* readPtr = (float*)inputBuffer.ToPointer();

            Log("PortAudio_InputStreamCallback", "Waiting for RingbufferLock to be unlocked", TraceEventType.Information);
            lock (this.RingbufferLock)
            {
                Log("PortAudio_InputStreamCallback", "RingbufferLock read/write", TraceEventType.Information);
                for (int i = StartingPoint ; i < numSamples; i += Stepping)
                {

                    if (WriteIndex > RingBuffer.Capacity)
                    {
                        Log("PortAudio_InputStreamCallback", "Write Index is greater than ring buffer capacity.  This should never happen.", TraceEventType.Information);
                        WriteIndex = RingBuffer.Capacity;
                    }

                    RingBuffer[WriteIndex++] = readPtr[i];

                    // Wrapping at the capacity makes the list circular. With a 48000 Hz rate the
                    // capacity is 1440000, so after slot 1439999 the next write goes to slot 0.
                    // Once the writer laps the reader, unread samples are overwritten.
                    if (WriteIndex == RingBuffer.Capacity)
                    {
                        str = string.Format("Resetting WriteIndex to zero. WriteIndex == RingBuffer.Capacity.  WriteIndex = {0}. SamplesPerFrame = {1}", WriteIndex, SamplesPerFrame);
                        Log("PortAudio_InputStreamCallback", str, TraceEventType.Information);
                        WriteIndex = 0;
                    }
                    
                }
            }
            str = string.Format("NewDataAvailableEvent will be set.  WriteIndex is {0}", WriteIndex);
            Log("PortAudio_InputStreamCallback", str, TraceEventType.Information);
            // The event is set after the lock is released, so the analysis thread can take the
            // lock as soon as it wakes.
            NewDataAvailableEvent.Set();

            // paContinue keeps the stream running until StopAnalyzer stops it.
            return PortAudio.PaStreamCallbackResult.paContinue;
        }

        /// <summary>
        /// Maps a stimulus source to an output device and channel. The first two sources share one
        /// stereo pair and the next two share the other, split into left and right. It throws when
        /// the matching device was not listed by PortAudioInit, and a source missing from the
        /// switch leaves the previous selection in place.
        /// </summary>
        private void AssignOutputDevice(StimulusSource AudioSource)
        {
            switch (AudioSource)
            {
                case StimulusSource.L2HSMic:
                    SelectedOutputDevice = OutputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Out 1/2"));
                    ChannelToUse = AudioChannel.Left;
                    break;
                case StimulusSource.L2SPK1:
                    SelectedOutputDevice = OutputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Out 1/2"));
                    ChannelToUse = AudioChannel.Right;
                    break;
                case StimulusSource.L2SPK2:
                    SelectedOutputDevice = OutputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Out 3/4"));
                    ChannelToUse = AudioChannel.Left;
                    break;
                case StimulusSource.L2Out4:
                    SelectedOutputDevice = OutputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Out 3/4"));
                    ChannelToUse = AudioChannel.Right;
                    break;

                // The external source uses the mono device, so ChannelToUse keeps whatever value
                // it already had.
                case StimulusSource.External:
                    SelectedOutputDevice = OutputDevicesList.Find(x => x.FriendlyName.Equals("USB Sound Blaster"));
                    break;
            }

            if (SelectedOutputDevice == null)
                throw new AudioTestSetException("No device online for source " + AudioSource.ToString(), System.Diagnostics.TraceEventType.Error);
            else
                Log("AssignOutputDevice", "Output Device assigned to " + SelectedOutputDevice.FriendlyName, System.Diagnostics.TraceEventType.Information);            
        }

        /// <summary>
        /// Maps a bench microphone to an input device and channel in the same way. Every microphone
        /// not named in the switch falls to the mono device and leaves ChannelToUse unchanged. It
        /// throws when no listed device matches.
        /// </summary>
        private void AssignInputDevice(BenchMicrophoneTypes StationMicInUse)
        {
            switch (StationMicInUse)
            {
                case BenchMicrophoneTypes.L2MIC1:
                    SelectedInputDevice = InputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Analog In 1/2"));
                    ChannelToUse = AudioChannel.Left;
                    break;

                case BenchMicrophoneTypes.L2MIC2:
                    SelectedInputDevice = InputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Analog In 1/2"));
                    ChannelToUse = AudioChannel.Right;
                    break;

                case BenchMicrophoneTypes.L2HeadsetLeft:
                    SelectedInputDevice = InputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Analog In 3/4"));
                    ChannelToUse = AudioChannel.Left;
                    break;

                case BenchMicrophoneTypes.L2HeadsetRight:
                    SelectedInputDevice = InputDevicesList.Find(x => x.FriendlyName.Equals("Cube pro Analog In 3/4"));
                    ChannelToUse = AudioChannel.Right;
                    break;

                default:
                    SelectedInputDevice = InputDevicesList.Find(x => x.FriendlyName.Equals("USB Sound Blaster"));
                    break;
            }

            if (SelectedInputDevice == null)
                throw new AudioTestSetException("No device online for input " + StationMicInUse.ToString(), System.Diagnostics.TraceEventType.Error);
            else
                Log("AssignInputDevice", "Input Device assigned to " + SelectedInputDevice.FriendlyName, System.Diagnostics.TraceEventType.Information);            
        }

        /// <summary>
        /// Opens the selected input device as a float stream that hands each frame of SamplesPerFrame
        /// samples to the callback.
        /// </summary>
        private IntPtr PortAudioOpenInputStream(PortAudio.PaStreamCallbackDelegate callback)
        {
            IntPtr stream;
            PortAudio.PaStreamParameters input = new PortAudio.PaStreamParameters();
            input.device = SelectedInputDevice.DeviceIndex;
            // A stereo device is opened with both channels; the callback later keeps only
            // ChannelToUse.
            input.channelCount = SelectedInputDevice.IsStereo ? 2 : 1;
            input.sampleFormat = PortAudio.PaSampleFormat.paFloat32;
            input.suggestedLatency = PortAudio.Pa_GetDeviceInfo(input.device).defaultHighInputLatency;
            // Passing SamplesPerFrame as the frames per buffer is what lets the callback insist on
            // that exact count. The user data is IntPtr.Zero because the callback reads instance
            // fields instead.
            PAerr = PortAudio.Pa_OpenStream(out stream, input, null, (int)SampleRate, (UInt32)SamplesPerFrame, callback, IntPtr.Zero);
            if (PAerr != PortAudio.PaError.paNoError)
                throw new AudioTestSetException(AudioTestSetErrorCode.PortAudioError, MethodBase.GetCurrentMethod().Name + ": " + PAerr, TraceEventType.Error);
            return stream;
        }

        /// <summary>
        /// Opens the selected output device as a blocking float stream written with Pa_WriteStream.
        /// </summary>
        private IntPtr PortAudioOpenOutputStream(UInt32 framesPerBuffer)
        {
            IntPtr stream;
            PortAudio.PaStreamParameters output = new PortAudio.PaStreamParameters();
            output.device = SelectedOutputDevice.DeviceIndex;
            // The channel count must match how StartChirpOutput interleaved the buffer.
            output.channelCount = SelectedOutputDevice.IsStereo ? 2 : 1;
            output.sampleFormat = PortAudio.PaSampleFormat.paFloat32;
            output.suggestedLatency = PortAudio.Pa_GetDeviceInfo(output.device).defaultHighOutputLatency;
            // framesPerBuffer arrives as the interleaved sample count, so it is divided by the
            // channel count: a 960-sample chirp on a stereo device is 1920 floats and gives 960
            // frames. The null callback opens a blocking stream, which LoopBuffer writes with
            // Pa_WriteStream.
            PAerr = PortAudio.Pa_OpenStream(out stream, null, output, (int)SampleRate, framesPerBuffer / (UInt32)output.channelCount, null, IntPtr.Zero);
            if (PAerr != PortAudio.PaError.paNoError)
                throw new AudioTestSetException(AudioTestSetErrorCode.PortAudioError, MethodBase.GetCurrentMethod().Name + ": " + PAerr, TraceEventType.Error);
            return stream;
        }

        private MixerInfo GetMixerControls()
        {
            // obtain the Volume control for the given device
            MIXERLINE ml = new MIXERLINE(); 
            MIXERLINECONTROLS mlc=new MIXERLINECONTROLS();

            ml.cbStruct = (uint)Marshal.SizeOf(typeof(MIXERLINE));
            mlc.cbStruct = (uint)Marshal.SizeOf(typeof(MIXERLINECONTROLS));

            // retrieve information about the destination line
            mixerGetLineInfo(IntPtr.Zero, ref ml, MIXER.GETLINEINFOF_DESTINATION);

            // retrieve the volume control
            mlc.dwLineID = ml.dwLineID;
            mlc.cControls = ml.cControls;
            mlc.cbmxctrl = (uint)Marshal.SizeOf(typeof(MIXERCONTROL));
            mlc.pamxctrl = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(mlc.cbmxctrl * mlc.cControls));
            // The flag passed here is 0, the same value as GETLINECONTROLSF_ALL, so every control
            // of the line is returned.
            mixerGetLineControls(IntPtr.Zero, ref mlc, MIXER.GETLINEINFOF_DESTINATION);

            MixerInfo mixerInfo = new MixerInfo();
            // iterate through all the controls
            for (int i = 0; i < mlc.cControls; i++)
            {
                // Record i starts at pamxctrl + i * cbmxctrl; with a record size of, say, 148
                // bytes, the third record (i = 2) begins 296 bytes in.
                MIXERCONTROL control = (MIXERCONTROL)Marshal.PtrToStructure(
                (IntPtr)(mlc.pamxctrl + (int)mlc.cbmxctrl * i), typeof(MIXERCONTROL));
                // Only the exact MUTE and VOLUME codes are kept. When several controls match, the
                // last one wins; with no match, the ID stays 0.
                switch (control.dwControlType)
                {
                    case MIXERCONTROL_CONTROLTYPE.MUTE:
                        mixerInfo.muteCtl = control.dwControlID;
                        break;
                    case MIXERCONTROL_CONTROLTYPE.VOLUME:
                        mixerInfo.volumeCtl = control.dwControlID;
                        mixerInfo.minVolume = control.Bounds.lMinimum;
                        mixerInfo.maxVolume = control.Bounds.lMaximum; 
                        break;
                }
            }

            Marshal.FreeHGlobal(mlc.pamxctrl);
            return mixerInfo;
        }

        /// <summary>
        /// Writes both channel levels of the volume control found by GetMixerControls. It allocates
        /// cChannels * cbDetails = 8 bytes, copies the VOLUME struct into them as left then right,
        /// and passes 0 (GETCONTROLDETAILSF_VALUE) as the flag. The buffer is freed after the call.
        /// </summary>
        private void SetVolume(MixerInfo mi, VOLUME volume)
        {
            MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
            mcd.cbStruct = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS));
            mcd.dwControlID = mi.volumeCtl;
            mcd.cMultipleItems = 0;
            mcd.cChannels = 2;
            mcd.cbDetails = (uint)Marshal.SizeOf(typeof(Int32));
            mcd.paDetails = Marshal.AllocHGlobal((int)(mcd.cbDetails * mcd.cChannels));
            // false tells StructureToPtr not to release any earlier contents, which fits memory
            // that was just allocated.
            Marshal.StructureToPtr(volume, mcd.paDetails, false);
            mixerSetControlDetails(IntPtr.Zero, ref mcd, MIXER.GETLINEINFOF_DESTINATION);
            Marshal.FreeHGlobal(mcd.paDetails);
        }

       
    }
}
