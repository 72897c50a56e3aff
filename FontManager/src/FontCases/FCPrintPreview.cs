using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObbeTec.Plugins.FontCases
{
	/// <summary>
	/// A print preview dialog with a fixed starting size and title.
	/// </summary>
	public class FCPrintPreview : System.Windows.Forms.PrintPreviewDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FCPrintPreview()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// FCPrintPreview
			// 
			this.ClientSize = new System.Drawing.Size(808, 569);
			this.Name = "FCPrintPreview";
			this.Text = "Print Preview";

		}
		#endregion
	}
}
