/*
 * Builds a font browser panel with two sides: on the left, a history combo box, a folder list and
 * a categorizer tree; on the right, an options bar, the font list box and a collapsible character
 * map. Choosing a history entry ("Installed", a folder, or the drag-and-drop set) picks or builds
 * a font list. That list is queued through BeginInvoke to a populator that fills the list box, and
 * when loading finishes with a reload requested the categorizer tree is rebuilt. Folder lists are
 * cached in folderLists by full path. The shared _reloadCategorizers flag is cleared around
 * switches that must keep the tree as it is. CreateLayout must run before InitPlugin and Dispose,
 * since those use controls that only InitializeComponent creates.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Collections;
using ObbeTec.Controls;
using System.ComponentModel;

namespace ObbeTec
{
	namespace Plugins
	{
		namespace FontCases
		{
			/// <summary>
			/// Font manager plugin panel.
			/// </summary>
			public class Plugin : System.Windows.Forms.Panel, IObbeTecPlugin
			{
				private System.Windows.Forms.Panel panel2;
				private CategorizerTreeView treeView1;
				private System.Windows.Forms.Splitter splitter1;
				protected FontCaseListBox listBox1;
				protected FolderList fileList;
				protected SmartComboBox cmbHistory;
				/// <summary>
				/// Cache from a folder's full path to its font list. An entry is removed to make
				/// the next visit rebuild that folder's list, and every cached font is disposed in
				/// Dispose.
				/// </summary>
				protected Hashtable folderLists = new Hashtable(3, 0.5F);
				protected Panel navPanel;
				/// <summary>
				/// Backing field of SelectedFontList. cmbHistory_TextChanged also assigns it
				/// directly when MakeFolderFontList has already queued the load.
				/// </summary>
				protected System.Collections.ArrayList _fontList = null;
				protected System.Collections.ArrayList _dragAndDropList = null;
				/// <summary>
				/// Share of the navigation panel's height given to the categorizer panel. The
				/// splitter updates it and navPanel_Resize applies it.
				/// </summary>
				protected double panelRatio = 0.5;
				protected FontCaseOptionsBar options;
				protected object[] printList;
				protected FontCaseToolbar toolbar;
				/// <summary>
				/// Each categorizer becomes one root node of the tree in LoadCategorizers.
				/// </summary>
				private IFontCaseCategorizer[] Categorizers = new IFontCaseCategorizer[]{
																				 new StatusCategorizer(),
																				 new AlphaLetterCategorizer(),
																				 new CharsetCategorizer(),
																				 new TypeCategorizer(),
																				 new FontFileTypeCategorizer(),
																				 new LocationCategorizer()
																			 };
				protected BasePopulator populator = null;
				/// <summary>
				/// Filter text from the options bar, handed to every new populator.
				/// </summary>
				protected string _find = "";
				/// <summary>
				/// When true, a finished populator rebuilds the tree. It is cleared for the length
				/// of a switch made from the tree itself or of a refresh, so the tree keeps its
				/// nodes.
				/// </summary>
				protected bool _reloadCategorizers = true;
				protected CollapsePanel charViewPanel = null;
				protected CollapsePanel collapseCategorizers = null;
				/// <summary>
				/// Handle of the latest BeginInvoke that starts a populator.
				/// </summary>
				protected IAsyncResult _curinvoke = null;
				protected int _numInstalled = 0;
				protected CheckBox chkSubfold = null;
				/// <summary>
				/// Set whenever cmbHistory_TextChanged runs and cleared when the list drops down.
				/// It tells LoadChosenHistory whether the choice has already been loaded.
				/// </summary>
				protected bool _historyLoaded = false;
				/// <summary>
				/// Combo text as of the last cmbHistory_TextChanged run, compared in
				/// cmbHistory_SelectedIndexChanged.
				/// </summary>
				protected string _historyText = null;
		
				/// <summary> 
				/// Required designer variable.
				/// </summary>
				private System.ComponentModel.Container components = null;

				/// <summary>
				/// Nothing is built here; the controls come from CreateLayout.
				/// </summary>
				public Plugin()
				{
				}

				/// <summary> 
				/// Clean up any resources being used.
				/// </summary>
				protected override void Dispose( bool disposing )
				{
					if( disposing )
					{
						// The populator is stopped before the fonts it may be loading are disposed
						// further down.
						if (populator != null && populator.IsAlive)
						{
							populator.Stop();
						}
						PluginCommon.SystemFontsChanged -= new SystemFontsChangedHandler(PluginCommon_SystemFontsChanged);
						// Settings are stored under the product name with the same keys
						// InitializeComponent reads back at layout time.
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "CategorizerPanelIsExpanded", this.collapseCategorizers.Expanded);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "CharViewPanelIsExpanded", this.charViewPanel.Expanded);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "CharViewPanelHeight", this.charViewPanel.ExpandedHeight);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "PreviewSize", this.listBox1.PreviewSize);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "NavPanelWidth", this.navPanel.Width);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "PrintItemBackground", this.listBox1.PrintItemBackground);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "PrintExtendedInfo", this.listBox1.PrintExtendedInfo);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "IncludeSubfolders", this.IncludeSubfolders);
						PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "ShowFontDetails", this.listBox1.ShowFontDetails);
						CharView charView = this.charViewPanel.ContentControl as CharView;
						if (charView != null)
						{
							PluginCommon.Configuration.SetConfigValue(this.GetProductName(), "CharViewPanelCellSize", charView.CellSize);
						}
						// Fonts are disposed twice over: first those in each cached folder list,
						// then everything left in the shared FontCase.AllLoadedFonts table, which
						// is emptied afterwards.
						foreach (ArrayList fontlist in this.folderLists.Values)
						{
							foreach (FontCase fnt in fontlist)
							{
								if (fnt != null) fnt.Dispose();
							}
							fontlist.Clear();
						}
						foreach (FontCase fnt in FontCase.AllLoadedFonts.Values)
						{
							fnt.Dispose();
						}
						FontCase.AllLoadedFonts.Clear();
						if (components != null) components.Dispose();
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
					this.panel2 = new System.Windows.Forms.Panel();
					this.treeView1 = new ObbeTec.Plugins.FontCases.CategorizerTreeView();
					this.splitter1 = new System.Windows.Forms.Splitter();
					this.listBox1 = new ObbeTec.Plugins.FontCases.FontCaseListBox();
					this.fileList = new FolderList();
					this.cmbHistory = new ObbeTec.Controls.SmartComboBox();
					this.navPanel = new System.Windows.Forms.Panel();
					this.charViewPanel = new ObbeTec.Controls.CollapsePanel();
					this.panel2.SuspendLayout();
					this.SuspendLayout();
					// 
					// toolbar
					// 
					this.toolbar = new FontCaseToolbar();
					// 
					// spl
					// 
					DefaultSplitter spl = new DefaultSplitter();
					spl.Dock = DockStyle.Bottom;
					spl.Height = 5;
					spl.MinExtra = 50;
					spl.MinSize = 80;
					spl.SplitterMoved += new SplitterEventHandler(this.spl_SplitterMoved);
					// 
					// panel1
					// 
					Panel folderListPanel = this.MakeFolderListPanel();
					folderListPanel.Dock = DockStyle.Fill;
					// 
					// collapseCategorizers
					// 
					this.collapseCategorizers = new CollapsePanel();
					this.collapseCategorizers.Dock = DockStyle.Bottom;
					this.collapseCategorizers.ContentControl = this.treeView1;
					this.collapseCategorizers.Title = "Categorized View";
					// 
					// navPanel
					// 
					this.navPanel.Dock = DockStyle.Left;
					this.navPanel.Width = 220;
					this.navPanel.Controls.AddRange(new Control[] { folderListPanel, spl, this.collapseCategorizers });
					this.navPanel.Resize += new EventHandler(navPanel_Resize);
					// 
					// charViewPanel
					// 
					this.charViewPanel.Dock = DockStyle.Bottom;
					this.charViewPanel.Title = "Character Map";
					this.charViewPanel.ContentControl = new CharView();
					// 
					// panel2
					// 
					System.Windows.Forms.Splitter spl2 = new Splitter();
					spl2.Dock = DockStyle.Bottom;
					this.options = new FontCaseOptionsBar();
					this.options.Dock = DockStyle.Top;
					System.Windows.Forms.Panel panel1 = new System.Windows.Forms.Panel ();
					panel1.Controls.Add(this.listBox1);
					panel1.Controls.Add(this.options);
					panel1.Controls.Add(spl2);
					panel1.Controls.Add(this.charViewPanel);
					panel1.Dock = DockStyle.Fill;
					this.panel2.Controls.Add(panel1);
					this.panel2.Controls.Add(this.splitter1);
					this.panel2.Controls.Add(this.navPanel);
					this.panel2.Dock = DockStyle.Fill;
					this.panel2.DockPadding.All = 5;
					this.panel2.Name = "panel2";
					this.panel2.TabIndex = 1;
					// 
					// treeView1
					// 
					this.treeView1.ImageIndex = -1;
					this.treeView1.Name = "treeView1";
					this.treeView1.SelectedImageIndex = -1;
					this.treeView1.TabIndex = 0;
					this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
					// 
					// splitter1
					// 
					this.splitter1.Width = 5;
					this.splitter1.Name = "splitter1";
					this.splitter1.TabIndex = 1;
					this.splitter1.Dock = DockStyle.Left;
					this.splitter1.TabStop = false;
					// 
					// listBox1
					// 
					this.listBox1.Dock = DockStyle.Fill;
					this.listBox1.Name = "listBox1";
					this.listBox1.TabIndex = 2;
					this.listBox1.SelectedIndexChanged += new EventHandler(this.listBox1_SelectedIndexChanged);
					this.listBox1.PreviewSizeChanged += new EventHandler(this.listBox1_PreviewSizeChanged);
					// 
					// toolbar
					// 
					this.toolbar.Dock = DockStyle.Top;
					IconContextMenu popup = this.toolbar.PrintButton.DropDownMenu as IconContextMenu;
					if (popup != null) popup.IconImageList = this.listBox1.PrintingContextMenu.IconImageList;
					this.toolbar.PrintButton.DropDownMenu = this.listBox1.PrintingContextMenu;
					// 
					// FontCaseForm
					// 
					this.Controls.Add(this.panel2);
					this.Controls.Add(this.toolbar);
					this.DockPadding.All = 0;
					this.Name = "FontCaseForm";
					this.panel2.ResumeLayout(false);
					this.ResumeLayout(false);
					this.panelRatio = 0.5;
					this.toolbar.UninstallFonts += new EventHandler(this.btnUninstall_Click);
					this.toolbar.InstallFonts += new EventHandler(this.btnInstall_Click);
					this.toolbar.Print += new EventHandler(this.btnPrint_Click);
					this.toolbar.PageSetup += new EventHandler(this.toolbar_PageSetup);
					this.toolbar.Smaller += new EventHandler(this.btnSmaller_Click);
					this.toolbar.Bigger += new EventHandler(this.btnBigger_Click);
					this.toolbar.ViewInstalledFonts += new EventHandler(this.toolbar_ViewInstalledFonts);
					this.toolbar.PrintSelected += new EventHandler(this.toolbar_PrintSelected);
					this.options.PreviewTextChanged += new EventHandler(this.options_PreviewTextChanged);
					this.options.FindTextChanged += new EventHandler(this.options_FindTextChanged);
					this.options.FontSizeChanged += new EventHandler(this.txtSize_TextChanged);
					this.listBox1.CategoriesUpdated += new EventHandler(this.listBox1_CategoriesUpdated);
					this.listBox1.FontListChanged += new EventHandler(listBox1_FontListChanged);
					this.listBox1.PreviewText = this.options.PreviewText;
					this.listBox1.DoubleClick += new EventHandler(this.listBox1_DoubleClick);
					this.listBox1.KeyDown += new KeyEventHandler(this.listBox1_KeyDown);

					IconContextMenu cm = this.listBox1.ContextMenu as IconContextMenu;
					cm.MenuItems.Add(new IconMenuItem(FCCommon.GetEmbeddedIcon("Images.charmap.ico", SystemInformation.SmallIconSize).ToBitmap(),"Flip &Char Map", new EventHandler(this.ctxCharMap_Click)));
		
					try
					{
						this.collapseCategorizers.Expanded = (bool) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "CategorizerPanelIsExpanded");
						this.navPanel.Width = (int) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "NavPanelWidth");
						this.listBox1.PreviewSize = (uint) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "PreviewSize");
						this.listBox1.PrintItemBackground = (bool) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "PrintItemBackground");
						this.listBox1.PrintExtendedInfo = (bool) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "PrintExtendedInfo");
						this.charViewPanel.Expanded = (bool) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "CharViewPanelIsExpanded");
						this.charViewPanel.Height = (int) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "CharViewPanelHeight");
						CharView charView = this.charViewPanel.ContentControl as CharView;
						if (charView != null)
						{
							charView.CellSize = (int) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "CharViewPanelCellSize");
						}
						this.IncludeSubfolders = (bool) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "IncludeSubfolders");
						this.listBox1.ShowFontDetails = (bool) PluginCommon.Configuration.GetConfigValue(this.GetProductName(), "ShowFontDetails");
					}
					catch (Exception ex)
					{
						PluginCommon.AddErrorEntry ("Cannot load config vars in fontcaseform: " + ex.Message + ". If you see this message after an upgrade or first running the application you can ignore it", ErrorSeverity.Normal);
						this.collapseCategorizers.Expanded = true;
						listBox1.PrintItemBackground = true;
						listBox1.PrintExtendedInfo = true;
					}
				}
		
				#endregion
				/// <summary>
				/// Builds the top of the navigation side: a strip holding the history combo and the
				/// Subfolders check box, set above the folder list. InitializeComponent creates
				/// fileList and cmbHistory before calling this.
				/// </summary>
				private Panel MakeFolderListPanel()
				{
					Panel retPanel = new Panel();
					this.fileList.Dock = DockStyle.Fill;
					// 
					// cmbHistory
					// 
					this.cmbHistory.Dock = DockStyle.Fill;
					this.cmbHistory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
					this.cmbHistory.MaxDropDownItems = 15;
					this.cmbHistory.EnableFileSystemIcons = true;
					this.cmbHistory.DefaultIcon = FCCommon.GetEmbeddedIcon("Images.system_fonts.ico", 16, 16);
					// 
					// chkSubfold
					// 
					this.chkSubfold = new CheckBox();
					this.chkSubfold.Dock = DockStyle.Right;
					this.chkSubfold.Text = "Subfolders";
					this.chkSubfold.CheckAlign = ContentAlignment.MiddleRight;
					this.chkSubfold.TextAlign = ContentAlignment.MiddleRight;
					this.chkSubfold.FlatStyle = FlatStyle.System;
					this.chkSubfold.Height = 18;
					this.chkSubfold.Width = 80;
					this.chkSubfold.Font = new Font(Control.DefaultFont.FontFamily, 7.25f);
					this.chkSubfold.CheckedChanged+=new EventHandler(chkSubfold_CheckedChanged);
					// 
					// inner panel
					// 
					Panel panel3 = new Panel();
					panel3.Dock = DockStyle.Top;
					panel3.DockPadding.Top = 1;
					panel3.DockPadding.Bottom = 3;
					// The strip fits the taller of its two controls plus the padding. For example,
					// a 21-pixel combo gives 21 + 1 + 3 = 25.
					panel3.Height = Math.Max(this.chkSubfold.Height, this.cmbHistory.Height) + panel3.DockPadding.Top + panel3.DockPadding.Bottom;
					panel3.Controls.AddRange(new Control[] { this.cmbHistory, this.chkSubfold });
					this.fileList.ExploreFontsFolder += new FolderList.ExploreFontsFolderHandler(this.fileList_ExploreFontsFolder);
					this.fileList.UpdateFontsFolder += new FolderList.ExploreFontsFolderHandler(this.fileList_UpdateFontsFolder);
					// Windows Forms docks the last added control first, so panel3 takes the top
					// and fileList fills the rest.
					retPanel.Controls.Add(fileList);
					retPanel.Controls.Add(panel3);
					return retPanel;
				}

				/// <summary>
				/// Refills each categorizer from the list, then rebuilds the tree. There is one
				/// root per categorizer, with one child per non-empty category labelled "name,
				/// count", and that child's Tag is the category's member list. Roots that were
				/// expanded stay expanded by index.
				/// </summary>
				private void LoadCategorizers(ArrayList fontList)
				{
					// A null list, or a tree being torn down, leaves everything as it is.
					if (fontList == null) return;
					if (treeView1.Disposing || treeView1.IsDisposed) return;
					foreach (IFontCaseCategorizer categorizer in this.Categorizers)
					{
						// Each categorizer gets Dispose before its members are added again, and it
						// is used again afterwards.
						categorizer.Dispose();
						foreach (FontCase f in fontList)
						{
							categorizer.AddMember(f);
						}
						categorizer.SortCategories();
					}
					ArrayList categoriesToExpand = new ArrayList(this.treeView1.Nodes.Count);
					if (this.treeView1.Nodes.Count > 0)
					{
						foreach (TreeNode n in this.treeView1.Nodes)
						{
							if (n.IsExpanded) categoriesToExpand.Add(n.Index);
						}
					}
					else
					{
						// On the first build, when there are no nodes yet, only the first root is
						// expanded.
						categoriesToExpand.Add(0);
					}
					this.treeView1.BeginUpdate();
					this.treeView1.Nodes.Clear();

					foreach (IFontCaseCategorizer categorizer in this.Categorizers)
					{
						TreeNode catNode = new TreeNode(categorizer.Name());
						IDictionaryEnumerator tor = categorizer.Category2MemberList.GetEnumerator();
						int totalMembersInOneCat = 0;
						while (tor.MoveNext())
						{
							System.Object catKey = tor.Key;
							ArrayList memberList = (ArrayList) tor.Value;
							if (memberList.Count > 0)
							{
								// The display name comes from the category key and the category's
								// first member.
								String catName = categorizer.GetCategoryName(catKey.ToString(), (FontCase) memberList[0]);
								TreeNode node = new TreeNode(catName + ", " + memberList.Count);
								// treeView1_AfterSelect shows this list when the node is picked.
								node.Tag = categorizer.Category2MemberList[catKey];
								catNode.Nodes.Add(node);
								totalMembersInOneCat += memberList.Count;
							}
						}
						// A categorizer that matched no fonts is drawn struck out.
						if (totalMembersInOneCat == 0)
						{
							catNode.NodeFont = new Font(this.Font, FontStyle.Strikeout);
						}
						this.treeView1.Nodes.Add(catNode);
					}
					foreach (int numCat in categoriesToExpand)
					{
						// Saved indexes are applied to the roots just added, one per categorizer.
						this.treeView1.Nodes[numCat].Expand();
					}
					this.treeView1.EndUpdate();
					this.treeView1.Sorted = true;
				}

				#region IObbeTecPlugin Members
			
				/// <summary>
				/// returns true if gui app plugin and false for console app
				/// </summary>
				public bool IsGUIPlugin()
				{
					return true;
				}
				
				/// <summary>
				/// create main controls here
				/// </summary>
				public Control CreateLayout()
				{
					// Builds every control and returns this panel as the plugin's view.
					InitializeComponent();
					return this;
				}
				
				
				/// <summary>
				/// the name of the product (your plugin)
				/// </summary>
				public string GetProductName()
				{
					return "Font Manager";
				}
				
				/// <summary>
				/// the product version (your plugin version)
				/// </summary>
				public string GetProductVersion()
				{
					return "0.1";
				}
				
				/// <summary>
				/// your plugin initialization code here
				/// this method is executed after all main controls created
				/// </summary>
				public void InitPlugin()
				{
					// Runs after CreateLayout: the size box starts at the list box's restored
					// preview size.
					this.options.FontSize = this.listBox1.PreviewSize;
					// "Installed" is the first history entry. The handlers are attached before
					// index 0 is selected below, so that selection loads the installed fonts at
					// startup.
					this.cmbHistory.Items.Add("Installed");
					
					this.cmbHistory.TextChanged += new EventHandler(this.cmbHistory_TextChanged);
					this.cmbHistory.DropDown += new EventHandler(this.cmbHistory_DropDown);
					this.cmbHistory.SelectionChangeCommitted += new EventHandler(this.cmbHistory_SelectionChangeCommitted);
					this.cmbHistory.SelectedIndexChanged += new EventHandler(this.cmbHistory_SelectedIndexChanged);

					this.cmbHistory.SelectedIndex = 0;

					// Subscribed here and removed in Dispose.
					PluginCommon.SystemFontsChanged += new SystemFontsChangedHandler(PluginCommon_SystemFontsChanged);
				}

				#endregion
				protected IAsyncResult CurrentInvoke
				{
					get  { return _curinvoke; }
					set { _curinvoke = value; }
				}
				public void ShowAllFonts()
				{
					// Shows the current list again.
					this.ShowAllFonts(this.SelectedFontList);
				}
				public void ShowAllFonts(ArrayList fontList)
				{
					if (fontList == null) return;
					// The list is sorted in place, so a cached folder list keeps the new order.
					// Passing null as the file array makes the populator work from the list as
					// given.
					fontList.Sort(IFontCaseCategorizer._sorter);
					LoadFontsFromFileInfoList(null, fontList, this._reloadCategorizers);
				}
				/// <summary>
				/// Setting this updates both the folder list and the check box. The check box's
				/// CheckedChanged then writes the same value to the folder list again.
				/// </summary>
				public bool IncludeSubfolders
				{
					get
					{
						return this.fileList.IncludeSubfolders;
					}
					set
					{
						this.fileList.IncludeSubfolders = value;
						this.chkSubfold.Checked = value;
					}
				}
				public int NumInstalled
				{
					get
					{
						return this._numInstalled;
					}
					set
					{
						this._numInstalled = value;
					}
				}
				public ArrayList DragAndDropList
				{
					get
					{
						return this._dragAndDropList;
					}
					set
					{
						this._dragAndDropList = value;
					}
				}
				public string DragAndDropFolderName
				{
					get
					{
						// Text of the history entry that shows the dropped fonts.
						return "Drag-'n-Drop";
					}
				}
				/// <summary>
				/// Takes each font out of the FontCase cache, then disposes it.
				/// </summary>
				public static void UnloadFontList (ArrayList fontList)
				{
					foreach(FontCase f in fontList) 
					{
						FontCase.RemoveFromCache (f, false);
						f.Dispose();
					}
				}
				public bool InstallIsCorrupt()
				{
					return false;
				}
				private void PluginCommon_SystemFontsChanged()
				{
				}
				/// <summary>
				/// -1 means no size hint, so a new list starts with capacity 50.
				/// </summary>
				private ArrayList MakeFolderFontList(DirectoryInfo dirInfo, bool force)
				{
					return MakeFolderFontList(dirInfo, force, -1);
				}
				/// <summary>
				/// Returns the folder's cached list unless force is set. With force, the cached
				/// list object is emptied and refilled in place, so anything holding it sees the
				/// new fonts; otherwise a new list is registered under the full path. The file scan
				/// happens even when the cached list is returned.
				/// </summary>
				private ArrayList MakeFolderFontList(DirectoryInfo dirInfo, bool force, int numberOfFonts)
				{
					FileInfo[] possibleFonts = FontCaseFunctions.GetLoadableFonts(dirInfo.FullName, this.IncludeSubfolders).ToArray(typeof(FileInfo)) as FileInfo[];
					ArrayList folderList = null;
					ArrayList curList = (ArrayList) this.folderLists[dirInfo.FullName];
					if (curList != null)
					{
						if (!force) return curList;
						curList.Clear();
						// Capacity only grows; a hint of -1 never shrinks it.
						if (curList.Capacity < numberOfFonts)
							curList.Capacity = numberOfFonts;
						folderList = curList;
					}
					else
					{
						if (numberOfFonts > 0)
							folderList = new ArrayList(numberOfFonts);
						else
							folderList = new ArrayList(50);
						this.folderLists.Add(dirInfo.FullName, folderList);
					}

					try
					{
						// Loading is only queued, so the returned list may still be filling.
						LoadFontsFromFileInfoList(possibleFonts, folderList, this._reloadCategorizers);
					}
					catch (Exception le)
					{
						PluginCommon.AddErrorEntry("Load fonts from files populator failed because " + le, ErrorSeverity.High);
					}
					return folderList;
				}
				private delegate void InvokePopulatorHandler(object o1, object o2, bool reloadCategorizers);
				private delegate void LoadCatInvoke();
				/// <summary>
				/// o1 is a FileInfo[] to load, or null to show o2 as it is; o2 is the ArrayList
				/// being shown or filled.
				/// </summary>
				public void LoadFontsFromFileInfoList(object o1, object o2, bool reloadCategorizers)
				{
					InvokePopulatorHandler ipoH = new InvokePopulatorHandler(this.InvokeLoadFontsFromInfoList);
					// Runs the populator start on the UI thread through BeginInvoke; the returned
					// handle is kept so a later folder switch can EndInvoke it before starting
					// over. A plugin opened before the main window is shown has no handle yet.
					if (!this.IsHandleCreated) this.CreateHandle();
					CurrentInvoke = this.BeginInvoke(ipoH, new object[] {o1, o2, reloadCategorizers});
				}
				private void InvokeLoadFontsFromInfoList(object o1, object o2, bool reloadCategorizers)
				{
				
					// A populator is built and started for each call.
					// FontCaseListPopulator_Finished is its completion callback.
					this.populator = new FontCaseListPopulator(this.listBox1, this._find, o1 as FileInfo[], o2 as ArrayList, reloadCategorizers, new BasePopulator.FinishedPopulatorHandler(this.FontCaseListPopulator_Finished));
					this.populator.Start();
				}
				/// <summary>
				/// Central loader for the history box: it picks the list for the current text. For
				/// example, a typed folder that is not yet listed is inserted at index 0, the
				/// handler runs again, finds no cached list, forces a build and starts loading it.
				/// </summary>
				private void cmbHistory_TextChanged(object sender, System.EventArgs e)
				{
					this._historyLoaded = true;
					this._historyText = this.cmbHistory.Text;
					try
					{
						// A running populator is stopped first, and its half-filled list is
						// dropped from the folder cache so a later visit rebuilds it instead of
						// reusing a partial list. A load still running is further up this thread's
						// stack (this runs in its progress updates): Stop ends it, and waiting for it
						// here would never return.
						if (this.populator != null && this.populator.IsAlive)
						{
							this.populator.Stop();
							// EndInvoke is called only on a finished invoke, so it cannot block.
							if (this.CurrentInvoke.IsCompleted)
								this.EndInvoke(this.CurrentInvoke);
							object fontlistkey = this.GetCachedListKey(this.SelectedFontList);
							if (fontlistkey != null)
							{
								this.folderLists.Remove(fontlistkey);
							}
							this.populator = null;
						}
						ComboBox comboHist = (ComboBox) sender;
						if (comboHist == null)
						{
							return;
						}
						if (comboHist.Text == null)
						{
							return;
						}
						if (comboHist.Items == null)
						{
							return;
						}
						string histText = comboHist.Text;
						if (Directory.Exists(histText))
						{
							if (!comboHist.Items.Contains(histText))
							{
								// A new folder is added to the history, and this handler runs
								// again to load its list.
								comboHist.Items.Insert(0, histText );
								this.cmbHistory_TextChanged(sender, e);
							}
							else
							{
								DirectoryInfo dirInfo = new DirectoryInfo(histText);
								ArrayList cachedList = this.folderLists[histText] as ArrayList;
								bool force = false;
								// The shown folder is rebuilt only when its file count changed,
								// for example 40 cached against 42 on disk. Any other visit forces
								// a build.
								if (cachedList != null && cachedList == this.SelectedFontList)
								{
									int count = FontCaseFunctions.CountLoadableFonts(dirInfo.FullName, this.IncludeSubfolders);
									if (count != cachedList.Count)
									{
										force = true;
									}
								}
								else
								{
									force = true;
								}
								if (force)
								{
									// Assigned directly rather than through the setter, which
									// would queue a second load of the same list.
									this._fontList = MakeFolderFontList(dirInfo, force);
								}
								else
								{
									// Reached only when the cached list is already the shown one,
									// so the setter sees no change and nothing reloads.
									this.SelectedFontList = cachedList;
								}
							}
						}
						else if (histText.Equals("Installed"))
						{
							this.SelectedFontList = FontCaseFunctions.GetInstalledFonts();
							// Installed fonts belong to no folder, so the folder selection is
							// cleared.
							this.fileList.SelectedNode = null;
						}
						else if (histText.Equals(this.DragAndDropFolderName))
						{
							this.SelectedFontList = this.DragAndDropList;
						}
						else if (!histText.Equals(""))
						{
							// An empty text is ignored; any other text that is not a folder or
							// known entry is only logged.
							PluginCommon.AddErrorEntry("Directory '" + histText + "' doesn't exist(from combobox)", ErrorSeverity.Normal);
						}
					}
					catch (Exception ex)
					{
						PluginCommon.AddErrorEntry("Combo crashed because " + ex.Message, ErrorSeverity.High);
					}
				}

				private void cmbHistory_DropDown(object sender, System.EventArgs e)
				{
					// Opening the list marks that no entry has been loaded since, for
					// LoadChosenHistory.
					this._historyLoaded = false;
				}

				/// <summary>
				/// Under Mono, choosing an entry in the list raises TextChanged only at times, before or
				/// after this event, and never when the text stays the same. The chosen entry is loaded
				/// here once the choice is handled, unless TextChanged has loaded an entry since the
				/// list dropped down.
				/// </summary>
				private void cmbHistory_SelectionChangeCommitted(object sender, System.EventArgs e)
				{
					// Deferred with BeginInvoke so that any TextChanged raised after this event is
					// handled first.
					this.BeginInvoke(new MethodInvoker(this.LoadChosenHistory));
				}
				/// <summary>
				/// Under Mono, an entry selected after a text that was no entry then (a folder typed or
				/// explored) raises no TextChanged; it is loaded here, unless TextChanged has loaded it.
				/// </summary>
				private void cmbHistory_SelectedIndexChanged(object sender, System.EventArgs e)
				{
					// Loads only when the text differs from the one last handled.
					if (!this.cmbHistory.Text.Equals(this._historyText))
						this.cmbHistory_TextChanged(this.cmbHistory, EventArgs.Empty);
				}
				private void LoadChosenHistory()
				{
					// Runs after the choice is handled, and loads only if TextChanged did not.
					if (!this._historyLoaded)
						this.cmbHistory_TextChanged(this.cmbHistory, EventArgs.Empty);
				}

				public void RefreshCurrentList()
				{
					RefreshCurrentList(false);
				}

				/// <summary>
				/// Setting null and then the same list makes the setter see a change both times.
				/// Null shows nothing, and the second assignment queues the list again without
				/// rebuilding the tree.
				/// </summary>
				public void RefreshCurrentList(bool forceRefresh)
				{
					this._reloadCategorizers = false;
					ArrayList currentList = this.SelectedFontList;
					this.SelectedFontList = null;
					this.SelectedFontList = currentList;
					this._reloadCategorizers = true;
				}

				/// <summary>
				/// The setter acts only on a different list reference, then sorts and queues it.
				/// Null is stored but nothing is shown.
				/// </summary>
				public ArrayList SelectedFontList
				{
					get
					{
						return this._fontList;
					}
					set
					{
						if (this._fontList != value)
						{
							this._fontList = value;
							ShowAllFonts(this._fontList);
						}
					}
				}
				
				private void navPanel_Resize(object sender, System.EventArgs e)
				{
					Panel navP = (Panel) sender;
					// For example, with a ratio of 0.5 and a 600-pixel panel, the categorizers get
					// 300 pixels.
					this.collapseCategorizers.Height = (int) (this.panelRatio * navP.Height);
				}
				
				private void spl_Move(object sender, System.EventArgs e)
				{
				}
				
				private void spl_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
				{
					// For example, 240 expanded pixels out of 600 give a ratio of 0.4.
					this.panelRatio = this.collapseCategorizers.ExpandedHeight / (double) this.navPanel.Height;
				}
				
				/// <summary>
				/// Enables install, uninstall and delete from the mix of selected fonts. The loop
				/// stops once both kinds have been seen.
				/// </summary>
				private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
				{
					bool uninstall = false;
					bool install = false;
					ListBox listB = (ListBox) sender;
					if (listB.SelectedItems.Count > 0)
					{
						(this.charViewPanel.ContentControl as CharView).CurrentFont = (listB.SelectedItem as FontCaseListBoxItem).FontCase;
						foreach (FontCaseListBoxItem item in listB.SelectedItems)
						{
							if(item.FontCase.IsInstalled)
								uninstall = true;
							else
								install = true;

							if(uninstall)
								if(install)
									break;
						}
					}
					this.toolbar.InstallButton.Enabled = install;
					this.toolbar.UninstallButton.Enabled = uninstall;

					this.listBox1.mniInstall.Enabled = install;
					this.listBox1.mniUninstall.Enabled = uninstall;
					// Delete also needs a selection, and is disabled while the installed fonts are
					// shown.
					this.listBox1.mniDelete.Enabled = (uninstall || install) && !this.cmbHistory.Text.Equals("Installed");
				}

				private void btnUninstall_Click(object sender, System.EventArgs e)
				{
					this.listBox1.UninstallSelected();
				}

				private void btnInstall_Click(object sender, System.EventArgs e)
				{
					this.listBox1.InstallSelected();
				}

				private void btnSmaller_Click(object sender, System.EventArgs e)
				{
					// Shrinks by 15%, but at least by 1. For example, 20 gives 3, so 17; 5 gives
					// 0.75, raised to 1, so 4. txtSize_TextChanged, wired to the options bar's
					// FontSizeChanged, applies the size.
					this.options.FontSize = this.listBox1.PreviewSize - (uint) Math.Max(1, (int) (this.listBox1.PreviewSize * 0.15));

				}

				private void btnBigger_Click(object sender, System.EventArgs e)
				{
					// Grows by 15%, but at least by 1: 20 becomes 23.
					this.options.FontSize = this.listBox1.PreviewSize + (uint) Math.Max(1, (int) (this.listBox1.PreviewSize * 0.15));
				}
				
				private void listBox1_PreviewSizeChanged(object sender, EventArgs e)
				{
					FontCaseListBox list = (FontCaseListBox) sender;
					// Sizes are kept within 6 to 150 by disabling the buttons at the limits.
					this.toolbar.BiggerButton.Enabled = list.PreviewSize < 150;
					this.toolbar.SmallerButton.Enabled = list.PreviewSize > 6;
					// Writing only on a difference keeps the options bar and the list box from
					// setting each other in a loop.
					if (this.options.FontSize != list.PreviewSize)
					{
						this.options.FontSize = list.PreviewSize;
					}
				}

				private void txtSize_TextChanged(object sender, System.EventArgs e)
				{
					// Kept so that a failed resize or remeasure restores the previous size.
					uint oldSize = this.listBox1.PreviewSize;
					try
					{
						this.listBox1.PreviewSize = this.options.FontSize;
						this.listBox1.RemeasureAll();
					}
					catch (Exception ex)
					{
						Console.WriteLine("Failed to refresh list!!!!!!!!!!!!!!!!!!!!!!!!!! " + ex);
						this.listBox1.PreviewSize = oldSize;
					}
				}
				private void btnPrint_Click(object sender, System.EventArgs e)
				{
					this.listBox1.PrintPreview();
				}

				private void listBox1_CategoriesUpdated(object sender, EventArgs e)
				{
					// The tree is rebuilt from the whole shown list.
					this.LoadCategorizers(this.SelectedFontList);
				}

				private void toolbar_PageSetup(object sender, System.EventArgs e)
				{
					this.listBox1.PageSetup();
				}

				private void toolbar_ViewInstalledFonts(object sender, System.EventArgs e)
				{
					// Selects the "Installed" entry by its index.
					this.cmbHistory.SelectedIndex = this.cmbHistory.Items.IndexOf("Installed");
				}

				private void options_FindTextChanged(object sender, System.EventArgs e)
				{
					// The filter applies to every later populator. The refresh reruns the current
					// list without rebuilding the tree.
					this._find = this.options.FindText;
					RefreshCurrentList();
				}

				private void ReloadCategorizers()
				{
					this.LoadCategorizers(this.SelectedFontList);
				}

				private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
				{
					// Root nodes have no Tag, so picking one changes nothing.
					ArrayList items = e.Node.Tag as ArrayList;
					if (items != null)
					{
						// Cleared so the chosen category's fonts are shown without the tree being
						// rebuilt from that subset.
						this._reloadCategorizers = false;
						this.SelectedFontList = items;
						this._reloadCategorizers = true;
					}
				}

				private void options_PreviewTextChanged(object sender, System.EventArgs e)
				{
					this.listBox1.PreviewText = this.options.PreviewText;
				}

				private void toolbar_PrintSelected(object sender, System.EventArgs e)
				{
					this.listBox1.PrintSelected();
				}

				private void listBox1_FontListChanged(object sender, System.EventArgs e)
				{
					// A string[] sender carries dropped paths. Any other sender means the current
					// list changed and must be reloaded.
					string[] stuffAdded = sender as string[];
					if (stuffAdded != null)
					{
						ArrayList fontFiles = new ArrayList(stuffAdded.Length);
						ArrayList fontFolders = new ArrayList(stuffAdded.Length);
						foreach (string fileStr in stuffAdded)
						{
							FileInfo info = new FileInfo(fileStr);
							if (((info.Attributes & FileAttributes.Directory) != 0))
							{
								// A dropped folder's font files load with the dropped files.
								fontFiles.AddRange(FontCaseFunctions.GetLoadableFonts(info.FullName, this.IncludeSubfolders));
							}
							else
							{
								fontFiles.Add(new FileInfo(fileStr));
							}
						}
						// fontFolders starts empty and is the list the populator fills; it then
						// becomes the drag-and-drop list.
						this.LoadFontsFromFileInfoList(fontFiles.ToArray(typeof(FileInfo)) as FileInfo[], fontFolders, this._reloadCategorizers);
						this.DragAndDropList = fontFolders;
						int index = this.cmbHistory.Items.IndexOf(this.DragAndDropFolderName);
						if (index < 0) 
						{
							this.cmbHistory.Items.Insert(0, this.DragAndDropFolderName);
							index = 0;
						}
						// When the drag-and-drop entry is already selected, the text would not
						// change and raise no event, so the handler is called directly. (The text is
						// compared: Mono does not move SelectedIndex when an entry is inserted.)
						if (!this.cmbHistory.Text.Equals(this.DragAndDropFolderName))
							this.cmbHistory.Text = this.DragAndDropFolderName;
						else
							this.cmbHistory_TextChanged(this.cmbHistory, null);
					}
					else
					{
						// The current folder's cache entry is dropped, so the handler rebuilds
						// that folder as a new list.
						string key = this.GetCachedListKey(this.SelectedFontList) as string;
						if (key != null)
							this.folderLists.Remove(key);
						this.cmbHistory_TextChanged(this.cmbHistory, null);
					}
				}
				/// <summary>
				/// Linear search by reference for the list's cache key. Returns null for a list
				/// that is not cached, such as the installed fonts.
				/// </summary>
				private object GetCachedListKey (ArrayList list)
				{
					object key = null;
					IDictionaryEnumerator tor = this.folderLists.GetEnumerator();
					while (tor.MoveNext())
					{
						if (tor.Value == list)
						{
							key = tor.Key;
							break;
						}
					}
					return key;
				}

				private void fileList_UpdateFontsFolder(FolderList sender, string path)
				{
					try
					{
						// The cache entry is dropped first, so selecting the path rebuilds its
						// list.
						this.folderLists.Remove(path);
						if (this.cmbHistory.Items.Contains(path))
						{
							this.cmbHistory.SelectedIndex = this.cmbHistory.Items.IndexOf(path);
						}
						else
						{
							this.cmbHistory.Text = path;
						}
					}
					catch (Exception ex)
					{
						PluginCommon.AddErrorEntry("Failed to refresh directory " + path + " because " + ex.Message, ErrorSeverity.Normal);
					}
				}

				/// <summary>
				/// Toggles the character map, but only when it shows no font or already shows this
				/// font, compared by CacheKey. The item is then scrolled into view.
				/// </summary>
				private void listBox1_DoubleClick(object sender, System.EventArgs e)
				{
					FontCaseListBox list = sender as FontCaseListBox;
					if (list != null)
					{
						FontCaseListBoxItem listItem = list.SelectedItem as FontCaseListBoxItem;
						if (listItem != null)
						{
							FontCase fontCase = listItem.FontCase;
							CharView charView = this.charViewPanel.ContentControl as CharView;
							if (charView != null)
							{
								bool toggleExpand = charView.CurrentFont == null;
								if (!toggleExpand)
									toggleExpand = charView.CurrentFont.CacheKey.Equals(fontCase.CacheKey);
								if (toggleExpand)
								{
									this.charViewPanel.Expanded = !this.charViewPanel.Expanded;
									list.EnsureVisible(listItem);
								}
							}
						}
					}
				}

				private void ctxCharMap_Click(object sender, System.EventArgs e)
				{
					this.charViewPanel.Expanded = !this.charViewPanel.Expanded;
				}

				private void FontCaseListPopulator_Finished(ArrayList fontList, bool reloadCat)
				{
					// The tree is rebuilt only when this load asked for it.
					if (reloadCat)
					{
						ReloadCategorizers();
					}
				}

				private void fileList_ExploreFontsFolder(FolderList sender, string path)
				{
					// A known folder is selected by index; a new one is typed into the box, and
					// the text handler adds it to the history.
					if (this.cmbHistory.Items.Contains(path))
					{
						this.cmbHistory.SelectedIndex = this.cmbHistory.Items.IndexOf(path);
					}
					else
					{
						this.cmbHistory.Text = path;
					}
				}

				private void chkSubfold_CheckedChanged(object sender, System.EventArgs e)
				{
					CheckBox chk = sender as CheckBox;
					if (chk != null)
					{
						// Only the folder list's setting changes; the shown list is not reloaded
						// here.
						this.fileList.IncludeSubfolders = chk.Checked;
					}
				}
				
				private void listBox1_KeyDown(object sender, KeyEventArgs e)
				{
					// Space acts like a double click and toggles the character map.
					if (e.KeyCode == Keys.Space)
					{
						this.listBox1_DoubleClick(sender, e);
						return;
					}
				}
			}
		}
	}
}
