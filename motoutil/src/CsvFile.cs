using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Moto
{
	/// <summary>
	/// A CSV table (RFC 4180: commas, double quotes around fields that hold commas, quotes or line
	/// breaks); the first line holds the headers, and each row can be read keyed by header.
	/// </summary>
	public class CsvFile : IEnumerable<SortedList<string, string>>
	{
		public CsvFile()
		{
			Headers = new List<string>();
			Rows = new List<List<string>>();
		}

		public List<string> Headers { get; set; }
		public List<List<string>> Rows { get; private set; }

		public SortedList<string, string> this[int index]
		{
			get
			{
				SortedList<string, string> row = new SortedList<string, string>();
				for (int i = 0; i < Headers.Count; i++)
				{
					row[Headers[i]] = i < Rows[index].Count ? Rows[index][i] : string.Empty;
				}
				return row;
			}
		}

		public void LoadFile(string fileName)
		{
			Load(File.ReadText(fileName));
		}

		public void Load(string csvText)
		{
			List<List<string>> lines = Parse(csvText);
			Headers = lines.Count > 0 ? lines[0] : new List<string>();
			Rows = lines.Skip(1).ToList();
		}

		public void SaveFile(string fileName)
		{
			SaveFile(fileName, true);
		}

		public void SaveFile(string fileName, bool writeHeaders)
		{
			StringBuilder text = new StringBuilder();
			foreach (List<string> line in (writeHeaders ? new[] { Headers } : new List<string>[0]).Concat(Rows))
			{
				text.Append(string.Join(",", line.Select(Quote))).Append("\r\n");
			}
			File.WriteText(fileName, text.ToString());
		}

		public IEnumerator<SortedList<string, string>> GetEnumerator()
		{
			return Enumerable.Range(0, Rows.Count).Select(i => this[i]).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private static string Quote(string field)
		{
			field = field ?? string.Empty;
			return field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
		}

		private static List<List<string>> Parse(string text)
		{
			List<List<string>> lines = new List<List<string>>();
			List<string> line = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else if (c == '"')
					{
						quoted = false;
					}
					else
					{
						field.Append(c);
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == ',')
				{
					line.Add(field.ToString());
					field.Clear();
				}
				else if (c == '\n' || c == '\r')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					line.Add(field.ToString());
					field.Clear();
					lines.Add(line);
					line = new List<string>();
				}
				else
				{
					field.Append(c);
				}
			}
			if (field.Length > 0 || line.Count > 0)
			{
				line.Add(field.ToString());
				lines.Add(line);
			}
			return lines;
		}
	}
}
