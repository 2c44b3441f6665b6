using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace testapplication
{
    /// <summary>
    /// Encrypts correlation files so that only the user (station account) that wrote them can read
    /// them back: the text is protected with the system's data protection (no key is kept here).
    /// </summary>
    public static class CorrelationFileEncryptor
    {
        /// <summary>
        /// Writes the text encrypted to fileName. On failure errorMessage holds the reason.
        /// </summary>
        public static void EncryptTextToFile(string text, string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(fileName, cipher);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Returns the decrypted text of fileName, or null (with errorMessage set) when the file
        /// cannot be read or is not encrypted for this user.
        /// </summary>
        public static string DecryptTextFromFile(string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(fileName), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return null;
            }
        }
    }
}
