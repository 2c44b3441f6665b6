using System;
using System.Runtime.InteropServices;

namespace PortAudioSharp
{
    /// <summary>
    /// Binding of the PortAudio functions the audio test set calls. PortAudio's unsigned long
    /// (frame counts, sample format, flags) is declared as ulong, the platform's width off Windows;
    /// the wrappers take the UInt32 the callers pass.
    /// </summary>
    public static class PortAudio
    {
        private const string PortAudioLibrary = "portaudio";

        public enum PaError
        {
            paNoError = 0,
            paNotInitialized = -10000,
            paUnanticipatedHostError,
            paInvalidChannelCount,
            paInvalidSampleRate,
            paInvalidDevice,
            paInvalidFlag,
            paSampleFormatNotSupported,
            paBadIODeviceCombination,
            paInsufficientMemory,
            paBufferTooBig,
            paBufferTooSmall,
            paNullCallback,
            paBadStreamPtr,
            paTimedOut,
            paInternalError,
            paDeviceUnavailable,
            paIncompatibleHostApiSpecificStreamInfo,
            paStreamIsStopped,
            paStreamIsNotStopped,
            paInputOverflowed,
            paOutputUnderflowed,
            paHostApiNotFound,
            paInvalidHostApi,
            paCanNotReadFromACallbackStream,
            paCanNotWriteToACallbackStream,
            paCanNotReadFromAnOutputOnlyStream,
            paCanNotWriteToAnInputOnlyStream,
            paIncompatibleStreamHostApi,
            paBadBufferPtr
        }

        [Flags]
        public enum PaSampleFormat : ulong
        {
            paFloat32 = 0x00000001
        }

        [Flags]
        public enum PaStreamCallbackFlags : ulong
        {
            paInputUnderflow = 0x00000001,
            paInputOverflow = 0x00000002,
            paOutputUnderflow = 0x00000004,
            paOutputOverflow = 0x00000008,
            paPrimingOutput = 0x00000010
        }

        public enum PaStreamCallbackResult
        {
            paContinue = 0,
            paComplete = 1,
            paAbort = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PaStreamCallbackTimeInfo
        {
            public double inputBufferAdcTime;
            public double currentTime;
            public double outputBufferDacTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PaHostApiInfo
        {
            public int structVersion;
            public int type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            public int deviceCount;
            public int defaultInputDevice;
            public int defaultOutputDevice;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PaDeviceInfo
        {
            public int structVersion;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            public int hostApi;
            public int maxInputChannels;
            public int maxOutputChannels;
            public double defaultLowInputLatency;
            public double defaultLowOutputLatency;
            public double defaultHighInputLatency;
            public double defaultHighOutputLatency;
            public double defaultSampleRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PaStreamParameters
        {
            public int device;
            public int channelCount;
            public PaSampleFormat sampleFormat;
            public double suggestedLatency;
            public IntPtr hostApiSpecificStreamInfo;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate PaStreamCallbackResult PaStreamCallbackDelegate(IntPtr input, IntPtr output, uint frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, IntPtr userData);

        [DllImport(PortAudioLibrary)]
        public static extern PaError Pa_Initialize();

        [DllImport(PortAudioLibrary)]
        public static extern PaError Pa_Terminate();

        [DllImport(PortAudioLibrary)]
        public static extern int Pa_GetHostApiCount();

        [DllImport(PortAudioLibrary)]
        public static extern int Pa_GetDeviceCount();

        [DllImport(PortAudioLibrary, EntryPoint = "Pa_GetHostApiInfo")]
        private static extern IntPtr Pa_GetHostApiInfoPtr(int hostApi);

        public static PaHostApiInfo Pa_GetHostApiInfo(int hostApi)
        {
            return (PaHostApiInfo)Marshal.PtrToStructure(Pa_GetHostApiInfoPtr(hostApi), typeof(PaHostApiInfo));
        }

        [DllImport(PortAudioLibrary, EntryPoint = "Pa_GetDeviceInfo")]
        private static extern IntPtr Pa_GetDeviceInfoPtr(int device);

        public static PaDeviceInfo Pa_GetDeviceInfo(int device)
        {
            return (PaDeviceInfo)Marshal.PtrToStructure(Pa_GetDeviceInfoPtr(device), typeof(PaDeviceInfo));
        }

        [DllImport(PortAudioLibrary, EntryPoint = "Pa_OpenStream")]
        private static extern PaError Pa_OpenStream(out IntPtr stream, IntPtr inputParameters, IntPtr outputParameters, double sampleRate, ulong framesPerBuffer, ulong streamFlags, PaStreamCallbackDelegate streamCallback, IntPtr userData);

        /// <summary>
        /// Opens a stream; a null parameter set leaves that direction out, a null callback makes it a
        /// blocking (read/write) stream.
        /// </summary>
        public static PaError Pa_OpenStream(out IntPtr stream, PaStreamParameters? inputParameters, PaStreamParameters? outputParameters, double sampleRate, uint framesPerBuffer, PaStreamCallbackDelegate streamCallback, IntPtr userData)
        {
            IntPtr input = ToNative(inputParameters);
            IntPtr output = ToNative(outputParameters);
            try
            {
                return Pa_OpenStream(out stream, input, output, sampleRate, framesPerBuffer, 0, streamCallback, userData);
            }
            finally
            {
                Marshal.FreeHGlobal(input);
                Marshal.FreeHGlobal(output);
            }
        }

        private static IntPtr ToNative(PaStreamParameters? parameters)
        {
            if (!parameters.HasValue)
                return IntPtr.Zero;
            IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PaStreamParameters)));
            Marshal.StructureToPtr(parameters.Value, native, false);
            return native;
        }

        [DllImport(PortAudioLibrary)]
        public static extern PaError Pa_StartStream(IntPtr stream);

        [DllImport(PortAudioLibrary)]
        public static extern PaError Pa_StopStream(IntPtr stream);

        [DllImport(PortAudioLibrary)]
        public static extern PaError Pa_CloseStream(IntPtr stream);

        [DllImport(PortAudioLibrary, EntryPoint = "Pa_WriteStream")]
        private static extern PaError Pa_WriteStream(IntPtr stream, float[] buffer, ulong frames);

        public static PaError Pa_WriteStream(IntPtr stream, float[] buffer, uint frames)
        {
            return Pa_WriteStream(stream, buffer, (ulong)frames);
        }
    }
}
