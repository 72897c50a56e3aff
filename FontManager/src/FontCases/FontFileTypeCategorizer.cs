/*
 * Puts each font into exactly one category: the string form of its file type value.
 */
using System;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public class FontFileTypeCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "File Type";
		}


		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(1);
			list.Add(fc.FontFileType.ToString());
			
			return list;
		}

		/// <summary>
		/// Category names are used unchanged as display names.
		/// </summary>
		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
