/*
 * Groups fonts by each pitch flag they carry, but only for the listed character-set values; other
 * fonts return null, which AddMember skips, so they join no category.
 */
using System;
using System.Collections;
using System.Drawing;

namespace ObbeTec.Plugins.FontCases
{
	public class PitchCategorizer: IFontCaseCategorizer
	{
		public override String Name ()
		{
			return "By Font Pitch";
		}


		public override ArrayList GetCategories (FontCase fc)
		{
			ArrayList list = null;

			if (fc.LogFont.lfCharSet<3 || fc.LogFont.lfCharSet==255)
			{
				list = new ArrayList(4);

				foreach (FontPitch pitch in Enum.GetValues(fc.Pitch.GetType()))
					if ( ((byte)fc.Pitch & (byte)pitch)!=0)
						list.Add(pitch);
			}
			return list;
		}

		public override String GetCategoryName  (String CatName, FontCase fc)
		{
			return CatName;
		}
	}
}
