/*
 * Reusable WinForms controls. AnimatedStatus is a busy indicator: a background thread steps
 * through PNG frames loaded by FCCommon from the assembly's embedded resources, and paired
 * start/stop calls are counted. CollapsePanel shows or hides its content area when the header
 * checkbox or title is clicked, and keeps the expanded height while collapsed. DefaultSplitter
 * sizes itself from its orientation and from any controls added to it. FHTreeView re-expands the
 * nodes it tracked when its window handle is recreated.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Reflection;

using UtilityLibrary.Win32;

namespace ObbeTec.Controls
{
	#region AnimatedStatus

	/// <summary>
	/// Summary description for AnimatedStatus.
	/// </summary>
	/// 
    public class AnimatedStatus : Panel
    {
        /// <summary>
        /// Frame 0 is the idle image; frames 1 to 10 are the animation cycle.
        /// </summary>
        protected Image[] ImageList = new Image[11];
        protected int currentIndex = 0;
        /// <summary>
        /// Count of outstanding StartAnimation calls; the thread runs while it is above zero, so
        /// every start needs a matching stop.
        /// </summary>
        protected int numProcesses = 0;
        protected Thread animation;

        /// <summary>
        /// All eleven resources must load, because the control is sized from frame 0 and a missing
        /// frame 0 fails here.
        /// </summary>
        public AnimatedStatus()
        {
            // Load the images from the embedded resources
            ImageList[0] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus.png");
            ImageList[1] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus0.png");
            ImageList[2] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus1.png");
            ImageList[3] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus2.png");
            ImageList[4] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus3.png");
            ImageList[5] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus4.png");
            ImageList[6] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus5.png");
            ImageList[7] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus6.png");
            ImageList[8] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus7.png");
            ImageList[9] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus8.png");
            ImageList[10] = FCCommon.GetEmbeddedImage("animatedstatus.animatedstatus9.png");

            // Set the size of the AnimatedStatus
            this.Width = ImageList[0].Size.Width;
            this.Height = ImageList[0].Size.Height;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |ControlStyles.DoubleBuffer, true);
        }

		/// <summary>
		/// Hander for the <c>Paint</c> event.
        /// draw the current image to the AnimatedStatus.
		/// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try 
            {
                // Any error while drawing, such as a missing frame, is ignored, so the control
                // stays blank instead of throwing from paint.
                Image currImage = ImageList[currentIndex];
                // Draws the frame centred at its own size; for a 40-pixel-wide control and a
                // 32-pixel frame, x is (40-32)/2 = 4.
                e.Graphics.DrawImageUnscaled(
                    currImage, 
                    (Width - currImage.Width) / 2, 
                    (Height - currImage.Height) / 2
                    );
            } 
            catch (Exception) {}
        }

        public void StartAnimation()
        {
            numProcesses++;
            // Only the first of nested starts creates the thread; later starts just raise the
            // count.
            if (numProcesses == 1)
            {
                try
                {
                animation = new Thread(new ThreadStart(Run));
                // A background thread: a running animation does not keep the program alive.
                animation.IsBackground = true;
                animation.Start();
                }
                catch (Exception x)
                {
                    Console.Error.WriteLine("Could not start animation process: " + x.Message);
                }
            }
        }

        public void StopAnimation()
        {
            numProcesses--;
            // Only the stop that balances the last start ends the thread and shows the idle frame
            // again.
            if (numProcesses == 0)
            {
                try
                {
                    // Abort is skipped when the thread is already aborted.
                    if ((animation.ThreadState & System.Threading.ThreadState.Aborted) == 0)
                        animation.Abort();

                    // Resetting to 0 and refreshing leaves the idle frame on screen.
                    currentIndex = 0;
                    Refresh();
                }
                catch(Exception x)
                {
                    Console.Error.WriteLine("Could not stop animation process: " + x.Message);
                }
            }
        }

        /// <summary>
        /// Worker loop started by StartAnimation. It runs until StopAnimation aborts the thread and
        /// has the control redrawn every 50 ms.
        /// </summary>
        protected void Run()
        {
            int numImages = ImageList.Length;
            int durn = 1;
            currentIndex = 0;
            // Just so this looks a little more interesting, we'll go
            // through the images, then back again
            while(true)
            {
                // Adds durn to the index to step frames back and forth; with 11 images it runs 1,
                // 2, … 10, then 9, 8, … 1, 2, … and never returns to 0 while running.
                currentIndex = ((currentIndex % numImages) + durn);
                // The frame is drawn on the UI thread; without a window there is nothing to draw.
                if (IsHandleCreated)
                    BeginInvoke(new MethodInvoker(Refresh));
                // Reaching 1 turns the direction forward again.
                if (currentIndex == 1)
                    durn = 1;
                // Reaching the last index, 10, turns the direction backward.
                if (currentIndex == numImages-1)
                    durn = -1;
                Thread.Sleep(50);
            }
        }
    }
	#endregion
	#region CollapsePanel
	/// <summary>
	/// Summary description for CollapsePanel.
	/// </summary>
	public class CollapsePanel : System.Windows.Forms.UserControl
	{
		#region Public Members
		public CollapsePanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// While expanded this is the live height.
		/// </summary>
		public int ExpandedHeight 
		{
			// While collapsed, the height saved for the next expand.
			get { return Expanded ? Height : this.expandedHeight; }
		}
		public bool Expanded
		{
			// The header checkbox state is the single source of the expanded state.
			get { return this.checkBox1.Checked; }
			set { this.checkBox1.Checked = value; }
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			// Applies the initial checkbox state once loaded; the designer leaves it unchecked, so
			// the panel starts collapsed.
			this.UpdateState(checkBox1.Checked);
		}

		public new int Height
		{
			get{ return base.Height; }
			set
			{
				// While collapsed, a requested height is stored in expandedHeight for the next
				// expand, and the control stays at header height.
				if (Expanded)
					base.Height = value;
				else
				{
					this.expandedHeight = value;
					if (base.Height != panel1.Height)
						base.Height = panel1.Height;
				}
			}
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			// Fired by the checkbox and by clicking the title label, which toggles the checkbox.
			UpdateState(cb.Checked);
		}

		public Control ContentControl
		{
			get
			{
				// Only the first child of the content panel counts as the content control.
				if (contentPanel.Controls.Count > 0)
					return contentPanel.Controls[0];
				return null;
			}
			set
			{
				// Replaces any previous content; the value must not be null because its Dock is
				// set before it is added.
				this.contentPanel.Controls.Clear();
				value.Dock = DockStyle.Fill;
				this.contentPanel.Controls.Add(value);
			}
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			// Keeps a collapsed panel at header height when the layout tries to resize it.
			if (!Expanded)
				base.Height = panel1.Height;
		}

        public string Title
        {
            get { return label1.Text; }
            set
            {
                label1.Text = value;
                this.Refresh();
            }
        }

		public void UpdateState(bool expand)
		{
			// Expanding with a saved height uses that height, but at least header plus 50; with an
			// 18-pixel header, a saved 40 becomes 68. The saved value is then cleared.
			if (expand)
			{
				contentPanel.Visible=true;
				if (this.expandedHeight != 0)
				{
					Height = Math.Max(this.expandedHeight,panel1.Height + 50);
					this.expandedHeight = 0;
				}
				else
					Height = panel1.Height + contentPanel.Height;
			}
			else
			{
				// The height at collapse is saved so the next expand can restore it.
				this.expandedHeight=Height;
				contentPanel.Visible=false;
				// base.Height is set directly here because the overriding Height setter would save
				// it as expandedHeight again.
				base.Height = panel1.Height;
			}
		}
		#endregion
		#region Protected Members
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Private Members

		/// <summary>
		/// Zero means no height is saved.
		/// </summary>
		private int expandedHeight = 0;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel contentPanel;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.checkBox1.BackColor = System.Drawing.SystemColors.Highlight;
            this.checkBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBox1.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.checkBox1.Location = new System.Drawing.Point(2, 2);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(16, 12);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Panel Title";
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Highlight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.checkBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.DockPadding.All = 2;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(360, 18);
            this.panel1.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Highlight;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label1.Location = new System.Drawing.Point(18, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(338, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "Panel Title";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // contentPanel
            // 
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 18);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(360, 150);
            this.contentPanel.TabIndex = 3;
            // 
            // CollapsePanel
            // 
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.panel1);
            this.Name = "CollapsePanel";
            this.Size = new System.Drawing.Size(360, 168);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        } private void label1_Click(object sender, System.EventArgs e)
        {
            // Toggling the checkbox raises CheckedChanged, so clicking the title expands or
            // collapses like the checkbox.
            checkBox1.Checked = !checkBox1.Checked;
        }
		#endregion
		#endregion
	}
	#endregion

    #region DefaultSplitter Class

    #region DSplitterCtor
    public class DefaultSplitter : Splitter
    {
		/// <summary>
		/// Some useful constants to define orientation
		/// </summary>
		public const int HORIZONTAL = 0;
		public const int VERTICAL = 1;

		/// <summary>
		/// Starts at 0 (HORIZONTAL), so the default constructor sets the same value and no swap
		/// happens.
		/// </summary>
		private int m_orient;

		public DefaultSplitter() : this(DefaultSplitter.HORIZONTAL)
		{
		}
		
		/// <summary>
		/// dimensions for control bar
		/// </summary>
        public int SPL_WIDTH = 10;
        public int SPL_HEIGHT = 10;

		public DefaultSplitter(int o)
		{
			Init();
			this.Orientation = o;
		}

		public void Init()
		{
			this.Height = SPL_HEIGHT;
			this.Width = SPL_WIDTH;
		}
		
		/// <summary>
		/// Orientation of the control bar.
		/// Changing it swaps the width and height
		/// of the control bar.
		/// </summary>
		public int Orientation
		{
			set
			{
				// Flip the dimensions
				if (this.m_orient != value)
				{
                    Console.WriteLine("Flipvalues [{0}][{1}]",
                        SPL_WIDTH, SPL_HEIGHT);
					// Swaps the two values with XOR and no temporary; 10 and 40 become 40 and 10.
					SPL_WIDTH   ^= SPL_HEIGHT;
                    SPL_HEIGHT  ^= SPL_WIDTH;
                    SPL_WIDTH   ^= SPL_HEIGHT;
                    Console.WriteLine("Flipvalues [{0}][{1}]",
                        SPL_WIDTH, SPL_HEIGHT);
				}
				
				m_orient = value;
				UpdateLayout();
			}
			get
			{
				return m_orient;
			}
		}

		/// <summary>
		/// Convenience finction to update
		/// layout of the control bar.
		/// Pass "Size" to the function.
		/// </summary>
		protected void UpdateLayout()
		{
			// Applies the stored size and asks the parent to lay out again so docking takes the
			// new size.
			this.Height = SPL_HEIGHT;
			this.Width = SPL_WIDTH;
			this.PerformLayout(this.Parent, "size");
		}
        #endregion
        #region DSplitterMethods
        /// <summary>
        /// Hooks mouse down of an added control and
        /// grows the control bar to fit it.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            Console.WriteLine("Control {0} added", e.Control);
            base.OnControlAdded(e);
            // Mouse-down on a hosted control goes to the splitter's own mouse handling.
            e.Control.MouseDown += new MouseEventHandler(Control_MouseDown);
            // The bar grows to fit the largest control added on each axis and never shrinks here;
            // a 10x10 bar given a 24x16 control becomes 24x16.
            SPL_WIDTH = Math.Max(SPL_WIDTH, e.Control.Width);
            SPL_HEIGHT = Math.Max(SPL_HEIGHT, e.Control.Height);
            UpdateLayout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Control c in Controls)
            {
                // Hosted controls are repainted whenever the bar paints.
                c.Invalidate();
            }
        }
        
        // Sets the orientation from the dock style.
		protected override void OnDockChanged(EventArgs e)
		{
			// Top or bottom docking gives VERTICAL and left or right gives HORIZONTAL, which can
			// swap the size; None and Fill keep the current orientation.
			switch (this.Dock)
			{
				case DockStyle.None:
					break;
				case DockStyle.Top:
				case DockStyle.Bottom:
					this.Orientation = DefaultSplitter.VERTICAL;
					break;
				case DockStyle.Left:
				case DockStyle.Right:
					this.Orientation = DefaultSplitter.HORIZONTAL;
					break;
			}
		}

        // resize event
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.PerformLayout ();
		}

		#endregion

        #region DSplitterEvents
		protected override void OnMouseDown(MouseEventArgs e)
		{
            base.OnMouseDown(e);
		}
        private void Control_MouseDown(object s, MouseEventArgs e)
        {
            // The child's event arguments are passed unchanged, so coordinates are relative to the
            // child, not the splitter.
            base.OnMouseDown(e);
        }
        #endregion
    }
    #endregion

    #region FCCommon Class
    public class FCCommon
    {
        public FCCommon() { }
        #region Methods
        #region Images
        public static Image GetEmbeddedImage(string resourceName)
        {
            Stream s = GetEmbeddedResourceStream(resourceName);
            // Returns null when the resource is missing. The stream stays open because GDI+ needs
            // it for the lifetime of an image made by FromStream.
            if (s != null)
                return Image.FromStream(s, true);
            else
                return null;
        }
        #endregion
        #region Icons
        public static Icon GetEmbeddedIcon(string resourceName)
        {
            // Zero width and height means the icon's default size.
            return GetEmbeddedIcon(resourceName, 0, 0);
        }

        public static Icon GetEmbeddedIcon(string resourceName, Size imageSize)
        {
            return GetEmbeddedIcon(resourceName, imageSize.Width, imageSize.Height);
        }

        public static Icon GetEmbeddedIcon(string resourceName, int width, int height)
        {
            Stream s = GetEmbeddedResourceStream(resourceName);
            // The stream is disposed once the icon is built; a size is used only when both
            // dimensions are positive.
            if (s != null)
                using (s)
                    if (width > 0 && height > 0)
                        return new Icon(s, width, height);
                    else
                        return new Icon(s);
            else
                return null;
        }

        #endregion
        #region EmbeddedManifest
        public static Stream GetEmbeddedResourceStream(string resourceName)
        {
            Assembly a = Assembly.GetAssembly(typeof(FCCommon));
            // Manifest names are prefixed with the assembly's simple name, so
            // "animatedstatus.animatedstatus0.png" is looked up as that name plus "." plus the
            // given string.
            return a.GetManifestResourceStream(
                a.GetName().Name + "." + resourceName);
        }
        #endregion
        #endregion
    }
    #endregion

    #region FHTreeView Class
    public class FHTreeView: TreeView
    {
        /// <summary>
        /// Nodes that are currently expanded, kept in step by the expand and collapse overrides.
        /// </summary>
        ArrayList _expanded = new ArrayList();
        public FHTreeView()
        {
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // The selection is cleared before the handle goes away.
            this.SelectedNode = null;
            base.OnHandleDestroyed(e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated (e);
            try
            {
                // Re-expands the remembered nodes with redraw suspended after the handle is
                // recreated. A node that fails to expand is skipped without stopping the rest.
                this.BeginUpdate();
                foreach (TreeNode tn in _expanded)
                {
                    try { tn.Expand(); } catch (Exception) {}
                }
                this.EndUpdate();
                // Hides both scroll bars once the restore is done; any failure in this block is
                // ignored.
                WindowsAPI.ShowScrollBar(this.Handle, (int) 
                    WindowsAPI.ScrollBarStyles.SB_BOTH, false);
            }
            catch(Exception) {}
        }
        public ArrayList ExpandedNodes
        {
            get
            {
                // Returns the live list, so changes made by callers alter what is restored.
                return _expanded;
            }
        }
        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse (e);
            // Duplicates are avoided, so each node appears at most once.
            if (_expanded.Contains(e.Node))
                _expanded.Remove(e.Node);
        }
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand (e);
            if (!_expanded.Contains(e.Node))
                _expanded.Add(e.Node);
        }
    }
    #endregion

    #region IconContextMenu Class
    public class IconContextMenu : ContextMenu
    {
        /// <summary>
        /// The image list is stored for use by callers and is not read by the menu itself.
        /// </summary>
        ImageList imgList;

        public ImageList IconImageList
        {
            get { return imgList; }
            set { imgList = value; }
        }


        public IconContextMenu()
        {
        }

        public IconContextMenu(IconMenuItem[] items)
        : base(items)
        { }
    }
    #endregion
}
