using System;
using System.Collections;
using System.Drawing;

namespace ObbeTec.Plugins.FontCases
{
	public class FamilyCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "By Font Family";
		}


		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(4);
			
			// Adds the enum value itself, not its name. Families are numbers in the high nibble,
			// not bits, so a font joins the one family it has.
			foreach (FontFamily family in Enum.GetValues(fc.Family.GetType()))
				if (family != FontFamily.Any && fc.Family == family)
					list.Add(family);
			
			return list;
		}
              
		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
