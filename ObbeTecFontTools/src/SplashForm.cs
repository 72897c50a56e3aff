/*
 * A fixed-border form that shows an embedded image above a text line. Plugin uses it as a loading
 * splash and, once turned into a tool window, as the About box.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using System.ComponentModel;
using System.Windows.Forms;

using ObbeTec.Plugins;
using ObbeTec.Controls;


namespace ObbeTec.Plugins.ToolForm.GUI {
	public class SplashForm : Form {
    private Label label1;
    private PictureBox pictureBox1;
		private System.ComponentModel.Container components = null;
		public SplashForm() {
			InitializeComponent();
		}
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

    private void InitializeComponent() {
      this.label1 = new Label();
      this.pictureBox1 = new PictureBox();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.BackColor = Color.White;
      this.label1.Dock = DockStyle.Bottom;
      this.label1.ForeColor = Color.Black;
      this.label1.Location = new Point(0, 245);
      this.label1.Name = "label1";
      this.label1.Size = new Size(292, 24);
      this.label1.TabIndex = 0;
      this.label1.Text = "Loading...";
      this.label1.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // pictureBox1
      // 
      this.pictureBox1.Dock = DockStyle.Fill;
      this.pictureBox1.Location = new Point(0, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new Size(292, 245);
      this.pictureBox1.TabIndex = 1;
      this.pictureBox1.TabStop = false;
      // 
      // SplashForm
      // 
      this.AutoScaleBaseSize = new Size(5, 13);
      this.ClientSize = new Size(292, 269);
      this.ControlBox = false;
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SplashForm";
      this.Load += new System.EventHandler(this.SplashForm_Load);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// The client area is resized to fit the image with the label docked below it. For example, a
    /// 400x300 image and a 24-pixel label give a 400x324 client area.
    /// </summary>
    private void SplashForm_Load(object sender, EventArgs e) {
      this.pictureBox1.BackgroundImage = FCCommon.GetEmbeddedImage("Images.splash_screen.png");
      this.ClientSize = new Size(pictureBox1.BackgroundImage.Width, pictureBox1.BackgroundImage.Height + label1.Height);
    }
		/// <summary>
		/// Makes the window again. Under Mono a window first made without a control box gets a close
		/// box that closes it only when it is made again with the control box on.
		/// </summary>
		public void RecreateWindow() {
			RecreateHandle();
		}
		public string SplashStatusText {
			get { return label1.Text; }
			set { label1.Text = value; }
		}
  }
}
