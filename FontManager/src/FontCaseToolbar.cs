/*
 * Builds a flat toolbar of 32-pixel icon buttons for viewing, installing and uninstalling fonts,
 * resizing previews, printing, opening a website and closing, and turns button clicks into events.
 * Clicks arrive in tb_ButtonClick, which compares the clicked button with each field and invokes
 * the matching private delegate. For Exit and the website button it acts directly instead. The
 * constructor runs InitializeComponent, which sets each button's ImageIndex, and then Init, which
 * attaches default handlers and builds the image list those indexes point into.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ObbeTec.Controls;
namespace ObbeTec.Plugins
{
	public class FontCaseToolbar : System.Windows.Forms.ToolBar
	{
		#region Events
		#region ViewInstalledFonts
		private System.EventHandler viewInstalledFonts;
		public event System.EventHandler ViewInstalledFonts
		{
			// Synchronized makes the add and remove accessors lock the toolbar instance, so
			// changes to the delegate field happen one at a time. Every event below uses the same
			// pattern.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				viewInstalledFonts += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				viewInstalledFonts -= value;
			}
		}
		#endregion Events
		#region InstallFonts
		private System.EventHandler installFonts;
		public event System.EventHandler InstallFonts
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				installFonts += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				installFonts -= value;
			}
		}
		#endregion Events
		#region UninstallFonts
		private System.EventHandler uninstallFonts;
		public event System.EventHandler UninstallFonts
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				uninstallFonts += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				uninstallFonts -= value;
			}
		}
		#endregion Events
		#region Print
		private System.EventHandler print;
		public event System.EventHandler Print
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				print += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				print -= value;
			}
		}
		#endregion Events
		#region PrintSelected
		private System.EventHandler printSelected;
		public event System.EventHandler PrintSelected
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				printSelected += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				printSelected -= value;
			}
		}
		#endregion Events
		#region PageSetup
		private System.EventHandler pageSetup;
		public event System.EventHandler PageSetup
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				pageSetup += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				pageSetup -= value;
			}
		}
		#endregion Events
		#region Bigger
		private System.EventHandler bigger;
		public event System.EventHandler Bigger
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				bigger += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				bigger -= value;
			}
		}
		#endregion Events
		#region Smaller
		private System.EventHandler smaller;
		public event System.EventHandler Smaller
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{
				smaller += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{
				smaller -= value;
			}
		}
		#endregion Events
		#endregion
		private System.Windows.Forms.ToolBarButton tbbInstalled;
		private System.Windows.Forms.ToolBarButton tbbInstall;
		private System.Windows.Forms.ToolBarButton tbbUninstall;
		private System.Windows.Forms.ToolBarButton tbbPrint;
		/// <summary>
		/// toolBarButton1, 2, 3 and 5 are separators that only group the buttons.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton tbbBigger;
		private System.Windows.Forms.ToolBarButton tbbSmaller;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton tbbObbeTec;
		private System.Windows.Forms.ToolBarButton tbbExit;

		public FontCaseToolbar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Init();
		}

		protected override void Dispose( bool disposing )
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
			this.tbbInstalled = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.tbbInstall = new System.Windows.Forms.ToolBarButton();
			this.tbbUninstall = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.tbbBigger = new System.Windows.Forms.ToolBarButton();
			this.tbbSmaller = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.tbbPrint = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.tbbObbeTec = new System.Windows.Forms.ToolBarButton();
			this.tbbExit = new System.Windows.Forms.ToolBarButton();
			this.SuspendLayout();
			// 
			// tb
			// 
			this.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																			   this.tbbInstalled,
																			   this.toolBarButton1,
																			   this.tbbInstall,
																			   this.tbbUninstall,
																			   this.toolBarButton2,
																			   this.tbbBigger,
																			   this.tbbSmaller,
																			   this.toolBarButton5,
																			   this.tbbPrint,
																			   this.toolBarButton3,
																			   this.tbbExit,
																			   this.tbbObbeTec});
			this.ButtonSize = new System.Drawing.Size(32, 32);
			this.DropDownArrows = true;
			this.Name = "tb";
			this.ShowToolTips = true;
			this.TabIndex = 0;
			this.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tb_ButtonClick);
			// 
			// tbInstalled
			// 
			this.tbbInstalled.ImageIndex = 2;
			this.tbbInstalled.ToolTipText = "View Installed Fonts";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbInstall
			// 
			this.tbbInstall.Enabled = false;
			this.tbbInstall.ImageIndex = 0;
			this.tbbInstall.ToolTipText = "Install Selected";
			// 
			// tbbUninstall
			// 
			this.tbbUninstall.Enabled = false;
			this.tbbUninstall.ImageIndex = 1;
			this.tbbUninstall.ToolTipText = "Uninstall Selected";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbBigger
			// 
			this.tbbBigger.ImageIndex = 4;
			this.tbbBigger.ToolTipText = "Bigger";
			// 
			// tbbSmaller
			// 
			this.tbbSmaller.ImageIndex = 5;
			this.tbbSmaller.ToolTipText = "Smaller";
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbPrint
			// 
			this.tbbPrint.DropDownMenu = new ObbeTec.Controls.IconContextMenu();
			this.tbbPrint.ImageIndex = 3;
			this.tbbPrint.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.tbbPrint.ToolTipText = "Print Font Previews";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbObbeTec
			// 
			this.tbbObbeTec.ImageIndex = 6;
			this.tbbObbeTec.ToolTipText = "Visit ObbeTec Software Website!";
			// 
			// tbbExit
			// 
			this.tbbExit.ImageIndex = 7;
			this.tbbExit.ToolTipText = "Close Font Tools";
			this.Name = "FontCaseToolbar";
			this.ResumeLayout(false);

		}
		#endregion
		private void tb_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are matched by reference, and a button with no branch does nothing. The
			// delegates are invoked without a null check, so each one relies on an attached
			// handler; CreateHandlers attaches one for install, view, uninstall, bigger and
			// smaller.
			ToolBarButton tb = e.Button;
			if (tb==tbbInstall) 
			{
				// The sender is the toolbar and e is the ToolBarButtonClickEventArgs, so a
				// subscriber can cast e back to read e.Button.
				this.installFonts(sender,e);
			}
			else if (tb==tbbInstalled) 
			{ 
				this.viewInstalledFonts(sender,e);
			}
			else if (tb==tbbUninstall) 
			{ 
				this.uninstallFonts(sender,e);
			} 
			else if (tb == tbbPrint)
			{
				// Print is a drop-down button. This branch runs when its face is clicked, while
				// its arrow shows the IconContextMenu set as its DropDownMenu.
				this.print(sender, e);
			}
			else if (tb==tbbBigger)
			{
				this.bigger(sender, e);
			}
			else if (tb==tbbSmaller)
			{
				this.smaller(sender, e);
			}
			else if (tb==tbbExit)
			{
				// Disposes the form that hosts the toolbar, which closes the whole window.
				// FindForm returns null when the toolbar is not on a form, and the call then
				// throws.
				this.FindForm().Dispose();
			}
			else if (tb==tbbObbeTec)
			{// visit website
				try
				{
					// Starting a process with a URL opens it through the shell's default handler.
					// The query carries the product name, with spaces turned into plus signs, and
					// then the version; for example, name "A B" and version 1.2 give "A+B,+1.2".
					// Dispose frees only the Process object and leaves the opened program running.
					// The empty catch drops any failure, so the click never raises an error.
					System.Diagnostics.Process website= new System.Diagnostics.Process();
					website.StartInfo= new System.Diagnostics.ProcessStartInfo(
						String.Format("http://software.example/?ref={0},+{1}",
						PluginCommon.ApplicationPlugin.GetProductName().Replace(' ','+'),
						PluginCommon.ApplicationPlugin.GetProductVersion())
																  );
					website.Start();
					website.Dispose();
				}
				catch{}
			}
			
		}
		private void Init()
		{
			// Default handlers are attached first, so the click delegates are not null once
			// construction ends.
			this.CreateHandlers();
			#region Create Image List
			this.ImageList= new ImageList();
			this.ImageList.ImageSize= new System.Drawing.Size(32,32);
			// Size and colour depth are set before any image is added, because changing either on
			// an ImageList discards the images it already holds.
			this.ImageList.ColorDepth = (ColorDepth)PluginCommon.GetSystemColorDepth();

			Size s= this.ImageList.ImageSize;
				
			// The order of the adds fixes each icon's index: install 0, uninstall 1, installed
			// fonts 2, print 3, bigger 4, smaller 5, website 6, exit 7. These match the ImageIndex
			// values set in InitializeComponent, so inserting an icon anywhere but the end shifts
			// every later button's picture.
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.install.ico",	s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.Uninstall.ico",	s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.system_fonts.ico",s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.print.ico",		s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.bigger.ico",		s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.smaller.ico",	s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.ObbeTec.ico",	s.Width,s.Height)); 
			this.ImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.ObbetecExit.ico",s.Width,s.Height)); 
			#endregion
		}
		#region Button Handles & Properties
		#region ViewInstalledButton
		/// <summary>
		/// These getters hand out the button objects themselves, so the host can change state such
		/// as Enabled, which starts false for Install and Uninstall.
		/// </summary>
		public System.Windows.Forms.ToolBarButton ViewInstaledButton
		{
			get{return tbbInstalled;}
		}
		#endregion
		#region InstallButton
		public System.Windows.Forms.ToolBarButton InstallButton
		{
			get{return tbbInstall;}
		}
		#endregion
		#region UninstallButton
		public System.Windows.Forms.ToolBarButton UninstallButton
		{
			get{return tbbUninstall;}
		}
		#endregion
		#region PrintButton
		public ToolBarButton PrintButton
		{
			get{return tbbPrint;}
		}
		#endregion PrintButton
		#region BiggerButton
		public ToolBarButton BiggerButton
		{
			get {return this.tbbBigger;}
		}
		#endregion
		#region SmallerButton
		public ToolBarButton SmallerButton
		{
			get {return this.tbbSmaller;}
		}
		#endregion
		#endregion
		#region Define Handlers in Code
		/// <summary>
		/// Each default handler is a protected virtual no-op, so a subclass can override the On
		/// methods to react to clicks without subscribing.
		/// </summary>
		private void CreateHandlers()
		{
			this.installFonts += new System.EventHandler(this.OnInstallFonts);				//install
			this.viewInstalledFonts += new System.EventHandler(this.OnViewInstalledFonts);		//view installed
			this.uninstallFonts += new System.EventHandler(this.OnUninstallFonts);			//uninstall
			this.bigger += new System.EventHandler(this.OnBigger);					//bigger
			this.smaller += new System.EventHandler(this.OnSmaller);					//smaller
		}
		#endregion
		#region Event Implementations
		protected virtual void OnInstallFonts(object sender, System.EventArgs e) { }
		protected virtual void OnViewInstalledFonts(object sender, System.EventArgs e){}
		protected virtual void OnUninstallFonts(object sender, System.EventArgs e){}
		protected virtual void OnBigger(object sender, System.EventArgs e){}
		protected virtual void OnSmaller(object sender, System.EventArgs e){}
		#endregion
	}
}
