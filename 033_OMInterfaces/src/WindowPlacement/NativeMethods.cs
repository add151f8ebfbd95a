/*
 * Declares the user32 calls that get and set a window's placement, and the serializable struct
 * they fill, so the struct can be stored as XML.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;

namespace OMInterfaces.WindowPlacement
	{
	internal static class NativeMethods
		{

		//	BOOL SetWindowPlacement(HWND hWnd,const WINDOWPLACEMENT *lpwndpl);
		[DllImport("user32.dll")]
		internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		//	BOOL GetWindowPlacement(HWND hWnd, WINDOWPLACEMENT FAR* lpwndpl);
		[DllImport("user32.dll")]
		internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
		}

	[Serializable]
	public struct WINDOWPLACEMENT
		{
		/// <summary>
		/// Must hold the struct's byte size before SetWindowPlacement is called.
		/// </summary>
		public int length;
		public int flags;
		public int showCmd;
		public POINT minPosition;
		public POINT maxPosition;
		public RECT normalPosition;
		}
	}
