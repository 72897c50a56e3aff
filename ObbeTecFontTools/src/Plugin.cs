/*
 * A form that hosts other plugins as tab pages and hides in the system tray instead of closing.
 * The constructor shows a splash and registers the form as PluginCommon.ApplicationPlugin.
 * CreateLayout then builds the status bar, the menus and the tray icon, restores saved settings
 * and looks for INSYSTRAY on the command line. Each item in the Plugins menu opens its plugin's
 * layout in a tab, creating it on the first click. WM_FONTCHANGE messages call
 * PluginCommon.RaiseSystemFontsChanged, and the SystemFontsChanged handler reloads fonts and
 * writes the installed and private counts into static status panels. Only OnMenuExit really ends
 * the app; Dispose saves the window size and the selected plugin.
 */
using System;

using System.Collections;
using System.Diagnostics;
using System.IO;
using ObbeTec.Controls;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Win32;

using ObbeTec.Plugins;

using ObbeTec.Plugins.FontCases;

namespace ObbeTec.Plugins.ToolForm.GUI {
	public class Plugin : Form, IObbeTecPlugin {
	 
    #region GUI Stuff
		/// <summary>
		/// Created when the type loads and filled by InitMainMenu. The other menu fields stay null
		/// until InitMainMenu runs.
		/// </summary>
		public static IconMainMenu	mainMenu = new IconMainMenu();
		public static IconMenuItem mnuFile = null;
		public static IconMenuItem mnuFonts = null;
		public static IconMenuItem mnuOptions = null;
    public static IconMenuItem mnuPlugins = null;
		public static IconMenuItem mnuAbout = null;
    public static IconMenuItem mnuHelp = null;
    public static IconMenuItem mnuExit = null;
		public static IconMenuItem mnuConflictWarnings = null;
		public static IconMenuItem mnuWebUpdate = null;
		public static IconMenuItem mnuMenuSubmitFeedback = null;
		
		/// <summary>
		/// The panels are static so that the static NumInstalled and NumPrivate setters can write
		/// to them without an instance. Init fills them and adds them to sbar.
		/// </summary>
		private static StatusBarPanel sbarInstalledLabel = new StatusBarPanel();
		private static StatusBarPanel sbarInstalledNumber = new StatusBarPanel();
		private static StatusBarPanel sbarPrivateLabel = new StatusBarPanel();
		private static StatusBarPanel sbarPrivateNumber = new StatusBarPanel();
		private static ProgressStatusBar sbar = new ProgressStatusBar();
		private static StatusBarPanel sbarStorageLabel = new StatusBarPanel();
		public static StatusBarPanel sbarStorageValue = new StatusBarPanel();

    /// <summary>
    /// Its Checked state follows the StartWithWindows setting. A click flips it and adds or removes
    /// the startup shortcuts.
    /// </summary>
    public static IconMenuItem miStartup = null;

		private SplashForm splash = null;

		private Panel	panel     = null;
  
    /// <summary>
    /// Panels passed to AddPanel, which HidePanels shows or hides as a group.
    /// </summary>
    private ArrayList contentPanels = new ArrayList(3);

    public TabControl pluginTabs = new TabControl();
    public Panel pluginPanel = new Panel();
    
		private NotifyIcon notifyIcon = new NotifyIcon();
		private int wasInit = 0;
		/// <summary>
		/// Set by CreateLayout and cleared by OnLoad once the window has gone to the tray.
		/// </summary>
		private bool InitInSysTray = false;
    #endregion//GUI Stuff
		/// <summary>
		/// The splash is shown and repainted at once so it appears while loading goes on.
		/// InitPlugin sets PluginCommon.ApplicationPlugin, which InitMainMenu reads later, so
		/// construction has to come before CreateLayout.
		/// </summary>
		public Plugin() {
			splash = new SplashForm();
			splash.ShowInTaskbar = false;
			splash.StartPosition = FormStartPosition.CenterScreen;
			splash.Show();

			splash.Invalidate();
			splash.Refresh();

      InitPlugin();
		}

