// Stand-in for the GDI font calls of UtilityLibrary.Win32.WindowsAPI. The process's font table is
// fontconfig's: a loaded file is added to it as an application font, so that System.Drawing
// (Mono's libgdiplus) finds its face by name and draws it as GDI would, and the installed fonts are
// the others fontconfig lists. A font handle names a System.Drawing.Font made from a LOGFONT.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace UtilityLibrary.Win32
{
	/// <summary>One face of a font file, as fontconfig describes it.</summary>
	internal class FontFace
	{
		public string[] Families;
		public string FullName;
		public string Style;
		public string File;
		public int Weight;
		public bool Italic;
		public bool FixedPitch;

		public bool HasFamily(string face)
		{
			return Array.FindIndex(Families, f => string.Equals(f, face, StringComparison.OrdinalIgnoreCase)) >= 0;
		}
	}

	/// <summary>The few fontconfig calls that list the installed faces and read a file's faces.</summary>
	internal static class FontConfig
	{
		const string Lib = "libfontconfig.so.1";
		[DllImport(Lib)] static extern IntPtr FcPatternCreate();
		[DllImport(Lib)] static extern void FcPatternDestroy(IntPtr p);
		[DllImport(Lib)] static extern int FcPatternAddString(IntPtr p, string obj, byte[] s);
		[DllImport(Lib)] static extern int FcPatternGetString(IntPtr p, string obj, int n, out IntPtr s);
		[DllImport(Lib)] static extern int FcPatternGetInteger(IntPtr p, string obj, int n, out int i);
		[DllImport(Lib)] static extern IntPtr FcObjectSetCreate();
		[DllImport(Lib)] static extern int FcObjectSetAdd(IntPtr os, string obj);
		[DllImport(Lib)] static extern void FcObjectSetDestroy(IntPtr os);
		[DllImport(Lib)] static extern IntPtr FcFontList(IntPtr config, IntPtr p, IntPtr os);
		[DllImport(Lib)] static extern void FcFontSetDestroy(IntPtr fs);
		[DllImport(Lib)] static extern IntPtr FcFreeTypeQuery(byte[] file, int id, IntPtr blanks, out int count);
		[DllImport(Lib)] static extern int FcWeightToOpenType(int weight);
		[DllImport(Lib)] static extern int FcConfigAppFontAddFile(IntPtr config, byte[] file);
		[DllImport(Lib)] static extern IntPtr FcConfigGetFonts(IntPtr config, int set);
		[DllImport(Lib)] static extern int FcInitReinitialize();
		[DllImport(Lib)] static extern int FcInitBringUptoDate();
		[DllImport(Lib)] static extern IntPtr FcConfigGetCurrent();
		[DllImport("libgdiplus")] static extern int GdipNewInstalledFontCollection(out IntPtr collection);
		[DllImport("libpangoft2-1.0.so.0")] static extern void pango_fc_font_map_config_changed(IntPtr fontMap);

		/// <summary>The files added to the fonts of this process.</summary>
		static readonly List<string> applicationFonts = new List<string>();
		/// <summary>Set when a file left the fonts of this process: the font folders are read again.</summary>
		static bool reread;

		/// <summary>Adds the file to the fonts of this process; false when it is not a font.</summary>
		public static bool AddApplicationFont(string file)
		{
			KeepApplicationFonts();
			if (FcConfigAppFontAddFile(IntPtr.Zero, Utf8(file)) == 0)
				return false;
			applicationFonts.Add(file);
			DrawWithApplicationFonts();
			return true;
		}

		/// <summary>
		/// Takes the file out of the fonts of this process, added or installed. fontconfig may list it
		/// among the installed fonts, and its caller may move or delete it next: so the font folders
		/// are read again before the fonts are next used.
		/// </summary>
		public static void RemoveFont(string file)
		{
			applicationFonts.Remove(file);
			reread = true;
		}

		/// <summary>
		/// Keeps the fonts of this process in fontconfig's configuration. fontconfig makes a new one
		/// without them when it reads its font folders again: here once its rescan interval has passed
		/// and a folder changed, or after a file was removed. The files are then added to the new
		/// configuration, and System.Drawing draws with it.
		/// </summary>
		static void KeepApplicationFonts()
		{
			const int FcSetApplication = 1;
			if (reread)
				FcInitReinitialize();
			else
			{
				FcInitBringUptoDate();
				// a configuration that holds the files has its set of application fonts
				if (applicationFonts.Count == 0 || FcConfigGetFonts(IntPtr.Zero, FcSetApplication) != IntPtr.Zero)
					return;
			}
			reread = false;
			foreach (string file in applicationFonts)
				FcConfigAppFontAddFile(IntPtr.Zero, Utf8(file));
			DrawWithApplicationFonts();
		}

		/// <summary>
		/// Has System.Drawing draw in the fonts of this process as they are now. libgdiplus (built
		/// with Pango, as Debian's is) draws text through the Pango font map of its installed font
		/// collection, the collection's third field, which keeps the font list it read when it first
		/// drew until it is told that the configuration changed.
		/// </summary>
		static void DrawWithApplicationFonts()
		{
			IntPtr collection;
			GdipNewInstalledFontCollection(out collection);
			pango_fc_font_map_config_changed(Marshal.ReadIntPtr(collection, 2 * IntPtr.Size));
		}

		static byte[] Utf8(string s)
		{
			return System.Text.Encoding.UTF8.GetBytes(s + "\0");
		}

		static FontFace ToFace(IntPtr p)
		{
			List<string> families = new List<string>();
			IntPtr s;
			for (int n = 0; FcPatternGetString(p, "family", n, out s) == 0; n++)
				families.Add(Marshal.PtrToStringAnsi(s));
			FontFace face = new FontFace();
			face.Families = families.ToArray();
			face.Style = FcPatternGetString(p, "style", 0, out s) == 0 ? Marshal.PtrToStringAnsi(s) : "Regular";
			face.FullName = FcPatternGetString(p, "fullname", 0, out s) == 0 ? Marshal.PtrToStringAnsi(s) : (families.Count > 0 ? families[0] + " " + face.Style : face.Style);
			face.File = FcPatternGetString(p, "file", 0, out s) == 0 ? Marshal.PtrToStringAnsi(s) : "";
			int value;
			face.Weight = FcPatternGetInteger(p, "weight", 0, out value) == 0 ? FcWeightToOpenType(value) : 400;
			face.Italic = FcPatternGetInteger(p, "slant", 0, out value) == 0 && value != 0;
			face.FixedPitch = FcPatternGetInteger(p, "spacing", 0, out value) == 0 && value >= 90;
			return face;
		}

		/// <summary>
		/// GDI's FF_ family of a face: FF_MODERN for fixed pitch, otherwise from its file's OS/2
		/// table, PANOSE's family kind and serif style or else sFamilyClass. FF_DONTCARE when the file
		/// says neither.
		/// </summary>
		public static byte FamilyOf(FontFace face)
		{
			const byte FF_DONTCARE = 0x00, FF_ROMAN = 0x10, FF_SWISS = 0x20, FF_MODERN = 0x30, FF_SCRIPT = 0x40, FF_DECORATIVE = 0x50;
			if (face.FixedPitch)
				return FF_MODERN;
			try
			{
				using (BinaryReader r = new BinaryReader(File.OpenRead(face.File)))
				{
					long start = 0;
					if (BigEndian(r, 4) == 0x74746366) // 'ttcf': a collection, read its first font
					{
						r.BaseStream.Position = 12;
						start = BigEndian(r, 4);
					}
					r.BaseStream.Position = start + 4;
					long tables = BigEndian(r, 2);
					for (int i = 0; i < tables; i++)
					{
						r.BaseStream.Position = start + 12 + i * 16;
						if (BigEndian(r, 4) != 0x4F532F32) // 'OS/2'
							continue;
						BigEndian(r, 4);
						r.BaseStream.Position = BigEndian(r, 4) + 30;
						int familyClass = r.ReadByte();
						r.ReadByte();
						int kind = r.ReadByte(), serifStyle = r.ReadByte();
						if (kind == 3)
							return FF_SCRIPT;
						if (kind == 4 || kind == 5)
							return FF_DECORATIVE;
						if (kind == 2 && serifStyle >= 11 && serifStyle <= 13)
							return FF_SWISS;
						if (kind == 2 && serifStyle >= 2)
							return FF_ROMAN;
						switch (familyClass)
						{
							case 1: case 2: case 3: case 4: case 5: case 7: return FF_ROMAN;
							case 8: return FF_SWISS;
							case 10: return FF_SCRIPT;
							case 9: case 12: return FF_DECORATIVE;
						}
						return FF_DONTCARE;
					}
				}
			}
			catch (IOException) { }
			return FF_DONTCARE;
		}

		static long BigEndian(BinaryReader r, int bytes)
		{
			long value = 0;
			for (int i = 0; i < bytes; i++)
				value = (value << 8) | r.ReadByte();
			return value;
		}

		/// <summary>The installed faces, only those of one family when face is given.</summary>
		public static List<FontFace> ListInstalled(string face)
		{
			List<FontFace> faces = new List<FontFace>();
			IntPtr pattern = FcPatternCreate();
			if (!string.IsNullOrEmpty(face))
				FcPatternAddString(pattern, "family", Utf8(face));
			IntPtr os = FcObjectSetCreate();
			foreach (string obj in new string[] { "family", "style", "fullname", "file", "weight", "slant", "spacing" })
				FcObjectSetAdd(os, obj);
			KeepApplicationFonts();
			IntPtr set = FcFontList(FcConfigGetCurrent(), pattern, os);
			if (set != IntPtr.Zero)
			{
				int count = Marshal.ReadInt32(set);
				IntPtr fonts = Marshal.ReadIntPtr(set, 8);
				for (int i = 0; i < count; i++)
					faces.Add(ToFace(Marshal.ReadIntPtr(fonts, i * IntPtr.Size)));
				FcFontSetDestroy(set);
			}
			FcObjectSetDestroy(os);
			FcPatternDestroy(pattern);
			return faces;
		}

		/// <summary>The faces a font file holds; none when it is not a font.</summary>
		public static List<FontFace> QueryFile(string file)
		{
			List<FontFace> faces = new List<FontFace>();
			int count = 1;
			for (int id = 0; id < count; id++)
			{
				IntPtr p = FcFreeTypeQuery(Utf8(file), id, IntPtr.Zero, out count);
				if (p == IntPtr.Zero)
					break;
				faces.Add(ToFace(p));
				FcPatternDestroy(p);
			}
			return faces;
		}
	}

	public partial class WindowsAPI
	{
		/// <summary>A file in the process's font table, with how often it was added.</summary>
		class LoadedFontFile
		{
			public List<FontFace> Faces;
			public int References;
		}

		static readonly Dictionary<string, LoadedFontFile> loadedFiles = new Dictionary<string, LoadedFontFile>();
		static readonly HashSet<string> removedInstalledFiles = new HashSet<string>();
		static readonly Dictionary<IntPtr, Font> fontHandles = new Dictionary<IntPtr, Font>();
		static int lastFontHandle = 0;

		public delegate int EnumerateFontsCallbackType(ENUMLOGFONTEXDV fexdv, NEWTEXTMETRICEX tm, int fontType, ref object param);

		#region Font resources
		/// <summary>The file's full path on this machine, where a backslash separates folders as on Windows.</summary>
		static string FontKey(string path)
		{
			return Path.GetFullPath(path.Replace('\\', '/'));
		}

		/// <summary>Loads the file into the process's font table; the number of fonts added, 0 when it cannot.</summary>
		public static int AddFontResourceEx(string path, int flags, int reserved)
		{
			string key = FontKey(path);
			LoadedFontFile loaded;
			if (!loadedFiles.TryGetValue(key, out loaded))
			{
				List<FontFace> faces = File.Exists(key) ? FontConfig.QueryFile(key) : new List<FontFace>();
				if (faces.Count == 0 || !FontConfig.AddApplicationFont(key))
					return 0;
				loaded = new LoadedFontFile();
				loaded.Faces = faces;
				loadedFiles[key] = loaded;
			}
			loaded.References++;
			removedInstalledFiles.Remove(key);
			return loaded.Faces.Count;
		}

		public static int AddFontResource(string path)
		{
			return AddFontResourceEx(path, 0, 0);
		}

		/// <summary>Drops the file from the font table; true when it was loaded (an installed file counts).</summary>
		public static bool RemoveFontResourceEx(string path, int flags, int reserved)
		{
			string key = FontKey(path);
			LoadedFontFile loaded;
			if (loadedFiles.TryGetValue(key, out loaded))
			{
				if (--loaded.References == 0)
				{
					loadedFiles.Remove(key);
					FontConfig.RemoveFont(key);
				}
				return true;
			}
			if (!removedInstalledFiles.Contains(key) && InstalledFaces(null).Exists(f => f.File == key))
			{
				removedInstalledFiles.Add(key);
				FontConfig.RemoveFont(key);
				return true;
			}
			return false;
		}

		public static bool RemoveFontResource(string path)
		{
			return RemoveFontResourceEx(path, 0, 0);
		}
		#endregion

		#region Enumeration
		static List<FontFace> InstalledFaces(string face)
		{
			return FontConfig.ListInstalled(face).FindAll(f => File.Exists(f.File) && !removedInstalledFiles.Contains(f.File) && !loadedFiles.ContainsKey(f.File));
		}

		/// <summary>The faces of the loaded files and then the installed fonts, only those of one family when face is given.</summary>
		static List<FontFace> AllFaces(string face)
		{
			List<FontFace> faces = new List<FontFace>();
			foreach (LoadedFontFile loaded in loadedFiles.Values)
				faces.AddRange(loaded.Faces.FindAll(f => string.IsNullOrEmpty(face) || f.HasFamily(face)));
			faces.AddRange(InstalledFaces(face));
			return faces;
		}

		/// <summary>
		/// Calls back once for each face and style of the installed fonts and the loaded files (of
		/// lf.lfFaceName only, when given), filled as GDI fills them, until the callback returns 0.
		/// </summary>
		public static int EnumFontFamiliesEx(IntPtr hDC, LOGFONT lf, EnumerateFontsCallbackType callback, ref object param)
		{
			string face = lf == null ? null : lf.lfFaceName;
			int result = 1;
			HashSet<string> seen = new HashSet<string>();
			foreach (FontFace f in AllFaces(face))
			{
				string family = string.IsNullOrEmpty(face) ? f.Families[0] : face;
				if (!seen.Add(family + "|" + f.FullName + "|" + f.Style))
					continue;
				byte ff = FontConfig.FamilyOf(f);
				LOGFONT elf = new LOGFONT();
				elf.lfFaceName = family;
				elf.lfWeight = f.Weight;
				elf.lfItalic = (byte)(f.Italic ? 1 : 0);
				elf.lfCharSet = lf == null || lf.lfCharSet == 1 ? (byte)0 : lf.lfCharSet;
				// the face's family with FIXED_PITCH or VARIABLE_PITCH
				elf.lfPitchAndFamily = (byte)(ff | (f.FixedPitch ? 0x01 : 0x02));
				ENUMLOGFONTEX elfex = new ENUMLOGFONTEX(elf);
				elfex.elfFullName = f.FullName;
				elfex.elfStyle = f.Style;

				NEWTEXTMETRIC tm = new NEWTEXTMETRIC();
				tm.tmWeight = f.Weight;
				tm.tmItalic = elf.lfItalic;
				// the face's family with TMPF_FIXED_PITCH (set for variable pitch), TMPF_VECTOR and TMPF_TRUETYPE
				tm.tmPitchAndFamily = (byte)(ff | (f.FixedPitch ? 0x00 : 0x01) | 0x02 | 0x04);
				tm.ntmFlags = (f.Italic ? 0x01u : 0) | (f.Weight >= 700 ? 0x20u : 0) | (!f.Italic && f.Weight < 700 ? 0x40u : 0);

				const int TRUETYPE_FONTTYPE = 4;
				result = callback(new ENUMLOGFONTEXDV(elfex, new DESIGNVECTOR()), new NEWTEXTMETRICEX(tm, new FONTSIGNATURE()), TRUETYPE_FONTTYPE, ref param);
				if (result == 0)
					break;
			}
			return result;
		}
		#endregion

		#region Font handles
		/// <summary>
		/// A font made from the LOGFONT: the face from the loaded files first, then from the
		/// installed fonts; bold from weight 600; italic. As in GDI, a positive lfHeight is the cell
		/// height (ascent plus descent) in pixels and a negative one the character (em) height. Zero
		/// when the face is nowhere.
		/// </summary>
		public static IntPtr CreateFontIndirectEx(ENUMLOGFONTEXDV fontEx)
		{
			LOGFONT lf = fontEx.elfEnumLogfontEx.elfLogFont;
			bool bold = lf.lfWeight >= 600;
			bool italic = lf.lfItalic != 0;
			FontFace best = null;
			foreach (FontFace f in AllFaces(lf.lfFaceName))
			{
				// faces are listed loaded files first; a later one wins only with a better style match
				if (best == null || ((f.Weight >= 600) == bold && f.Italic == italic && ((best.Weight >= 600) != bold || best.Italic != italic)))
					best = f;
			}
			if (best == null)
				return IntPtr.Zero;

			FontStyle style = (bold ? FontStyle.Bold : FontStyle.Regular) | (italic ? FontStyle.Italic : FontStyle.Regular);
			float emHeight = Math.Max(1, Math.Abs(lf.lfHeight));
			if (lf.lfHeight > 0)
			{
				using (System.Drawing.FontFamily family = new System.Drawing.FontFamily(best.Families[0]))
					emHeight = Math.Max(1, lf.lfHeight * family.GetEmHeight(style) / (float)(family.GetCellAscent(style) + family.GetCellDescent(style)));
			}
			Font font = new Font(best.Families[0], emHeight, style, GraphicsUnit.Pixel);
			IntPtr handle = new IntPtr(++lastFontHandle);
			fontHandles[handle] = font;
			return handle;
		}

		/// <summary>The handle's font; null when it names none.</summary>
		internal static Font FontFromHandle(IntPtr handle)
		{
			Font font;
			fontHandles.TryGetValue(handle, out font);
			return font;
		}

		public static bool DeleteObject(IntPtr handle)
		{
			Font font;
			if (!fontHandles.TryGetValue(handle, out font))
				return false;
			fontHandles.Remove(handle);
			font.Dispose();
			return true;
		}
		#endregion
	}
}
