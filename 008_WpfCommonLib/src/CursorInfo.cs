/*
 * Reads the mouse cursor position through Win32 calls, either in screen pixels or relative to the
 * client area of the window that hosts a given visual.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace WpfCommonLib
{
	public static class CursorInfo
	{
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern void GetCursorPos(out POINT pt);
		private struct POINT
		{
			public int X;
			public int Y;
		}
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int ScreenToClient(IntPtr hwnd, ref POINT pt);

		public static Point GetNowPosition(Visual v)
		{
			POINT clP;
			GetCursorPos(out clP);
			// v must be shown in an HwndSource; otherwise source is null and the next line throws.
			HwndSource source = PresentationSource.FromVisual(v) as HwndSource;
			IntPtr hwnd = source.Handle;
			ScreenToClient(hwnd, ref clP);
			return new Point(clP.X, clP.Y);
		}

		public static Point GetNowMousePosition()
		{
			POINT clP;
			GetCursorPos(out clP);
			return new Point(clP.X, clP.Y);
		}
	}
}