    #region IObbeTecPlugin methods
		public string GetProductName() {
			return "ObbeTec Font Tools";
		}
		public string GetProductVersion() {
      return "0.2.5";
    }
		public bool InstallIsCorrupt() {
			return false;
		}
    public bool IsGUIPlugin() {
      return true;
    }
		/// <summary>
		/// Called before GetPluginForm. So this is a place to create the GUI.
		/// </summary>
		/// <returns></returns>
    public Control CreateLayout() {
			Init();
			HidePanels();
			// Arguments are upper-cased before the comparison, so "insystray" also counts.
			foreach(string s in Environment.GetCommandLineArgs()) {
				if(s.ToUpper().Equals("INSYSTRAY"))
					InitInSysTray = true;
			}

			if(!InitInSysTray) {
				splash.Show();
				splash.Refresh();
			} else {
				splash.Hide();
			}
      return null;
		}
		/// <summary>
		/// Called after CreateLayout.
		/// </summary>
		/// <returns></returns>
		public Form GetPluginForm() {
			return this;
		}
		/// <summary>
		/// Called after GetPluginForm
		/// </summary>
    public void InitPlugin() {
			PluginCommon.ApplicationPlugin = this;
    }
    #endregion//IObbeTecPlugin methods

		private static string GetStatusText(string hashVal) {
			return "";
		}
		/// <summary>
		/// If the plugin wants to "embed" itself in another plugin, it supplies this method.
		/// </summary>
		/// <param name="newPanel"></param>
		public void AddPanel(Panel newPanel) {
			// Fill docking makes the panel take up all of pluginPanel. Keeping it in contentPanels
			// lets HidePanels reach it.
			newPanel.Dock = DockStyle.Fill;
			contentPanels.Add(newPanel);
			pluginPanel.Controls.Add(newPanel);
		}
		public void HidePanels() {
			HidePanels(null);
		}
		/// <summary>
		/// Hides every registered panel except excludePanel, which is shown if it was hidden. For
		/// example, with panels A and B and excludePanel B, A is hidden and B is shown; with null,
		/// both are hidden.
		/// </summary>
		public void HidePanels(Panel excludePanel) {
			foreach(Panel p in contentPanels) {
				if(p != excludePanel) {
					p.Hide();
				} else {
					if(!p.Visible) {
						p.Show();
					}
				}
			}
		}
		/// <summary>
		/// Builds the whole window between SuspendLayout and ResumeLayout. It then reads saved
		/// settings, which may click a plugin menu item, so InitMainMenu must already have filled
		/// mnuPlugins.
		/// </summary>
		private void Init() {
			SuspendLayout();
			
			Icon = new Icon(Common.GetEmbeddedResourceStream("Images.obbetec.ico"));

      MinimumSize = new Size(640,400);
      #region InitSbar()

			sbarStorageLabel.Style = StatusBarPanelStyle.Text;
			sbarStorageLabel.AutoSize = StatusBarPanelAutoSize.Contents;
			sbarStorageLabel.BorderStyle = StatusBarPanelBorderStyle.None;
			sbarStorageLabel.Text = "Fonts Folder:";
			sbarStorageValue.Style = StatusBarPanelStyle.Text;
			sbarStorageValue.AutoSize = StatusBarPanelAutoSize.Spring;
			sbarStorageValue.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			// For example, a Personal folder of C:\Docs gives C:\Docs\My Fonts, with backups in
			// C:\Docs\My Fonts\Backup.
			sbarStorageValue.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\My Fonts";
			PluginCommon.UserFontsFolder = sbarStorageValue.Text;
			PluginCommon.FontsBackupFolder = PluginCommon.UserFontsFolder + @"\Backup";  

      sbarInstalledLabel.Style = StatusBarPanelStyle.Text;
      sbarInstalledLabel.AutoSize = StatusBarPanelAutoSize.Contents;
      sbarInstalledLabel.BorderStyle = StatusBarPanelBorderStyle.None;
      sbarInstalledLabel.Text = "Installed:";
      sbarInstalledNumber.Style = StatusBarPanelStyle.Text;
      sbarInstalledNumber.AutoSize = StatusBarPanelAutoSize.Contents;
      sbarInstalledNumber.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			sbarInstalledNumber.Text = "0";

      sbarPrivateLabel.Style = StatusBarPanelStyle.Text;
      sbarPrivateLabel.AutoSize = StatusBarPanelAutoSize.Contents;
			sbarPrivateLabel.BorderStyle = StatusBarPanelBorderStyle.None;
			sbarPrivateLabel.Text = "Private:";
			sbarPrivateNumber.Style = StatusBarPanelStyle.Text;
			sbarPrivateNumber.AutoSize = StatusBarPanelAutoSize.Contents;
			sbarPrivateNumber.BorderStyle = StatusBarPanelBorderStyle.Sunken;

			// This owner-drawn panel is handed to sbar as its progress panel. Added last, it sits
			// at the right end of the bar.
			StatusBarPanel progressPanel = new StatusBarPanel();
			progressPanel.AutoSize = StatusBarPanelAutoSize.None;
			progressPanel.BorderStyle = StatusBarPanelBorderStyle.None;
			progressPanel.Style = StatusBarPanelStyle.OwnerDraw;

			sbar.Dock = DockStyle.Bottom;
			sbar.ShowPanels = true;
			sbar.ProgressPanel = progressPanel;

			sbar.Panels.Add(sbarInstalledLabel);
			sbar.Panels.Add(sbarInstalledNumber);
			sbar.Panels.Add(sbarPrivateLabel);
			sbar.Panels.Add(sbarPrivateNumber);
			sbar.Panels.Add(sbarStorageLabel);
			sbar.Panels.Add(sbarStorageValue);
      sbar.Panels.Add(progressPanel);
      #endregion//InitSbar()
      
      // The title is the name followed by ", 0.2.5".
      Text = GetProductName()+", "+GetProductVersion();

      // Must exist before InitMainMenu, which places it in the File menu.
      miStartup = new IconMenuItem();
      miStartup.Text = "Start with Windows";
      miStartup.Click += new EventHandler(notifyIcon_StartWithWin);

      
			InitMainMenu();
      
      #region InitNotifyIcon
			notifyIcon.Text = Text;
			// The tray icon gets its own copy of the form icon at the same size.
			notifyIcon.Icon = new Icon(Icon, Icon.Size);
			
			notifyIcon.DoubleClick += new EventHandler(notifyIcon_Click);
      #endregion//InitNotifyIcon
      PluginCommon.SystemFontsChanged += new SystemFontsChangedHandler(Plugin_SystemFontsUpdated);

      PluginCommon.UpdateProgress += new EventHandler(Plugin_UpdateProgress);

      if (mainMenu != null) {
        Menu = mainMenu;
      }

      pluginPanel.Dock = DockStyle.Fill;
      
      pluginTabs.Dock = DockStyle.Fill;

			// sbar is added after pluginTabs so it is docked first. The tab control, with Fill
			// docking, then gets only the space above it.
			Controls.Add(pluginTabs);
      Controls.Add(sbar);

			ResumeLayout();
      sbar.PerformLayout();

      //manually read the settings for the start page.
      string CurPluginSelection = "";
      // If any read throws, the reads after it are skipped and miStartup ends unchecked. The
      // checkbox takes the stored value inverted because the PerformClick at the end flips it back
      // and re-applies the shortcuts. For example, a stored true gives Checked false, and the
      // click makes it true and creates the shortcuts. A failed read also leads to true.
      System.Drawing.Size szSize = System.Drawing.Size.Empty;
      try {
        szSize = (Size) PluginCommon.Configuration.GetConfigValue(GetProductName(), "FormWindowSize");
        miStartup.Checked = !(bool) PluginCommon.Configuration.GetConfigValue(GetProductName(), "StartWithWindows");
        CurPluginSelection = (string) PluginCommon.Configuration.GetConfigValue(GetProductName(), "DefaultPlugin");
      } catch {
        miStartup.Checked = false;
      }
      // Every plugin item whose name equals the saved name is clicked, which opens or selects its
      // tab.
      if(CurPluginSelection != null) {
        foreach(PluginMenuItem pItem in mnuPlugins.MenuItems) {
          if(pItem.ObbeTecPlugin.GetProductName().Equals(CurPluginSelection)) {
            pItem.PerformClick();
          }
        }
      }
      // The window falls back to 700x500 when no size was saved or the read failed.
      if(szSize == Size.Empty) {
        Size = new Size(700, 500);
      } else {
        Size = szSize;
      }
      //manually reinforce the windows autostart setting
      miStartup.PerformClick();
		}

