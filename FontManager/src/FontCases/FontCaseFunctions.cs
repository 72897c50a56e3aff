/*
 * Static helpers for font discovery: they find font files on disk by extension, count them, locate
 * the Windows fonts folder and its registry key, and read fonts from the system. GetInstalledFonts
 * turns each Fonts registry value into a FontCase and updates the counters on
 * FontCase.AllLoadedFonts. EnumerateFonts asks GDI for fonts, and its callback adds one FontCase
 * per reported font to the list passed through the reference parameter. StripRegistryStringExtras
 * trims suffixes from registry value names.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using UtilityLibrary.Win32;
using Microsoft.Win32;

namespace ObbeTec.Plugins.FontCases
{
	public class FontCaseFunctions
	{
		//----------------------------------------------------------------------------------------
		public static void SendFontsChangedNotification()
		{
			// Handle 0xFFFF is the Win32 broadcast handle, so WM_FONTCHANGE reaches every
			// top-level window.
			WindowsAPI.SendNotifyMessage(new IntPtr(0xFFFF), WindowsAPI.WM_FONTCHANGE, 0, 0);
		}

		//----------------------------------------------------------------------------------------
		public static ArrayList GetLoadableFonts(string dirPath, bool recurse)
		{
			DirectoryInfo di = new DirectoryInfo(dirPath);
			FileInfo[] files = di.GetFiles();
			ArrayList list = new ArrayList(files.Length);

			foreach (FileInfo fi in files)
			{
				if (IsFileLoadableFont(fi.Name)) list.Add(fi);
			}
			
			if (recurse)
			{
				DirectoryInfo[] dirs = di.GetDirectories();
				foreach (DirectoryInfo d in dirs)
				{
					// A failure in any subfolder, such as one that cannot be read, is swallowed
					// and that folder is skipped, but errors on dirPath itself reach the caller.
					try
					{
						ArrayList files2 = GetLoadableFonts(d.FullName, recurse);
						if (files2.Count > 0) list.AddRange(files2);
					}
					catch (Exception) 
					{
					}
				}
			}

			return list;
		}

		/// <summary>
		/// The name must end in one of these extensions, so "a.ttf.bak" or "x.fonts" do not match.
		/// </summary>
		public static Regex loadableFontExtPattern = new Regex(@"\.(fon|fot|ttf|otf)$", RegexOptions.Compiled|RegexOptions.IgnoreCase|RegexOptions.Singleline);

		public static bool IsFileLoadableFont(string fileName)
		{
			return loadableFontExtPattern.IsMatch(fileName);
		}

		/// <summary>
		/// Returns 0 for a missing folder instead of throwing, but it has no catch, so an
		/// unreadable subfolder makes the whole count throw.
		/// </summary>
		public static int CountLoadableFonts(string dirPath, bool recurse)
		{
			int count = 0;

			if (Directory.Exists(dirPath))
			{
				DirectoryInfo di = new DirectoryInfo(dirPath);
				FileInfo[] files = di.GetFiles();
			
				foreach (FileInfo fi in files)
				{
					if (IsFileLoadableFont(fi.Name)) count++;
				}
			
				if (recurse)
				{
					DirectoryInfo[] dirs = di.GetDirectories();
					foreach (DirectoryInfo d in dirs)
					{
						count += CountLoadableFonts(d.FullName, recurse);
					}
				}
			}

			return count;
		}

		//----------------------------------------------------------------------------------------
		public static RegistryKey GetCurrentWindowsFontsFolderKey(bool writeAccess)
		{
			// This key is opened read-only and disposed once Fonts is opened; the returned subkey
			// stays open, and the caller must close it.
			RegistryKey rk = GetCurrentWindowsLocalMachineRegKey(false);
			using (rk)
				return rk.OpenSubKey("Fonts", writeAccess);
		}
		
		public static RegistryKey GetCurrentWindowsLocalMachineRegKey(bool writeAccess)
		{
			// The NT key is tried first, with the older Windows key as fallback; null comes back
			// if neither exists.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", writeAccess);
			if (rk == null)
			{
				rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion", writeAccess);
			}

			return rk;
		}
		
		public static string GetSystemFontsFolder()
		{
			return WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.CSIDL_FONTS);
		}

		public static string GetWindowsFolder()
		{
			return WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.CSIDL_WINDOWS);
		}
		
		//----------------------------------------------------------------------------------------
		public static ArrayList GetInstalledFonts()
		{
			// The trailing backslash lets a relative registry value be appended directly.
			string sysDir = GetSystemFontsFolder() + @"\";
			RegistryKey rk = GetCurrentWindowsFontsFolderKey(false);
			ArrayList list = null;

			if (rk != null)
			{
				// The count before the loop lets CountDifference grow by what this load adds: 10
				// before, 15 after and a previous difference of 2 gives 7.
				int countBefore = FontCase.AllLoadedFonts.Count;
				list = new ArrayList(rk.ValueCount);
				string[] names = rk.GetValueNames();
				string filePath;
				FontCase fc;

				foreach(string s in names)
				{
					// Registry values hold paths relative to the fonts folder, or a full path
					// for a font installed elsewhere.
					filePath = (string)rk.GetValue(s);
					if (!Path.IsPathRooted(filePath))
						filePath = sysDir + filePath;
					
					fc = FontCase.FromFile(filePath, FontCase.InstanceType.Installed);
					if (fc != null) list.Add(fc);
				}
				rk.Close();

				FontCase.AllLoadedFonts.CountInstalled = list.Count;
				FontCase.AllLoadedFonts.CountDifference = FontCase.AllLoadedFonts.Count + FontCase.AllLoadedFonts.CountDifference - countBefore;
			}

			// Null when the Fonts key cannot be opened, otherwise only the files FromFile
			// accepted.
			return list;
		}
		
		//----------------------------------------------------------------------------------------
		protected static int EnumerateFonts_Callback(ENUMLOGFONTEXDV fexdv, NEWTEXTMETRICEX tm, int FontType, ref object Obj)
		{
			// Obj is the list that EnumerateFonts passes by reference; returning nonzero tells GDI
			// to keep enumerating.
			ArrayList list = (ArrayList)Obj;
			list.Add(new FontCase(fexdv, tm, FontType));
			
			return 1;
		}

		//----------------------------------------------------------------------------------------
		public static ArrayList EnumerateFonts()
		{
			return EnumerateFonts(null);
		}

		//----------------------------------------------------------------------------------------

		public static ArrayList EnumerateFonts(LOGFONT lf)
		{
			ArrayList list = new ArrayList(200);
			WindowsAPI.EnumerateFontsCallbackType callback = new WindowsAPI.EnumerateFontsCallbackType(EnumerateFonts_Callback);
			object param = list;
			
			// A screen device context is used and released against the same null window handle.
			IntPtr hDC = WindowsAPI.GetDC(IntPtr.Zero);
			WindowsAPI.EnumFontFamiliesEx(hDC, lf, callback, ref param);
			WindowsAPI.ReleaseDC(IntPtr.Zero, hDC);
			
			return list;
		}

		//----------------------------------------------------------------------------------------

		private static Regex stripReggExtra = new Regex(@"(.+?)([0-9]+,|[0-9]+)*( [(].+?[)][^)]*)?$", RegexOptions.Compiled|RegexOptions.CultureInvariant|RegexOptions.IgnoreCase|RegexOptions.Singleline);

		public static string StripRegistryStringExtras(string name)
		{
			// The lazy group 1 stops before trailing numbers, commas and a spaced parenthesised
			// suffix, so "Arial (TrueType)" gives "Arial" and "Courier 10,12,15" gives "Courier ".
			Match m = stripReggExtra.Match(name);
			if (m.Success)
			{
				return m.Groups[1].Captures[0].Value.Trim();
			}
			
			// Only an empty name fails to match, and it comes back unchanged.
			return name;
		}

	} // class
} // namespace
