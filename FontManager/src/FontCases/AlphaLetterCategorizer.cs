/*
 * Puts each font into one bucket by the first character of its friendly name: the upper-cased
 * letter, "#" for a digit, or "*" for anything else.
 */
using System;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public class AlphaLetterCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "Alphabetically";
		}

		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(1);

			char c = fc.FriendlyName[0];
			if (Char.IsLetter (c))
				list.Add (c.ToString().ToUpper ());
			else if (Char.IsDigit(c))
				list.Add ("#");
			else
				list.Add ("*");
			
			return list;
		}

		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			// Only the first character counts, so "#" gives "# Numbers" and "a" gives "A".
			char c = CatName[0];
			if (c=='#')
				return "# Numbers";
			if (c=='*')
				return "* Others";

			return c.ToString().ToUpper();
		}
	}
}
