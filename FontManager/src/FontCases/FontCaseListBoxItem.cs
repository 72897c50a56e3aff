/*
 * Holds one list-box entry: display text, its FontCase, and index, size, selection and image
 * index, which defaults to -1.
 */
using System;

namespace ObbeTec.Plugins.FontCases
{
	public class FontCaseListBoxItem 
	{
		public string Text = null;
		public FontCase FontCase = null;
		public int Index = 0;
		public int Height = 0;
		public int Width = 0;
		public bool Selected = false;
		public int ImageIndex = -1;

		public FontCaseListBoxItem(string text, FontCase fontCase)
		{
			Text = text;
			FontCase = fontCase;
		}
	}
}
