/*
 * Names the help pages GetWebSite can open. The trailing aliases share values, so they open their
 * target's page.
 */
namespace OMInterfaces.ProcessStart
	{
	public enum UrlAddress
		{
		OrderManager,
		MinilabSetup,
		Mainsettings,
		Imagesorting,
		KioskConnector,
		Indexprints,
		Backprints,
		NoritsuDpof,
		EpsonDpof,
		WinPrinter,
		Wallet,
		Darkroom,
		Hotfolder,
		SldConnector,
		// Other names for the pages above.
		OrderManagerHelp = OrderManager,
		UserGuide = OrderManager,
		WebHotfolder = Hotfolder
		}
	}
