using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;


namespace PBKDF2
{
    /// <summary>
    /// Implements the HMAC pseudo random function used in the PBKDF2 algorithm.
    /// </summary>
    public sealed class HMACPseudoRandomFunction<T> : HMACPseudoRandomFunction where T : HMAC
    {
        /// <summary>
        /// T must have a public constructor that takes the key as byte[], because the base builds
        /// it through that constructor.
        /// </summary>
        public HMACPseudoRandomFunction(byte[] input)
            : base(typeof(T), input)
        {
        }
    }


    /// <summary>
    /// Implements the HMAC pseudo random function used in the PBKDF2 algorithm.
    /// </summary>
    public abstract class HMACPseudoRandomFunction : IPseudoRandomFunction, IDisposable
    {
        private HMAC hmac;

        // To detect redundant calls
        private bool disposed = false;

        // Compiled constructors
        private static readonly Dictionary<Type, Func<byte[], HMAC>> constructors
            = new Dictionary<Type, Func<byte[], HMAC>>();


        /// <summary>
        /// Initializes a new <see cref="HMACPseudoRandomFunction"/> instance that uses the specified
        /// <see cref="HMAC"/> class.
        /// </summary>
        protected HMACPseudoRandomFunction(Type hmacType, byte[] input)
        {
            Func<byte[], HMAC> constructor = GetConstructor(hmacType);
            hmac = constructor(input);
        }

        /// <summary>
        /// Gets a compiled constructor for an <see cref="HMAC"/> class of the specified type.
        /// </summary>
        /// <returns>
        /// A delegate that takes a byte array as an argument and that returns an instance
        /// of a class that derives from <see cref="HMAC"/>.
        /// </returns>
        protected Func<byte[], HMAC> GetConstructor(Type type)
        {
            Func<byte[], HMAC> constructor;
            // Only a miss compiles an expression. Later instances of the same type reuse the
            // delegate instead of calling through reflection each time.
            if (!constructors.TryGetValue(type, out constructor))
            {
                // If the type has no public constructor taking byte[], this returns null and
                // Expression.New throws.
                ConstructorInfo constructorInfo = type.GetConstructor(new Type[] { typeof(byte[]) });
                ParameterExpression input = Expression.Parameter(typeof(byte[]), "key");
                constructor = Expression.Lambda<Func<byte[], HMAC>>(
                    Expression.New(constructorInfo, input), input).Compile();
                constructors.Add(type, constructor);
            }

            return constructor;
        }


        /// <summary>
        /// Gets the length in bytes of the results of the pseudo random function.
        /// </summary>
        public int HashSize
        {
            // HMAC reports the size in bits. For example, HMACSHA256 gives 256 / 8 = 32 bytes and
            // HMACSHA512 gives 64.
            get { return hmac.HashSize / 8; }
        }

        /// <summary>
        /// Applies the cryptographic function to the given input.
        /// </summary>
        /// <param name="input">The input sequence.</param>
        /// <returns>The transformed input.</returns>
        public byte[] Transform(byte[] input)
        {
            // The HMAC keeps the key from construction and resets after each hash, so the same
            // input always gives the same output.
            return hmac.ComputeHash(input);
        }


        /// <summary>
        /// Releases all resources used by the current instance.
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing. After disposal hmac is null, so
            // HashSize and Transform throw NullReferenceException.
            if (!disposed)
            {
                // Clear releases the HMAC together with the key it holds.
                hmac.Clear();
                hmac = null;

                disposed = true;
            }
        }
    }


    /// <summary>
    /// This is a fixed SHA-512 variant with no reflection, and HashSize is 512 / 8 = 64. The
    /// constructor is protected, so only derived classes can create it.
    /// </summary>
    public class HMACSHA512PseudoRandomFunction : IPseudoRandomFunction, IDisposable
    {
        private HMAC hmac;

        // To detect redundant calls
        private bool disposed = false;


        /// <summary>
        /// Initializes a new <see cref="HMACSHA512PseudoRandomFunction"/> instance that uses
        /// <see cref="HMACSHA512"/>.
        /// </summary>
        protected HMACSHA512PseudoRandomFunction(byte[] input)
        {
            hmac = new HMACSHA512(input);
        }


        /// <summary>
        /// Gets the length in bytes of the results of the pseudo random function.
        /// </summary>
        public int HashSize
        {
            get { return hmac.HashSize / 8; }
        }

        /// <summary>
        /// Applies the cryptographic function to the given input.
        /// </summary>
        /// <param name="input">The input sequence.</param>
        /// <returns>The transformed input.</returns>
        public byte[] Transform(byte[] input)
        {
            return hmac.ComputeHash(input);
        }


        /// <summary>
        /// Releases all resources used by the current instance.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                hmac.Clear();
                hmac = null;

                disposed = true;
            }
        }
    }
}
