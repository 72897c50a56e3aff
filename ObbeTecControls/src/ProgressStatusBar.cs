/*
 * A status bar that hosts a progress bar and a clickable cancel icon over an owner-drawn panel
 * assigned through ProgressPanel. Callers pass a ProgressInfo to UpdateProgress on each step.
 * While a run is active, it widens the panel to DefaultWidth, and it collapses the panel to zero
 * width once the run is finished, canceled or out of range. OnDrawItem lays the bar and icon over
 * the panel's bounds and records that this happened, and UpdateProgress waits for that before
 * showing them. The cancel request is kept in the icon's Enabled flag, and ProgressPanel must be
 * set before any update.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Imaging;
using UtilityLibrary.Win32;

namespace ObbeTec.Controls
{
	public class ProgressStatusBar : StatusBar
	{
		private System.ComponentModel.Container components = null;
		private PictureBox _cancel = new PictureBox();
		private ProgressBar _pbar = new ProgressBar(); 
		private StatusBarPanel _pbarNum = null;
		private bool _wasDrawn = false;
		private int _defaultWidth = 150;

		public ProgressStatusBar()
		{
			// This call is required by the designer.
			InitializeComponent();

			Init();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private void Init()
		{
			_cancel.BorderStyle = BorderStyle.None;
			// The icon comes from embedded resources at the system's small icon size.
			_cancel.Image = FCCommon.GetEmbeddedIcon("Images.cancel.ico", SystemInformation.SmallIconSize).ToBitmap();
			_cancel.Size = _cancel.Image.Size;
			_cancel.Click += new EventHandler(_cancel_Click);
			_cancel.Enabled = true;
			_cancel.SizeMode = PictureBoxSizeMode.CenterImage;
			_cancel.Visible = false;

			_pbar.Minimum = 0;
			_pbar.Maximum = 100;
			_pbar.Visible=false;

			
			Width = DefaultWidth;

			// Both controls are added hidden; they appear only after UpdateProgress sees the panel
			// drawn at full width.
			if (_pbar != null && !Controls.Contains(_pbar))
			{
				Controls.Add(_pbar);
				Controls.Add(_cancel);
			}
		}

		public StatusBarPanel ProgressPanel
		{
			get { return _pbarNum;  }
			set	
			{
				_pbarNum = value;
				// OwnerDraw makes the status bar raise OnDrawItem for this panel, and MinWidth 0
				// lets UpdateProgress collapse it completely.
				value.Style = StatusBarPanelStyle.OwnerDraw;
				value.MinWidth = 0;
				value.Width = this.DefaultWidth; 
			}
		}

		public bool CancelClicked
		{
			// A click disables the icon, so a disabled icon means a cancel was requested; setting
			// false re-enables it.
			get { return !_cancel.Enabled; }
			set { _cancel.Enabled = !value; this.Refresh();}
		}

		#region Overriding
		protected override void OnDrawItem(StatusBarDrawItemEventArgs sbdievent)
		{
			base.OnDrawItem(sbdievent);

			if (sbdievent.Panel == this.ProgressPanel)
			{
				Rectangle rBounds = sbdievent.Bounds;
				// This reserves a square for the cancel icon at the right end: bounds 150 by 20
				// leave a 130-pixel bar with a 20 by 20 icon at x + 130.
				rBounds.Width -= rBounds.Height;
				
				_pbar.Bounds = rBounds;

				_cancel.Left = rBounds.Right;
				_cancel.Top  = rBounds.Top;
				_cancel.Height = rBounds.Height;
				_cancel.Width = rBounds.Height;
				
				_wasDrawn = true;
			}
		} 
		#endregion

		public int DefaultWidth
		{
			get { return _defaultWidth; }
			set { _defaultWidth = value; }
		}

		public void UpdateProgress(ProgressInfo pi)
		{
			// On the first update of a run, any earlier cancel is cleared and the flag is
			// consumed, so later updates keep a new cancel.
			if (pi.Reset)
			{
				this.CancelClicked = false;
				pi.Reset = false;
			}
			
			if (this.CancelClicked)
			{
				// Forcing Val to Max makes Finished true, so the else branch below hides the bar
				// and icon.
				pi.Val = pi.Max;
				pi.Canceled = this.CancelClicked;
			}

			if (pi.HasValue  &&
				!pi.Finished && 
				!pi.Canceled)
			{
				
				// Before OnDrawItem has placed the bar, its bounds are not set, so it stays
				// hidden.
				if (this._wasDrawn)
				{
					// Once the panel is at its width and drawn, the bar and the cancel icon show.
					if (this.ProgressPanel.Width == this.DefaultWidth)
					{
						if (this._pbar.Visible == false)
						{
							this._pbar.Show();
							this._cancel.Show();
							this._pbar.Refresh();
							this._cancel.Refresh();
						}
					
					}else
					{
						this._pbar.Refresh();
						this._cancel.Refresh();
					}
				}
				
				// Widening the panel and then laying out and refreshing leads to OnDrawItem
				// placing the controls; the following call then shows them.
				if (this.ProgressPanel.Width != this.DefaultWidth)
				{
					
					this.ProgressPanel.Width = this.DefaultWidth;
					this.PerformLayout();
				}
				
				this.Refresh();
				// The percentage is rounded onto the bar's fixed 0 to 100 range.
				this._pbar.Value = (int)Math.Round(pi.Percentage);
			}
			else
			{
				// Checking the width avoids hiding and refreshing again on every call after the
				// run ends.
				if (this.ProgressPanel.Width > 0)
				{
					this.ProgressPanel.Width = 0;
					this._pbar.Hide();
					this._cancel.Hide();
					this.Refresh();
				}
			}

			// This pumps pending messages so a click on the cancel icon can be handled while the
			// caller loops on the UI thread.
			if (pi.IsAsyncronous)
				Application.DoEvents();
		} 
	

		#region Event Processing
		private void _cancel_Click(object sender, EventArgs e)
		{
			this.CancelClicked = true; 
		}

		#endregion
	}
}
