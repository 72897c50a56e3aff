// Stand-in for the shell's system image list of UtilityLibrary.Win32. As on Windows there is one
// list per icon size, shared by every instance, so an index taken from one instance is valid in
// another. Each kind of path (drive, folder, open folder, file by extension) gets its icon the first
// time it is asked for; the icons are blank placeholders of the right size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace UtilityLibrary.Win32
{
	public enum SysImageListSize { largeIcons = 0, smallIcons = 1 }

	[Flags]
	public enum ShellIconStateConstants { su_image = 0, su_openimage = 0x2, SHGFI_SELECTED = 0x10000 }

	public class SysImageList
	{
		static readonly Dictionary<SysImageListSize, ImageList> lists = new Dictionary<SysImageListSize, ImageList>();
		static readonly Dictionary<SysImageListSize, List<Bitmap>> bitmaps = new Dictionary<SysImageListSize, List<Bitmap>>();
		static readonly Dictionary<string, int> indexes = new Dictionary<string, int>();
		readonly SysImageListSize _size;

		public SysImageList(SysImageListSize size)
		{
			_size = size;
			if (!lists.ContainsKey(size))
			{
				ImageList list = new ImageList();
				list.ColorDepth = ColorDepth.Depth32Bit;
				list.ImageSize = Size;
				lists[size] = list;
				bitmaps[size] = new List<Bitmap>();
			}
		}

		public Size Size
		{
			get { return _size == SysImageListSize.smallIcons ? SystemInformation.SmallIconSize : SystemInformation.IconSize; }
		}

		internal ImageList ImageList
		{
			get { return lists[_size]; }
		}

		public int IconIndex(string path)
		{
			return IconIndex(path, false, ShellIconStateConstants.su_image);
		}

		public int IconIndex(string path, bool forceLoadFromDisk, ShellIconStateConstants state)
		{
			return IconIndex(path, forceLoadFromDisk, state, (WindowsAPI.FolderID)(-1));
		}

		/// <summary>The index of the icon for what the path is, added the first time.</summary>
		public int IconIndex(string path, bool forceLoadFromDisk, ShellIconStateConstants state, WindowsAPI.FolderID folderId)
		{
			string kind;
			if (folderId == WindowsAPI.FolderID.DRIVES || Array.IndexOf(Directory.GetLogicalDrives(), path) >= 0)
				kind = "drive";
			else if (path.Length == 0 || Directory.Exists(path))
				kind = (state & ShellIconStateConstants.su_openimage) != 0 ? "open folder" : "folder";
			else
				kind = "file " + Path.GetExtension(path).ToLowerInvariant();
			if ((state & ShellIconStateConstants.SHGFI_SELECTED) != 0)
				kind += " selected";
			string key = _size + " " + kind;
			int index;
			if (!indexes.TryGetValue(key, out index))
			{
				Bitmap blank = new Bitmap(Size.Width, Size.Height);
				bitmaps[_size].Add(blank);
				ImageList.Images.Add(blank);
				index = bitmaps[_size].Count - 1;
				indexes[key] = index;
			}
			return index;
		}

		/// <summary>A new icon made from entry index; the caller owns it.</summary>
		public Icon Icon(int index)
		{
			return System.Drawing.Icon.FromHandle(IconHandle(index));
		}

		internal IntPtr IconHandle(int index)
		{
			return bitmaps[_size][index].GetHicon();
		}

		/// <summary>The system image list belongs to the whole process and stays.</summary>
		public void Dispose(bool disposing)
		{
		}
	}

	public class SysImageListHelper
	{
		/// <summary>Gives the tree view the system image list as its images or its state images.</summary>
		public static void SetTreeViewImageList(TreeView treeView, SysImageList sysImageList, bool forStateImages)
		{
			if (forStateImages)
				treeView.StateImageList = sysImageList.ImageList;
			else
				treeView.ImageList = sysImageList.ImageList;
		}
	}
}
