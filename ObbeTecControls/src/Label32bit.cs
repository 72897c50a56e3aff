/*
 * A label that paints one image from its ImageList centred in its bounds when it has one, choosing
 * the normal or disabled index from Enabled, and otherwise uses the standard label painting.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace ObbeTec.Controls
{
	public class Label32Bit : Label
	{
		public int img_normal = -1;
		public int img_disabled = -1;

		public Label32Bit()
		{
			SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		public void SetStateIndecies(int normal, int disabled)
		{
			img_normal = normal;
			img_disabled = disabled;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if (this.ImageList != null)
			{
				// A negative index means that state has no image, so the base painting draws the
				// label instead; centring example: Width 40 and a 16-pixel image give X = 12.
				if (Enabled == true && img_normal >= 0)
				{
					ImageList.Draw(e.Graphics, (Width - ImageList.ImageSize.Width) / 2, (Height - ImageList.ImageSize.Height) / 2, img_normal);
				}
				else if (Enabled == false && img_disabled >= 0)
				{
					ImageList.Draw(e.Graphics, (Width - ImageList.ImageSize.Width) / 2, (Height - ImageList.ImageSize.Height) / 2, img_disabled);
				}else
					base.OnPaint(e);
			}
			else
				base.OnPaint(e);
		}
	}
}
