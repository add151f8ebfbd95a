/*
 * Saves and restores a window's position and size as an XML string. GetPlacement reads the native
 * placement and serializes the struct with a shared XmlSerializer. SetPlacement parses that XML,
 * resets length and flags, turns a minimized state into normal, and applies the result. The Window
 * overloads first get the native handle through WindowInteropHelper, which is zero until the
 * window has been created.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace OMInterfaces.WindowPlacement {

	public static class WindowPlacement
		{
		private static readonly Encoding encoding = new UTF8Encoding();

		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

		private const int SW_SHOWNORMAL = 1;

		private const int SW_SHOWMINIMIZED = 2;

		/// <summary>
		///     Sets the window placement (position and size) from the specified XML.
		/// </summary>
		public static void SetPlacement(IntPtr windowHandle, string placementXml)
			{
			// A null or empty string means nothing was saved, so the window keeps its current
			// placement.
			if (string.IsNullOrEmpty(placementXml)) return;

			byte[] xmlBytes = encoding.GetBytes(placementXml);

			try
				{
				WINDOWPLACEMENT placement;
				using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
					{
					placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
					}

				// The native call needs length to equal the struct size, and clearing flags keeps
				// the stored flags from being applied again.
				placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				placement.flags = 0;
				// A window saved while minimized reopens in normal state, so showCmd 2 becomes 1
				// and every other value passes through unchanged.
				placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);//	Fix Error minimize
				NativeMethods.SetWindowPlacement(windowHandle, ref placement);
				}
			catch (InvalidOperationException)
				{
				// Parsing placement XML failed. Fail silently.
				}
			}

		/// <summary>
		///     Retrieves the window placement (position and size) as an XML string.
		/// </summary>
		public static string GetPlacement(IntPtr windowHandle)
			{
			NativeMethods.GetWindowPlacement(windowHandle, out WINDOWPLACEMENT placement);

			MemoryStream memoryStream = null;
			try
				{
				memoryStream = new MemoryStream();
				using (var xmlTextWriter = new System.Xml.XmlTextWriter(memoryStream, Encoding.UTF8))
					{
					serializer.Serialize(xmlTextWriter, placement);
					byte[] xmlBytes = memoryStream.ToArray();
					return encoding.GetString(xmlBytes);
					}
				}
			finally
				{
				if (memoryStream != null)
					memoryStream.Dispose();
				}
			}

		public static void SetPlacement(this Window window, string placementXml)
			{
			WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
			SetPlacement(windowInteropHelper.Handle, placementXml);
			}

		public static string GetPlacement(this Window window)
			{
			WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
			return GetPlacement(windowInteropHelper.Handle);
			}

		}
	}
