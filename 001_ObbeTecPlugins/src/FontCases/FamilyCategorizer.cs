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
			ArrayList list = null;

			list = new ArrayList(4);
			
			// Adds the enum value itself, not its name; any value sharing a bit with the font's
			// family matches, so one font can join several families.
			foreach (FontFamily family in Enum.GetValues(fc.Family.GetType()))
				if ( ((byte)fc.Family & (byte)family)!=0)
					list.Add(family);
			
			return list;
		}
              
		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