		/// <summary>
		/// Reads PluginCommon.ApplicationPlugin, so InitPlugin must have run first. Both Exit
		/// entries, in the tray menu and the File menu, go through OnMenuExit.
		/// </summary>
		protected virtual void InitMainMenu() {			
			mnuFile = new IconMenuItem("&File");
			mnuOptions = new IconMenuItem("&Options");
      mnuHelp = new IconMenuItem("&Help");
      
      mnuPlugins = new IconMenuItem("&Plugins");


      MenuItem showapp = new MenuItem("Show "+PluginCommon.ApplicationPlugin.GetProductName(), new EventHandler(showApp_Click));
      showapp.DefaultItem = true;
      
      notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] 
                                              { showapp, 
                                                new MenuItem("-"),
                                                new MenuItem("Exit", new EventHandler(OnMenuExit)) 
                                              });
      // Ctrl+M routes to Close, which OnClosing turns into hiding in the tray.
      IconMenuItem mnuMinimizeToSysTray = new IconMenuItem("Minimize to System Tray", new EventHandler(mnuMinimizeToSysTray_Click), Shortcut.CtrlM);
			#region Setup MenuBar
			mnuFile.MenuItems.AddRange(new IconMenuItem[] {
																											mnuMinimizeToSysTray, 
                                                      miStartup,
																											new IconMenuItem("-"), 
                                                      new IconMenuItem(FCCommon.GetEmbeddedIcon("Images.ObbetecExit.ico", 16, 16).ToBitmap(), "E&xit", new EventHandler(OnMenuExit))
																										});

