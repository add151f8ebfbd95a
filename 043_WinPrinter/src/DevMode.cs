using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WinPrinter
{
	/// <summary>
	/// See: http://www.fssi.com/wp-content/uploads/2014/09/sample_code.cs
	/// For relationship between DevMode and PrintTicket
	/// MS documentation for information on these "opaque" structures when using pInvoke: https://msdn.microsoft.com/en-us/library/dd145100(v=vs.85).aspx
	/// Allocaing Unmanaged Memory: https://msdn.microsoft.com/en-us/library/a5a8f8by%28v=vs.110%29.aspx
	/// </summary>
	public static class DevMode
	{
		/// <summary>
		/// Wide-character DocumentProperties. With fMode 0 it returns the byte size the driver
		/// needs for its DEVMODE. With the prompt bit set it returns the dialog result, and a
		/// negative value on error.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW",
		SetLastError = true,
		ExactSpelling = true,
		CallingConvention = CallingConvention.StdCall)]
		private static extern int DocumentProperties(
		IntPtr hwnd,
		IntPtr hPrinter,
		[MarshalAs(UnmanagedType.LPWStr)] string pDeviceName,
		IntPtr pDevModeOutput,
		IntPtr pDevModeInput,
		int fMode);

		/// <summary>
		/// This method uses the PrintTicketConverter class to convert from a PrintTicket into DevModeType, it then converts back to a as a proof of class
		/// that the two are interchangeable
		/// </summary>
		/// <param name="selectedPrintQueuePrintTicket">The PrintTicket to be align with your DevMode settings</param>
		/// <param name="selectedPrintQueue">The printer or print queue that contains the printer driver to accept the DevMode</param>
		/// <returns>The result of the printer settings dialog</returns>
		/// Use this to import a devmode created prior to this
		public static int PrinterSetup(ref PrintTicket selectedPrintQueuePrintTicket, PrintQueue selectedPrintQueue, Window window)
		{
			//New PrinterTicketConverter object to convert DevModeType to WPF's print ticket
			PrintTicketConverter videoTicketConverter = new PrintTicketConverter(selectedPrintQueue.FullName, selectedPrintQueue.ClientPrintSchemaVersion);

			//get the handle for the current window you are creating a printer dialog in
			var hwnd = new WindowInteropHelper(window).Handle;

			//create our devmode
			byte[] myDevMode = videoTicketConverter.ConvertPrintTicketToDevMode(selectedPrintQueuePrintTicket, BaseDevModeType.UserDefault);

			// With fMode 0 and null buffers, this call only asks the driver for the DEVMODE size.
			int retVal1 = DocumentProperties(
				IntPtr.Zero, IntPtr.Zero,
				selectedPrintQueue.FullName,
				IntPtr.Zero, IntPtr.Zero, 0);
			if (retVal1 > myDevMode.Length)
				Array.Resize(ref myDevMode, retVal1);

			// The array is pinned so the garbage collector cannot move it while the driver reads
			// and writes through the raw pointer.
			GCHandle pDevMode = GCHandle.Alloc(myDevMode, GCHandleType.Pinned);
			IntPtr ptrDevMode = pDevMode.AddrOfPinnedObject();
			// The same pinned array is passed as both input and output, so the driver edits
			// myDevMode in place. The conversion below depends on that to pick up the user's
			// choices. 14 is 2|4|8, the same bits as DM_COPY, DM_PROMPT and DM_MODIFY in fModes.
			int retVal = DocumentProperties(
				hwnd, IntPtr.Zero,
				selectedPrintQueue.FullName,
				ptrDevMode, ptrDevMode,
				14/*DM_PROMPT | DM_IN_BUFFER | DM_OUT_BUFFER*/);

			//convert back to printticket
			selectedPrintQueuePrintTicket = videoTicketConverter.ConvertDevModeToPrintTicket(myDevMode);

			pDevMode.Free();

			//clean and dispose 
			videoTicketConverter.Dispose();
			return retVal;
		}

		//this returns a new byte array since it will alocate a new byte array each time.  so create a new array each time.
		public static int PrinterSetup(byte[] myDevMode, string name, Window window, out byte[] newDevMode)
		{
			//get the handle for the current window you are creating a printer dialog in
			var hwnd = new WindowInteropHelper(window).Handle;

			// Pinning keeps the caller's array at a fixed address during the dialog. The driver
			// overwrites it in place, so the caller's array changes too.
			GCHandle pDevMode = GCHandle.Alloc(myDevMode, GCHandleType.Pinned);
			IntPtr ptrDevMode = pDevMode.AddrOfPinnedObject();

			// Output is written back into the input array, so the array must already be the full
			// size the driver expects for this printer.
			int retVal = DocumentProperties(
				hwnd, IntPtr.Zero,
				name,
				ptrDevMode, ptrDevMode,
				14/*DM_PROMPT | DM_IN_BUFFER | DM_OUT_BUFFER*/);

			//copy the updated devmode into a new byte array
			newDevMode = new byte[myDevMode.Length];
			// The copy is taken while the array is still pinned and after the dialog has closed.
			// newDevMode therefore holds whatever the driver left, even when the user cancelled.
			for(int i=0;i<myDevMode.Length;i++)
			{
				newDevMode[i] = myDevMode[i];
			}

			//free our devmode object
			pDevMode.Free();

			return retVal;
		}

		/// <summary>
		/// This method uses the PrintTicketConverter class to convert from a PrintTicket into DevModeType, it then converts back to a as a proof of class
		/// that the two are interchangeable
		/// </summary>
		/// <param name="selectedPrintQueuePrintTicket">The PrintTicket to be align with your DevMode settings</param>
		/// <param name="selectedPrintQueue">The printer or print queue that contains the printer driver to accept the DevMode</param>
		/// <param name="newPrintQueuePrintTicket">The new dev ModePrint Ticket</param>
		/// <returns>1 if the user accepted the settings, 2 if cancelled, negative if error</returns>
		/// Use this to allow the user to adjust a couple of parameters, returns a new printticket based on the original printticket but with new settings.
		public static int PrinterSetup(PrintTicket selectedPrintQueuePrintTicket, string name, int clientPrintSchemaVersion, Window window, out PrintTicket newPrintQueuePrintTicket)
		{

			//New PrinterTicketConverter object to convert DevModeType to WPF's print ticket
			PrintTicketConverter videoTicketConverter = new PrintTicketConverter(name, clientPrintSchemaVersion);

			//Get the number of bytes necessary to hold the DevMode structure.

			int retVal1 = DocumentProperties(
				System.IntPtr.Zero, System.IntPtr.Zero,
				name, System.IntPtr.Zero, System.IntPtr.Zero, 0);

			// The output buffer is sized from the driver's reported DEVMODE size rather than from
			// the converted ticket. The driver may need more bytes than the ticket produces.
			byte[] buffer = new byte[retVal1];
			//get the handle for the current window you are creating a printer dialog in
			var hwnd = new WindowInteropHelper(window).Handle;

			//create our devmode based on what the printticket for the current print job is set to
			byte[] myDevMode = videoTicketConverter.ConvertPrintTicketToDevMode(selectedPrintQueuePrintTicket, BaseDevModeType.UserDefault);

			// Input and output use separate buffers here, so the converted ticket's bytes stay
			// unchanged and only buffer receives the edited settings.
			GCHandle contDevMode = GCHandle.Alloc(myDevMode, GCHandleType.Pinned);
			GCHandle pDevMode = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			IntPtr ptrContDevMode = contDevMode.AddrOfPinnedObject();
			IntPtr ptrDevMode = pDevMode.AddrOfPinnedObject();

			// Use DevMode.dmFields to determine which members were updated by DocumentProperties
			int retVal = DocumentProperties(
				hwnd, IntPtr.Zero,
				name,
				ptrDevMode, ptrContDevMode,
				14/*DM_PROMPT | DM_IN_BUFFER | DM_OUT_BUFFER*/);

			try
			{
				// Only a result of 1 (accepted) converts the edited buffer. Any other result
				// leaves the original ticket in place.
				if (retVal == 1)
				{

					// Job scope keeps only job-level settings from the edited DEVMODE.
					newPrintQueuePrintTicket = videoTicketConverter.ConvertDevModeToPrintTicket(buffer, PrintTicketScope.JobScope);
				}
				else
				{
					// This is the same ticket instance the caller passed in, not a copy.
					newPrintQueuePrintTicket = selectedPrintQueuePrintTicket;
				}
			}
			catch (Exception)
			{
				throw;
			}
			//free our devmode object
			pDevMode.Free();
			contDevMode.Free();

			//clean and dispose 
			videoTicketConverter.Dispose();
			return retVal;
		}

        /// <summary>
        /// Lists the full names of local printers and connected network printers. It returns an
        /// empty array when there are none.
        /// </summary>
        public static string[] GetPrinterNames()
		{
			using (var pq = GetPrintQueueCollection())
			{
				return pq.Select(printer => printer.FullName).ToList().ToArray();
			}
		}

		public static PrintQueue GetPrintQueue(string selectedPrinter)
		{
			// The name must match FullName exactly. The result is null when no queue matches.
			return GetPrintQueueCollection().Where(pqs => pqs.FullName == selectedPrinter).FirstOrDefault<PrintQueue>();
		}

		public static PrintQueueCollection GetPrintQueueCollection()
		{
			using (var ps = new PrintServer())
			{
				// Local covers printers installed on this machine. Connections covers shared
				// printers this user has connected to.
				var pqsc = ps.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

				return pqsc;
			}
		}

        public static byte[] GetDevMode(PrintTicket selectedPrintQueuePrintTicket, PrintQueue selectedPrintQueue)
		{
			//New PrinterTicketConverter object to convert DevModeType to WPF's print ticket
			byte[] myDevMode;
			using (PrintTicketConverter printTicketConverter = new PrintTicketConverter(selectedPrintQueue.FullName, selectedPrintQueue.ClientPrintSchemaVersion))
			{
				//create our devmode
				myDevMode = printTicketConverter.ConvertPrintTicketToDevMode(selectedPrintQueuePrintTicket, BaseDevModeType.UserDefault);
			}
			return myDevMode;
		}

		public static byte[] GetDevMode(PrintTicket selectedPrintQueuePrintTicket, string name, int clientPrintSchemaVersion)
		{
			//New PrinterTicketConverter object to convert DevModeType to WPF's print ticket
			byte[] myDevMode;
			using (PrintTicketConverter printTicketConverter = new PrintTicketConverter(name, clientPrintSchemaVersion))
			{
				//create our devmode
				myDevMode = printTicketConverter.ConvertPrintTicketToDevMode(selectedPrintQueuePrintTicket, BaseDevModeType.UserDefault);
			}
			return myDevMode;
		}

		public static PrintTicket GetPrintTicket(byte[] myDevMode, PrintQueue selectedPrintQueue)
		{
			//New PrinterTicketConverter object to convert DevModeType to WPF's print ticket
			PrintTicketConverter printTicketConverter = new PrintTicketConverter(selectedPrintQueue.FullName, selectedPrintQueue.ClientPrintSchemaVersion);

			return printTicketConverter.ConvertDevModeToPrintTicket(myDevMode);
		}

		public static List<PageSize> GetPageSizes(PrintQueue queue)
		{
			// Width and Height come from the driver's capabilities in WPF units of 1/96 inch. For
			// example, an A4 width of 210 mm gives about 793.7.
			return queue.GetPrintCapabilities().PageMediaSizeCapability.Select(p => new PageSize()
			{
				Name = p.PageMediaSizeName,
				Width = p.Width,
				Height = p.Height
			}).ToList();
		}

		public static PrintTicket GetPrintTicket(byte[] myDevMode, string fullName, int clientPrintSchemaVersion)
		{
			using (var printTicketConverter = new PrintTicketConverter(fullName, clientPrintSchemaVersion))
				return printTicketConverter.ConvertDevModeToPrintTicket(myDevMode);
		}

		/// <summary>
		/// printQueue is null whenever the method returns null.
		/// </summary>
		public static PrintTicket GetDefaultPrintTicketFromPrinter(string fullName, out PrintQueue printQueue)
		{
			printQueue = null;
			printQueue = null;
			PrintQueue pq = GetPrintQueueCollection().Where(p => p.FullName == fullName).FirstOrDefault<PrintQueue>();
			if (pq != null)
			{
				printQueue = pq;
				// Refresh reloads the queue's properties, so DefaultPrintTicket reflects the
				// printer's current defaults.
				printQueue.Refresh();
				return printQueue.DefaultPrintTicket;
			}
			else
				return null;
		}
	}

	//This help us get a page dimension wthat the printer supports by name, height, width.
	public class PageSize
	{
		/// <summary>
		/// These fields are nullable because a driver's size capability may omit a name or a
		/// dimension.
		/// </summary>
		public PageMediaSizeName? Name;
		public double? Width;
		public double? Height;
	}

	/// <summary>
	/// These values are fMode bits for DocumentProperties. DM_SIZEOF is 0, which means no bits and
	/// a size query.
	/// </summary>
	[Flags]
	internal enum fModes
	{
		DM_SIZEOF = 0,
		DM_UPDATE = 1,
		DM_COPY = 2,
		DM_PROMPT = 4,
		DM_MODIFY = 8
	}
}
