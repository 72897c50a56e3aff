using System;
using System.Collections;
using System.IO;
using ObbeTec.Plugins.FontCases;
using UtilityLibrary.Win32;
using Microsoft.Win32;

namespace ObbeTec.Plugins.FontCases 
{
	#region FontCase class definition
	/// <summary>
	/// FontCase class defines a bare-bone bulding block for the font 
	/// system used within the application and plugins.
	/// </summary>
	public class FontCase : IDisposable, ICloneable
	{

		#region Private fields
		private bool _isCorrupt = false;
		private ENUMLOGFONTEXDV _fontExDv = null;
		private ENUMLOGFONTEX _fontEx = null;
		private LOGFONT _font = null;
		private NEWTEXTMETRICEX _metricEx = null;
		private NEWTEXTMETRIC _metric = null;
		private FontType _type = FontType.None;
		private FontFamily _family = FontFamily.Any;
		private FontPitch _pitch = FontPitch.Default;
		private AXESLIST _axes = null;
		private AXISINFO[] _axisInfo = null;
		private IntPtr _fontHandle = IntPtr.Zero;
		private string _copyrights = "";
		private string _trademark = "";
		private string _friendlyName = "";
		private PANOSE _panose = null;
		private FontWidth _width = FontWidth.Normal;
		private FontEmbeddingLicense _license = FontEmbeddingLicense.Restricted;
		private FontOriginalStyle _originalStyle = 0;
		private FontTrueTypeCharSet _ttCharSet = FontTrueTypeCharSet.Latin;
		private string _vendor = "";
		private string _filePath = "";
		private FontMacStyle _macStyle = FontMacStyle.None;
		private FontCase.InstanceFontResourceManager resourceAdder = new FontCase.InstanceFontResourceManager();
		private FontIBMClass _ibmClass = FontIBMClass.None;
		private Byte _ibmSubClass = 0;
		private bool _wasVerified = false;
		private bool _failedVerification = false;
		private string _psName = "";
		private float _dpiY = 0f;
		private float _dpiX = 0f;
		private FontFileType _fileType = ObbeTec.Plugins.FontCases.FontFileType.None;

		/// <summary>
		/// The cache is process-wide and static, and is shared by every FontCase and plugin in the
		/// process.
		/// </summary>
		private static FontCase.GlobalFontHashtable allLoadedFonts = new GlobalFontHashtable(1000,.5f);
		private static bool _uninstDel = false;
		#endregion

		#region Constructor initializers
		public FontCase() : this(	new ENUMLOGFONTEXDV(new ENUMLOGFONTEX(new LOGFONT()), new DESIGNVECTOR()),
									new NEWTEXTMETRICEX
									(
										new NEWTEXTMETRIC(), new FONTSIGNATURE()
									), 0 )
		{

		}

		public FontCase( ENUMLOGFONTEXDV fexdv, NEWTEXTMETRICEX etm, int fontType )
		{
            LogFontExDv = fexdv;
			MetricsEx = etm;
		}
		#endregion

		#region Public fields/properties

		#region Loading related fields
		/// <summary>
		/// Type of the font file that was used to load the font
		/// </summary>
		public FontFileType FontFileType
		{
			set
			{
				_fileType = value;
			}
			get { return _fileType; }
		}
		/// <summary>
		/// Cache for all the loaded fonts
		/// </summary>
		public static FontCase.GlobalFontHashtable AllLoadedFonts
		{
			get { return allLoadedFonts; }
		}
		#endregion	

		#region Verification
		/// <summary>
		/// Flag that identifies if the font is corrupt or not.
		/// </summary>
		public bool IsCorrupt
		{ 
			set
			{
				_isCorrupt = value;
			}
			get { return _isCorrupt; }
		}
		#endregion	
	
		#region DPI settings for this font instance
		///<summary>
		/// DPI X for this font
		///</summary>
		public float DpiX
		{ 
			set
			{
				_dpiX = value;
			}
			get { return _dpiX; }
		}
		///<summary>
		/// DPI Y for this font
		///</summary>
		public float DpiY
		{ 
			set
			{
				_dpiY = value;
			}
			get { return _dpiY; }
		}
		#endregion	

		#region Installed flag
		/// <summary>
		/// Returns true if the font is installed
		/// </summary>
		public bool IsInstalled
		{
			// Installed here means the manager's state, which is also the default state before
			// anything is loaded.
			get { return FontResourceManager.InstType == InstanceType.Installed; }
		}

		/// <summary>
		/// Tells if this instance of FontCase is the installed instance.
		/// Handy when you have two fonts that are loaded: a new file
		/// for the font being installed (private) and an already installed
		/// font of that name.
		/// </summary>
		public bool IsInstalledInstance
		{
			// Compared case-insensitively and with either separator, as Windows reads file paths.
			get { return FontResourceManager.LoadedFilePath.Replace('/', '\\').ToLower().Equals(FilePath.Replace('/', '\\').ToLower()); }
		}
		#endregion	

		/// <summary>
		/// Returns PostScript name of the font
		/// </summary>
		public string PostScriptName
		{
			set
			{
				_psName = value;
			}
			get 
			{ 
				return _psName; 
			}
		}
		/// <summary>
		/// Returns the Friendly Name of the font or the Font Name if Friendly Name was not set
		/// </summary>
		public string FriendlyName
		{
			set
			{
				_friendlyName = value;
			}
			get 
			{ 
				// An empty friendly name is filled from Name on first read and stored. After that
				// it no longer follows Name changes.
				if (_friendlyName.Length == 0)
					FriendlyName = Name;
				return _friendlyName; 
			}
		}
		
		/// <summary>
		/// Returns true if the font was marked as verified
		/// </summary>
		public bool WasVerified
		{
			get { return _wasVerified; }
			set { _wasVerified = value; }
		}

		/// <summary>
		/// Returns true if the font was NOT verified.
		/// </summary>
		public bool FailedVerification
		{
			get { return _failedVerification; }
			set { _failedVerification = value; }
		}

		/// <summary>
		/// Path to the font file where this FontCase came from.
		/// </summary>
		public string FilePath
		{
			set
			{
				_filePath = value;
			}
			get { return _filePath; }
		}


		public string Trademark
		{
			set
			{
				_trademark = value;
			}
			get { return _trademark; }
		}


		public string Vendor
		{
			set
			{
				_vendor = value;
			}
			get { return _vendor; }
		}


