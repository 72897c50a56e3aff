// Stand-in for UtilityLibrary.General.TextUtil, GDI's DrawText on top of System.Drawing: it measures
// (DT_CALCRECT) or draws text in a font handle from WindowsAPI.CreateFontIndirectEx or in a Font,
// in the colour last given to WindowsAPI.SetTextColor for that device context.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using UtilityLibrary.Win32;

namespace UtilityLibrary.General
{
	[Flags]
	public enum DrawTextFormatFlags
	{
		DT_CENTER = 0x00000001,
		DT_VCENTER = 0x00000004,
		DT_SINGLELINE = 0x00000020,
		DT_EXTERNALLEADING = 0x00000200,
		DT_CALCRECT = 0x00000400,
		DT_PATH_ELLIPSIS = 0x00004000,
	}

	public class TextUtil
	{
		/// <summary>
		/// Draws or measures in the handle's font. A handle that names no font (zero, when
		/// CreateFontIndirectEx found no face) draws nothing and measures empty.
		/// </summary>
		public static int DrawTextFromHFont(Graphics g, string text, IntPtr hFont, ref Rectangle rect, int flags)
		{
			Font font = WindowsAPI.FontFromHandle(hFont);
			if (font != null)
				return DrawText(g, text, font, ref rect, flags);
			if ((flags & (int)DrawTextFormatFlags.DT_CALCRECT) != 0)
				rect.Size = Size.Empty;
			return 0;
		}

		public static int DrawText(Graphics g, string text, Font font, Rectangle rect, int flags)
		{
			return DrawText(g, text, font, ref rect, flags);
		}

		/// <summary>
		/// With DT_CALCRECT sets the rectangle to the text's extent; otherwise draws the text inside
		/// it. Returns the text's height.
		/// </summary>
		static int DrawText(Graphics g, string text, Font font, ref Rectangle rect, int flags)
		{
			DrawTextFormatFlags f = (DrawTextFormatFlags)flags;
			using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
			{
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				if ((f & DrawTextFormatFlags.DT_SINGLELINE) != 0)
					format.FormatFlags |= StringFormatFlags.NoWrap;
				if ((f & DrawTextFormatFlags.DT_CALCRECT) != 0)
				{
					SizeF size = g.MeasureString(text, font, PointF.Empty, format);
					rect.Width = (int)Math.Ceiling(size.Width);
					rect.Height = (int)Math.Ceiling(size.Height);
					return rect.Height;
				}
				if ((f & DrawTextFormatFlags.DT_PATH_ELLIPSIS) != 0)
					text = PathEllipsis(g, text, font, rect.Width, format);
				format.Alignment = (f & DrawTextFormatFlags.DT_CENTER) != 0 ? StringAlignment.Center : StringAlignment.Near;
				if ((f & (DrawTextFormatFlags.DT_VCENTER | DrawTextFormatFlags.DT_SINGLELINE)) == (DrawTextFormatFlags.DT_VCENTER | DrawTextFormatFlags.DT_SINGLELINE))
					format.LineAlignment = StringAlignment.Center;
				IntPtr hdc = g.GetHdc();
				int colorRef = WindowsAPI.TakeTextColor(hdc);
				g.ReleaseHdc(hdc);
				// As GDI does, a single line about as tall as the rectangle or taller is drawn clipped to
				// it: libgdiplus draws none of a line that does not fit, so it is laid out in a rectangle
				// twice the line's height, centred or top-aligned as the text is.
				RectangleF layout = rect;
				float layoutHeight = 2 * font.GetHeight(g);
				bool clip = (f & DrawTextFormatFlags.DT_SINGLELINE) != 0 && layoutHeight > rect.Height;
				if (clip)
					layout = new RectangleF(rect.X, format.LineAlignment == StringAlignment.Center ? rect.Y - (layoutHeight - rect.Height) / 2 : rect.Y, rect.Width, layoutHeight);
				using (Brush brush = new SolidBrush(Color.FromArgb(colorRef & 0xFF, (colorRef >> 8) & 0xFF, (colorRef >> 16) & 0xFF)))
				{
					if (g.DpiY == WindowsAPI.GetDeviceCaps(IntPtr.Zero, WindowsAPI.LOGPIXELSY))
					{
						Region old = clip ? g.Clip : null;
						if (clip)
							g.SetClip(rect, CombineMode.Intersect);
						g.DrawString(text, font, brush, layout, format);
						if (clip)
							g.Clip = old;
					}
					else
						DrawOutlines(g, text, font, brush, layout, format);
				}
				return (int)Math.Ceiling(g.MeasureString(text, font, rect.Width, format).Height);
			}
		}

		/// <summary>
		/// Draws the text as outlines, which follow the page's units like the other drawing does: on
		/// a printer's page Mono scales drawn strings by the printer's resolution once more.
		/// </summary>
		static void DrawOutlines(Graphics g, string text, Font font, Brush brush, RectangleF rect, StringFormat format)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddString(text, font.FontFamily, (int)font.Style, font.Unit == GraphicsUnit.Pixel ? font.Size : font.SizeInPoints * g.DpiY / 72, rect, format);
				// Mono's printer page does not take its clip back, so the page's own clip bounds the text.
				g.FillPath(brush, path);
			}
		}

		/// <summary>Shortens a path that does not fit by putting "..." in its middle, keeping its last part.</summary>
		static string PathEllipsis(Graphics g, string path, Font font, int width, StringFormat format)
		{
			int cut = Math.Max(path.LastIndexOfAny(new char[] { '\\', '/' }), 0);
			string head = path.Substring(0, cut);
			string tail = path.Substring(cut);
			string text = path;
			while (head.Length > 0 && g.MeasureString(text, font, PointF.Empty, format).Width > width)
			{
				head = head.Substring(0, head.Length - 1);
				text = head + "..." + tail;
			}
			return text;
		}
	}
}
