/*
 * Groups fonts by the bare name of the folder that holds the font file, so folders with the same
 * name in different places share one category; a font whose file is missing gets no category.
 */
using System;
using System.IO;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public class LocationCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "Location";
		}

		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = new ArrayList(1);
			FileInfo fi = new FileInfo (fc.FilePath);
			if (fi.Exists)
				list.Add(fi.Directory.Name);
			
			return list;
		}

		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
