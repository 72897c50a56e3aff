// Stand-in for the GDI font structures of UtilityLibrary.Win32, with the members the program uses.
// They are classes (POINT aside) because the program tests them against null, and Clone copies
// them deeply.
using System;

namespace UtilityLibrary.Win32
{
	public struct POINT
	{
		public int x;
		public int y;
	}

	public class LOGFONT : ICloneable
	{
		public int lfHeight;
		public int lfWeight;
		public byte lfItalic;
		public byte lfCharSet;
		public byte lfClipPrecision;
		public byte lfQuality;
		public byte lfPitchAndFamily;
		public string lfFaceName = "";

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class ENUMLOGFONTEX : ICloneable
	{
		public LOGFONT elfLogFont;
		public string elfFullName = "";
		public string elfStyle = "";

		public ENUMLOGFONTEX(LOGFONT logFont)
		{
			elfLogFont = logFont;
		}

		public object Clone()
		{
			ENUMLOGFONTEX copy = (ENUMLOGFONTEX)MemberwiseClone();
			copy.elfLogFont = (LOGFONT)elfLogFont.Clone();
			return copy;
		}
	}

	public class DESIGNVECTOR : ICloneable
	{
		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class ENUMLOGFONTEXDV : ICloneable
	{
		public ENUMLOGFONTEX elfEnumLogfontEx;
		public DESIGNVECTOR elfDesignVector;

		public ENUMLOGFONTEXDV(ENUMLOGFONTEX logFontEx, DESIGNVECTOR designVector)
		{
			elfEnumLogfontEx = logFontEx;
			elfDesignVector = designVector;
		}

		public object Clone()
		{
			return new ENUMLOGFONTEXDV((ENUMLOGFONTEX)elfEnumLogfontEx.Clone(), (DESIGNVECTOR)elfDesignVector.Clone());
		}
	}

	public class NEWTEXTMETRIC : ICloneable
	{
		public int tmWeight;
		public byte tmItalic;
		public byte tmPitchAndFamily;
		public uint ntmFlags;
		public int ntmAveWidth;

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class FONTSIGNATURE : ICloneable
	{
		public uint[] fsUsb = new uint[4];
		public uint[] fsCsb = new uint[2];

		public object Clone()
		{
			FONTSIGNATURE copy = (FONTSIGNATURE)MemberwiseClone();
			copy.fsUsb = (uint[])fsUsb.Clone();
			copy.fsCsb = (uint[])fsCsb.Clone();
			return copy;
		}
	}

	public class NEWTEXTMETRICEX : ICloneable
	{
		public NEWTEXTMETRIC ntmTm;
		public FONTSIGNATURE ntmFontSig;

		public NEWTEXTMETRICEX(NEWTEXTMETRIC textMetric, FONTSIGNATURE fontSignature)
		{
			ntmTm = textMetric;
			ntmFontSig = fontSignature;
		}

		public object Clone()
		{
			return new NEWTEXTMETRICEX((NEWTEXTMETRIC)ntmTm.Clone(), (FONTSIGNATURE)ntmFontSig.Clone());
		}
	}

	/// <summary>The ten PANOSE classification bytes of a font's OS/2 table.</summary>
	public class PANOSE
	{
		public byte bFamilyType;
		public byte bSerifStyle;
		public byte bWeight;
		public byte bProportion;
		public byte bContrast;
		public byte bStrokeVariation;
		public byte bArmStyle;
		public byte bLetterform;
		public byte bMidline;
		public byte bXHeight;

		/// <summary>
		/// Reads the bytes from an OS/2 buffer that was reversed whole, as TT_OS2_RECORD reads its
		/// other fields: the first PANOSE byte of the file sits at offset + 9, the last at offset.
		/// </summary>
		public PANOSE(byte[] reversed, int offset)
		{
			bFamilyType = reversed[offset + 9];
			bSerifStyle = reversed[offset + 8];
			bWeight = reversed[offset + 7];
			bProportion = reversed[offset + 6];
			bContrast = reversed[offset + 5];
			bStrokeVariation = reversed[offset + 4];
			bArmStyle = reversed[offset + 3];
			bLetterform = reversed[offset + 2];
			bMidline = reversed[offset + 1];
			bXHeight = reversed[offset];
		}
	}

	/// <summary>Axes of a multiple master font; the program only holds it.</summary>
	public class AXESLIST
	{
	}

	/// <summary>One axis of a multiple master font; the program only holds it.</summary>
	public class AXISINFO
	{
	}
}
