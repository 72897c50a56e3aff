/*
 * Places every font in "All" and in one status: "Corrupted", or else "Installed" or "Not
 * Installed".
 */
using System;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public class StatusCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "> General";
		}


		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(2);
			list.Add ("All");

              
			// If reading the status throws, the exception is swallowed and the font stays only in
			// "All".
			try
            {
				if (fc.IsCorrupt)
					list.Add ("Corrupted");
                else if (fc.IsInstalled)
                    list.Add("Installed");
                else
                    list.Add("Not Installed");
			}
			catch (Exception)
			{
			}
			return list;
		}

		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
