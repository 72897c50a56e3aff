/*
 * Puts a font into one category for each character-set flag it has, named after that enum member.
 */
using System;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public class CharsetCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "Character Sets";
		}


		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(1);
			foreach (FontTrueTypeCharSet set in Enum.GetValues(fc.TrueTypeCharSet.GetType()))
				if ((set & fc.TrueTypeCharSet)!=0)
					list.Add(set.ToString());
			return list;
		}
              

		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
