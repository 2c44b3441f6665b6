// Stand-in for the instrument drivers' common SCPI command channel (VISA/GPIB/TCP), which needs a
// real instrument: it keeps each setting written ("HEADER value") and answers a query
// ("HEADER?") with the value last written; *IDN? gives the model, *OPC? gives 1.
using System.Collections.Generic;

namespace MotoEquipment
{
	public class Instrument
	{
		protected readonly SortedList<string, string> settings = new SortedList<string, string>();

		public Instrument(string model)
		{
			Model = model;
		}

		public string Model { get; private set; }

		public void Write(string output)
		{
			string[] parts = output.Trim().Split(new[] { ' ' }, 2);
			if (parts[0] == "*RST")
			{
				settings.Clear();
			}
			else if (parts.Length > 1)
			{
				settings[parts[0].ToUpperInvariant()] = parts[1];
			}
		}

		public string Read(string output)
		{
			string query = output.Trim().ToUpperInvariant();
			if (query == "*IDN?")
			{
				return "stand-in," + Model;
			}
			if (query == "*OPC?")
			{
				return "1";
			}
			string value;
			return settings.TryGetValue(query.TrimEnd('?'), out value) ? value : string.Empty;
		}

		public string ReadOPC()
		{
			return Read("*OPC?");
		}

		protected void Set(string name, object value)
		{
			settings[name.ToUpperInvariant()] = System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		protected double GetDouble(string name)
		{
			string value;
			return settings.TryGetValue(name.ToUpperInvariant(), out value) && value.Length > 0 ? double.Parse(value, System.Globalization.CultureInfo.InvariantCulture) : 0.0;
		}

		protected string Get(string name)
		{
			string value;
			return settings.TryGetValue(name.ToUpperInvariant(), out value) ? value : string.Empty;
		}
	}
}
