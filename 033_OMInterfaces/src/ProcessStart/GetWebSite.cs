/*
 * Opens help pages in the default browser. The enum overload maps each UrlAddress to a fixed page
 * address and hands it to the shell, while the string overload passes the given URL straight
 * through. Both swallow any exception from Process.Start, so a failed launch gives the caller no
 * signal.
 */
using System;
using System.Diagnostics;

namespace OMInterfaces.ProcessStart
	{
	public static class GetWebSite
		{
		private const string OrderManager = "https://labhelp.example/";
		private const string MinilabSetup = "https://labhelp.example/MinilabSetup";
		private const string Mainsettings = "https://labhelp.example/mainsettings";
		private const string Imagesorting = "https://labhelp.example/imagesorting";
		private const string KioskConnector = "https://labhelp.example/Kiosk/KioskConnector";
		private const string Indexprints = "https://labhelp.example/indexprints";
		private const string Backprints = "https://labhelp.example//setup/backprints";
		private const string EpsonDpof = "https://labhelp.example/Setup/EpsonDpof";
		private const string NoritsuDpof = "https://labhelp.example/Setup/NoritsuDpof";
		private const string WinPrinter = "https://labhelp.example/Setup/WindowsPrinter";
		private const string Wallet = "https://labhelp.example/Setup/WalletSetup";
		private const string Darkroom = "https://labhelp.example/Setup/DarkroomPro";
		private const string Hotfolder = "https://labhelp.example/Setup/HotfolderSetup";
		private const string SldConnector = "https://labhelp.example/Setup/SldConnector";

		/// <summary>
		/// Aliases such as UserGuide have the same value as OrderManager, so they match the same
		/// case. Any value outside the fourteen named cases returns without starting anything.
		/// </summary>
		public static void StartProcess(UrlAddress urlAddress)
			{
			string address;
			switch (urlAddress)
				{
				case UrlAddress.OrderManager:
					address = OrderManager;
					break;
				case UrlAddress.MinilabSetup:
					address = MinilabSetup;
					break;
				case UrlAddress.Mainsettings:
					address = Mainsettings;
					break;
				case UrlAddress.Imagesorting:
					address = Imagesorting;
					break;
				case UrlAddress.KioskConnector:
					address = KioskConnector;
					break;
				case UrlAddress.Indexprints:
					address = Indexprints;
					break;
				case UrlAddress.Backprints:
					address = Backprints;
					break;
				case UrlAddress.NoritsuDpof:
					address = NoritsuDpof;
					break;
				case UrlAddress.EpsonDpof:
					address = EpsonDpof;
					break;
				case UrlAddress.WinPrinter:
					address = WinPrinter;
					break;
				case UrlAddress.Wallet:
					address = Wallet;
					break;
				case UrlAddress.Darkroom:
					address = Darkroom;
					break;
				case UrlAddress.Hotfolder:
					address = Hotfolder;
					break;
				case UrlAddress.SldConnector:
					address = SldConnector;
					break;
				default:
					return;
				}

			try
				{
				// UseShellExecute must be true so that an address opens through its registered
				// handler instead of being run as an executable file.
				Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
				}
			catch (Exception)
				{
				// ignored
				}
			}

		/// <summary>
		/// Takes any address the caller builds, without going through the UrlAddress table.
		/// </summary>
		public static void StartProcess(string url)
			{
			try
				{
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
				}
			catch (Exception)
				{
				// ignored
				}
			}
		}
	}
