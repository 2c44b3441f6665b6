using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Moto
{
	/// <summary>
	/// Culture and translations. The culture is the one named by the environment variable
	/// MOTO_CULTURE, else the system's. Translations of the culture are read from
	/// Locale/&lt;culture&gt;.json in the common storage folder (a JSON object, text → translation;
	/// the language's file, e.g. de.json, where no file names the full culture), friendly names
	/// from Locale/FriendlyNames.json (name → friendly name). A text without a translation stays
	/// as it is.
	/// </summary>
	public class Locale
	{
		private static SortedList<string, string> xlations;
		private static SortedList<string, string> friendlyNames;

		/// <summary>
		/// Makes the culture the program's and every new thread's, and loads its translations.
		/// </summary>
		public static void SetDefaultCulture()
		{
			string name = Environment.GetEnvironmentVariable("MOTO_CULTURE");
			CultureInfo culture = string.IsNullOrEmpty(name) ? CultureInfo.InstalledUICulture : CultureInfo.GetCultureInfo(name);
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
			xlations = null;
		}

		public static SortedList<string, string> Xlations
		{
			get
			{
				if (xlations == null)
				{
					CultureInfo culture = CultureInfo.CurrentUICulture;
					xlations = LoadTable(culture.Name) ?? LoadTable(culture.TwoLetterISOLanguageName) ?? new SortedList<string, string>();
				}
				return xlations;
			}
			set { xlations = value; }
		}

		public static string Xlate(string text)
		{
			string translation;
			return text != null && Xlations.TryGetValue(text, out translation) ? translation : text;
		}

		public static SortedList<string, string> FriendlyNames
		{
			get
			{
				if (friendlyNames == null)
				{
					friendlyNames = LoadTable("FriendlyNames") ?? new SortedList<string, string>();
				}
				return friendlyNames;
			}
		}

		/// <summary>
		/// The name's friendly name, else the name with its underscores as spaces; translated.
		/// </summary>
		public static string FriendlyName(string text)
		{
			string friendly;
			return Xlate(FriendlyNames.TryGetValue(text, out friendly) ? friendly : text.Replace('_', ' '));
		}

		/// <summary>
		/// Translates the texts of the control and of all controls in it.
		/// </summary>
		public static void XlateUx(Control control)
		{
			control.Text = Xlate(control.Text);
			foreach (Control child in control.Controls)
			{
				XlateUx(child);
			}
		}

		private static SortedList<string, string> LoadTable(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string path = Path.Combine(Path.Combine(File.CommonStorageDir, "Locale"), name + ".json");
			return System.IO.File.Exists(path) ? Serialize.Load<SortedList<string, string>>(path) : null;
		}
	}
}
