/*
 * Saves and restores a window's size, position and show state as an XML string, using the Win32
 * GetWindowPlacement and SetWindowPlacement calls from user32. The RECT, POINT and WINDOWPLACEMENT
 * structs mirror the native layout field by field, and they are also what XmlSerializer writes.
 * GetPlacement produces the string kept in settings and SetPlacement reads it back; the Window
 * overloads fetch the native handle first.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace ImageAdjust
{
	#region Structures

	[Serializable]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	[Serializable]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// Sequential layout keeps the fields in the order the native call expects; length must hold
	/// the struct size before SetWindowPlacement is called.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public POINT minPosition;
		public POINT maxPosition;
		public RECT normalPosition;
	}

	#endregion

	#region Native Method Wrappers

	internal static class NativeMethods
	{
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetWindowPlacement(
			IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetWindowPlacement(
			IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

	}

	#endregion
	public static class WindowPlacement
	{
		private static readonly Encoding encoding = new UTF8Encoding();
		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;

		/// <summary>
		/// Empty input does nothing. Before the call, length is set to the marshalled size, flags
		/// are cleared and a saved minimized state becomes normal, so a window closed while
		/// minimized reopens visible. Malformed XML makes Deserialize throw
		/// InvalidOperationException, which is swallowed and leaves the window as it is.
		/// </summary>
		public static void SetPlacement(IntPtr windowHandle, string placementXml)
		{
			if (string.IsNullOrEmpty(placementXml))
			{
				return;
			}

			byte[] xmlBytes = encoding.GetBytes(placementXml);

			try
			{
				WINDOWPLACEMENT placement;
				using (var memoryStream = new MemoryStream(xmlBytes))
				{
					placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
				}

				placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				placement.flags = 0;
				placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
				NativeMethods.SetWindowPlacement(windowHandle, ref placement);
			}
			catch (InvalidOperationException)
			{
				// Parsing placement XML failed. Fail silently.
			}
		}


		/// <summary>
		/// Reads the current placement and serializes it to UTF-8 XML, which is decoded back into a
		/// string for storage.
		/// </summary>
		public static string GetPlacement(IntPtr windowHandle)
		{
			WINDOWPLACEMENT placement;
			placement = new WINDOWPLACEMENT();
			NativeMethods.GetWindowPlacement(windowHandle, out placement);
			MemoryStream memoryStream = null;
			try
			{
				memoryStream = new MemoryStream();
				using (var xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
				{
					serializer.Serialize(xmlTextWriter, placement);
					byte[] xmlBytes = memoryStream.ToArray();
					return encoding.GetString(xmlBytes);
				}
			}
			finally
			{
				memoryStream?.Dispose();
			}
		}

		/// <summary>
		/// WindowInteropHelper supplies the native handle, which exists only once the window source
		/// has been created.
		/// </summary>
		public static void SetPlacement(this Window window, string placementXml)
		{
			SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
		}

		public static string GetPlacement(this Window window)
		{
			return GetPlacement(new WindowInteropHelper(window).Handle);
		}

	}
}
