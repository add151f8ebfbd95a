using System;
using System.Collections.Generic;

namespace OMInterfaces.MyRalreno
	{
	public class FormatImport
		{
		/// <summary>
		/// Import format names from the MyRalreno product file
		/// </summary>
		/// <param name="fileName">The MyRalreno product file</param>
		/// <returns>A list of format names</returns>
		public List<string> GetFormatList(string fileName)
			{
			// A missing file returns null, not an empty list.
			if (!System.IO.File.Exists(fileName))
				{
				return null;
				}

			List<string> resultlist = new List<string>();
			string[] lines = System.IO.File.ReadAllLines(fileName);
			bool started = false;
			int fpos = 1;
            foreach(string item in lines)
				{
				if (started)
					{
					// Header lines in the section set which column holds "name(EN)". Until one is
					// seen, column 1 is read.
					if (item.StartsWith("#"))
						{
						fpos = Array.IndexOf(item.Split(','), "name(EN)");
						continue;
						}

					string[] line = item.Split(',');
					// Lines with fewer than three fields are skipped.
					if (line.Length > 2 && fpos >= 0)
						{
						resultlist.Add(line[fpos]);
						}
					}

				// Tested after the data branch, so the marker line itself is never read as a
				// format.
				if (item.StartsWith("#") && item.Contains("PRINT FORMATS"))
					{
					started = true;
					}
				}

            return resultlist;
			}
		}
	}
