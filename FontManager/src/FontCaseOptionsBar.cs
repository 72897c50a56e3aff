/*
 * Lays out a one-row bar with an editable preview-text list, a Find box and a size spinner, and
 * turns their input into three events. FontSizeChanged fires when the spinner changes,
 * FindTextChanged fires when Enter is pressed in Find, and PreviewTextChanged fires when the
 * preview selection changes or PreviewText is set. The constructor must run InitializeComponent
 * before Init, because Init wires handlers onto the controls it creates and fills the list through
 * the PreviewText setter.
 */
namespace ObbeTec.Plugins
{
	public class FontCaseOptionsBar : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox cmbPreviewText;
		private System.Windows.Forms.TextBox txtSearch;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ToolTip toolTips = new System.Windows.Forms.ToolTip();
		public FontCaseOptionsBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Init();	
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmbPreviewText = new System.Windows.Forms.ComboBox();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// cmbPreviewText
			// 
			this.cmbPreviewText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbPreviewText.Location = new System.Drawing.Point(0, 2);
			this.cmbPreviewText.Name = "cmbPreviewText";
			this.cmbPreviewText.Size = new System.Drawing.Size(448, 21);
			this.cmbPreviewText.TabIndex = 1;
			// 
			// txtSearch
			// 
			this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtSearch.Location = new System.Drawing.Point(485, 2);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(120, 20);
			this.txtSearch.TabIndex = 2;
			this.txtSearch.Text = "";
			this.txtSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSearch_KeyDown);
			this.txtSearch.Click += new System.EventHandler(this.txtSearch_GotFocus);
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.numericUpDown1.Location = new System.Drawing.Point(648, 2);
			this.numericUpDown1.Maximum = new System.Decimal(new int[] {
																		   1000,
																		   0,
																		   0,
																		   0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(48, 20);
			this.numericUpDown1.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(453, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(29, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Find:";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(615, 6);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(29, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "Size:";
			// 
			// FontCaseOptionsBar
			// 
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtSearch);
			this.Controls.Add(this.cmbPreviewText);
			this.DockPadding.Bottom = 5;
			this.DockPadding.Left = 5;
			this.Name = "FontCaseOptionsBar";
			this.Size = new System.Drawing.Size(696, 26);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#region Event Handling
		#region FontSizeChanged
		private System.EventHandler fontSizeChanged;
		public event System.EventHandler FontSizeChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				fontSizeChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				fontSizeChanged -= value;
			}
		}
		#endregion 
		#region FindTextChanged
		private System.EventHandler findTextChanged;
		public event System.EventHandler FindTextChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				findTextChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				findTextChanged -= value;
			}
		}
		#endregion 
		#region PreviewTextChanged
		private System.EventHandler previewTextChanged;
		public event System.EventHandler PreviewTextChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				previewTextChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				previewTextChanged -= value;
			}
		}
		#endregion 
		#endregion Event Handling
		protected void Init()
		{
			// Each private delegate first gets an empty handler, because the delegates are invoked
			// without a null check. Without these lines, raising an event that has no outside
			// subscriber would throw NullReferenceException. These lines must also come before the
			// PreviewText assignments, which raise previewTextChanged.
			fontSizeChanged += new System.EventHandler(FontCaseOptionsBar_FontSizeChanged);
			findTextChanged += new System.EventHandler(FontCaseOptionsBar_FindTextChanged);
			previewTextChanged += new System.EventHandler(FontCaseOptionsBar_PreviewTextChanged);

			this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			this.cmbPreviewText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbPreviewText_KeyDown);
			this.cmbPreviewText.SelectedIndexChanged += new System.EventHandler(this.cmbPreviewText_SelectedIndexChanged);

			// Each new text is inserted at index 0. After these three lines the list therefore
			// reads the third text, then the second, then the first, and the third is the one
			// shown.
			this.PreviewText="The quick brown fox jumps over the lazy dog. 1234567890";
			this.PreviewText="AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsTtUuVvWwXxYyZz1234567890";
			this.PreviewText="<FontName>, <FontStyle> - Aa Bb Ww Zz !@#$ 1234";
		}
		#region Event properties
		/// <summary>
		/// The designer settings give the spinner a range of 0 to 1000. Setting a larger value
		/// makes NumericUpDown throw ArgumentOutOfRangeException.
		/// </summary>
		public uint FontSize
		{	
			get{return System.Convert.ToUInt32(this.numericUpDown1.Value);}
			set{this.numericUpDown1.Value= value;}
		}
		public string FindText
		{
			get{return this.txtSearch.Text;}
			set{this.txtSearch.Text= value;}
		}
		public string PreviewText
		{
			get{return this.cmbPreviewText.Text;}
			set
			{
				// Texts are matched by equality. A text not yet listed goes to the top, so texts
				// the user enters collect above the built-in ones and push the old top item down
				// by one.
				int idx=this.cmbPreviewText.Items.IndexOf(value);
				if (idx<0)
				{
					this.cmbPreviewText.Items.Insert(0,value);
					idx=0;
				}
				// Changing SelectedIndex raises SelectedIndexChanged, whose handler raises
				// previewTextChanged. When index 0 is already selected no change event fires, so
				// the text is set and the event raised here. A listed text that is already
				// selected at a higher index raises nothing.
				if (this.cmbPreviewText.SelectedIndex!=idx)
					this.cmbPreviewText.SelectedIndex=idx;
				else if (idx==0)
				{
					this.cmbPreviewText.Text=value;
					previewTextChanged(this,null);
				}
			}
		}
		#endregion
		private void FontCaseOptionsBar_FontSizeChanged(object sender, System.EventArgs e)
		{
		}

		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			this.fontSizeChanged(sender,e);
		}
		private void FontCaseOptionsBar_FindTextChanged(object sender, System.EventArgs e)
		{
		}

		private void txtSearch_KeyDown(object sender,System.Windows.Forms.KeyEventArgs e)
		{
			// Find fires only on Enter, not on each keystroke. Afterwards the whole text is
			// selected, so the next search typed replaces it.
			if (e.KeyCode==System.Windows.Forms.Keys.Enter)
				{
				this.findTextChanged(sender,e);
				(sender as System.Windows.Forms.TextBox).SelectAll();
			}
		}

		/// <summary>
		/// This handler is wired to the text box's Click event, so every click selects the whole
		/// search text.
		/// </summary>
		private void txtSearch_GotFocus(object sender,System.EventArgs e)
		{
			(sender as System.Windows.Forms.TextBox).SelectAll();
		}

		private void cmbPreviewText_KeyDown(object sender,System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode==System.Windows.Forms.Keys.Enter)
			{
				// Enter commits the typed text through the PreviewText setter, which lists it if
				// it is new and raises PreviewTextChanged.
				this.PreviewText=this.cmbPreviewText.Text;
			}
				
		}

		private void cmbPreviewText_SelectedIndexChanged(object sender,System.EventArgs e)
		{
			this.previewTextChanged(sender,e);
		}

		private void FontCaseOptionsBar_PreviewTextChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The preview text box ends where Find starts, as its anchors keep it. Mono's layout loses the
		/// right anchor's distance once the bar has been narrower than the box (while the window is
		/// built or sent to the tray), and the box then grows under Find and Size, which hide its
		/// arrow, or over them once the window is made again.
		/// </summary>
		protected override void OnLayout(System.Windows.Forms.LayoutEventArgs e)
		{
			base.OnLayout(e);
			// The width is the gap up to the Find label less a 5-pixel margin; with the designer
			// positions, 453 - 5 - 0 gives 448. Math.Max keeps the width at zero rather than
			// negative when the bar is so narrow that the label sits left of the box.
			this.cmbPreviewText.Width = System.Math.Max(0, this.label1.Left - 5 - this.cmbPreviewText.Left);
		}
	}
}
