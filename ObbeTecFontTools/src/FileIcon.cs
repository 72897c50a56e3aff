using System;
using System.Drawing;
using System.Runtime.InteropServices;

using UtilityLibrary.Win32;

namespace ObbeTec.Plugins.ToolForm.GUI {
	public class FileIcon {
		public static Icon GetIcon(string strPath, bool isFolder, bool bSmall) {
			return GetIcon(strPath, isFolder, bSmall, 0);
		}

		/// <summary>
		/// Asks the shell for the icon of a path; for folders the path is blanked and only the
		/// directory attribute is passed, so every folder gets the generic folder icon. The icon
		/// returned is a copy that owns its handle.
		/// </summary>
		public static Icon GetIcon(string strPath, bool isFolder, bool bSmall, uint additionalFlags) {
      #region local hSmall, hLarge
			WindowsAPI.SHFILEINFO shfi = new WindowsAPI.SHFILEINFO();
			// The fixed-length buffers match the 260 and 80 character fields of SHFILEINFO.
			shfi.szDisplayName = new string('\0', 260);
			shfi.szTypeName = new string('\0', 80);
			uint flags;
      uint dwFileAttributes;
			if(isFolder) {
        dwFileAttributes = WindowsAPI.FILE_ATTRIBUTE_DIRECTORY;
				strPath = "";
			} else {
        dwFileAttributes = WindowsAPI.FILE_ATTRIBUTE_NORMAL;
      }
      if (bSmall)
        flags = WindowsAPI.SHGFI_ICON | WindowsAPI.SHGFI_SMALLICON | WindowsAPI.SHGFI_DISPLAYNAME | WindowsAPI.SHGFI_TYPENAME | WindowsAPI.SHGFI_ADDOVERLAYS;
      else
				flags = WindowsAPI.SHGFI_ICON | WindowsAPI.SHGFI_LARGEICON | WindowsAPI.SHGFI_DISPLAYNAME | WindowsAPI.SHGFI_TYPENAME | WindowsAPI.SHGFI_ADDOVERLAYS;
			// Attributes are passed only for folders; for files the shell reads the real file at
			// strPath.
			int result = WindowsAPI.SHGetFileInfo(strPath, 
                                            isFolder ? dwFileAttributes : 0, 
                                            ref shfi, 
                                            (uint)Marshal.SizeOf(shfi.GetType()), 
                                            flags|additionalFlags|(isFolder ? WindowsAPI.SHGFI_USEFILEATTRIBUTES : 0));

      Console.WriteLine("{3}] {0}, {1}, {2}, {4}", shfi.hIcon, shfi.szDisplayName, shfi.szTypeName, strPath, result);
			
			// A zero handle means the shell found no icon, so null is returned instead.
			if(shfi.hIcon != IntPtr.Zero) {
				Icon icon = (Icon) Icon.FromHandle(shfi.hIcon).Clone();
				WindowsAPI.DestroyIcon(shfi.hIcon);
				return icon;
			}
			return null;
      #endregion//local hSmall, hLarge
		}
	}
}
