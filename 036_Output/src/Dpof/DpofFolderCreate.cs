/*
 * Picks an unused order folder name under the output folder, creates it with a MISC subfolder and
 * an optional image subfolder, and returns a DpofFolder describing them. Without the
 * extended-order flag the name is the first free seven-digit sequence number. With the flag it is
 * the order number plus a collision counter and a size taken from the job name.
 */
using Converter;
using OMPrintInterfaces;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Output.Dpof
{
	public class DpofFolderCreate
	{
		private readonly bool _extendedOrder;
		private readonly string _outFolder;
		private const string MiscFolder = "MISC";

		public DpofFolderCreate(string outFolder, bool extendedOrder)
		{
			_outFolder = outFolder;
			_extendedOrder = extendedOrder;
		}

		public async Task<DpofFolder> CreateFolderAsync(string orderNumber, string jobName, string imageFolder)
		{
			string orderFolderPath;
			try
			{
				orderFolderPath = GetOrderFolder(_outFolder, _extendedOrder, jobName, orderNumber);
			}
			catch (Exception ex)
			{
				throw new Exception("Cannot create folder", ex);
			}
			var dpofFolder = new DpofFolder(MiscFolder, imageFolder);
			try
			{
				// The assignment stores the created path and derives the misc and image folder
				// paths from it. A failure here is rethrown with its message only.
				dpofFolder.OrderFolder = await FileHelper.DirectoryCreateAsync(orderFolderPath);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
			try
			{
				await FileHelper.DirectoryCreateAsync(Path.Combine(orderFolderPath, MiscFolder));
				if (!string.IsNullOrWhiteSpace(imageFolder))
				{
					await FileHelper.DirectoryCreateAsync(Path.Combine(orderFolderPath, imageFolder));
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Cannot create folder", ex);
			}
			return dpofFolder;
		}

		private string GetOrderFolder(string outFolder, bool extendedorder, string jobName, string backprintInputsOrdernumber)
		{
			string orderpath;
			if (!extendedorder)
			{
				orderpath = GetNextSeqOrderFolder(outFolder);
			}
			else
			{
				// The size part of the folder name comes from the job name.
				var size = RegexFileConverter.ValidNoritsuFilename(jobName);
				orderpath = folderCustom(outFolder, backprintInputsOrdernumber, size);
			}
			return orderpath;
		}

		private string GetNextSeqOrderFolder(string outFolder)
		{
			//read output subfolders
			var orderno = 0;
			var di = new DirectoryInfo(outFolder);
			bool subfolderExists;
			string orderNumberString;
			do
			{
				// Numbers start at 1 and are zero-padded to seven digits. For example, with
				// p0000001 and p0000002 present, the loop stops at 3 and returns
				// outFolder\p0000003.
				orderNumberString = GetOrderNumberString(++orderno);
				subfolderExists = Foldernumberexists(di, orderNumberString);
			}
			while (subfolderExists);
			return Path.Combine(outFolder, "p" + orderNumberString);
		}

		/// <summary>
		/// Recurses with count + 1 until no subfolder matches. For example, order "123" with
		/// p1230_x present gives p1231_size.
		/// </summary>
		private string folderCustom(string subfolder, string ordr, string size, int count = 0)
		{
			var file = ordr + count;
			var newFolder = file;
			if (Foldernumberexists(new DirectoryInfo(subfolder), newFolder))
			{
				return folderCustom(subfolder, ordr, size, count + 1);
			}

			var fullfolder = Path.Combine(subfolder, "p" + newFolder + "_" + size);
			return fullfolder;
		}

		private string GetOrderNumberString(int ordno)
		  => ordno.ToString(CultureInfo.InvariantCulture).PadLeft(7, '0');

		private static bool Foldernumberexists(DirectoryInfo di, string subfolder)
		{
			// The pattern allows any single leading character and anything after the number, so
			// p0000001 and p0000001_4x6 both mark a number as taken.
			var nodirs = di.GetDirectories("?" + subfolder + "*").GetLength(0);
			return nodirs > 0;
		}
	}
}
