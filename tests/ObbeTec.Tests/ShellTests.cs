/*
 * Drives the Font Manager plug-in's folder tree, history box and font list through the one main
 * window TestHome builds. It also covers the startup menu item and file icons. Private controls
 * and On... methods are reached by reflection through TestHome.Field and TestHome.Call, and
 * context menu items are clicked by their text. DesktopFolder makes a fresh folder under the
 * home's Desktop and refreshes the tree, so later steps can find its node. Work posted to the
 * message loop only shows after TestHome.Pump, so checks on loaded fonts or counts follow a Pump.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObbeTec.Plugins;
using ObbeTec.Plugins.FontCases;
using ObbeTec.Plugins.ToolForm.GUI;
using Plugin = ObbeTec.Plugins.ToolForm.GUI.Plugin;
using Xunit;

namespace ObbeTec.Tests
{
	/// <summary>The folder tree, dragging fonts onto it, startup and file icons.</summary>
	public class ShellTests
	{
		/// <summary>
		/// Read from the plug-in's private "fileList" field on each use, so every call sees the
		/// control the current main window holds.
		/// </summary>
		static FolderList Tree { get { return TestHome.Field<FolderList>(TestHome.FontManager, "fileList"); } }

		/// <summary>
		/// Single throws when no child, or more than one, has the name, so a missing or doubled
		/// folder fails here.
		/// </summary>
		static FolderListNode Node(TreeNodeCollection nodes, string name)
		{
			return nodes.OfType<FolderListNode>().Single(n => n.Name == name);
		}

		static void Menu(FolderList tree, FolderListNode node, string item)
		{
			// The node is selected first because the menu items are expected to act on the
			// selected node; the Delete call in J14 with no selection relies on this.
			tree.SelectedNode = node;
			tree.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
		}

		/// <summary>A folder on the desktop holding two fonts and a subfolder, shown in the tree.</summary>
		static FolderListNode DesktopFolder(string name)
		{
			string folder = Path.Combine(TestHome.Home, "Desktop", name);
			// An earlier run's folder is removed whole, so the two fonts and "sub" are its only
			// entries, which the count "2 fonts" relies on.
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			TestHome.CopyFont("DejaVuSans.ttf", folder, "a.ttf");
			// The second copy ends in .otf, so both extensions must count as fonts.
			TestHome.CopyFont("DejaVuSerif.ttf", folder, "b.otf");
			FolderList tree = Tree;
			FolderListNode desktop = Node(tree.Nodes, "Desktop");
			// Refresh re-reads the Desktop so the node for the folder just made on disk exists
			// before Node looks it up.
			Menu(tree, desktop, "Refresh");
			return Node(desktop.Nodes, name);
		}

		[Fact]
		public void J3_TreeShowsTheWellKnownFoldersAndFontCountsAndExpandsLazily()
		{
			FolderList tree = Tree;
			// Exactly these four top-level nodes, in this order; the third is the home folder's
			// last path part.
			Assert.Equal(new[] { "My Computer", "Desktop", Path.GetFileName(TestHome.Home), "My Fonts" }, tree.Nodes.OfType<FolderListNode>().Select(n => n.Name));
			FolderListNode folder = DesktopFolder("j3 tree");
			// Text is the name, " : ", and the font count: a.ttf and b.otf give 2, and the
			// subfolder does not count.
			Assert.Equal("j3 tree : 2 fonts", folder.Text);

			// Chosen in the tree, the folder goes into the history and its fonts load; chosen there, they load too.
			tree.SelectedNode = folder;
			TestHome.Pump();
			ComboBox history = TestHome.Field<ComboBox>(TestHome.FontManager, "cmbHistory");
			Assert.Equal(folder.FullPath, history.Text);
			Assert.Equal(new[] { "a.ttf", "b.otf" }, TestHome.List.Items.Cast<FontCaseListBoxItem>().Select(i => Path.GetFileName(i.FontCase.FilePath)).OrderBy(n => n));
			// The toolbar's Installed fonts shows them again.
			TestHome.Call(TestHome.FontManager, "toolbar_ViewInstalledFonts", null, System.EventArgs.Empty);
			TestHome.Pump();
			Assert.Equal(FontCaseFunctions.GetInstalledFonts().Count, TestHome.List.Items.Count);
			// OnDropDown is raised first, as an opened drop-down would, then the index is set and
			// OnSelectionChangeCommitted raised, so the load goes through the commit path.
			TestHome.Call(history, "OnDropDown", System.EventArgs.Empty);
			history.SelectedIndex = history.Items.IndexOf(folder.FullPath);
			TestHome.Call(history, "OnSelectionChangeCommitted", System.EventArgs.Empty);
			TestHome.Pump();
			Assert.Equal(new[] { "a.ttf", "b.otf" }, TestHome.List.Items.Cast<FontCaseListBoxItem>().Select(i => Path.GetFileName(i.FontCase.FilePath)).OrderBy(n => n));
			// Chosen with the mouse, an entry of another text loads as well (the two are all the history).
			foreach (object entry in history.Items.Cast<object>().Where(i => !i.Equals(folder.FullPath) && !i.Equals("Installed")).ToArray())
				history.Items.Remove(entry);
			// Five pixels in from the right edge, halfway down, is taken as the arrow; xdotool
			// clicks there in screen coordinates.
			Point arrow = history.PointToScreen(new Point(history.Width - 5, history.Height / 2));
			TestHome.Xdotool("mousemove " + arrow.X + " " + arrow.Y + " click 1");
			TestHome.Pump();
			// The row of "Installed" in the open list: box height plus index times item height
			// plus half a row, e.g. height 21, index 1, ItemHeight 15 gives 21 + 15 + 7 = 43.
			Point installed = history.PointToScreen(new Point(20, history.Height + history.ItemHeight * history.Items.IndexOf("Installed") + history.ItemHeight / 2));
			TestHome.Xdotool("mousemove " + installed.X + " " + installed.Y + " click 1");
			TestHome.Pump();
			Assert.Equal("Installed", history.Text);
			Assert.Equal(FontCaseFunctions.GetInstalledFonts().Count, TestHome.List.Items.Count);
			// Before expanding, the folder already shows one child node; after Expand that child
			// is "sub".
			Assert.Equal(1, folder.Nodes.Count);
			folder.Expand();
			Assert.Equal("sub", ((FolderListNode)folder.Nodes[0]).Name);

			// Under My Computer, the drive root's folders are browsed as any other.
			FolderListNode computer = Node(tree.Nodes, "My Computer");
			computer.Expand();
			FolderListNode root = Node(computer.Nodes, "/");
			root.Expand();
			// The child of the root "/" has FullPath "/tmp", with one slash, and already holds
			// child nodes before it is expanded.
			Assert.Equal("/tmp", Node(root.Nodes, "tmp").FullPath);
			Assert.NotEmpty(Node(root.Nodes, "tmp").Nodes);
		}

		[Fact]
		public void J13_DraggedRowsAreCopiedIntoTheFolderTheyAreDroppedOn()
		{
			FolderList tree = Tree;
			FolderListNode folder = DesktopFolder("j13 target");
			string source = TestHome.Folder("j13 source");
			FontCase[] dragged = {
				FontCase.FromFile(TestHome.MakeFont("DejaVuSans.ttf", source, "drag1.ttf", "Dragon"), FontCase.InstanceType.Private),
				FontCase.FromFile(TestHome.MakeFont("DejaVuSerif.ttf", source, "drag2.ttf", "Dragon"), FontCase.InstanceType.Private) };
			tree.SelectedNode = folder;
			folder.EnsureVisible();
			TestHome.Pump();
			// The DragEventArgs carry x and y of 0, so the cursor is put over the node's label,
			// five pixels in and halfway down, for the drop to find its target.
			Cursor.Position = tree.PointToScreen(new Point(folder.Bounds.X + 5, folder.Bounds.Y + folder.Bounds.Height / 2));
			TestHome.Call(tree, "OnDragDrop", new DragEventArgs(new DataObject(dragged), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			Assert.True(File.Exists(Path.Combine(folder.FullPath, "drag1.ttf")));
			Assert.True(File.Exists(Path.Combine(folder.FullPath, "drag2.ttf")));
			// The folder's font count follows the files copied into it.
			for (int i = 0; i < 50 && folder.NumFonts != 4; i++)
				TestHome.Pump();
			Assert.Equal("j13 target : 4 fonts", folder.Text);

			// The list starts a drag once the pointer leaves the rectangle around the press.
			// The press selects its row before a drag can start, so the drag carries that row.
			FontManagerTests.Show("Installed");
			FontCaseListBox list = TestHome.List;
			list.ClearSelected();
			// Row 1 is selected and row 0 pressed, so the check after OnMouseDown shows the press
			// moved the selection.
			list.SetSelected(1, true);
			Rectangle first = list.GetItemRectangle(0);
			TestHome.Call(list, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, first.Y + 5, 0));
			Assert.Equal(new[] { true, false }, list.Items.Cast<FontCaseListBoxItem>().Take(2).Select(i => i.Selected));
			// The private "_dragrect" must hold the press point; after release it is
			// Rectangle.Empty, so no drag starts.
			Assert.True(TestHome.Field<Rectangle>(list, "_dragrect").Contains(20, first.Y + 5));
			TestHome.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, first.Y + 5, 0));
			Assert.Equal(Rectangle.Empty, TestHome.Field<Rectangle>(list, "_dragrect"));
		}

		[Fact]
		public void J14_TreeMenuCreatesRenamesDeletesAndRefreshesFolders()
		{
			FolderList tree = Tree;
			FolderListNode folder = DesktopFolder("j14 tree");
			Menu(tree, folder, "Create new folder");
			FolderListNode created = Node(folder.Nodes, "New Folder");
			Assert.True(Directory.Exists(created.FullPath));
			Assert.Same(created, tree.SelectedNode);

			// Raising OnAfterLabelEdit with a new label must rename the folder on disk: node Name,
			// new directory and no old one.
			TestHome.Call(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(created, "Renamed"));
			Assert.Equal("Renamed", created.Name);
			Assert.True(Directory.Exists(created.FullPath));
			Assert.False(Directory.Exists(Path.Combine(folder.FullPath, "New Folder")));
			// The name of a folder beside it is refused with a message, and it keeps its own.
			TestHome.AnswerMessageBoxes(DialogResult.OK);
			// "sub" exists beside it; the OK answer queued above closes the refusal message, which
			// TestHome's guard would otherwise end the run over after ten seconds.
			TestHome.Call(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(created, "sub"));
			Assert.Equal("Renamed", created.Name);
			Assert.True(Directory.Exists(created.FullPath));

			Menu(tree, created, "Delete");
			Assert.False(Directory.Exists(Path.Combine(folder.FullPath, "Renamed")));
			Assert.DoesNotContain(created, folder.Nodes.Cast<TreeNode>());

			// Without a folder, Delete does nothing; a folder that cannot be deleted whole (it holds a
			// name that is not UTF-8) keeps its node.
			tree.SelectedNode = null;
			tree.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Delete").PerformClick();
			TestHome.Sh("mkdir ~/Desktop/j14\\ tree/stuck && touch ~/Desktop/j14\\ tree/stuck/$(printf 'bad\\377')");
			Menu(tree, folder, "Refresh");
			TestHome.AnswerMessageBoxes(DialogResult.Yes);
			// The finally removes "stuck" even if Delete throws; the node is expected to stay and
			// the log to name its full path as DirectoryInfo gives it.
			try { Menu(tree, Node(folder.Nodes, "stuck"), "Delete"); }
			finally { TestHome.Sh("rm -r ~/Desktop/j14\\ tree/stuck"); }
			Assert.Contains("Failed to delete " + new DirectoryInfo(Node(folder.Nodes, "stuck").FullPath).FullName, PluginCommon.ErrorLogContents);

			// c.ttf gives "sub" a count of 1 after Refresh, written "1 fonts"; Delete with Yes
			// must then remove a folder that is not empty.
			File.Copy(Path.Combine(folder.FullPath, "a.ttf"), Path.Combine(folder.FullPath, "sub", "c.ttf"));
			Menu(tree, folder, "Refresh");
			Assert.Equal("sub : 1 fonts", Node(folder.Nodes, "sub").Text);
			TestHome.AnswerMessageBoxes(DialogResult.Yes);
			Menu(tree, Node(folder.Nodes, "sub"), "Delete");
			Assert.False(Directory.Exists(Path.Combine(folder.FullPath, "sub")));
		}

		[Fact]
		public void J16_StartWithWindowsMovesTheShortcutToItsBackupAndBack()
		{
			Plugin main = TestHome.MainWindow;
			// Checked at start because TestHome's static constructor puts the shortcut in place;
			// each click moves it to StartupBackup or back and stores the matching bool under the
			// product name.
			Assert.True(Plugin.miStartup.Checked);
			Plugin.miStartup.PerformClick();
			Assert.False(File.Exists(TestHome.Shortcut));
			Assert.True(File.Exists(TestHome.StartupBackup));
			Assert.Equal(false, PluginCommon.Configuration.GetConfigValue(main.GetProductName(), "StartWithWindows"));

			Plugin.miStartup.PerformClick();
			Assert.True(File.Exists(TestHome.Shortcut));
			Assert.Equal(true, PluginCommon.Configuration.GetConfigValue(main.GetProductName(), "StartWithWindows"));
		}

		[Fact]
		public void J22_FileIconGivesIconsForFilesAndFolders()
		{
			string file = TestHome.CopyFont("DejaVuSans.ttf", TestHome.Folder("j22"), "icon.ttf");
			// The argument pairs (false, true) and (true, false) are expected to give the system's
			// small and large icon sizes.
			Assert.Equal(SystemInformation.SmallIconSize, FileIcon.GetIcon(file, false, true).ToBitmap().Size);
			Assert.Equal(SystemInformation.IconSize, FileIcon.GetIcon(Path.GetDirectoryName(file), true, false).ToBitmap().Size);

			// The main window holds a panel that a plug-in embeds.
			Panel embedded = new Panel();
			// AddPanel must parent the panel to pluginPanel.
			TestHome.MainWindow.AddPanel(embedded);
			Assert.Same(TestHome.MainWindow.pluginPanel, embedded.Parent);
		}
	}
}