		public FontTrueTypeCharSet TrueTypeCharSet
		{
			set
			{
				_ttCharSet = value;
				// Set the closest match to above
				if ( ( ( UInt64 ) value & 1UL << 31 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Symbol;			
				else if ( ( ( UInt64 ) value & 1UL << 0 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Default;
				else if ( ( ( UInt64 ) value & 1UL << 8 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Vietnamese;
				else if ( ( ( UInt64 ) value & 1UL << 4 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Turkish;
				else if ( ( ( UInt64 ) value & 1UL << 1 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.EasternEurope;
				else if ( ( ( UInt64 ) value & 1UL << 7 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Baltic;
				else if ( ( ( UInt64 ) value & 1UL << 6 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Arabic;
				else if ( ( ( UInt64 ) value & 1UL << 17 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Japanese;
				else if ( ( ( UInt64 ) value & 1UL << 5 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Hebrew;
				else if ( ( ( UInt64 ) value & 1UL << 3 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Greek;
				else if ( ( ( UInt64 ) value & 1UL << 21 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Johab;
				else if ( ( ( UInt64 ) value & 1UL << 2 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.Cyrillic;
				else if ( ( ( UInt64 ) value & 1UL << 30 ) > 0 )
					WindowsCharSet = FontWindowsCharSet.OEM;
				else
					WindowsCharSet = FontWindowsCharSet.Default;
			}
			get { return _ttCharSet; }
		}
		
		public FontWindowsCharSet WindowsCharSet
		{
			set
			{
				LogFont.lfCharSet = ( Byte ) value;
			}
			get { return ( FontWindowsCharSet ) LogFont.lfCharSet; }
		}

		public FontMacStyle MacStyle
		{
			set
			{
				_macStyle = value;
				// Set the closest match to above
				if ( ( ( int ) _macStyle & ( int ) FontMacStyle.Italic ) > 0 )
					Type |= FontType.Italic;
				if ( ( ( int ) _macStyle & ( int ) FontMacStyle.Bold ) > 0 )
					Weight = FontWeight.FW_BOLD;
			}
			get { return _macStyle; }
		}

		public FontOriginalStyle OriginalStyle
		{
			set
			{
				_originalStyle = value;
				// Set the closest match to above
				if ( ( ( int ) value & ( int ) FontOriginalStyle.Italic ) > 0 )
					Type |= FontType.Italic;
				if ( ( ( int ) value & ( int ) FontOriginalStyle.Bold ) > 0 )
					Weight = FontWeight.FW_BOLD;
			}
			get { return _originalStyle; }
		}

		public FontEmbeddingLicense EmbeddingLicense
		{
			set
			{
				_license = value;
			}
			get { return _license; }
		}

		public int Height
		{
			set
			{
				LogFont.lfHeight = value;
			}
			get { return LogFont.lfHeight; }
		}

		public FontWidth Width
		{
			set
			{
				_width = value;
			}
			get { return ( _width ); }
		}
		
		public FontWeight Weight
		{
			set
			{
				Metric.tmWeight = (int)value;
				LogFont.lfWeight = (int)value;
			}
			get { return (FontWeight)LogFont.lfWeight; }
		}

		public Boolean Italic
		{
			set
			{
				Metric.tmItalic = Convert.ToByte(value);
				LogFont.lfItalic = Convert.ToByte(value);
			}
			get 
			{
				// A font counts as italic if either the metric or the LOGFONT flag is 1.
				if ( Metric.tmItalic == 1 || LogFont.lfItalic == 1 )
					return true;
				else
					return false;
			}
		}


		public PANOSE Panose
		{
			set
			{
				_panose = value;
			}
			get { return _panose; }
		}


		public String Name
		{
			set
			{
				LogFont.lfFaceName = value;
				// FullName follows the face name only while FullName is null or empty.
				if ( FullName == null )
					FullName = value;
				else if ( FullName.Length < 1 ) 
					FullName = value;
			}
			get { return LogFont.lfFaceName;  }
		}

		public String Style
		{
			set
			{
				LogFontEx.elfStyle = value;
				// Any style containing "italic" in any case turns Italic on. No style value ever
				// turns it off.
				if ( value.ToUpper().IndexOf("ITALIC") >= 0 )
					Italic = true;
			}
			get{ return LogFontEx.elfStyle; }
		}

		public String FullName
		{
			set
			{
				LogFontEx.elfFullName = value;
			}
			get{ return LogFontEx.elfFullName; }
		}

		public String Copyright
		{
			set
			{
				_copyrights = value;
			}
			get { return _copyrights; }
		}


		public AXISINFO[] AxisInfo
		{
			set
			{
				_axisInfo = value;
			}
			get{ return _axisInfo; }
		}


		public IntPtr FontHandle
		{
			set
			{
				// Assigning a new handle deletes the previous GDI font object first.
				if ( _fontHandle != IntPtr.Zero )
					WindowsAPI.DeleteObject(_fontHandle);
				_fontHandle = value;
			}
			get { return _fontHandle; }
		}

		public AXESLIST Axes
		{
			set
			{
				_axes = value;
			}
			get{ return _axes; }
		}

		public NEWTEXTMETRICEX MetricsEx
		{
			set
			{
				_metricEx = value;
				// Setting the metrics also sets Family, Pitch and type flags from tmPitchAndFamily
				// and ntmFlags.
				Metric = value.ntmTm;
			}
			get { return _metricEx; }
		}

		public NEWTEXTMETRIC Metric
		{
			set
			{
				_metric = value;
				if ( value != null )
				{
					// Family and Pitch each write their own bits of the lfPitchAndFamily byte.
					Family = ( FontFamily ) ( Byte ) ( value.tmPitchAndFamily & 0xF0 );
					// Type flags are OR-ed in and never cleared by this setter.
					Type |= ( FontType ) value.ntmFlags;
					Pitch = ( FontPitch ) ( Byte ) ( value.tmPitchAndFamily & 0x03 );
				}
			}
			get { return _metric; }
		}

		public FontPitch Pitch 
		{
			set
			{
				_pitch = value;
				LogFont.lfPitchAndFamily = (byte) ( ( LogFont.lfPitchAndFamily & 0xF0 ) | ( ( byte ) value & 3 ) );
			}
			get { return _pitch; }
		}

		public FontFamily Family
		{
			set
			{
				_family = value;
				// FontFamily values already stand in the high nibble.
				LogFont.lfPitchAndFamily = (Byte)((LogFont.lfPitchAndFamily & 0x0F) | (Byte)value);
			}
			get { return _family; }
		}


		public FontIBMClass IBMClass
		{
			set
			{
				_ibmClass = value;
			}
			get { return _ibmClass; }
		}


		public Byte IBMSubClass
		{
			set
			{
				_ibmSubClass = value;
			}
			get { return _ibmSubClass; }
		}


		/// <summary>
		/// LOGFONT structure that explains this FontCase
		/// </summary>
		public LOGFONT LogFont 
		{
			set
			{
				_font = value;
				this.Name = value.lfFaceName;
				if ( value != null )
					Pitch = ( FontPitch ) ( Byte ) ( value.lfPitchAndFamily & 0x03 );
				else
					Pitch = FontPitch.Default;
			}
			get { return _font; }
		}

		/// <summary>
		/// ENUMLOGFONTEX structure that explains this FontCase
		/// </summary>
		public ENUMLOGFONTEX LogFontEx 
		{
			set
			{
				_fontEx = value;
				LogFont = value.elfLogFont;
			}
			get { return _fontEx; }
		}
		/// <summary>
		/// ENUMLOGFONTEXDV structure that explains this FontCase
		/// </summary>
		public ENUMLOGFONTEXDV LogFontExDv 
		{
			set
			{
				_fontExDv = value;
				LogFontEx = value.elfEnumLogfontEx;
			}
			get { return _fontExDv; }
		}


		public FontType Type
		{
			set
			{
				_type = value;
				// Set the closest match to above
				if ( ( ( int ) _type & ( int ) FontType.Italic ) > 0 )
					Italic = true;
			}
			get { return _type; }
		}


		/// <summary>
		/// Gets/sets the FontResource management instance handler
		/// </summary>
		public FontCase.InstanceFontResourceManager FontResourceManager
		{
			set
			{
				resourceAdder = value;
			}
			get { return resourceAdder; }
		}

		/// <summary>
		/// If set to false, we will prompt the user for uninstallation, if the user selects
		/// OK, we change this flag to true and don't prompt them again.
		/// </summary>
		public static bool UninstallBeforeDeleting
		{
			get { return _uninstDel; }
			set { _uninstDel = value; }
		}
		#endregion

		#region Member methods

		public override string ToString()
		{
			if (Style.Length > 0)
				return FriendlyName + ", " + Style;
			else
				return FriendlyName;
		}

		public void DestroyFontHandle()
		{
			if ( FontHandle != IntPtr.Zero )
				WindowsAPI.DeleteObject( FontHandle );
			_fontHandle = IntPtr.Zero;
		}

		public void RecreateFontHandle()
		{
			DestroyFontHandle();
			FontHandle = WindowsAPI.CreateFontIndirectEx(LogFontExDv);
		}


        #region Cache related members
        /// <summary>
        /// Tells if this font is already loaded into the cache that all plugins share
        /// at run time.
        /// </summary>
        public bool InCache
        {
            get { return allLoadedFonts.ContainsKey(CacheKey); }
        }

        /// <summary>
        /// Key used to store this object in the global cache.
        /// </summary>
        public string CacheKey
        {
            get { return FullName + Style; }
        }

        /// <summary>
        /// Adds this font instance to the cache and replaces all instances
        /// that were in there before it. If there was an old instance with
        /// the same name, this will return it for the caller. Otherwise it 
        /// returns null;
        /// </summary>
        /// <param name="fc"></param>
        /// <param name="replaceExisting"></param>
        /// <returns>Font that was in cache before.</returns>
        public static FontCase AddToCache(FontCase fc, bool replaceExisting)
        {
            if (fc.FullName == null)
                return null;
            if (fc.FullName.Equals(string.Empty))
                return null;
            // The cache key is FullName + Style. An instance with a null or empty FullName is
            // never cached, and null is returned for it.
            FontCase retVal = (FontCase)allLoadedFonts[fc.CacheKey];

            if (retVal != null)
            {
                // Hashtable.Add throws on a duplicate key, so the old entry must be removed before
                // the new one is added. Without replaceExisting, the existing entry stays and is
                // returned to the caller.
                if (replaceExisting)
                {
                    // remove the existing one
                    RemoveFromCache(retVal, true);
                }
            }

            // retVal is null of the replace existing flag was set to true.
            if (retVal == null || replaceExisting)
            {
                // add the new one to the list
                allLoadedFonts.Add(fc.CacheKey, fc);
            }
            return retVal;
        }

        /// <summary>
        /// Removes this font instance from the cache.
        /// </summary>
        /// <param name="fc"></param>
        /// <param name="force"></param>
        public static void RemoveFromCache(FontCase fc, bool force)
        {
            // Installed fonts stay in the cache unless force is true. Other instance types are
            // always removed.
            if (!fc.IsInstalled || force)
                AllLoadedFonts.Remove(fc.CacheKey);
        }
        #endregion


		#region Loading methods

		/// <summary>
		/// Loads a bitmap (.fon) font by looking up its FONTRES name and
		/// matching it against the enumerated fonts.
		/// </summary>
		public static FontCase FromFonFile( string path, InstanceType loadInstanceAs )
		{
			FontCase fc = new FontCase();
			string fontName = "";
			FileInfo fi = new FileInfo(path);
			FileStream fs = File.OpenRead(fi.FullName);
			Byte[] content = new Byte[fs.Length];
			fs.Read(content, 0, (int)fs.Length);
			fs.Close();

			// look for the FONTRES marker inside the file
			Byte[] marker = System.Text.ASCIIEncoding.ASCII.GetBytes("FONTRES");
			int matched = 0;
			int matchStart = 0;
			int lastMarkerIndex = marker.Length - 1;
			int found = -1;
			// Byte-wise search for the ASCII marker "FONTRES". After a partial match fails, the
			// scan resumes from the character after where that partial match began, so overlapping
			// candidates are not skipped.
			for ( int i = 0; i < content.Length; i++ )
			{
				if ( marker[matched] != content[i] )
				{
					if ( matched > 0 )
						matched = 0;
					if ( matchStart > 0 )
					{
						i = matchStart;
						matchStart = 0;
					}
				}
				else
				{
					// found holds the index of the marker's final character, not the start of the
					// marker.
					if ( matched == lastMarkerIndex )
					{
						found = i;
						break;
					}
					if ( matched == 0 )
						matchStart = i;
					matched++;
				}
			}

			if ( found > -1 )
			{
				int start = found;
				int end = start;
				// The resource string runs up to the next zero byte or the end of the file. The
				// name is taken as the text after the first colon, with spaces trimmed. For
				// example, "S 100,96,96 : Small Fonts" yields "Small Fonts".
				while ( end < content.Length && content[end] != 0 )
					end++;
				string resource = System.Text.ASCIIEncoding.ASCII.GetString(content, start, end - start);
				int colon = resource.IndexOf(":");
				// If there is no colon, IndexOf returns -1 and the whole string is used.
				fontName = resource.Substring(colon + 1).Trim(' ');
			}

			fc.Name = fontName;
			fc.FullName = fontName;
			fc.FilePath = path;

			// The file is added as a font resource only when no font with the same cache key is
			// already cached. Otherwise the cached instance's resource is reused.
			if ( !fc.InCache )
			{
				int added = fc.FontResourceManager.AddFont( loadInstanceAs, fc.FilePath );
				if ( added < 1 )
				{
					Console.Error.WriteLine("Failed loading {0} into memory", path);
					return null;
				}
			}

			// Face names read from .fon files may carry extras that the enumerator does not match.
			// One retry is made with the stripped name before giving up.
			ArrayList enumerated = FontCaseFunctions.EnumerateFonts( fc.LogFont );
			if ( enumerated.Count < 1 )
			{
				string stripped = FontCaseFunctions.StripRegistryStringExtras( fc.Name );
				if ( !stripped.Equals(fc.Name) )
				{
					fc.Name = stripped;
					fc.FullName = fontName;
					fc.FriendlyName = fontName;
					enumerated = FontCaseFunctions.EnumerateFonts( fc.LogFont );
				}
				if ( enumerated.Count < 1 )
				{
					PluginCommon.AddErrorEntry("Failed to enumerate " + fc.Name + " into memory", ErrorSeverity.Important );
					fc.Dispose();
					return null;
				}
			}

			bool foundMatch = false;
			foreach( FontCase enumFc in enumerated )
			{
				if ( enumFc.Name.Equals(fc.Name) )
				{
					// The enumerated clone carries its own resource manager. The manager that
					// actually loaded this file is kept and put back onto the clone.
					InstanceFontResourceManager manager = fc.FontResourceManager;
					fc = enumFc.Clone() as FontCase;
					fc.FilePath = path;
					fc.FontResourceManager = manager;
					foundMatch = true;
					break;
				}
			}

			if ( !foundMatch )
			{
				Console.Error.WriteLine("Bad enumeration matches for {0}", fc.Name);
				fc.Dispose();
				return null;
			}

			// If another instance with the same key is already cached, the new instance is
			// disposed, which unloads any resource it added. A clone of the cached font is
			// returned instead, pointed at the requested path.
			FontCase cached = AddToCache( fc, false );
			if ( cached != null )
			{
				fc.Dispose();
				fc = cached.Clone() as FontCase;
				fc.FilePath = path;
			}
			return fc;
		}

		public static FontCase FromFile( string fileName )
		{
			return FromFile( fileName, InstanceType.Installed );
		}

		/// <summary>
		/// Loads a font from a file, reading the name, OS/2 and head tables
		/// of TrueType/OpenType fonts.
		/// </summary>
		public static FontCase FromFile( string fileName, InstanceType loadInstanceAs )
		{
			if ( !File.Exists(fileName) )
			{
				PluginCommon.AddErrorEntry("Trying to load a font from non-existing file: " + fileName, ErrorSeverity.Normal );
				return null;
			}
			// The file extension alone decides the .fon path. The comparison is case-insensitive.
			if ( fileName.ToLower().EndsWith(".fon") )
				return FromFonFile( fileName, loadInstanceAs );

			BinaryReader reader = null;
			FontCase fc = new FontCase();
			if ( fileName.ToLower().EndsWith(".otf") )
				fc.FontFileType = ObbeTec.Plugins.FontCases.FontFileType.OpenType;
			fc.FilePath = fileName;

			try
			{
				reader = new BinaryReader( new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096 ) );
				TT_OFFSET_TABLE offsetTable = new TT_OFFSET_TABLE( reader.ReadBytes( TT_OFFSET_TABLE.Size ) );
				if ( offsetTable.uMajorVersion != 1 || offsetTable.uMinorVersion != 0 )
				{
					// Rebuilds the first four file bytes as text from the two version words. A
					// CFF-based OpenType file starts with the tag "OTTO" instead of version 1.0.
					string signature = System.Text.ASCIIEncoding.ASCII.GetString( BitConverter.GetBytes( offsetTable.uMinorVersion ) )
						+ System.Text.ASCIIEncoding.ASCII.GetString( BitConverter.GetBytes( offsetTable.uMajorVersion ) );
					if ( !signature.Equals("OTTO") )
					{
						PluginCommon.AddErrorEntry("Unrecognized version [" + offsetTable.uMajorVersion + "." + offsetTable.uMinorVersion + "] or in " + fileName, ErrorSeverity.Normal );
						return null;
					}
					fc.Type |= FontType.PostScript_OpenType;
					fc.FontFileType |= ObbeTec.Plugins.FontCases.FontFileType.OpenType;
				}
				else
				{
					fc.FontFileType |= ObbeTec.Plugins.FontCases.FontFileType.TrueType;
				}

				for ( int i = 0; i < offsetTable.uNumOfTables; i++ )
				{
					TT_TABLE_DIRECTORY tblDir = new TT_TABLE_DIRECTORY( reader.ReadBytes( TT_TABLE_DIRECTORY.Size ) );
					// The table readers seek away to the table data. The directory position is
					// saved here and restored after each table, so the next 16-byte directory
					// entry is read from the right place.
					long position = reader.BaseStream.Position;
					reader.BaseStream.Seek( tblDir.uOffset, SeekOrigin.Begin );
					if ( tblDir.szTag.Equals("name") )
						ReadNameTableStrings( reader, tblDir, fc );
					else if ( tblDir.szTag.Equals("OS/2") )
						ReadOS2TableStrings( reader, tblDir, fc );
					else if ( tblDir.szTag.Equals("head") )
						ReadHeadTableStrings( reader, tblDir, fc );
					reader.BaseStream.Seek( position, SeekOrigin.Begin );
				}
			}
			catch( Exception ex )
			{
				// Any parse error makes the whole load return null. The error is logged, and the
				// reader is still closed in finally.
				fc = null;
				PluginCommon.AddErrorEntry("Could not parse " + fileName + " because " + ex.Message, ErrorSeverity.Normal );
			}
			finally
			{
				if ( reader != null )
					reader.Close();
			}

			if ( fc != null )
			{
				// For TrueType/OpenType, the resource is loaded only after parsing, and only when
				// the cache had no entry. A zero result from AddFont discards the instance and
				// returns null.
				FontCase cached = AddToCache( fc, false );
				if ( cached != null )
				{
					fc.Dispose();
					fc = cached.Clone() as FontCase;
					fc.FilePath = fileName;
				}
				else if ( fc.FontResourceManager.AddFont( loadInstanceAs, fc.FilePath ) == 0 )
				{
					RemoveFromCache( fc, true );
					fc.Dispose();
					fc = null;
				}
			}
			return fc;
		}

		private static void ReadHeadTableStrings( BinaryReader s, TT_TABLE_DIRECTORY tblDir, FontCase fc )
		{
			try
			{
				TT_HEAD_TABLE head = new TT_HEAD_TABLE( s.ReadBytes( TT_HEAD_TABLE.Size ) );
				fc.MacStyle = ( FontMacStyle ) head.macStyle;
			}
			catch( Exception ex )
			{
				Console.Error.WriteLine("ReadHeadTableStrings: {0}", ex.ToString());
			}
		}

		private static void ReadOS2TableStrings( BinaryReader s, TT_TABLE_DIRECTORY tblDir, FontCase fc )
		{
			try
			{
				TT_OS2_RECORD os2 = new TT_OS2_RECORD( s, fc.FilePath );
				// The code-page range bits also drive WindowsCharSet through the TrueTypeCharSet
				// setter.
				fc.TrueTypeCharSet = ( FontTrueTypeCharSet ) os2.ulCodePageRange1;
				fc.IBMClass = ( FontIBMClass ) os2.sFamilyClass;
				fc.IBMSubClass = os2.sFamilySubClass;
				fc.Panose = os2.panose;
				// Unicode and code-page ranges are copied into the font signature only for version
				// 1 tables.
				if ( os2.version == 1 )
				{
					FONTSIGNATURE usbSig = fc.MetricsEx.ntmFontSig;
					usbSig.fsUsb = new UInt32[] { os2.ulUnicodeRange1, os2.ulUnicodeRange2, os2.ulUnicodeRange3, os2.ulUnicodeRange4 };
					FONTSIGNATURE csbSig = fc.MetricsEx.ntmFontSig;
					csbSig.fsCsb = new UInt32[] { os2.ulCodePageRange1, os2.ulCodePageRange2 };
				}
				fc.Metric.ntmAveWidth = os2.xAvgCharWidth;
				// some fonts store the weight class as 1..9 instead of 100..900
				fc.Weight = ( FontWeight ) ( os2.usWeightClass < 10 ? os2.usWeightClass * 100 : os2.usWeightClass );
				fc.Width = ( FontWidth ) os2.usWidthClass;
				fc.EmbeddingLicense = ( FontEmbeddingLicense ) os2.fsType;
				fc.OriginalStyle = ( FontOriginalStyle ) os2.fsSelection;
				fc.Vendor = os2.achVendID;
			}
			catch( Exception ex )
			{
				PluginCommon.AddErrorEntry("Failed to read OS/2 table of " + fc.FilePath + ": " + ex.Message, ErrorSeverity.Normal );
			}
		}

		private static void ReadNameTableStrings( BinaryReader s, TT_TABLE_DIRECTORY tblDir, FontCase fc )
		{
			TT_NAME_TABLE_HEADER header = new TT_NAME_TABLE_HEADER( s.ReadBytes( TT_NAME_TABLE_HEADER.Size ) );
			for ( int i = 0; i < header.uNRCount; i++ )
			{
				TT_NAME_RECORD record = new TT_NAME_RECORD( s.ReadBytes( TT_NAME_RECORD.Size ) );
				// Only the low byte of the language ID is kept. Any Windows-platform language
				// whose low byte is 9 (English variants) passes the check below.
				Byte language = ( Byte ) record.uLanguageID;
				// Microsoft platform in English, or anything while no name is set yet
				if ( ( record.uPlatformID == 3 && language == 9 ) || fc.Name == null )
				{
					// String data lives at table start + storage offset + per-record offset. For
					// example, a table at 1000 with storage offset 200 and record offset 30 gives
					// 1230.
					long stringPosition = tblDir.uOffset + record.uStringOffset + header.uStorageOffset;
					// The record cursor is saved because the string read moves the stream. Without
					// the restore, the next TT_NAME_RECORD would be parsed from string bytes.
					long position = s.BaseStream.Position;
					s.BaseStream.Seek( stringPosition, SeekOrigin.Begin );
					Byte[] stringBytes = s.ReadBytes( record.uStringLength );
					string value;
					// Platform 1 strings are single-byte and are decoded with the system default
					// code page. All other platforms are decoded as UTF-16 big-endian.
					if ( record.uPlatformID != 1 )
						value = System.Text.Encoding.BigEndianUnicode.GetString( stringBytes );
					else
						value = System.Text.Encoding.Default.GetString( stringBytes );
					s.BaseStream.Seek( position, SeekOrigin.Begin );

					switch ( record.uNameID )
					{
						case 0:
							fc.Copyright = value;
							break;
						case 1:
							fc.Name = value;
							fc.FriendlyName = value;
							break;
						case 2:
							fc.Style = value;
							break;
						case 4:
							fc.FullName = value;
							break;
						case 6:
							fc.PostScriptName = value;
							break;
						case 7:
							fc.Trademark = value;
							break;
					}
				}
			}
		}
		#endregion


        #region other methods

		public bool Install(bool notifyOS)
		{
			return Install( this, notifyOS );
		}

		public static bool Install( FontCase fc, bool notifyOS )
		{
			// don't reinstall
			if ( fc.IsInstalled )
			{
				throw new FontCase.AlreadyInstalledException("Font '" + fc.FullName + "' appears to be already installed.");
			}
			// is there a file?
			if ( !File.Exists(fc.FilePath) )
			{
				throw new FileNotFoundException("'" + fc.FullName + "' source file was not found",fc.FilePath);
			}

			// Get windows fonts folder.. where we are gonna install it
			string systemFontsFolder = FontCaseFunctions.GetSystemFontsFolder();
			if ( !Directory.Exists(systemFontsFolder))
				throw new DirectoryNotFoundException("Could not locate Windows Fonts folder. Tried: " + systemFontsFolder);
	
			// copy the file to the system fonts folder
			FileInfo fi = new FileInfo(fc.FilePath);
			// Target name collisions: a same-size file already in the Fonts folder is deleted and
			// replaced. A different-size file is kept, and a numeric prefix is tried until a free
			// name is found, for example "0x.ttf", then "1x.ttf".
			FileInfo	desto = new FileInfo( systemFontsFolder + "\\" + fi.Name );

			// could have gone better...
			if ( desto.Exists )
			{

				if ( desto.Length == fi.Length )
				{
					desto.Delete();
				}
				else
				{

					PluginCommon.AddErrorEntry("Warning: a file under this name '" + desto.Name + "' already exists in '" + systemFontsFolder + "' directory. Will create under a different name.", ErrorSeverity.Normal);
					string ogName = desto.Name;
					int ctr = 0;
					while ( desto.Exists ) 
					{
						desto = new FileInfo( systemFontsFolder +"\\"+ ctr + ogName );
						ctr++;
					}
				}

			}
			
			fi.CopyTo( desto.FullName );

			desto.Refresh();
			if ( !desto.Exists )
				throw new FileNotFoundException("Could not move the source file " + fi.FullName + " to " + desto.FullName, desto.FullName);


			// create a regkey about it
			using ( RegistryKey fontRoot = FontCaseFunctions.GetCurrentWindowsFontsFolderKey(true) )
			{
				// don't forget to change it in UnInstall when you are changing them here!
				string fontKey = fc.FullName + " (True Type)";
				if ( fontRoot.GetValue(fontKey, null) == null )
				{
					// create new regkey
					fontRoot.SetValue(fontKey, desto.Name);
				}
				else
				{
					// The file has already been copied by this point, so this throw leaves the copy in
					// the Fonts folder.
					throw new Exception("A registry key with name '" + fontKey + "' already exists. Cannot install.");
				}
			}

			// Unloading the current resource first matters here. AddPublicFont throws unless the
			// manager's type is Installed, and RemoveFont resets the type to Installed.
			try	{ fc.FontResourceManager.Dispose(); }
			catch( Exception e ) {
				PluginCommon.AddErrorEntry( "Error unloading font while installing: " + e.Message, ErrorSeverity.Normal );
			}
			// pretending to be installed, because in reality this little user
			// instance will disappear the minute our application loses focus
			// and Windows OS will not consider this font to be *installed* per se.
			fc.FontResourceManager.AddPublicFont( desto.FullName, true );

			// notify ancient OS blunders that a font had been changed.
			if( notifyOS )
				FontCaseFunctions.SendFontsChangedNotification();
			return true;
		}

		public bool Uninstall(bool notifyOS)
		{
			return Uninstall( this, notifyOS );
		}

		public static bool Uninstall( FontCase fc, bool notifyOS )
		{
			// don't delete already existing
			if ( !fc.IsInstalled )
			{
				throw new Exception("Font '" + fc.FullName + "' is not installed.");
			}
			// is there a file?
			if ( !File.Exists(fc.FilePath) )
			{
				throw new FileNotFoundException("'" + fc.FullName + "' source file was not found", fc.FilePath );
			}
	
			// Get the backup folder.. where we are gonna move the font file
			string fontBackupFolder = PluginCommon.FontsBackupFolder;
			if ( !Directory.Exists(fontBackupFolder))
				throw new DirectoryNotFoundException("Could not locate backup folder. Tried: " + fontBackupFolder);
	
			// Remove first!
			try { fc.FontResourceManager.RemoveFont(true); }
			catch( Exception e ) {
				PluginCommon.AddErrorEntry( "Error unloading font while uninstalling: " + e.Message, ErrorSeverity.Normal );
			}

			// try to move the file to the FontsBackupFolder folder
			FileInfo	fi = new FileInfo( fc.FontResourceManager.LoadedFilePath );
			FileInfo	desto = new FileInfo( fontBackupFolder + "\\" + fi.Name );

			bool needToMove = true;
			// A same-size backup under the same name is treated as an existing copy and the file
			// is left where it is. A different-size backup gets a numeric-prefixed name.
			if ( desto.Exists )
			{
				if ( desto.Length != fi.Length )
				{
					PluginCommon.AddErrorEntry("Warning: a file under this name '" + desto.Name + "' already exists in '" + fontBackupFolder + "' directory. Will create under a different name.", ErrorSeverity.Normal);
					string ogName = desto.Name;
					int ctr = 0;
					while ( desto.Exists ) 
					{
						desto = new FileInfo( fontBackupFolder +"\\"+ ctr++ + ogName );
					}
				}
				else
				{
					needToMove = false;
				}
			}
			
			if ( needToMove )
			{
				fi.MoveTo( desto.FullName );
				desto.Refresh();
			}

			if ( !desto.Exists )
				throw new FileNotFoundException("Could not move the source file " + fi.FullName + " to " + desto.FullName, desto.FullName);

			// update the fc if its an installed instance file we worked with
			if ( fc.IsInstalledInstance )
			{
				fc.FilePath = desto.FullName;
			}

			// must check to see if this is NOT a system-installed font
			// This could happen if we have multiple copies of the font
			// installed. Just forget it then, and leave it loaded like that.
			InstanceType tpe = InstanceType.Private;
			ArrayList fcAl = FontCaseFunctions.EnumerateFonts( fc.LogFont );
			if ( fcAl.Count > 0 )
			{
				foreach( FontCase fcn in fcAl )
					if ( fcn.CacheKey.Equals(fc.CacheKey) )
					{	
						tpe = InstanceType.Installed;
						break;
					}
			}

			// becomes privately loaded :-)
			fc.FontResourceManager.AddFont( tpe, desto.FullName );

			// delete regkey
			using ( RegistryKey fontRoot = FontCaseFunctions.GetCurrentWindowsFontsFolderKey(true) )
			{
				// don't forget to change it in Install when you are changing them here!
				string fontKey = fc.FullName + " (True Type)";
			
				// we might have to search more thoroughly, since registry ain't as flat as we'd like it to
				if ( fontRoot.GetValue(fontKey, null) == null )
				{
					string[] names = fontRoot.GetValueNames();
					for ( int i = 0; i < names.Length; i++ )
					{
						string regName = names[i];
						string val = (string)fontRoot.GetValue(regName);
						// we only care about the file name, not the path leading to it.
						if ( val.Equals(fi.Name) )
						{
							fontKey = regName;
							break;
						}
					}
				}

				// With throwOnMissingValue set to true, this throws if neither lookup found a value.
				fontRoot.DeleteValue(fontKey, true);
			}
			
			if( notifyOS )
				FontCaseFunctions.SendFontsChangedNotification();

			return true;
		}

		public bool Delete(bool notifyOsOfUninstalled)
		{
			return Delete(this, notifyOsOfUninstalled);
		}

		public static bool Delete( FontCase fc, bool notifyOsOfUninstalled )
		{
			bool retval = false;
			try
			{
				// The prompt appears only while the static flag is false. Choosing OK sets it for
				// the rest of the process, so later deletes of installed instances uninstall
				// without asking.
				if ( fc.IsInstalled && !UninstallBeforeDeleting && fc.IsInstalledInstance )
				{
					UninstallBeforeDeleting = System.Windows.Forms.MessageBox.Show("Some of the files that you are attempting to delete are installed. Do you want to uninstall those prior to deleting? \r\n(Will not warn about this anymore if you choose OK)","Uninstall before deleting?",System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question,System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.OK;
				}

				// Deletion goes ahead for non-installed fonts, for instances that are not the
				// installed file, or once uninstall-before-delete is enabled. Otherwise it returns
				// false without touching the file.
				if ( UninstallBeforeDeleting || ! fc.IsInstalled || !fc.IsInstalledInstance )
				{
					FileInfo fi = new FileInfo(fc.FilePath);
					if ( fi.Exists )
					{
						// Uninstalling moves the file to the backup folder, and that file is deleted.
						if ( fc.IsInstalledInstance && fc.IsInstalled )
						{
							fc.Uninstall(false);
							fi = new FileInfo(fc.FilePath);
						}

						// Clears attributes such as read-only so File.Delete does not fail on
						// them. A failure here is ignored and left to Delete.
						try { fi.Attributes = FileAttributes.Normal; }
						catch( Exception ){}

						fi.Delete();
						fi.Refresh();

						// Success is judged by re-checking the file after the delete, not by the
						// absence of an exception alone.
						retval = ! fi.Exists;
					}
				}
			}
			catch ( Exception fileEx )
			{
				// Any failure, including from Uninstall, is logged and results in false rather
				// than an exception.
				PluginCommon.AddErrorEntry("Could not delete " + fc + " because " + fileEx.Message, ErrorSeverity.Normal );
			}
			return retval;
		}
		#endregion



		#region IDisposable ops

		/// <summary>
		/// Disposes of the resources (other than memory) used by 
		/// this instance across Windows. This is required to unload
		/// the fonts across other processes.
		/// </summary>
		public void Dispose()
		{
			try
			{ 
				// Installed-type managers do nothing on dispose. Private and public loads are
				// removed, and errors are logged, not thrown. The GDI font goes too.
				DestroyFontHandle();
				FontResourceManager.Dispose();
			}
			catch(Exception e)
			{
				PluginCommon.AddErrorEntry("Could not dispose of " + Name + " because " + e.Message, ErrorSeverity.Normal );
			}
		}
		#endregion

		#region Clone operations

		/// <summary>
		/// Clones this instance by returning a new object with the same
		/// values enclosed within. Does NOT clone the font handle or
		/// font resource manager.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// MemberwiseClone shares the resource manager and the handle with the source. Only the
			// LOGFONT and metric structures get fresh copies, so edits to names or metrics do not
			// leak back to the source.
			FontCase retVal = this.MemberwiseClone() as FontCase;
			retVal.LogFontExDv = LogFontExDv.Clone() as ENUMLOGFONTEXDV;
			retVal.MetricsEx = MetricsEx.Clone() as NEWTEXTMETRICEX;
			return retVal;
		}
		#endregion

		#endregion

		#region Nested classes


		#region Public enumerators

		/// <summary>
		/// Values start at 1. A default(InstanceType) of 0 matches no case in the manager switches.
		/// </summary>
		public enum InstanceType { Installed = 1, Public, Private, Private_NoEnum, Memory };
		#endregion

		#region Global cache definition as a hashtable

		public class GlobalFontHashtable : System.Collections.Hashtable
		{
			int _numInstalled = 0;
			int _difference = 0;

			public GlobalFontHashtable( int capacity, float loadFactor ) : base( capacity, loadFactor ) 		
			{
			}
			public int CountInstalled
			{
				set{ _numInstalled = value; }
				get { return _numInstalled; }
			}
			public int CountDifference
			{
				set{ _difference = value; }
				get { return _difference; }
			}
			public override int Count
			{
				get
				{
					// Count reports the stored entries minus CountDifference. For example, 50
					// stored with a difference of 5 reports 45. CountDifference must be maintained
					// by callers.
					return base.Count - CountDifference;
				}
			}
		}
		#endregion

		#region Font content reader structs
		public struct TT_OFFSET_TABLE
		{
			public UInt16 uMajorVersion;
			public UInt16 uMinorVersion;
			public UInt16 uNumOfTables;
			public UInt16 uSearchRange;
			public UInt16 uEntrySelector;
			public UInt16 uRangeShift;

			public TT_OFFSET_TABLE( Byte[] valueBytes )
			{
				// Font files store numbers big-endian. Reversing the whole 12-byte buffer lets
				// BitConverter read them on little-endian Windows, but it also reverses the field
				// order, so offsets count from the end. For example, uMajorVersion sits at file
				// bytes 0-1 and is read from reversed index 10.
				Array.Reverse(valueBytes);

				uMajorVersion = BitConverter.ToUInt16(valueBytes, 10);
				uMinorVersion = BitConverter.ToUInt16(valueBytes, 8);
				uNumOfTables = BitConverter.ToUInt16(valueBytes, 6);
				uSearchRange = BitConverter.ToUInt16(valueBytes, 4);
				uEntrySelector = BitConverter.ToUInt16(valueBytes, 2);
				uRangeShift = BitConverter.ToUInt16(valueBytes, 0);
			}

			public static Int32 Size
			{
				get
				{ 
					return 12; 
				}
			}
		}
		
		public struct TT_TABLE_DIRECTORY 
		{
			public String szTag;
			public UInt32 uCheckSum;
			public UInt32 uOffset;
			public UInt32 uLength;

			public TT_TABLE_DIRECTORY( Byte [] valueBytes )
			{
				if ( valueBytes == null )
				{
					szTag = "";
					uCheckSum = 0;
					uOffset = 0;
					uLength = 0;
					return;
				}
				// The tag is read before the buffer is reversed, because after Array.Reverse the
				// four tag characters would come out backwards.
				szTag = System.Text.ASCIIEncoding.ASCII.GetString(valueBytes, 0, 4 );
				Array.Reverse(valueBytes);

				uCheckSum = BitConverter.ToUInt32(valueBytes, 8);
				uOffset = BitConverter.ToUInt32(valueBytes, 4);
				uLength = BitConverter.ToUInt32(valueBytes, 0);
			}

			public static Int32 Size
			{
				get
				{ 
					return 16; 
				}
			}
		}

		public struct TT_NAME_TABLE_HEADER 
		{	
			public UInt16 uFSelector;
			public UInt16 uNRCount;
			public UInt16 uStorageOffset;

			public TT_NAME_TABLE_HEADER( Byte[] valueBytes )
			{	
				// The 6-byte name table header is reversed. The format selector sits first in the
				// file, so it is read at index 4.
				Array.Reverse(valueBytes);
				
				uFSelector = BitConverter.ToUInt16(valueBytes, 4);
				uNRCount = BitConverter.ToUInt16(valueBytes, 2);
				uStorageOffset = BitConverter.ToUInt16(valueBytes, 0);
			}
			
			public static Int32 Size
			{ 
				get { return 6; }
			}
		}
		
		public struct TT_NAME_RECORD 
		{

			public UInt16 uPlatformID;
			public UInt16 uEncodingID;
			public UInt16 uLanguageID;
			public UInt16 uNameID;
			public UInt16 uStringLength;
			public UInt16 uStringOffset;

			public TT_NAME_RECORD( Byte[] valueBytes )
			{
				// Each 12-byte name record is reversed, so uPlatformID (file bytes 0-1) is read at
				// index 10 and uStringOffset (file bytes 10-11) at index 0.
				Array.Reverse(valueBytes);

				uPlatformID = BitConverter.ToUInt16(valueBytes, 10);
				uEncodingID = BitConverter.ToUInt16(valueBytes, 8);
				uLanguageID = BitConverter.ToUInt16(valueBytes, 6);
				uNameID = BitConverter.ToUInt16(valueBytes, 4);
				uStringLength = BitConverter.ToUInt16(valueBytes, 2);
				uStringOffset = BitConverter.ToUInt16(valueBytes, 0);
			}

			public static Int32 Size
			{ 
				get { return 12; }
			}
		}


	
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public class TT_OS2_RECORD
		{
			public UInt16 version;				
			public Int16	xAvgCharWidth;			 
			public UInt16 usWeightClass;			 
			public UInt16 usWidthClass;			 
			public UInt16 fsType;
			
			public Int16  ySubscriptXSize;		 
			public Int16  ySubscriptYSize;		
			public Int16  ySubscriptXOffset;		 
			public Int16  ySubscriptYOffset;		 
			public Int16  ySuperscriptXSize; 		 
			public Int16  ySuperscriptYSize; 		 
			public Int16  ySuperscriptXOffset;		 
			public Int16  ySuperscriptYOffset;		 
			public Int16  yStrikeoutSize;			 
			public Int16  yStrikeoutPosition;		
			public Byte   sFamilyClass;			 
			public Byte   sFamilySubClass;
			public PANOSE panose;
			
			public UInt32 ulUnicodeRange1;			 
			public UInt32 ulUnicodeRange2;		
			public UInt32 ulUnicodeRange3;		
			public UInt32 ulUnicodeRange4;		

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,SizeConst=4)]
			public String achVendID;

			public UInt16 fsSelection;	
			
			public UInt16 usFirstCharIndex;		 
			public UInt16 usLastCharIndex;		    
			
			// for version 0
			public UInt16 sTypoAscender;		    
			public UInt16 sTypoDescender;			  
			public UInt16 sTypoLineGap;			 
			public UInt16 usWinAscent;			
			public UInt16 usWinDescent;

			public UInt32 ulCodePageRange1 = 0;
			public UInt32 ulCodePageRange2 = 0;
			// for version 1
			public Int16	sxHeight = 0;				 
			public Int16	sCapHeight = 0;				 
			public UInt16 usDefaultChar = 0;			 
			public UInt16 usBreakChar= 0;				 
			public UInt16 usMaxContext= 0;			
			
			/// <summary>
			/// The OS/2 table is read as consecutive blocks in version order: 76 bytes, then 8 more
			/// for version 1 and above, then 10 more for version 2 and above. Each block continues
			/// where the previous read stopped, so the block order must not change.
			/// </summary>
			public TT_OS2_RECORD( BinaryReader r, string path )
			{

				// read the contents
				long start = r.BaseStream.Position;
				Byte [] versionBytes = r.ReadBytes(2);
				Array.Reverse(versionBytes);
				version = BitConverter.ToUInt16(versionBytes,0);

				// load version 0 of the OS/2 as per MS Spec since
				// v 0 & 1 are the only ones in use currently. 				
				LoadVersion0(r);

				if ( version > 0 )
					LoadVersion1(r);

				// Loading version 2 may cause some troubles, since the following
				// are present only in v2 but not in v0 & v1. These have to be read
				// into version/Byte[] object passed in, similar to the above
				if ( version > 1 )
					LoadVersion2(r);
				if ( version > 2 )
					LoadVersion3(r);

				// Versions 4 and 5 keep the fields read above. For a later version, the version 0
				// block is read again from the start of the table.
				if ( version > 5 )
				{
					// Version above currently defined or supported is 5
					// Load version 0 here... 
					PluginCommon.AddErrorEntry("Unsupported version " + version + " in " + path + " of OS/2 table. Please notify the software maintainers to update their libraries. Will attempt to load version 0.",ErrorSeverity.Normal );
					r.BaseStream.Seek( start + 2, SeekOrigin.Begin );
					LoadVersion0(r);
				}
			}
			public void LoadVersion0(BinaryReader r)
			{
				// The fixed version 0 part is 76 bytes, up to and including the typographic and
				// Win metrics. If the stream is short, ReadBytes returns fewer bytes and the
				// BitConverter calls throw.
				Byte [] loader = r.ReadBytes(76);

				// The vendor ID is taken before the reverse, at its offset in file order (56). The
				// numeric fields below use reversed offsets, so xAvgCharWidth at file offset 0 is
				// read at index 74.
				this.achVendID = System.Text.ASCIIEncoding.ASCII.GetString(loader,56, 4 );
				Array.Reverse(loader);
				
				this.xAvgCharWidth	 = BitConverter.ToInt16(loader,74);
				this.usWeightClass = BitConverter.ToUInt16(loader,72);
				this.usWidthClass	 = BitConverter.ToUInt16(loader,70);
				this.fsType				 = BitConverter.ToUInt16(loader,68);

				this.ySubscriptXSize		 = BitConverter.ToInt16(loader,66);
				this.ySubscriptYSize		 = BitConverter.ToInt16(loader,64);
				this.ySubscriptXOffset	 = BitConverter.ToInt16(loader,62);
				this.ySubscriptYOffset	 = BitConverter.ToInt16(loader,60);
				this.ySuperscriptXSize	 = BitConverter.ToInt16(loader,58);
				this.ySuperscriptYSize	 = BitConverter.ToInt16(loader,56);
				this.ySuperscriptXOffset = BitConverter.ToInt16(loader,54);
				this.ySuperscriptYOffset = BitConverter.ToInt16(loader,52);
				this.yStrikeoutSize			 = BitConverter.ToInt16(loader,50);
				this.yStrikeoutPosition	 = BitConverter.ToInt16(loader,48);
				this.sFamilyClass				 = loader[47];
				this.sFamilySubClass		 = loader[46];
				this.panose = new PANOSE(loader, 36);
			
				this.ulUnicodeRange1 = BitConverter.ToUInt32(loader,32);
				this.ulUnicodeRange2 = BitConverter.ToUInt32(loader,28);
				this.ulUnicodeRange3 = BitConverter.ToUInt32(loader,24);
				this.ulUnicodeRange4 = BitConverter.ToUInt32(loader,20);

				this.fsSelection= BitConverter.ToUInt16(loader,14);

				this.usFirstCharIndex = BitConverter.ToUInt16(loader,12);
				this.usLastCharIndex  = BitConverter.ToUInt16(loader,10);
				this.sTypoAscender		= BitConverter.ToUInt16(loader,8);
				this.sTypoDescender		= BitConverter.ToUInt16(loader,6);
				this.sTypoLineGap			= BitConverter.ToUInt16(loader,4);
				this.usWinAscent		= BitConverter.ToUInt16(loader,2);
				this.usWinDescent	= BitConverter.ToUInt16(loader,0);
			}

			public void LoadVersion1(BinaryReader r)
			{
				Byte [] vr1Loader = r.ReadBytes(8);
				Array.Reverse(vr1Loader);
				this.ulCodePageRange1 = BitConverter.ToUInt32(vr1Loader,4 );
				this.ulCodePageRange2 = BitConverter.ToUInt32(vr1Loader,0 );
			}

			public void LoadVersion2(BinaryReader r)
			{
				Byte [] vrOldLoader = r.ReadBytes(10);
				Array.Reverse(vrOldLoader);				 
				this.sxHeight					= BitConverter.ToInt16(vrOldLoader,8 );
				this.sCapHeight				= BitConverter.ToInt16(vrOldLoader,6 );
				this.usDefaultChar		= BitConverter.ToUInt16(vrOldLoader,4 );
				this.usBreakChar			= BitConverter.ToUInt16(vrOldLoader,2 );
				this.usMaxContext			= BitConverter.ToUInt16(vrOldLoader,0 );				
			}

			public void LoadVersion3(BinaryReader r)
			{
			}
		}

		public struct TT_HEAD_TABLE 
		{	
			public UInt16 tableMajorVer;
			public UInt16 tableMinorVer;
			
			public UInt16 revMajorVer; // fixed point
			public UInt16 revMinorVer;
			
			public UInt32 checkSumAdjustment;
			public UInt32 magicNumber;
			
			public UInt16 flags;
			public UInt16 unitsPerEm;
			
			public UInt64 created;
			public UInt64 modified;
			
			public Int16	xMin;
			public Int16	yMin;
			public Int16	xMax;
			public Int16	yMax;
			public UInt16 macStyle;
			public UInt16 lowestRecPPEM;
			public Int16  fontDirectionHint;
			public Int16  indexToLocFormat;

			public Int16 glyphDataFormat;

			public TT_HEAD_TABLE( Byte[] valueBytes )
			{
				// Same reverse-then-read-from-the-end scheme over the 54-byte head table. macStyle
				// at file offset 44 is read at reversed index 8.
				Array.Reverse(valueBytes);

				tableMajorVer = BitConverter.ToUInt16(valueBytes, 52);
				tableMinorVer = BitConverter.ToUInt16(valueBytes, 50);
				
				revMajorVer = BitConverter.ToUInt16(valueBytes, 48);
				revMinorVer = BitConverter.ToUInt16(valueBytes, 46);
				
				checkSumAdjustment = BitConverter.ToUInt32(valueBytes, 42);
				magicNumber = BitConverter.ToUInt32(valueBytes, 38);
				
				flags = BitConverter.ToUInt16(valueBytes, 36);
				unitsPerEm = BitConverter.ToUInt16(valueBytes, 34);
				
				created = BitConverter.ToUInt64(valueBytes, 26);
				modified = BitConverter.ToUInt64(valueBytes, 18);

				xMin = BitConverter.ToInt16(valueBytes,16);
				yMin = BitConverter.ToInt16(valueBytes,14);
				xMax = BitConverter.ToInt16(valueBytes,12);
				yMax = BitConverter.ToInt16(valueBytes,10);
				macStyle = BitConverter.ToUInt16(valueBytes,8);
				lowestRecPPEM = BitConverter.ToUInt16(valueBytes,6);
				fontDirectionHint = BitConverter.ToInt16(valueBytes,4);
				indexToLocFormat = BitConverter.ToInt16(valueBytes,2);
				glyphDataFormat = BitConverter.ToInt16(valueBytes,0);
			}
			
			public static Int32 Size
			{ 
				get { return 54; }
			}
		}
		#endregion

		#region Global font resource addition/removal manager

		public class InstanceFontResourceManager : System.IDisposable
		{
			InstanceType _instType = InstanceType.Installed;
			IntPtr _memFontHandle = IntPtr.Zero;
			bool _isDisposed = false;
			string _addedFilePath = "";
			/// <summary>
			/// 0x10 and 0x20 are the GDI FR_PRIVATE and FR_NOT_ENUM flags for
			/// AddFontResourceEx/RemoveFontResourceEx. Removal must pass the same flags that were
			/// used when adding.
			/// </summary>
			int FR_PRIVATE = 0x10;
			int FR_NOT_ENUM = 0x20;
			public InstanceFontResourceManager()
			{
			}

			/// <summary>
			/// Current instance type of the instance represented
			/// by this manager.
			/// </summary>
			public InstanceType InstType
			{
				get{return _instType;}
			}

			/// <summary>
			/// Adds a font in memory, does NOT remove an existing font, moreover
			/// makes sure that other fonts have been removed before allocating
			/// a new one. Returns nonzero if sucessful.
			/// </summary>
			/// <param name="path"></param>
			/// <returns></returns>
			public int AddFont( InstanceType isntType, string path )
			{
				// The path is recorded even if the add fails, so LoadedFilePath may name a file
				// that is not loaded.
				_addedFilePath = path;
				int added = 0;
				switch ( isntType )
				{
					case InstanceType.Private:
						added = AddPrivateFont( path );
						break;
					case InstanceType.Private_NoEnum:
						added = AddPrivateNonEnumerableFont( path );
						break;
					case InstanceType.Public:
						added = AddPublicFont( path, false );
						break;
					case InstanceType.Installed:
						added = AddInstalledFont( path );
						break;
				}
				return added;
			}



			/// <summary>
			/// Akin to adding an installed font, e.g. does nothing public or private
			/// other than checks to see if its okay to load a font. Returns 1 if its
			/// okay.
			/// </summary>
			/// <param name="path"></param>
			/// <returns></returns>
			public int AddInstalledFont( string path )
			{
				// A manager holds at most one loaded resource. The Installed state doubles as
				// "nothing loaded by this manager", so every Add method requires it.
				if ( InstType != InstanceType.Installed )
					throw new Exception("Unload existing font resource first.");
				_addedFilePath = path;
				return 1;
			}

			/// <summary>
			/// Adds a private enumerable font, which can be access by its name the same way
			/// as public fonts, but are NOT shared with the Operating System, meaning
			/// no other programs will be able to access them. Specific per process/thread
			/// instance.
			/// </summary>
			/// <param name="path"></param>
			/// <returns></returns>
			public int AddPrivateFont( string path )
			{
				if ( InstType != InstanceType.Installed )
					throw new Exception("Unload existing font resource first.");

				int added = WindowsAPI.AddFontResourceEx(path, FR_PRIVATE,0);
				if ( added > 0 )
				{
					_instType = InstanceType.Private;
					_addedFilePath = path;
				}
				else
				{ 
					PluginCommon.AddErrorEntry("Failed to add a private font resource " + path + " into memory.", ErrorSeverity.Important );
				}
				return added;
			}

			/// <summary>
			/// Adds a private font that cannot be enumerated by other callers.
			/// </summary>
			/// <param name="path"></param>
			/// <returns></returns>
			public int AddPrivateNonEnumerableFont( string path )
			{
				if ( InstType != InstanceType.Installed )
					throw new Exception("Unload existing font resource first.");

				int added = WindowsAPI.AddFontResourceEx(path, FR_PRIVATE | FR_NOT_ENUM ,0);
				if ( added > 0 )
				{
					_instType = InstanceType.Private_NoEnum;
					_addedFilePath = path;
				}
				else
				{ Console.Error.WriteLine("Failed to add a private non-enumerable font resource " + path + " into memory."); }
				return added;
			}

			public int AddPublicFont( string path, bool isBeingInstalled )
			{
				if ( InstType != InstanceType.Installed )
					throw new Exception("Unload existing font resource first.");

				int added = WindowsAPI.AddFontResource(path);
				
				if ( added > 0 )
				{
					if ( isBeingInstalled )
						_instType = InstanceType.Installed;
					else
						_instType = InstanceType.Public;
					_addedFilePath = path;
					return added;
				}
				else
				{ throw new Exception("Failed to add a public font resource into memory."); }
			}

			public void RemoveFont()
			{
				RemoveFont(false);
			}
			/// <summary>
			/// Removes any kind of resource added; an installed font is only
			/// unloaded when unloadInstalled is set.
			/// </summary>
			public void RemoveFont(bool unloadInstalled)
			{
				bool removed = false;
				switch ( InstType )
				{
					case InstanceType.Public:
						removed = WindowsAPI.RemoveFontResource(LoadedFilePath);
						break;
					case InstanceType.Private:
						removed = WindowsAPI.RemoveFontResourceEx(LoadedFilePath,FR_PRIVATE, 0);
						break;
					case InstanceType.Private_NoEnum:
						removed = WindowsAPI.RemoveFontResourceEx(LoadedFilePath,FR_PRIVATE | FR_NOT_ENUM,0);
						break;
					// Without unloadInstalled, an installed font is left loaded and the call
					// counts as success.
					case InstanceType.Installed:
						if ( unloadInstalled )
							removed = WindowsAPI.RemoveFontResource(LoadedFilePath);
						else
							removed = true;
						break;
					default:
						throw new Exception("Could not unload font resource of type " + InstType);
				}
				// The state is reset to Installed even when the removal failed, before the
				// exception below is thrown.
				_instType = InstanceType.Installed;
				if ( !removed )
					throw new Exception("Unable to unload [" + _addedFilePath + "] font from memory" ); 
			}


			/// <summary>
			/// The path to the file that was used to load the font
			/// </summary>
			public string LoadedFilePath
			{
				get{ return _addedFilePath; }
			}


			/// <summary>
			/// Checks if this resource manager instance has been disposed or not
			/// </summary>
			public bool IsDisposed
			{
				get { return _isDisposed; }
			}
			#region IDisposable Members

			public void Dispose()
			{
				// Memory instances go through RemoveFont, which has no Memory case, so disposing
				// one of them throws.
				switch ( InstType )
				{
					case InstanceType.Public:
					case InstanceType.Private:
					case InstanceType.Private_NoEnum:
					case InstanceType.Memory:
						RemoveFont();
						break;
					case InstanceType.Installed:
						break;
					default:
						throw new Exception("Unable to remove a resource instance of type " + InstType );
				}
				_isDisposed = true;
			}

			#endregion
		}
		#endregion

		#region Exceptions

		/// <summary>
		/// Threw by FontCase.Install if the current font being installed seems to be
		/// already installed. Once this is considered, the install method must be modified
		/// to allow this behavior.
		/// </summary>
		public class AlreadyInstalledException : Exception 
		{
			public AlreadyInstalledException( string msg ): base (msg) {}

		}
		#endregion
		#endregion
	}
	#endregion

}
