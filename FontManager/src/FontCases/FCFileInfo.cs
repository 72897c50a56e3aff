using System;
using Microsoft.Win32;

namespace ObbeTec.Plugins.FontCases
{
	/// <summary>
	/// Enumerator of the required font type for returning font file info;
	/// </summary>
	/// <remarks> Note, TrueType, OpenType, and PostScript are are flags</remarks>
	[FlagsAttribute()]
	public enum FontFileType 
	{
		None		=0x00,
		TrueType	=0x01,
		OpenType	=0x02,
		Raster		=0x04,
		Device		=0x08,
		PostScript	=0x10,
	}

	/// <summary>
	/// Gets or sets the type of the font
	/// </summary>
	[FlagsAttribute()]
	public enum FontType : uint //NEWTEXTMETRIC.ntmFlags
	{
		None=					0x00000000,
		Italic	=				0x00000001,     
		Bold=					0x00000020,
		Regular	=				0x00000040,
		NonNegative_AC	=		0x00010000,
		PostScript_OpenType=	0x00020000,
		TrueType_OpenType	=	0x00040000,
		Multiple_Master	=		0x00080000,
		Type_1	=				0x00100000,
		With_Digital_Signature=	0x00200000
	};

	/// <summary>
	/// Bit-flag values used by Font.FontPitchAndFamily property
	/// </summary>
	[FlagsAttribute()]
	public enum FontPitch : byte
	{
		Default		=0x00,
		Fixed		=0x01,
		Variable	=0x02,
	}
	/// <summary>
	/// Bit-flag values used by Font.FontPitchAndFamily property
	/// </summary>
	[FlagsAttribute()]
	public enum FontFamily : byte
	{
		Any			=0x00,
		/// <summary>
		/// Family occupies the high nibble of the pitch-and-family byte and pitch the low bits, so
		/// both enums can be ORed into one byte; for example Swiss | Variable is 0x22.
		/// </summary>
		Roman		=(0x01<<4),
		Swiss		=(0x02<<4),
		Modern		=(0x03<<4),
		Script		=(0x04<<4),
		Decorative	=(0x05<<4),
	}

	//
	// Summary:
	//     Specifies the weight of a font.
	public enum FontWeight
	{
		//
		// Summary:
		//     DONTCARE Weight doesn't matter.
		FW_DONTCARE = 0,
		//
		// Summary:
		//     THIN Thin weight.
		FW_THIN = 100,
		//
		// Summary:
		//     EXTRALIGHT Extra light.
		FW_EXTRALIGHT = 200,
		//
		// Summary:
		//     LIGHT Light Weight
		FW_LIGHT = 300,
		//
		// Summary:
		//     NORMAL Normal 
		FW_NORMAL = 400,
		//
		// Summary:
		//     MEDIUM Medium
		FW_MEDIUM = 500,
		//
		// Summary:
		//     SEMIBOLD Semibold
		FW_SEMIBOLD = 600,
		//
		// Summary:
		//     BOLD Bold
		FW_BOLD = 700,
		//
		// Summary:
		//     EXTRABOLD Extrabold
		FW_EXTRABOLD = 800,
		//
		// Summary:
		//     HEAVY Heavy
		FW_HEAVY = 900
	}

	//http://office.microsoft.com/en-us/HA011504861033.aspx
	/// <summary>
	/// Determines the character set of the font.
	/// </summary>
	/// <remarks>See Also:
	/// http://msdn2.microsoft.com/en-us/library/ms987429.aspx
	/// </remarks>
	public enum FontWindowsCharSet : byte
	{
		/// <summary>
		/// Values are the GDI character-set byte codes, not sequential, so they must not be
		/// renumbered.
		/// </summary>
		ANSI		=0   , //(latin: Albania, Andorra, Netherlands, Brazil, etc.)
		Default		=1   , //'default for locale'
		Symbol		=2   , 
		Arabic		=178 , // All Arabic
		Baltic		=186 , // Estonia, Latvia, Lithuania
		Hebrew		=177 , // All Hebrew
		Turkish		=162 , // Turkey
		EasternEurope=238, // Albania, Slovenia, Slovakia, Czech, Hungary, Poland, Serbia, Croatia
		Johab		=130 , // Korean (Johab)
		Vietnamese	=163 , // Vietnamese
		Japanese	=128 , // JIS / Japan
		Macintosh	=77  , // Mac
		Cyrillic	=204 , // Russia, Serbia, and other Cyrillic (Cyrl) scripts 
		OEM			=255 , //  Extended ASCII (OEM)
		Greek		=161 , // All Greek
	}


