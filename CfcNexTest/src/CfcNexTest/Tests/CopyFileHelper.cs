/*
 * Locates a signed XML flash file on disk and computes cached MD5 hex digests of strings.
 * CopyFileFrom first passes a folder or path to Moto.Rsd.DownloadFile. It then accepts either the
 * exact file named by remotefile or, when remotefile is a folder, the first XML file in it whose
 * text contains MD5=". ComputeMd5Hash keeps a static dictionary shared by all callers in the
 * process, so each distinct string is hashed only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using EllaNo;

namespace CfcNexTest.Tests
{
	/// <summary>
	/// Copy file utility class, copy file from configured share TestFile location
	/// </summary>
	public class CopyFileHelper
	{
        /// <summary>
        /// Keyed by the input string itself, not by a file path. Entries are never removed, so it
        /// grows with every distinct string hashed.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
        protected static bool AddTimeToLogMessage = true;
		public static string LOCAL_DIR_PATH = "c:\\prod\\codeplugs\\downloadedfiles";

		public delegate void DisplayMessageToUI(string message);

        /// <summary>
        /// Encodes contents with the system default code page before hashing, so the same text can
        /// hash differently on machines with different code pages. The 16 digest bytes become 32
        /// uppercase hex characters: BitConverter gives "AB-01-..." and the dashes are stripped to
        /// give "AB01...".
        /// </summary>
        public static string ComputeMd5Hash(String contents)
        {
            
            if (CopyFileHelper.computedmd5hash.ContainsKey(contents) == true)
            {
                return CopyFileHelper.computedmd5hash[contents];
            }

            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytes = System.Text.Encoding.Default.GetBytes(contents);
            String filemd5hash = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
            
            // The key is checked again and any exception from Add is swallowed, so a failed cache
            // insert still returns the hash just computed.
            try
            {
                if (CopyFileHelper.computedmd5hash.ContainsKey(contents) == false)
                {
                    CopyFileHelper.computedmd5hash.Add(contents, filemd5hash);
                }
            }
            catch (Exception)
            {
            }

            return filemd5hash;
        }

		/// <summary>
        /// Copy file from configured share TestFile location
		/// </summary>
		/// <param name="remotefile"></param>
		/// <param name="localfile"></param>
		/// <returns></returns>
        public static bool CopyFileFrom(string remotefile, LoggingLibrary.LoggingProxy Logger, DisplayMessageToUI displaydelegate, out string localfile, out string error)
		{
            string DeclaringTypeName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            string fileName = Path.GetFileName(remotefile);
            // For flashfile.xml or servicefile.xml the containing folder is passed on. Any other
            // value, including a folder path, is passed unchanged.
            string tempFlashXmlFolder = fileName == "flashfile.xml" || fileName == "servicefile.xml" ? Path.GetDirectoryName(remotefile) : remotefile;

            // Runs before the existence checks below, which then test whatever is on disk once it
            // returns.
            Moto.Rsd.DownloadFile(tempFlashXmlFolder, true);
            
            // An existing file is accepted as is, without checking its contents for an MD5
            // attribute.
            if (File.Exists(remotefile))
            {// remotefile=local full path to the file
                localfile = remotefile;
                error = string.Empty;
                if (Logger != null)
                {
                    Logger.LogMessage(DeclaringTypeName,
                        MethodName, String.Format("Specified XML flash file {0} found", remotefile),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                return true;
            }
            else if (Directory.Exists(remotefile))
            {// remotefile= local path to the folder
                // Takes the first match in the order Directory.GetFiles returns, which the file
                // system decides.
                foreach (string i in Directory.GetFiles(remotefile, "*.xml"))
                {
                    // Tests the whole path, so any file whose path contains default_flash.xml is
                    // skipped.
                    if (!i.Contains("default_flash.xml"))
                    {
                        using (StreamReader reader = new StreamReader(i))
                        {
                            // Reads the whole file and only looks for the text MD5=" anywhere in
                            // it. The hash itself is not validated.
                            if (reader.ReadToEnd().Contains("MD5=\""))
                            {
                                localfile = i;
                                error = string.Empty;
                                if (Logger != null)
                                {
                                    Logger.LogMessage(DeclaringTypeName,
                                        MethodName, String.Format("Found XML flash file {0}", i),
                                        TraceEventType.Information, AddTimeToLogMessage);
                                }

                                return true;
                            }
                        }
                    }
                }
                if (Logger != null)
                {
                    Logger.LogMessage(DeclaringTypeName,
                        MethodName, String.Format("No valid XML flash file found in {0}", remotefile),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            else
            {
                if (Logger != null)
                {
                    Logger.LogMessage(DeclaringTypeName,
                        MethodName, String.Format("XML flash file {0} not found", remotefile),
                        TraceEventType.Information, AddTimeToLogMessage);
                }
                
            }
            // Reached when a folder has no qualifying XML or the path does not exist. Both out
            // values are still assigned, as out parameters require.
            localfile = string.Empty;
            error = "No valid signed xml flash file";
            return false;
            
		}
	}
}
