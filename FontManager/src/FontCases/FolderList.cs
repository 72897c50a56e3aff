/*
 * Shows the file system as a folder tree filled one level at a time, reports the chosen folder to
 * font viewers and lets the user create, rename, delete and drop fonts into folders. PopulateNodes
 * fills a level; a folder with subfolders gets a placeholder child so the tree offers to expand
 * it, and OnBeforeExpand swaps that placeholder for the real children. UpdateNodeFontCount
 * relabels a folder with its count of loadable fonts whenever it is filled or refreshed. Selecting
 * a node raises ExploreFontsFolder; the Refresh menu raises UpdateFontsFolder, which the tree also
 * handles itself. specialFolders maps shell folder paths to IDs for icons.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using ObbeTec.Controls;
using UtilityLibrary.Win32;

namespace ObbeTec.Plugins.FontCases
{
	public class FolderList : FHTreeView
	{
		private bool _includeSubfolders = false;
		#region ======== SysImageList objects =========== (L)
		private SysImageList sysImageList = new SysImageList(SysImageListSize.smallIcons);
		private SysImageList sysStateImageList = new SysImageList(SysImageListSize.smallIcons);
		#endregion
		public const int ICON_FOLDER_CLOSED = 0;
		public const int ICON_FOLDER_OPEN = 1;
		/// <summary>
		/// Maps a folder path to its shell folder ID; PathToFolderId reads it to pick icons for
		/// nodes.
		/// </summary>
		private Hashtable specialFolders = new Hashtable(10, 0.7f);
		/// <summary>
		/// Text of the placeholder child; CheckIfFakeChildren recognises it only as the first child
		/// of a collection.
		/// </summary>
		private static string fakeTxt = "$$$$fakeFontManagerNode$$$$";

		#region ====== Custom events ======
		public delegate void ExploreFontsFolderHandler(FolderList sender, string path);
		private event ExploreFontsFolderHandler _ExploreFontsFolder;
		/// <summary>
		/// Event fired when the folder is changed or is clicked upon.
		/// </summary>
		public event ExploreFontsFolderHandler ExploreFontsFolder
		{
			add { _ExploreFontsFolder += value; }
			remove { _ExploreFontsFolder -= value; }
		}
		#endregion

		#region ====== Custom event-handlers ======
		private event ExploreFontsFolderHandler _UpdateFontsFolder;
		public event ExploreFontsFolderHandler UpdateFontsFolder
		{
			add { _UpdateFontsFolder += value; }
			remove { _UpdateFontsFolder -= value; }
		}
		#endregion

		#region ====== Custom fonts ======
		/// <summary>
		/// Despite its name this font is italic; UpdateNodeFontCount puts it on folders holding at
		/// least one font.
		/// </summary>
		private Font boldFont;
		#endregion

		#region ====== Context menu handling ======
		FolderListNode _focusedNode = null;
		private FolderListNode FocusedNode
		{
			get
			{
				if (_focusedNode == null)
					return SelectedNode as FolderListNode;
				else
					return _focusedNode;
			}
			set
			{
				_focusedNode = value;
				this.SelectedNode = value;
			}
		}
		IconMenuItem ctxCreateNewFolder = new IconMenuItem("Create new folder");
		IconMenuItem ctxDelete = new IconMenuItem("Delete");
		IconMenuItem ctxRefresh = new IconMenuItem("Refresh");
		IconMenuItem ctxRename = new IconMenuItem("Rename");
		#endregion

		public FolderList() : base()
		{
			AllowDrop = true;
			this.ShowRootLines = true;
			this.PathSeparator = @"\";
			boldFont = new Font(this.Font, FontStyle.Italic);

			#region ====== Create the 'well-known' folder list ======
			string path;

			string myComp = WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.DRIVES);
			if (myComp.Equals(""))
				myComp = "My Computer";
			// The literal key "My Computer" is stored rather than a path. Hashtable.Add throws on
			// a duplicate key, so the loop below adds a special folder's path only when
			// PathToFolderId reports it absent (-1); the fixed entries above have no such check.
			specialFolders.Add("My Computer", WindowsAPI.FolderID.DRIVES);

			string desktopPath = WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.PROFILE);
			specialFolders.Add(desktopPath, WindowsAPI.FolderID.PROFILE);
			specialFolders.Add(desktopPath + @"\PrintHood", WindowsAPI.FolderID.PRINTERS);
			specialFolders.Add(desktopPath + @"\NetHood", WindowsAPI.FolderID.NETWORK);
			specialFolders.Add(desktopPath + @"\Start Menu", WindowsAPI.FolderID.STARTMENU);
			specialFolders.Add(desktopPath + @"\Favorites", WindowsAPI.FolderID.FAVORITES);
			specialFolders.Add(desktopPath + @"\Recent", WindowsAPI.FolderID.RECENT);

			string cdr = WindowsAPI.GetPathToSpecialFolder(WindowsAPI.FolderID.DESKTOP);
			specialFolders.Add(cdr, WindowsAPI.FolderID.DESKTOP);
			specialFolders.Add(cdr + @"\Recycle Bin", WindowsAPI.FolderID.RECYCLEBIN);

			foreach (WindowsAPI.FolderID ID in Enum.GetValues(typeof(WindowsAPI.FolderID)))
			{
				path = WindowsAPI.GetPathToSpecialFolder(ID);
				WindowsAPI.FolderID exists = PathToFolderId(path);
				if (exists == (WindowsAPI.FolderID)(-1))
					specialFolders.Add(path, ID);
			}
			#endregion

			#region ====== Context menu initialization ======
			ctxCreateNewFolder.Click += new EventHandler(ctxCreateNewFolder_Click);
			ctxCreateNewFolder.Shortcut = Shortcut.CtrlN;
			// IconIndex values point into the image list built below, in the order images are
			// added: 0 delete, 1 refresh, 2 create folder. Rename gets no icon.
			ctxCreateNewFolder.IconIndex = 2;

            ctxDelete.Click += new EventHandler(ctxDelete_Click);
			ctxDelete.Shortcut = Shortcut.Del;
			ctxDelete.IconIndex = 0;

			ctxRefresh.Click += new EventHandler(ctxRefresh_Click);
			ctxRefresh.Shortcut = Shortcut.F5;
			ctxRefresh.IconIndex = 1;

			ctxRename.Click += new EventHandler(ctxRename_Click);
			ctxRename.Shortcut = Shortcut.F2;

			IconContextMenu cxt = new IconContextMenu(new IconMenuItem[] {ctxCreateNewFolder, ctxRename, ctxDelete, ctxRefresh});
			cxt.IconImageList = new ImageList();
			cxt.IconImageList.ImageSize = SystemInformation.SmallIconSize;
			cxt.IconImageList.ColorDepth = ColorDepth.Depth32Bit;
			cxt.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.delete.ico", cxt.IconImageList.ImageSize));
			cxt.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.refresh.ico", cxt.IconImageList.ImageSize));
			cxt.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.createfolder.ico", cxt.IconImageList.ImageSize));
			cxt.Popup += new EventHandler(ctx_Popup);

			// The tree handles its own UpdateFontsFolder event, so a Refresh also recounts the
			// focused node's fonts.
			this._UpdateFontsFolder += new FolderList.ExploreFontsFolderHandler(this.FolderList_UpdateFontsFolder);
			this.ContextMenu = cxt;
			this.LabelEdit = true;
			#endregion
		}

		#region ====== Properties ======(P)
		public bool IncludeSubfolders
		{
			get { return this._includeSubfolders; }
			set { this._includeSubfolders = value; }
		}
		#endregion

		#region ======== Utility methods =========(UM)
		/// <summary>
		/// Based on the path (including the filename for files) provide the ID of a special folder, or -1 if can't find it.
		/// </summary>
		public WindowsAPI.FolderID PathToFolderId(string path)
		{
			// The default Hashtable comparer matches string keys exactly and case-sensitively, so
			// a path differing only in case or by a trailing separator yields -1.
			if (!specialFolders.ContainsKey(path))
				return (WindowsAPI.FolderID)(-1);
			else
				return (WindowsAPI.FolderID)specialFolders[path];
		}
		#endregion

		#region ======== SysImageList accessor methods =========== (M)
		public SysImageList SmallSysImageList
		{
			get { return sysImageList; }
		}
		/// <summary>
		/// Holds the open-folder icons; OnHandleCreated binds it with the last flag set to true.
		/// </summary>
		public SysImageList LargeSysImageList
		{
			get { return sysStateImageList; }
		}
		#endregion

		#region ====== Override events ======
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			// The image lists are bound once the window handle exists; the root level is built
			// only while the tree has no nodes.
			SysImageListHelper.SetTreeViewImageList(this, sysImageList, false);
			SysImageListHelper.SetTreeViewImageList(this, sysStateImageList, true);

			if (Nodes.Count == 0)
				PopulateNodes("", null, 1, null);
		}
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			base.OnBeforeExpand (e);
			FolderListNode n = (FolderListNode) e.Node;
			// The placeholder is removed before filling; depth 1 lists the node's direct children
			// and gives each subfolder that has subfolders its own placeholder, without recursing
			// further.
			CheckIfFakeChildren(e.Node.Nodes, true);
			PopulateNodes(n.FullPath, e.Node.Nodes, 1, n);
		}
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect (e);
			FolderListNode n = (FolderListNode) e.Node;
			// Nodes with an empty path, such as My Computer, raise no event.
			if (_ExploreFontsFolder != null && !n.FullPath.Equals(""))
				_ExploreFontsFolder(this, n.FullPath);
		}
		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand (e);
		}

		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			base.OnAfterLabelEdit (e);
			bool canEdit = true;
			// e.Label is null when the edit was cancelled, and an unchanged label needs no rename.
			// The destination is built in the same parent folder as the node's path.
			if (e.Label != null && !e.Label.Equals(e.Node.Text))
			{
				FolderListNode node = e.Node as FolderListNode;
				if (node != null)
				{
					FileInfo org = new FileInfo(node.FullPath);
					FileInfo dest = new FileInfo(org.DirectoryName + @"\" + e.Label);
					if (dest.Exists || Directory.Exists(dest.FullName))
					{
						MessageBox.Show("Cannot rename " + org.Name + " to " + dest.Name + " because the destination name already exists.");
					}
					else
					{
						// Directories are moved with Directory.Move (Mono's FileInfo.MoveTo moves files
						// only). The node's name and path are only rewritten while dest does not exist
						// after the move.
						Directory.Move(org.FullName, dest.FullName);
						dest.Refresh();
						canEdit = dest.Exists;
						if (!canEdit)
						{
							node.Name = e.Label;
							node.FullPath = dest.FullName;
						}
					}
				}
			}
			e.CancelEdit = canEdit;
		}
		
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			base.OnDragEnter (drgevent);
			
			// Only arrays of FontCase are accepted; Ctrl, or a source that does not allow Move,
			// makes the drop a copy.
			if (drgevent.Data.GetDataPresent(typeof(FontCase[])))
			{
				if ((ModifierKeys == Keys.Control) || ((drgevent.AllowedEffect & DragDropEffects.Move) == 0))
					drgevent.Effect = DragDropEffects.Copy;
				else
					drgevent.Effect = DragDropEffects.Move;
			}
		}
		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop (drgevent);
			
			FontCase[] fList;
			if ((fList = drgevent.Data.GetData(typeof(FontCase[])) as FontCase[]) != null)
			{
				// MousePosition is in screen coordinates, so it is converted to find the node
				// under the cursor. A file node is replaced by its parent folder.
				FolderListNode dest = GetNodeAt(PointToClient(MousePosition)) as FolderListNode;

				if (dest == null)
				{
					PluginCommon.AddErrorEntry("Could not drop into the specified folder", ErrorSeverity.Error);
					return;
				}
				if (!dest.IsFolder)
					dest = dest.Parent as FolderListNode;

				// Each file is copied with FileInfo.CopyTo, which throws if the target already
				// exists; a failure, including a drop into the file's own folder, is logged and
				// the remaining files are still copied.
				foreach (FontCase ft in fList)
				{
					try
					{
						FileInfo src = new FileInfo(ft.FilePath);
						FileInfo dst = new FileInfo(dest.FullPath + @"\" + src.Name);
						if (src.FullName.Equals(dst.FullName))
							throw new Exception("Source and destination folder for " + ft.Name + " are the same.");
						
						src.CopyTo(dst.FullName);
					}
					catch (Exception e)
					{
						PluginCommon.AddErrorEntry("Could not copy dragged file because " + e.Message, ErrorSeverity.Error);
					}
				}
			}
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver (drgevent);
			TreeNode n = GetNodeAt(PointToClient(new Point(drgevent.X, drgevent.Y)));
			if (n == null)
				drgevent.Effect = DragDropEffects.None;
			else
			{
				// Bit 8 of KeyState is the Ctrl key: Ctrl with Copy allowed, or a source that does
				// not allow Move, gives Copy; otherwise Move. Empty space under the cursor rejects
				// the drop.
				if ((((drgevent.KeyState & 8) == 8) && ((drgevent.AllowedEffect & DragDropEffects.Copy) != 0)) || ((drgevent.AllowedEffect & DragDropEffects.Move) == 0))
					drgevent.Effect = DragDropEffects.Copy;
				else
					drgevent.Effect = DragDropEffects.Move;
			}
		}
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick (e);
			// Refills the selected node's direct children from disk, one level deep.
			FolderListNode n = (FolderListNode)SelectedNode;
			PopulateNodes(n.FullPath, n.Nodes, 1, n);
		}

		public void AddFakeNode(FolderListNode n)
		{
			// A node with a path gets a placeholder only when its folder has at least one
			// subdirectory. Removable disks are not read, so they get neither a placeholder nor a
			// font count. Any error is written to the error console and leaves the node without a
			// placeholder. The empty path, used by My Computer, always gets one, since expanding
			// it lists the logical drives.
			if (n.FullPath != null && !n.FullPath.Equals(""))
			{
				int numChild = 0;
				try
				{
					UtilityLibrary.Win32.DriveType dt = WindowsAPI.GetDriveType(n.FullPath);
					if (dt != UtilityLibrary.Win32.DriveType.RemovableDisk)
					{
						UpdateNodeFontCount(n, n.FullPath);
						if (n.IsFolder)
							numChild += Directory.GetDirectories(n.FullPath).Length;
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(">>>> Failed in adding the fake node in the folderlist tree. " + e.Message);
				}
				if (numChild > 0)
					n.Nodes.Add(new TreeNode(fakeTxt));
			}
			else if (n.FullPath.Equals(""))
			{
				n.Nodes.Add(new TreeNode(fakeTxt));
			}
		}

		private bool CheckIfFakeChildren(TreeNodeCollection tnc, bool removeOnceAndIfFound)
		{
			// Only the first child is checked, because the placeholder is added to nodes that have
			// no other children.
			if (tnc.Count > 0 && tnc[0].Text.Equals(fakeTxt))
			{
				if (removeOnceAndIfFound)
					tnc.RemoveAt(0);
				return true;
			}
			return false;
		}

		public void PopulateNodes(string path, TreeNodeCollection tnc, int depth, FolderListNode parent)
		{
			// Always update the passed in node's font count, in case
			// the user is doing something crazy on the filesytem
			if (parent != null)
				UpdateNodeFontCount(parent, parent.FullPath);

			// depth counts the levels still to fill. With depth 2, children are listed, each
			// subfolder is filled with depth 1, and the grandchildren that have subfolders get
			// placeholders. Depth 0 only refreshes the parent's font count.
			depth--;
			if (depth < 0) return;

			ArrayList childPath = new ArrayList(10);

			// A null collection builds the root level instead, with path and depth ignored: My
			// Computer, the desktop, the personal folder and the user fonts folder, each given a
			// placeholder.
			if (tnc == null)
			{
				ArrayList special = new ArrayList(5);
				special.AddRange(new WindowsAPI.FolderID[] {WindowsAPI.FolderID.DRIVES, WindowsAPI.FolderID.DESKTOP, WindowsAPI.FolderID.PERSONAL});
				foreach (WindowsAPI.FolderID id in special)
				{
					string tmp = WindowsAPI.GetPathToSpecialFolder(Handle, id);
					string txt = "";
					if (tmp.Length > 0)
						txt = new DirectoryInfo(tmp.ToString()).Name;
					// My Computer is labelled even when its path is empty; its node then gets the
					// empty path, whose expansion lists the logical drives.
					if (id == WindowsAPI.FolderID.DRIVES)
						txt = "My Computer";
					if (txt.Length > 0)
					{
						FolderListNode n1 = new FolderListNode(txt, true, sysImageList.IconIndex(tmp.ToString(), true, ShellIconStateConstants.su_image, id), sysStateImageList.IconIndex(tmp.ToString(), true, ShellIconStateConstants.su_openimage, id));
						n1.FullPath = tmp.ToString();
						Nodes.Add(n1);
						AddFakeNode(n1);
					}
				}

				DirectoryInfo dir = new DirectoryInfo(PluginCommon.UserFontsFolder);
				FolderListNode usrNodeL = new FolderListNode(dir.Name, true, SmallSysImageList.IconIndex(dir.FullName, true, ShellIconStateConstants.su_image), SmallSysImageList.IconIndex(dir.FullName, true, ShellIconStateConstants.su_openimage));
				usrNodeL.FullPath = dir.FullName;
				AddFakeNode(usrNodeL);
				Nodes.Add(usrNodeL);
				return;
			}

			// Old children, including the placeholder, are dropped before the folder is reread.
			tnc.Clear();

			try
			{
				if (!path.Equals(""))
				{
					DirectoryInfo dir = new DirectoryInfo(path);
					if (dir.Exists)
					{
						try
						{
							// A folder that cannot be read yields no children instead of an error.
							foreach (DirectoryInfo d in dir.GetDirectories())
								childPath.Add(d.Name);
						}
						catch {}
					}
				}
				else
				{
					// The empty path stands for My Computer, so its children are the drive roots,
					// such as C:\.
					foreach (string s in Directory.GetLogicalDrives())
						childPath.Add(s);
				}
			}
			catch (Exception) {}

			string fullPath;
			// Drive roots already end in a separator ("C:\", "/"), so one is appended only when it is
			// missing.
			if (path.Length > 0 && !path.EndsWith(@"\") && !path.EndsWith("/"))
				fullPath = path + @"\";
			else
				fullPath = path;

			if (childPath.Count > 0)
			{
				ProgressInfo popPrg = new ProgressInfo(0, childPath.Count, 0, false);

				this.BeginUpdate();
				foreach (string name in childPath)
				{
					string fullName = fullPath + name;
					bool isDirectory = true;
					try
					{
						// If the attributes cannot be read, the entry is treated as a folder.
						isDirectory = (File.GetAttributes(fullName) & FileAttributes.Directory) != 0;
					}
					catch {}
					FolderListNode node2 = new FolderListNode(name, isDirectory, sysImageList.IconIndex(fullName, true, ShellIconStateConstants.su_image, PathToFolderId(fullName)), sysStateImageList.IconIndex(fullName, true, ShellIconStateConstants.su_openimage, PathToFolderId(fullName)));
					node2.FullPath = fullName;
					tnc.Add(node2);
					if (isDirectory)
					{
						if (depth > 0)
							PopulateNodes(node2.FullPath, node2.Nodes, depth, node2);
						else
							AddFakeNode(node2);
					}
					
					popPrg.IncrementValue();
					// Progress is reported once per child, on a fresh ProgressInfo for each call.
					PluginCommon.RaiseUpdateProgress(popPrg);
				}
				this.EndUpdate();
			}
			else
			{
				// This way folders that do not expand and contain fonts can be loaded anyway (even if empty)
				AddFakeNode(parent);
			}
		}
		#endregion

		/// <summary>
		/// Compares against Text, which carries the font count suffix on folders holding fonts, so
		/// a bare folder name won't match such a node.
		/// </summary>
		protected bool TreeNodeListContainsLabel(TreeNodeCollection tnc, string text)
		{
			foreach (TreeNode node in tnc)
			{
				if (node.Text.Equals(text))
					return true;
			}
			return false;
		}

		private delegate void UpdateNodeFontCountHandler(FolderListNode n, string path);

		public void UpdateNodeFontCount(FolderListNode n, string path)
		{
			// The folder watchers call this on a worker thread; the node is updated on the tree's.
			if (InvokeRequired)
			{
				// BeginInvoke returns at once; the count is updated later on the tree's thread
				// with the same node and path.
				BeginInvoke(new UpdateNodeFontCountHandler(UpdateNodeFontCount), new object[] { n, path });
				return;
			}
			if (path.Equals(""))
				return;

			int numFonts = 0;
			// Only files directly in the folder are counted. With 3 loadable fonts the label
			// becomes "Name : 3 fonts" in italics; with none it goes back to the bare name and the
			// tree's font.
			if (n.IsFolder)
			{
				DirectoryInfo dir = new DirectoryInfo(path);
				foreach (FileInfo m in dir.GetFiles())
				{
					if (FontCaseFunctions.IsFileLoadableFont(m.FullName))
						++numFonts;
				}
			}
			if (numFonts > 0)
			{
				n.Text = n.Name + " : " + numFonts + " fonts";
				n.NodeFont = boldFont;
			}
			else
			{
				n.Text = n.Name;
				n.NodeFont = this.Font;
			}
			n.NumFonts = numFonts;
			this.Invalidate();
		}

		#region ====== Context Handler ======
		private void ctxRefresh_Click(object sender, EventArgs e)
		{
			FolderListNode folder = SelectedNode as FolderListNode;
			if (folder != null)
			{
				// Refills one level, expands the node and lets UpdateFontsFolder listeners reload
				// the folder; the tree's own handler recounts the focused node.
				PopulateNodes(folder.FullPath, folder.Nodes, 1, folder);
				folder.Expand();
				if (_UpdateFontsFolder != null)
					_UpdateFontsFolder(this, folder.FullPath);
			}
		}

		private void ctxCreateNewFolder_Click(object sender, EventArgs e)
		{
			FolderListNode currentNode = FocusedNode;
			if (currentNode != null)
			{
				if (!currentNode.IsFolder)
					currentNode = currentNode.Parent as FolderListNode;
				if (currentNode != null)
				{
					string prefix = "New Folder";
					string newFolder = currentNode.FullPath + @"\" + prefix;
					// Tries "New Folder", then "New Folder 1", "New Folder 2" and so on: if the
					// first two exist, "New Folder 2" is created.
					int i = 1;
					while (Directory.Exists(newFolder))
						newFolder = currentNode.FullPath + @"\" + prefix + " " + (i++);

					try
					{
						// Expanding fills the node's children from disk anew, so it is done before the
						// folder and its node are made.
						if (!currentNode.IsExpanded)
							currentNode.Expand();
						Directory.CreateDirectory(newFolder);
						if (Directory.Exists(newFolder))
						{
							FolderListNode nn = new FolderListNode(Path.GetFileName(newFolder), true, sysImageList.IconIndex(newFolder, true, ShellIconStateConstants.su_image, PathToFolderId(newFolder)), sysStateImageList.IconIndex(newFolder, true, ShellIconStateConstants.su_openimage, PathToFolderId(newFolder)));
							nn.FullPath = newFolder;
							currentNode.Nodes.Add(nn);
							this.SelectedNode = nn;
							// Starts label editing so the user can rename the new folder at once;
							// OnAfterLabelEdit handles the result.
							nn.BeginEdit();
						}
						else
							throw new Exception("Folder doesn't exist.");
					}
					catch (Exception m)
					{
						PluginCommon.AddErrorEntry("Failed to create a new folder in " + newFolder + " because " + m.Message, ErrorSeverity.Error);
					}
				}
			}
		}

		private void ctxDelete_Click(object sender, EventArgs e)
		{
			FolderListNode node = FocusedNode;
			if (node == null)
				return;
			DirectoryInfo dir = new DirectoryInfo(node.FullPath);
			// Confirmation is asked only for a non-empty folder; an empty one is deleted without a
			// prompt.
			if (dir.GetFileSystemInfos().Length > 0 && MessageBox.Show("Folder " + dir.FullName + " is not empty. Are you sure you want to delete it and all of it's contents?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
				return;

			// Deletes recursively, then moves the selection to the parent before the node is
			// removed. A folder that cannot be deleted keeps its node.
			try
			{
				dir.Delete(true);
			}
			catch (Exception m)
			{
				PluginCommon.AddErrorEntry("Failed to delete " + dir.FullName + " because " + m.Message, ErrorSeverity.Error);
				return;
			}
			this.SelectedNode = node.Parent;
			node.Remove();
		}

		private void ctx_Popup(object sender, EventArgs e)
		{
			bool canEnable = (FocusedNode != null);
			ctxCreateNewFolder.Enabled = canEnable;
			ctxRefresh.Enabled = canEnable;

			if (canEnable)
			{
				// Delete is enabled only for an existing folder without the System attribute; any
				// error while reading it leaves Delete disabled.
				canEnable = false;
				try
				{
					if (Directory.Exists(FocusedNode.FullPath))
					{
						DirectoryInfo dir = new DirectoryInfo(FocusedNode.FullPath);
						if (((dir.Attributes & FileAttributes.Directory) != 0) && ((dir.Attributes & FileAttributes.System) == 0))
							canEnable = true;
					}
				}
				catch (Exception)
				{}
				finally
				{
					ctxDelete.Enabled = canEnable;
				}
			}
		}

		private void ctxRename_Click(object sender, EventArgs e)
		{
			FolderListNode node = FocusedNode;
			if (node != null)
				node.BeginEdit();
		}

		private void FolderList_UpdateFontsFolder(FolderList sender, string path)
		{
			// Recounts whichever node is focused, reading files from the path passed in rather
			// than from the node's own path.
			FolderListNode node = sender.FocusedNode;
			if (node != null)
				sender.UpdateNodeFontCount(node, path);
		}
		#endregion
	}
}
