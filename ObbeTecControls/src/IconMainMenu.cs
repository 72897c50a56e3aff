/*
 * A MainMenu that also holds an ImageList for its icon items and can be built directly from an
 * array of IconMenuItem entries.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace ObbeTec.Controls
{
	public class IconMainMenu : System.Windows.Forms.MainMenu
	{
		System.Windows.Forms.ImageList imgList;
		public System.Windows.Forms.ImageList IconImageList
		{
			get { return imgList;}
			set			{	imgList = value;			}
		}

		public IconMainMenu() { }
		public IconMainMenu(IconMenuItem[] items) : base(items) { }
	}
}
