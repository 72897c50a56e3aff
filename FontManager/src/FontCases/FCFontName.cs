/*
 * Names the numeric IDs used in the TrueType/OpenType name table: which string a record holds, the
 * platform it targets, and its encoding.
 */
using System;
using Microsoft.Win32;

namespace ObbeTec.Plugins.FontCases
{
	/// <summary> 
	/// True type name table
	/// </summary>
	public enum TTNameTableFieldName:ushort
	{	Copyright				= 0,
		FontFamily				= 1,
		FontStyle				= 2,
		UniqueIdentifier		= 3,
		FullFontName			= 4,
		Version					= 5,
		PostscriptName			= 6,
		Trademark				= 7,
		Manufacturer			= 8,
		Designer				= 9,
		Description				= 10,
		VendorURL				= 11,
		DesignerURL				= 12,
		LicenseText				= 13,
		LicenseUrl				= 14,
		Reserved				= 15,
		PreferredFamily			= 16,
		PreferredStyle			= 17,
		CompatibleFull			= 18,
		SampleText				= 19,
		PostscriptCID			= 20
	}
	/// <summary>
	/// True type name table Strings encoding
	/// </summary>
	public enum TTNameTableEncoding : ushort
	{
		/// <summary>
		/// These numbers mean these encodings only under the Unicode platform (0); under Macintosh
		/// or Microsoft the same numbers name other encodings.
		/// </summary>
		Unicode_1_0		=0,
		Unicode_1_1		=1,
		ISO				=2,
		Unicode_2_0_BMP	=3,
		Unicode_2_0_Full=4,
	}
	/// <summary>
	/// 
	/// </summary>
	public enum TTNameTablePlatform : ushort
	{
		Unicode		=0,
		Macintosh	=1,
		ISO			=2,
		Microsoft	=3,
		Custom		=4,
	}
}
