using System;

namespace PBKDF2
{
    /// <summary>
    /// Represents a pseudo random function used in key derivation.
    /// </summary>
    public interface IPseudoRandomFunction : IDisposable
    {
        /// <summary>
        /// Size in bytes of the value returned by Transform.
        /// </summary>
        int HashSize { get; }

        /// <summary>
        /// Applies the function to the given input.
        /// </summary>
        /// <param name="input">Data to be transformed.</param>
        /// <returns>The transformed data.</returns>
        byte[] Transform(byte[] input);
    }
}
