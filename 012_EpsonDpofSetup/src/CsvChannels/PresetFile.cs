using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using OMInterfaces.Channels;

namespace CsvChannels
{
	/// <summary>
	/// Reads a preset list exported as CSV: one preset a line, its name in the first field and an
	/// optional description in the second. Fields may be quoted ("a, b" and "" for a quote).
	/// Blank lines and repeated names are skipped; sizes are not in the file and stay null.
	/// </summary>
	public static class PresetFile
	{
		public static List<ChData> Read(string file)
		{
			var list = new List<ChData>();
			foreach (var line in File.ReadAllLines(file))
			{
				var fields = Split(line);
				var name = fields[0].Trim();
				if (name.Length == 0 || list.Any(p => p.Channel == name)) continue;
				list.Add(new ChData { Channel = name, Description = fields.Count > 1 ? fields[1].Trim() : name });
			}
			return list;
		}

		static List<string> Split(string line)
		{
			var fields = new List<string>();
			var field = new StringBuilder();
			var quoted = false;
			for (var i = 0; i < line.Length; i++)
			{
				var c = line[i];
				if (quoted)
				{
					if (c != '"') field.Append(c);
					else if (i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
					else quoted = false;
				}
				else if (c == '"') quoted = true;
				else if (c == ',')
				{
					fields.Add(field.ToString());
					field.Clear();
				}
				else field.Append(c);
			}
			fields.Add(field.ToString());
			return fields;
		}
	}
}
