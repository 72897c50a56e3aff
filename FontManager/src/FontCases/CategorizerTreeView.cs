/*
 * A tree view with one 16×16 32-bit image list; its only image, a folder icon, is the default node
 * image at index 0.
 */
using System.Windows.Forms;
using ObbeTec.Controls;


namespace ObbeTec.Plugins.FontCases
{
	public class CategorizerTreeView: FHTreeView
	{
		public CategorizerTreeView()
		{
			this.ImageList = new ImageList ();
			this.ImageList.ImageSize = new System.Drawing.Size (16, 16);
			this.ImageList.ColorDepth = ColorDepth.Depth32Bit;
			this.ImageList.Images.Add (FCCommon.GetEmbeddedImage ("Images.folder.png"));
			this.ImageIndex = 0;
		}
	}
}
