using System.IO;
using IMoto;
using Newtonsoft.Json;

namespace Moto
{
	/// <summary>
	/// Objects to and from JSON text and files. Callers use the static members; the loader serves
	/// an instance as ISerialize.
	/// </summary>
	public class Serialize : ISerialize
	{
		public static string DumpString(object value)
		{
			return JsonConvert.SerializeObject(value, Formatting.Indented);
		}

		public static T LoadString<T>(string text)
		{
			return JsonConvert.DeserializeObject<T>(text);
		}

		public static T Load<T>(string path)
		{
			return LoadString<T>(File.ReadText(path));
		}

		public static void Dump(string path, object value)
		{
			File.WriteText(path, DumpString(value));
		}

		string ISerialize.DumpString(object value) { return DumpString(value); }
		T ISerialize.LoadString<T>(string text) { return LoadString<T>(text); }
	}
}
