/*
 * Tags fonts by style: "Italic" if the font is italic, then exactly one weight bucket and one
 * width bucket, so each font gets two or three categories.
 */
using System;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public class TypeCategorizer: IFontCaseCategorizer
	{
		public TypeCategorizer ()
		{
		}

		public override String Name ()
		{
			return "Styles";
		}

		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(3);

			// Italico
			if (fc.Italic)
				list.Add ("Italic");

			// grassetto (bold)
			if (fc.Weight > FontWeight.FW_NORMAL)
				list.Add ("Bold");
			else if (fc.Weight==FontWeight.FW_NORMAL)
				list.Add ("Normal Weight");
			else
				list.Add ("Thin");

			// Larghezza
			if (fc.Width > FontWidth.Normal)
				list.Add ("Expanded");
			else if (fc.Width==FontWidth.Normal)
				list.Add ("Normal Width");
			else
				list.Add ("Condensed");

			return list;
		}

		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			// Underscores in a category name become spaces for display.
			return CatName.Replace ("_", " ");
		}
	}
}
