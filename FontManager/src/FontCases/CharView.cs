/*
 * Pairs a vertical size track bar with a character grid panel: the bar value, 30 to 150 and 50 at
 * start, is both the width and height of each cell. Setting CurrentFont stores a clone, fills the
 * panel with characters 33 to 255 the first time, then sizes the cells and the font; dragging the
 * bar or setting CellSize resizes them again.
 */
namespace ObbeTec.Plugins.FontCases
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;


	public class CharView : System.Windows.Forms.UserControl
	{
		private CharListPanel charPanel;

		private System.Windows.Forms.TrackBar trackBar2;
		private System.Windows.Forms.Panel panel1;


		private System.Windows.Forms.Label label1;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private FontCase _font = null;

		public CharView()
		{
			// This call is required by the Windows.Forms Designer.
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
				// The view's own clone of the font holds a GDI font of its own.
				if(_font != null)
					_font.DestroyFontHandle();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.charPanel = new ObbeTec.Plugins.FontCases.CharListPanel();
			this.trackBar2 = new System.Windows.Forms.TrackBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// charPanel
			// 
			this.charPanel.AutoScroll = true;
			this.charPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.charPanel.CellRectangle = new System.Drawing.Rectangle(0, 0, 568, 168);
			this.charPanel.Characters = null;
			this.charPanel.Cols = 0;
			this.charPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.charPanel.FontCase = null;
			this.charPanel.Location = new System.Drawing.Point(32, 0);
			this.charPanel.MagnifiedChar = "";
			this.charPanel.Name = "charPanel";
			this.charPanel.Rows = 0;
			this.charPanel.Size = new System.Drawing.Size(600, 168);
			this.charPanel.SmallFont = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.charPanel.TabIndex = 1;
			this.charPanel.TabStop = true;
			// 
			// trackBar2
			// 
			this.trackBar2.AutoSize = false;
			this.trackBar2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trackBar2.Location = new System.Drawing.Point(0, 16);
			this.trackBar2.Maximum = 150;
			this.trackBar2.Minimum = 30;
			this.trackBar2.Name = "trackBar2";
			this.trackBar2.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackBar2.Size = new System.Drawing.Size(32, 152);
			this.trackBar2.TabIndex = 0;
			this.trackBar2.TickFrequency = 4;
			this.trackBar2.Value = 50;
			this.trackBar2.Scroll += new System.EventHandler(this.trackBar2_Scroll);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.trackBar2);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(32, 168);
			this.panel1.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Size";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// CharView
			// 
			this.Controls.Add(this.charPanel);
			this.Controls.Add(this.panel1);
			this.Name = "CharView";
			this.Size = new System.Drawing.Size(632, 168);
			((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region Properties


		public FontCase CurrentFont
		{
			get
			{
				return _font;
			}
			set
			{
				if (_font != null)
				{
					_font.DestroyFontHandle();
					_font = null;
				}

				// The clone is what the panel resizes, so the caller's font keeps its own height.
				_font = value.Clone() as FontCase;

				// Characters are filled before the cell size is set, since setting CellRectangle
				// computes rows from the list.
				if (charPanel.Characters == null)
					UpdateListView();

				charPanel.FontCase = _font;

				UpdateCellRectangle();
			}
		}

		public int CellSize
		{
			get { return trackBar2.Value; }
			// Out-of-range sizes are clamped to the track bar's 30 to 150 range instead of
			// throwing. The cells follow, as they do when the track bar is dragged.
			set
			{
				trackBar2.Value = Math.Min(Math.Max(value, trackBar2.Minimum), trackBar2.Maximum);
				UpdateCellRectangle();
			}
		}

		#endregion

		#region UI

		private void UpdateListView()
		{
			ArrayList chars = new ArrayList(300);
			for (int i = 33; i < 256; i++)
				chars.Add((char)i + "");

			charPanel.Characters = chars;
		}

		private void UpdateCellRectangle()
		{
			//update the cell size
			charPanel.CellRectangle = new Rectangle(0, 0, CellSize, CellSize);

			//resize the font, once there is one
			if (charPanel.FontCase == null)
				return;
			// Leaves room for the caption lines at the top and bottom of each cell; with a
			// 12-pixel small font, a 50-pixel cell gives a glyph height of 26.
			charPanel.FontCase.Height = CellSize - charPanel.SmallFont.Height * 2;
			charPanel.FontCase.RecreateFontHandle();
			charPanel.Invalidate();
		}

		private void trackBar2_Scroll(object sender, System.EventArgs e)
		{
			UpdateCellRectangle();
		}

		#endregion
	}
}