			mnuAbout = new IconMenuItem(FCCommon.GetEmbeddedIcon("Images.ObbeTec.ico", 16, 16).ToBitmap(), "&About", new EventHandler(OnAboutClick));

      mnuHelp.MenuItems.AddRange(new MenuItem[] { 
                                                  new IconMenuItem("Online Documentation", new EventHandler(mnuOnlineDocs_Click)),
                                                  new IconMenuItem("-"),
                                                  new IconMenuItem("View &Error Log", new EventHandler(mnuViewErrorLog_Click)),
                                                  mnuAbout
                                                });
      #endregion//Setup MenuBar
      // Each plugin item is wired to OnPluginItemClick.
      PluginCommon.PluginManager.CreatePluginMenuItems(mnuPlugins.MenuItems, new EventHandler(this.OnPluginItemClick));

      mainMenu.MenuItems.AddRange(new IconMenuItem[] 
                                   { mnuFile,
                                     mnuPlugins,
                                     mnuHelp
                                   });

		}

    protected void mnuMinimizeToSysTray_Click(object sender, EventArgs e) {
      Close();
    }
    protected void mnuOnlineDocs_Click(object sender, EventArgs e) {
      try {
        Process goToHelp = new Process();
        // The web address carries the product name, with spaces turned into '+', and the version.
        // Any failure to start it is ignored.
        goToHelp.StartInfo = new ProcessStartInfo(@"http://software.example/?ref="+PluginCommon.ApplicationPlugin.GetProductName().Replace(' ', '+')+",+"+PluginCommon.ApplicationPlugin.GetProductVersion()+"&navaction=docs", null);
        goToHelp.Start();
      } catch {/*muffle*/ }
    }

    protected void mnuViewErrorLog_Click(object sender, EventArgs e) {
      Form f = new ErrorLogViewer();
      f.ShowDialog();
    }

		/// <summary>
		/// Tabs are matched to plugins by object reference. Tabs before the match are hidden and
		/// the match is selected. Without a match, the plugin's layout is placed in a new tab and
		/// InitPlugin runs after CreateLayout. A null layout adds nothing, so the next click calls
		/// CreateLayout again.
		/// </summary>
		protected virtual void OnPluginItemClick(object sender, EventArgs e) {
			PluginMenuItem pluginItem = (PluginMenuItem) sender;
			bool foundPage = false;
			foreach(PluginTabPage pluginPage in pluginTabs.TabPages) {
				if(pluginPage.ObbeTecPlugin == pluginItem.ObbeTecPlugin) {
					foundPage = true;
					pluginTabs.SelectedTab = pluginPage;
					break;
				} else {
					pluginPage.Hide();
				}
			}
			if(!foundPage) {
				Control plugLayout = pluginItem.ObbeTecPlugin.CreateLayout();
				if(plugLayout != null) {
					PluginTabPage tabPage = new PluginTabPage(pluginItem.ObbeTecPlugin.GetProductName(), pluginItem.ObbeTecPlugin);
					tabPage.Dock = DockStyle.Fill;
					plugLayout.Dock = DockStyle.Fill;
					tabPage.Controls.Add(plugLayout);
					pluginTabs.TabPages.Add(tabPage);
					pluginTabs.SelectedTab = tabPage;
					pluginItem.ObbeTecPlugin.InitPlugin();
				}
			}
		}
    /// <summary>
    /// Only OnMenuExit sets this; while it is set, OnClosing lets the window really close.
    /// </summary>
    private bool exiting = false;
    protected virtual void OnMenuExit(object sender, EventArgs e) {
      exiting = true;
      notifyIcon.Visible = false;
      // Under Mono a window hidden in the tray is not among the forms Application.Exit closes, so it
      // is closed here, which records its settings before ApplicationExit saves them.
      Close();
      Application.Exit();
    }
    
    private void OnUpdateProgress(object progressInfo, EventArgs e) {
      sbar.UpdateProgress(progressInfo as ObbeTec.Controls.ProgressInfo);	
			Application.DoEvents();
    }

    /// <summary>
    /// Paths in use: bakFile sits beside the executable, f is the user's startup shortcut and f2
    /// the all-users one. Turning the option on first backs up a shortcut if no backup exists. It
    /// then copies the backup into the all-users folder, and if that throws, into the user's
    /// folder, with a message if both fail. If f2 already exists, nothing is copied.
    /// </summary>
    protected void notifyIcon_StartWithWin(object sender, EventArgs e) {
      MenuItem item = sender as MenuItem;
      if(item != null) {
        item.Checked = !item.Checked;
        PluginCommon.Configuration.SetConfigValue(GetProductName(), "StartWithWindows", item.Checked);

        string bakFile = Application.StartupPath + @"\obbetec_sushc.bak",
            f = WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.Startup) + @"\ObbeTec Font Tools.lnk",
            f2 = WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.CommonStartup) + @"\ObbeTec Font Tools.lnk";
        if(item.Checked) {
          // File.Copy does not overwrite, so once the first copy succeeds the second throws. A
          // failed first copy skips the second, so at most one shortcut is backed up.
          if(!File.Exists(bakFile)) {
            try {
              File.Copy(f2, bakFile);
              File.Copy(f, bakFile);
            } catch { }
          }
          try {
            if (!File.Exists(f2)) {
              File.Copy(bakFile, f2, false);
            }
          } catch {
            try {
              if (!File.Exists(f)) {
                File.Copy(bakFile, f, false);
              }
            } catch {
              MessageBox.Show("Failed to add a shortcut to the startup menu. Myabe you don't have enough permissions to do that.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }
        } else {
          // The first shortcut found while no backup exists is moved into bakFile; any later one
          // is deleted. For example, both shortcuts present means f2 is moved and f deleted.
          // Errors are ignored.
          try {
            if (!File.Exists(bakFile)) {
              File.Move(f2, bakFile);
            } else {
              File.Delete(f2);
            }
          } catch (Exception) { }
          
          try {
            if (!File.Exists(bakFile)) {
              File.Move(f, bakFile);
            } else {
              File.Delete(f);
            }
          } catch (Exception) { }
        }
      }
    }

		/// <summary>
		/// The splash is hidden on every activation.
		/// </summary>
		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);
			if(splash.Visible)
				splash.Hide();
			// Sending WM_FONTCHANGE to itself runs the same path as a real font change and fills
			// the counts.
			if(wasInit++ == 0) {
		    	WindowsAPI.SendMessage(Handle, WindowsAPI.WM_FONTCHANGE, 0, 0);
			  }
		}
    /// <summary>
    /// The selected tab is remembered, the first plugin item is clicked, and the remembered tab is
    /// reselected. This keeps the tab that Init opened from the saved settings.
    /// </summary>
    protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
      PluginTabPage curTabItem = pluginTabs.SelectedTab as PluginTabPage;
      if(mnuPlugins.MenuItems.Count > 0)
			  mnuPlugins.MenuItems[0].PerformClick();

      if(curTabItem != null)
        pluginTabs.SelectedTab = curTabItem;
			
      if(splash.Visible)
				splash.Hide();
      // Started with INSYSTRAY, the window goes to the tray once, after it is loaded: under Mono a
      // Close inside OnLoad is lost or never returns, and the window is loaded again each time Mono
      // makes it again.
      if(InitInSysTray) {
        InitInSysTray = false;
        // BeginInvoke queues Close for the message loop, so it runs after OnLoad returns.
        BeginInvoke(new MethodInvoker(Close));
      }
    }
		protected override void SetVisibleCore(bool value) {
			base.SetVisibleCore(value);
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			splash.Hide();
			// Unless OnMenuExit is ending the app, the close is cancelled and the window is
			// minimized into the tray.
			if(exiting)
				return;
			e.Cancel = true;
			//GC HAS A MEMORY LEAK, OR SOMETHING, BECOMES PROBLEMATIC WHEN CLOSING AND OPENING IF NOT IMPLEMENTED THIS WAY
			// Mono makes the window again when ShowInTaskbar changes, and puts a window made again at the
			// next default place unless it is placed by hand, so it is kept where it is hidden.
			StartPosition = FormStartPosition.Manual;
			WindowState = FormWindowState.Minimized;
			ShowInTaskbar = false;
			notifyIcon.Visible = true;
			GC.Collect();
		}
    protected override void Dispose(bool disposing) {
      // Window size and the current plugin are saved here on dispose; an empty name is stored when
      // no plugin tab is selected. The tabs are read before base.Dispose disposes them, and only
      // on the first call: Mono disposes a closing form again.
      if(disposing && !IsDisposed) {
        notifyIcon.Dispose();
        splash.Dispose();
        if(PluginCommon.Configuration != null) {
          PluginCommon.Configuration.SetConfigValue(GetProductName(), "FormWindowSize", Size);

          PluginTabPage curTabItem = pluginTabs.SelectedTab as PluginTabPage;
          string curPlugName = "";
          if(curTabItem != null)
            curPlugName = curTabItem.ObbeTecPlugin.GetProductName();
          PluginCommon.Configuration.SetConfigValue(GetProductName(), "DefaultPlugin", curPlugName);
        }
      }
      base.Dispose (disposing);
    }

		protected void OnAboutClick(object sender, EventArgs e) {
			if(splash.FormBorderStyle != FormBorderStyle.FixedToolWindow) {
				splash.ControlBox = true;
				splash.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				splash.RecreateWindow();
				splash.SplashStatusText = "Copyright © 2004 ObbeTec Software. All rights reserved.";
			}
			splash.ShowDialog(this);
    }

    public static bool IsMassInstalling = false;
    /// <summary>
    /// Every message, WM_FONTCHANGE included, is still passed to base.WndProc.
    /// </summary>
    protected override void WndProc(ref Message msg) {
      switch (msg.Msg) {
        #region WM_FONTCHANGE
        case WindowsAPI.WM_FONTCHANGE:
          Refresh();
          // While IsMassInstalling is true, font change messages do not trigger a reload.
          if(!IsMassInstalling) {
            PluginCommon.RaiseSystemFontsChanged();
          } else {
            //we're in a mass import session. 
            Console.WriteLine(" Ignoring.");
          }
          break;
      	#endregion//WM_FONTCHANGE
      }
			base.WndProc (ref msg);

    }

    /// <summary>
    /// Installed fonts are reloaded before the counts are read, so the status bar shows the new
    /// totals.
    /// </summary>
    private void Plugin_SystemFontsUpdated() {
      FontCaseFunctions.GetInstalledFonts();
      NumInstalled = FontCase.AllLoadedFonts.CountInstalled;
      NumPrivate = FontCase.AllLoadedFonts.Count;
    }
		/// <summary>
		/// Write-only. The value is shown as decimal text in its status panel.
		/// </summary>
		public static int NumInstalled {
			set {
				sbarInstalledNumber.Text = Convert.ToString(value);	
			}
		}
		public static int NumPrivate {
			set {
          sbarPrivateNumber.Text = Convert.ToString(value);	
        }
		}

		/// <summary>
		/// Undoes what OnClosing did: the form comes back to the taskbar in normal state and the
		/// tray icon is hidden.
		/// </summary>
		private void showApp_Click(object sender, EventArgs e) {
      this.ShowInTaskbar = true;
      this.WindowState = FormWindowState.Normal;
			notifyIcon.Visible = false;
			Show();
			RestackChildren(this);
		}
		/// <summary>
		/// Mono makes the window again when ShowInTaskbar changes, and stacks the child windows it
		/// makes again the other way round, so the Size box's text covered its arrows. Each child
		/// is brought to the front from the last to the first, which stacks them as their controls
		/// are ordered and leaves that order as it was.
		/// </summary>
		static void RestackChildren(Control parent) {
			// The children are copied into an array first, because BringToFront reorders
			// parent.Controls during the loop. For children A, B, C, the fronts go C, then B, then
			// A, which leaves A on top.
			Control[] children = new Control[parent.Controls.Count];
			parent.Controls.CopyTo(children, 0);
			for (int i = children.Length - 1; i >= 0; i--) {
				children[i].BringToFront();
				RestackChildren(children[i]);
			}
		}
    private void notifyIcon_Click(object sender, EventArgs e) {
      // Only a left double-click restores the window; other buttons are left to the context menu.
      // The button is read from the event: under Mono it is already reported up when DoubleClick comes.
      if(e is MouseEventArgs && ((MouseEventArgs) e).Button == MouseButtons.Left) {
				showApp_Click(null, null);
      }
    }

    /// <summary>
    /// Counts are refreshed with each progress report. A sender that is not a ProgressInfo reaches
    /// the bar as null.
    /// </summary>
    private void Plugin_UpdateProgress(object sender, EventArgs e) {
      NumInstalled = FontCase.AllLoadedFonts.CountInstalled;
      NumPrivate = FontCase.AllLoadedFonts.Count;
      sbar.UpdateProgress(sender as ObbeTec.Controls.ProgressInfo);	
    }
  }
}
