// Stand-in for UtilityLibrary.Win32.WindowsAPI, the Win32 layer the program calls. On this machine
// it does what Windows would: special folders are folders of this machine, device contexts report
// the screen, messages go to the controls' own WndProc, and fonts go through System.Drawing and
// fontconfig (see Fonts.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace UtilityLibrary.Win32
{
	public enum DriveType { Unknown = 0, NoRootDirectory = 1, RemovableDisk = 2, FixedDisk = 3, RemoteDisk = 4, CDROM = 5, RAMDisk = 6 }

	public partial class WindowsAPI
	{
		/// <summary>The shell's special folders, under their CSIDL values.</summary>
		public enum FolderID
		{
			DESKTOP = 0x0000,
			PRINTERS = 0x0004,
			PERSONAL = 0x0005,
			FAVORITES = 0x0006,
			Startup = 0x0007,
			RECENT = 0x0008,
			RECYCLEBIN = 0x000a,
			STARTMENU = 0x000b,
			DRIVES = 0x0011,
			NETWORK = 0x0012,
			CSIDL_FONTS = 0x0014,
			CommonStartup = 0x0018,
			CSIDL_WINDOWS = 0x0024,
			PROFILE = 0x0028,
		}

		public enum ScrollBarStyles { SB_BOTH = 3 }

		public const int WM_FONTCHANGE = 0x001D;
		public const int WM_HSCROLL = 0x0114;
		public const int WM_VSCROLL = 0x0115;
		public const int SB_HORZ = 0;
		public const int SB_LINEUP = 0;
		public const int SB_LINEDOWN = 1;
		public const int LOGPIXELSX = 88;
		public const int LOGPIXELSY = 90;
		const int BITSPIXEL = 12;
		const int LB_SETITEMHEIGHT = 0x01A0;
		const int HWND_BROADCAST = 0xFFFF;

		#region Special folders
		public static string GetPathToSpecialFolder(FolderID id)
		{
			return GetPathToSpecialFolder(IntPtr.Zero, id);
		}

		/// <summary>
		/// The folder of this machine that stands for the shell folder; it is created when missing.
		/// My Computer has no path, as on Windows.
		/// </summary>
		public static string GetPathToSpecialFolder(IntPtr hwndOwner, FolderID id)
		{
			string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string path;
			switch (id)
			{
				case FolderID.DRIVES:
					return "";
				case FolderID.PERSONAL:
				case FolderID.PROFILE:
					return home;
				case FolderID.DESKTOP:
					path = Path.Combine(home, "Desktop");
					break;
				case FolderID.CSIDL_FONTS:
					path = Path.Combine(home, ".fonts");
					Directory.CreateDirectory(path);
					RegisterFontsFolder(path);
					return path;
				case FolderID.Startup:
					path = Path.Combine(Path.Combine(home, ".config"), "autostart");
					break;
				case FolderID.CommonStartup:
					// the first of the system's configuration folders, as the XDG autostart rules give it
					string configDirs = Environment.GetEnvironmentVariable("XDG_CONFIG_DIRS");
					path = Path.Combine(string.IsNullOrEmpty(configDirs) ? "/etc/xdg" : configDirs.Split(':')[0], "autostart");
					break;
				default:
					// Folders only Windows has get one of their own in the user's data folder.
					path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Windows"), id.ToString());
					break;
			}
			try { Directory.CreateDirectory(path); }
			catch (Exception) { }
			return path;
		}

		/// <summary>
		/// Makes the Windows Fonts registry key when it does not exist yet, as the system's own fonts
		/// are registered when Windows is installed: every font file then in the fonts folder gets a
		/// value "Full name (TrueType)" holding its file name. Later fonts get theirs when installed.
		/// </summary>
		static void RegisterFontsFolder(string fontsFolder)
		{
			const string key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
			using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(key))
			{
				if (existing != null)
					return;
			}
			using (RegistryKey fonts = Registry.LocalMachine.CreateSubKey(key))
			{
				foreach (string file in Directory.GetFiles(fontsFolder))
				{
					List<FontFace> faces = FontConfig.QueryFile(file);
					if (faces.Count > 0)
						fonts.SetValue(faces[0].FullName + " (TrueType)", Path.GetFileName(file));
				}
			}
		}
		#endregion

		#region Drives
		/// <summary>The type of the mount that holds the path.</summary>
		public static DriveType GetDriveType(string path)
		{
			string full = Path.GetFullPath(path.Replace('\\', '/'));
			DriveInfo best = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.Name;
				bool holds = full == root || full.StartsWith(root.EndsWith("/") ? root : root + "/");
				if (holds && (best == null || root.Length > best.Name.Length))
					best = drive;
			}
			if (best == null)
				return DriveType.NoRootDirectory;
			switch (best.DriveType)
			{
				case System.IO.DriveType.Removable: return DriveType.RemovableDisk;
				case System.IO.DriveType.Fixed: return DriveType.FixedDisk;
				case System.IO.DriveType.Network: return DriveType.RemoteDisk;
				case System.IO.DriveType.CDRom: return DriveType.CDROM;
				case System.IO.DriveType.Ram: return DriveType.RAMDisk;
				default: return DriveType.Unknown;
			}
		}
		#endregion

		#region Device contexts
		/// <summary>A device context for the screen (hWnd zero) or a window.</summary>
		public static IntPtr GetDC(IntPtr hWnd)
		{
			return hWnd == IntPtr.Zero ? new IntPtr(1) : hWnd;
		}

		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			return 1;
		}

		/// <summary>The screen's resolution and colour depth.</summary>
		public static int GetDeviceCaps(IntPtr hDC, int index)
		{
			switch (index)
			{
				case LOGPIXELSX:
					return (int)Math.Round(ScreenDpi.Width);
				case LOGPIXELSY:
					return (int)Math.Round(ScreenDpi.Height);
				case BITSPIXEL:
					return Screen.PrimaryScreen.BitsPerPixel;
				default:
					return 0;
			}
		}

		static SizeF screenDpi = SizeF.Empty;

		static SizeF ScreenDpi
		{
			get
			{
				if (screenDpi.IsEmpty)
				{
					using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
						screenDpi = new SizeF(g.DpiX, g.DpiY);
				}
				return screenDpi;
			}
		}

		/// <summary>Device to logical points in the MM_TEXT mapping, where both are the same.</summary>
		public static bool DPtoLP(IntPtr hDC, ref POINT point, int count)
		{
			return true;
		}

		static readonly Dictionary<IntPtr, int> textColors = new Dictionary<IntPtr, int>();

		/// <summary>Sets the colour TextUtil draws with on this device context; returns the old one.</summary>
		public static int SetTextColor(IntPtr hDC, int colorRef)
		{
			int old;
			textColors.TryGetValue(hDC, out old);
			textColors[hDC] = colorRef;
			return old;
		}

		/// <summary>
		/// The colour set for the device context, black if none. It is taken once: Mono hands a
		/// disposed Graphics' device context on to a later one, which must start black as a new
		/// device context does.
		/// </summary>
		internal static int TakeTextColor(IntPtr hDC)
		{
			int color;
			if (!textColors.TryGetValue(hDC, out color))
				return 0;
			textColors.Remove(hDC);
			return color;
		}
		#endregion

		#region Window messages
		/// <summary>
		/// Hands the message to the control's WndProc. Where Mono's list box does not act on a
		/// message, it is done here as the Windows list box would.
		/// </summary>
		public static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null)
				return 0;
			ListBox list = control as ListBox;
			if (list != null && msg == LB_SETITEMHEIGHT)
				return SetItemHeight(list, wParam, lParam);
			if (list != null && msg == WM_VSCROLL && (wParam == SB_LINEUP || wParam == SB_LINEDOWN))
			{
				// one line up or down, through the list's own scroll bar
				ScrollBar bar = FindScrollBar(list, false);
				if (bar != null && bar.Enabled)
					bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, bar.Value + (wParam == SB_LINEUP ? -bar.SmallChange : bar.SmallChange)));
				return 0;
			}
			Message m = Message.Create(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
			object[] args = new object[] { m };
			typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
			return ((Message)args[0]).Result.ToInt32();
		}

		/// <summary>
		/// Posts the message to the window, or with HWND_BROADCAST to every open window, on the
		/// window's own thread.
		/// </summary>
		public static bool SendNotifyMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			List<Control> targets = new List<Control>();
			if (hWnd.ToInt32() == HWND_BROADCAST)
			{
				foreach (Form f in Application.OpenForms)
					targets.Add(f);
			}
			else if (Control.FromHandle(hWnd) != null)
				targets.Add(Control.FromHandle(hWnd));
			foreach (Control target in targets)
			{
				IntPtr handle = target.Handle;
				if (target.InvokeRequired)
					target.BeginInvoke(new MethodInvoker(delegate { SendMessage(handle, msg, wParam, lParam); }));
				else
					SendMessage(handle, msg, wParam, lParam);
			}
			return true;
		}

		static int SetItemHeight(ListBox list, int index, int height)
		{
			if (index < 0 || index >= list.Items.Count)
				return -1;
			System.Collections.Hashtable heights = (System.Collections.Hashtable)typeof(ListBox).GetField("item_heights", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
			// Mono keeps the measured heights of an owner-drawn variable list by item.
			if (heights == null)
				list.ItemHeight = height;
			else
				heights[list.Items[index]] = height;
			typeof(ListBox).GetMethod("LayoutListBox", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, null);
			return 0;
		}

		/// <summary>The control's own horizontal or vertical scroll bar.</summary>
		static ScrollBar FindScrollBar(Control control, bool horizontal)
		{
			for (Type t = control.GetType(); t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((horizontal ? typeof(HScrollBar) : typeof(VScrollBar)).IsAssignableFrom(f.FieldType))
						return f.GetValue(control) as ScrollBar;
				}
			}
			return null;
		}

		public static int GetScrollPos(IntPtr hWnd, int bar)
		{
			Control control = Control.FromHandle(hWnd);
			ScrollBar sb = control == null ? null : FindScrollBar(control, bar == SB_HORZ);
			return sb == null ? 0 : sb.Value;
		}

		public static bool ShowScrollBar(IntPtr hWnd, int bar, bool show)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null)
				return false;
			foreach (bool horizontal in new bool[] { true, false })
			{
				if (bar != (int)ScrollBarStyles.SB_BOTH && (bar == SB_HORZ) != horizontal)
					continue;
				ScrollBar sb = FindScrollBar(control, horizontal);
				if (sb != null)
					sb.Visible = show;
			}
			return true;
		}
		#endregion

		#region Shell file info
		public const uint SHGFI_ICON = 0x000000100;
		public const uint SHGFI_DISPLAYNAME = 0x000000200;
		public const uint SHGFI_TYPENAME = 0x000000400;
		public const uint SHGFI_LARGEICON = 0x000000000;
		public const uint SHGFI_SMALLICON = 0x000000001;
		public const uint SHGFI_ADDOVERLAYS = 0x000000020;
		public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
		public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		/// <summary>
		/// Fills the display name, type name and icon of a path: of what the attributes say with
		/// SHGFI_USEFILEATTRIBUTES, else of the file or folder found there. The icon handle works
		/// with Icon.FromHandle and is freed with DestroyIcon.
		/// </summary>
		public static int SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO info, uint size, uint flags)
		{
			bool useAttributes = (flags & SHGFI_USEFILEATTRIBUTES) != 0;
			bool isFolder = useAttributes ? (fileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0 : Directory.Exists(path);
			if (!useAttributes && !isFolder && !File.Exists(path))
				return 0;
			if ((flags & SHGFI_DISPLAYNAME) != 0)
				info.szDisplayName = path.Length == 0 ? "Folder" : Path.GetFileName(path.TrimEnd('/', '\\'));
			if ((flags & SHGFI_TYPENAME) != 0)
				info.szTypeName = isFolder ? "File Folder" : (Path.GetExtension(path).TrimStart('.').ToUpper() + " File").Trim();
			if ((flags & SHGFI_ICON) != 0)
			{
				SysImageList list = new SysImageList((flags & SHGFI_SMALLICON) != 0 ? SysImageListSize.smallIcons : SysImageListSize.largeIcons);
				info.iIcon = list.IconIndex(path);
				info.hIcon = list.IconHandle(info.iIcon);
			}
			return 1;
		}

		// An icon handle here is the GDI+ bitmap that Bitmap.GetHicon makes.
		[DllImport("gdiplus.dll")] static extern int GdipDisposeImage(IntPtr image);

		public static bool DestroyIcon(IntPtr hIcon)
		{
			return GdipDisposeImage(hIcon) == 0;
		}
		#endregion
	}
}
