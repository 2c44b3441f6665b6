/*
 * Forwards encryption, decryption, random bytes, hashing, code creation and checking, string
 * encryption and an integrity check to a type named "Security", casting each result to the
 * declared return type.
 */
using System;
using IMoto;
using System.IO;

namespace TorneTo
{
	public class SecurityWrapper : Wrapper, ISecurity
	{
		private string TAG  { get { return GetType().FullName; } }

		public SecurityWrapper() : base()
		{
			DefaultAssemblyName = "motoutil";
			WrappedTypeName = "Security";
			IsStatic = true;
		}

		public void Encrypt(byte[] key, CryptoType type, Stream inputData, Stream outputData)
		{
			// Passing the array itself selects Invoke(string, object[]), so these four values
			// become the target's four arguments; the IV overloads below pass five and so reach
			// the five-parameter target method.
			Invoke("Encrypt", new object[] { key, type, inputData, outputData } );
		}
		public void Decrypt(byte[] key, CryptoType type, Stream inputData, Stream outputData)
		{
			Invoke("Decrypt", new object[] { key, type, inputData, outputData } );
		}
		public void Encrypt(byte[] key, byte[] hardcodedIv, CryptoType type, Stream inputData, Stream outputData)
		{
			Invoke("Encrypt", new object[] { key, hardcodedIv, type, inputData, outputData } );
		}
		public void Decrypt(byte[] key, byte[] hardcodedIv, CryptoType type, Stream inputData, Stream outputData)
		{
			Invoke("Decrypt", new object[] { key, hardcodedIv, type, inputData, outputData } );
		}

		public byte[] RandomBytes(int length)
		{
			return (byte[])Invoke("RandomBytes", length);
		}
		public string Hash(string input)
		{
			return (string)Invoke("Hash", input);
		}
		public bool HashCheck(string input, string existingHash)
		{
			return (bool)Invoke("HashCheck", input, existingHash);
		}
		public string SecretCode(string input)
		{
			return (string)Invoke("SecretCode", input);
		}
		public string SecretDateCode(System.DateTime input)
		{
			return (string)Invoke("SecretDateCode", input);
		}
		public string SecretCodeCheck(string code)
		{
			return (string)Invoke("SecretCodeCheck", code);
		}
		public System.DateTime SecretDateCodeCheck(string code)
		{
			// DateTime is a value type, so the returned object is unboxed and a null result throws
			// rather than giving a default date.
			return (System.DateTime)Invoke("SecretDateCodeCheck", code);
		}
		public string GetMD5Hash(byte[] inputBytes)
		{
			return (string)Invoke("GetMD5Hash", inputBytes);
		}
		public string EncryptString(string plaintextString)
		{
			return (string)Invoke("EncryptString", plaintextString);
		}
		public string DecryptString(string encryptedString)
		{
			return (string)Invoke("DecryptString", encryptedString);
		}
		/// <summary>
		/// No arguments are passed, so the target's parameterless IntegrityCheck is the one
		/// selected.
		/// </summary>
		public bool IntegrityCheck()
		{
			return (bool)Invoke("IntegrityCheck");
		}
	}
}