	/// <summary>
	/// This enumerator describes how one character set will map to a given font.
	/// This is useful when you use fonts for simbols for example or ortographic fonts.
	/// </summary>
	/// <remarks>
	/// http://msdn2.microsoft.com/en-us/library/ms533109.aspx
	/// http://www.microsoft.com/typography/otspec/os2ver0.htm
	/// </remarks>
	//
	// Summary:
	//     Describes the font mapping. This is useful when we use different fonts
	//     for symbols and ortographic fonts
	[Flags]
	public enum FontTrueTypeCharSet : ulong //FONTSIGNATURE.fsCsb
	{
		//
		// Summary:
		//     (Byte 0, Bit 0) 1252 Latin
		Latin = 0x1,
		//
		// Summary:
		//     (Byte 0, Bit 1) 1250 EaternEurope
		EaternEurope = 0x2,
		//
		// Summary:
		//     (Byte 0, Bit 2) 1251 Cyrillic
		Cyrillic = 0x4,
		//
		// Summary:
		//     (Byte 0, Bit 3) 1253 Greek
		Greek = 0x8,
		//
		// Summary:
		//     (Byte 0, Bit 4) 1254 Turkish
		Turkish = 0x10,
		//
		// Summary:
		//     (Byte 0, Bit 5) 1255  Hebrew
		Hebrew = 0x20,
		//
		// Summary:
		//     (Byte 0, Bit 6) 1256  Arabic
		Arabic = 0x40,
		//
		// Summary:
		//     (Byte 0, Bit 7) 1257 Baltic
		Baltic = 0x80,
		//
		// Summary:
		//     (Byte 1, Bit 0) 1258 Vietnamese
		Vietnamese = 0x100,
		//
		// Summary:
		//     (Byte 2, Bit 0) 874 Thai
		Thai = 0x10000,
		//
		// Summary:
		//     (Byte 3, Bit 1) JIS/Japan
		Japanese = 0x20000,
		//
		// Summary:
		//     (Byte 3, Bit 2) Chinese: Simplified chars-PRC and Singapore
		ChineseSimplified = 0x40000,
		//
		// Summary:
		//     (Byte 3, Bit 3) Korean Wansung
		KoreanWansung = 0x80000,
		//
		// Summary:
		//     (Byte 3, Bit 4) Chinese: Traditional chars - Taiwan and Hong Kong
		ChineseTraditional = 0x100000,
		//
		// Summary:
		//     (Byte 3, Bit 5) Korean Johab
		KoreanJohab = 0x200000,
		//
		// Summary:
		//     (Byte 3, Bit 6) ANSI 
		AltANSIOEM = 0x1FC00000,
		
		//
		// Summary:
		//     (Byte 3, Bit 7) Mac Roman US 
		Macintosh = 0x20000000,
		//
		// Summary:
		//     (Byte 3, Bit 8) OEM Characters Set
		OEM = 0x40000000,
		//
		// Summary:
		//     (Byte 3, Bit 9) Fonts With Symbols Characters 
		Symbols = 0x80000000,


		//
		// Summary:
		//     Bits 32-63, reserved.
		Other = 0xFFFFFFFF00000000,
	}

	/// <summary>
	/// Bit-flag values used by Font.FontOriginalStyle property
	/// </summary>
	[FlagsAttribute()]
	public enum FontOriginalStyle 
	{	Italic			=0x01,
		Underscrore		=0x02,
		Negative		=0x04,
		Outlined		=0x08,
		Strikeout		=0x10,
		Bold			=0x20,
		Regular			=0x40,
	}

	/// <summary>
	/// 
	/// </summary>
	/// <remarks>
	/// OS/2 Table Documentation
	/// http://www.microsoft.com/typography/otspec/os2.htm
	/// </remarks>
	public enum FontIBMClass:byte
	{	
		None			=00,
		OldStyleSerif	=01,
		TransitionalSerif=02,
		ModernSerif		=03,
		ClaredonSerif	=04,
		SlabSerif		=05,
		FreeformSerif	=07,
		SansSerif		=08,
		Ornamental		=09,
		Script			=10,
		Symbolic		=12,
	}
	
	/// <summary>
	/// Font Mac Style information
	/// </summary>
	/// <remarks>
	/// http://developer.apple.com/documentation/mac/Text/Text-517.html
	/// http://developer.apple.com/documentation/mac/Text/Text-470.html#MARKER-9-120
	/// </remarks>
	[FlagsAttribute()]
	public enum FontMacStyle 
	{
		None		=0,
		Bold		=0x01,
		Italic		=0x02,
		Underline	=0x04,
		Outline		=0x08,
		Shadow		=0x10,
		Condensed	=0x20,
		Extended	=0x40,
	}

	/// <summary>
	/// Used to describe how a font should be embbeded on systems or applications
	/// </summary>
	/// <remarks>
	/// http://www.microsoft.com/typography/otspec/os2.htm
	/// </remarks>
	[FlagsAttribute()]
	public enum FontEmbeddingLicense:ushort
	{
		/// <summary>
		/// Installable is 0, so it cannot be tested with HasFlag; it means no restriction bit is
		/// set.
		/// </summary>
		Installable		=0x0000,
		Restricted		=0x0002,
		PreviewAndPrint	=0x0004,
		Editable		=0x0008,
		NoSubsetting	=0x0100,
		BitmapsOnly		=0x0200,
	}

	/// <summary>
	/// The relative aspect ratio of a typeface (specified in the OS/2 table)
	/// </summary>
	/// <remarks>
	/// http://www.microsoft.com/typography/otspec/os2.htm
	/// </remarks>
	public enum FontWidth:ushort
	{	Ultra_Condensed=1,
		Extra_Condensed=2,
		Condensed	= 3,
		Semi_Condensed= 4,
		Normal		= 5,
		Semi_expanded= 6,
		Expanded	= 7,
		Extra_Expanded=8,
		Ultra_Expanded=9,
	}
}
