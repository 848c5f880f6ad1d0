/*
 * Saves a window's size, position and show state as an XML string and restores them later, calling
 * GetWindowPlacement and SetWindowPlacement from user32 through the WINDOWPLACEMENT struct
 * declared here.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace CalroVik.Commons
{
	public enum SW
	{
		HIDE = 0,
		SHOWNORMAL = 1,
		SHOWMINIMIZED = 2,
		SHOWMAXIMIZED = 3,
		SHOWNOACTIVATE = 4,
		SHOW = 5,
		MINIMIZE = 6,
		SHOWMINNOACTIVE = 7,
		SHOWNA = 8,
		RESTORE = 9,
		SHOWDEFAULT = 10,
	}

	[Serializable]
	public struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y) {
			X = x;
			Y = y;
		}
	}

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

	/// <summary>
	/// The fields follow the native WINDOWPLACEMENT layout in order, because the struct is passed
	/// by reference to user32.
	/// </summary>
	[Serializable]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public SW showCmd;
		public POINT minPosition;
		public POINT maxPosition;
		public RECT normalPosition;
	}

	class WindowPlacement
	{
		[DllImport("user32.dll")]
		public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

		public static string GetData(Window window)
		{
			// The window needs a handle already; before one exists, Handle is zero.
			IntPtr hWnd = new WindowInteropHelper(window).Handle;

			WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
			GetWindowPlacement(hWnd, out wp);
			
			using (MemoryStream ms = new MemoryStream())
			{
				using(XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8))
				{
					XmlSerializer x = new XmlSerializer(typeof(WINDOWPLACEMENT));
					x.Serialize(w, wp);

					byte[] bytes = ms.ToArray();
					return Encoding.UTF8.GetString(bytes);
				}
			}
		}

		public static void SetData(Window window, string data)
		{
			// Errors from the handle, the parsing or the call are swallowed, leaving the window as
			// it was.
			try
			{
				IntPtr hWnd = new WindowInteropHelper(window).Handle;

				WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
				if (!string.IsNullOrEmpty(data))
				{
					using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data)))
					{
						XmlSerializer x = new XmlSerializer(typeof(WINDOWPLACEMENT));
						wp = (WINDOWPLACEMENT)x.Deserialize(ms);
					}
				}

				// Empty data leaves length at zero, so nothing is applied and the window keeps its
				// own placement.
				if (wp.length > 0)
				{
					// length is reset to the struct size and flags to zero before the call.
					wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
					wp.flags = 0;
					// A window saved while minimized comes back in its normal state instead.
					wp.showCmd = (wp.showCmd == SW.SHOWMINIMIZED ? SW.SHOWNORMAL : wp.showCmd);
					SetWindowPlacement(hWnd, ref wp);
				}
			}
			catch (Exception)
			{
                // do nothing
            }
		}
	}
}
