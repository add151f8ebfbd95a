/*
 * Creates and checks the on-disk tree under a chosen folder: eight subfolders under DB, plus
 * resource files written into DB/Version. Build must run before AddAttys, because AddAttys returns
 * false when the Version folder does not exist yet. FoldersExist later confirms the result when a
 * minilab's settings are loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AgfaSetup
{
	public class BuildFolders
	{
		/// <summary>
		/// CreateDirectory also creates DB and any missing parent folders, and it leaves existing
		/// folders alone, so running Build twice is harmless. Any exception returns false, possibly
		/// after some folders were already made.
		/// </summary>
		public static bool Build(string folder)
		{
			try
			{
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Data"));
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Delete"));

				Directory.CreateDirectory(Path.Combine(folder, "DB", "Pict"));
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Prot"));
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Recv"));
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Send"));
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Serialize"));
				Directory.CreateDirectory(Path.Combine(folder, "DB", "Version"));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Same folders as Build, spelt the same way, so they match on case-sensitive file
		/// systems too.
		/// </summary>
		static List<string> Folders(string folder)
		{
			return new List<string>()
			{
				Path.Combine(folder, "DB", "Data"),
				Path.Combine(folder, "DB", "Delete"),
				Path.Combine(folder, "DB", "Pict"),
				Path.Combine(folder, "DB", "Prot"),
				Path.Combine(folder, "DB", "Recv"),
				Path.Combine(folder, "DB", "Send"),
				Path.Combine(folder, "DB", "Serialize"),
				Path.Combine(folder, "DB", "Version")
			};
		}
		/// <summary>
		/// Writes nine resources, overwriting existing files. It stops at the first failed write
		/// and returns false, and any files written before that point stay on disk.
		/// </summary>
		public static bool AddAttys(string folder)
		{
			var versionFolder = Path.Combine(folder,"DB", "Version");
			if (Directory.Exists(versionFolder))
			{
				if (!WriteFile(Properties.Resources.RefuseAtty, Path.Combine(versionFolder, @"RefuseAtty.ini"))) return false;
				if (!WriteFile(Properties.Resources.atty_4_05, Path.Combine(versionFolder, @"atty_4_05.txt"))) return false;
				if (!WriteFile(Properties.Resources.atty_4_2, Path.Combine(versionFolder, @"atty_4_2.txt"))) return false;
				if (!WriteFile(Properties.Resources.attybits_4_05, Path.Combine(versionFolder, @"attybits_4_05.txt"))) return false;
				if (!WriteFile(Properties.Resources.attybits_4_2, Path.Combine(versionFolder, @"attybits_4_2.txt"))) return false;
				if (!WriteFile(Properties.Resources.completion_4_05, Path.Combine(versionFolder, @"completion_4_05.txt"))) return false;
				if (!WriteFile(Properties.Resources.completion_4_2, Path.Combine(versionFolder, @"completion_4_2.txt"))) return false;
				if (!WriteFile(Properties.Resources.content_4_05, Path.Combine(versionFolder, @"content_4_05.txt"))) return false;
				if (!WriteFile(Properties.Resources.content_4_2, Path.Combine(versionFolder, @"content_4_2.txt"))) return false;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Any exception from writing, such as a bad path or denied access, becomes a false result.
		/// </summary>
		static bool WriteFile(string contents, string filename)
		{
			try
			{
				File.WriteAllText(filename, contents);
				return true;
			}
			catch (Exception) { return false; }

		}

		/// <summary>
		/// Requires all eight folders and eight of the nine files written by AddAttys;
		/// RefuseAtty.ini is not checked, so a missing copy of it does not make this return false.
		/// </summary>
		public static bool FoldersExist(string agfaDbFolder)
		{
			if (string.IsNullOrEmpty(agfaDbFolder)) return false;

			if (Folders(agfaDbFolder).Any(variable => !Directory.Exists(variable))) return false;

			var versionFolder = Path.Combine(agfaDbFolder, "DB", "Version");
			if (!File.Exists(Path.Combine(versionFolder, @"atty_4_05.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"atty_4_2.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"attybits_4_05.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"attybits_4_2.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"completion_4_05.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"completion_4_2.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"content_4_05.txt"))) return false;
			if (!File.Exists(Path.Combine(versionFolder, @"content_4_2.txt"))) return false;
			return true;
		}
	}
}
