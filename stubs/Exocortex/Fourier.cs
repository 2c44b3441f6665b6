// Stand-in for the Exocortex.DSP library's FFT (not served by NuGet): the one call the audio test set
// makes, an in-place, unnormalized radix-2 complex FFT over interleaved real/imaginary floats.
using System;

namespace Exocortex.DSP
{
    public enum FourierDirection
    {
        Forward = 1,
        Backward = -1
    }

    public static class Fourier
    {
        /// <summary>
        /// data holds length complex values as re,im pairs; length must be a power of two.
        /// </summary>
        public static void FFT(float[] data, int length, FourierDirection direction)
        {
            if (length <= 0 || (length & (length - 1)) != 0)
                throw new ArgumentOutOfRangeException("length", "length must be a power of two");
            for (int i = 1, j = 0; i < length; i++)
            {
                int bit = length >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    float t = data[2 * i]; data[2 * i] = data[2 * j]; data[2 * j] = t;
                    t = data[2 * i + 1]; data[2 * i + 1] = data[2 * j + 1]; data[2 * j + 1] = t;
                }
            }
            for (int size = 2; size <= length; size <<= 1)
            {
                double angle = -(int)direction * 2 * Math.PI / size;
                for (int start = 0; start < length; start += size)
                {
                    for (int k = 0; k < size / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = 2 * (start + k), b = 2 * (start + k + size / 2);
                        double xr = data[b] * wr - data[b + 1] * wi;
                        double xi = data[b] * wi + data[b + 1] * wr;
                        data[b] = (float)(data[a] - xr); data[b + 1] = (float)(data[a + 1] - xi);
                        data[a] = (float)(data[a] + xr); data[a + 1] = (float)(data[a + 1] + xi);
                    }
                }
            }
        }
    }
}
