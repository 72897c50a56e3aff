/*
 * A tree node that keeps a display name, a font count shown in its text, a folder flag and a disk
 * path. Assigning a new directory path replaces the node's file system watcher, and creations or
 * deletions in that directory, not its subdirectories, ask the owning FolderList to recount the
 * node's fonts. Paths that are files or cannot be read get no watcher.
 */
namespace ObbeTec.Plugins.FontCases
{
    using System.Windows.Forms;
    using System.IO;
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A TreeNode that stores the full path to a given location on disk
    /// for a given directory tree.
    /// </summary>
    [
    SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Needs cleanup.")]
    public class FolderListNode : TreeNode
    {
        #region Construction

        public FolderListNode(bool isFolder) : this("", isFolder) { }
        public FolderListNode(string txt, bool isFolder) : this(txt, isFolder, -1, -1) {}
        /// <summary>
        /// Name is set after the base constructor and runs UpdateText, which builds the visible
        /// text from the name.
        /// </summary>
        public FolderListNode(string txt, bool isFolder, int img, int imgSel) : base(txt, img, imgSel) 
        {
            IsFolder = isFolder;
            Name = txt;
        }

        #endregion

        #region Ops, Props

		/// <summary>
		/// With a count of 3 and the name Fonts the text becomes "Fonts, 3 fonts"; a count of zero
		/// shows the name alone. Setting NumFonts does not refresh the text, so call this
		/// afterwards.
		/// </summary>
		public void UpdateText()
		{
			if (NumFonts > 0)
				Text = Name + ", " + NumFonts + " fonts";
			else
				Text = Name;
		}

        public int NumFonts
        {
            get { return num_fonts; }
            set { num_fonts = value; }
        }

        public string FullPath
        {
            get { return _full_path; }
            set
            {
                // Assigning the same path keeps the current watcher; any other value disposes it
                // first.
                if (_full_path != value) //if something really changed here
                {
                    if (watcher != null) watcher.Dispose();
                    if (value != null)
                    {
                        //update the watcher if this does not point to a file
                        try
                        {
                            // GetAttributes throws for a missing or unreadable path, and the catch
                            // leaves the node without a new watcher while the path is still
                            // stored.
                            if ( (File.GetAttributes(value) & FileAttributes.Directory) != 0)
                            {
                                // The watcher takes the path with the system's own separator.
                                watcher = new FileSystemWatcher(value.Replace('\\', Path.DirectorySeparatorChar));

                                watcher.NotifyFilter = 
                                    NotifyFilters.DirectoryName |
                                    NotifyFilters.FileName | 
                                    NotifyFilters.CreationTime | 
                                    NotifyFilters.LastWrite;

                                // Only creation and deletion are handled, so renames and edits do
                                // not trigger a recount.
                                watcher.Created += new FileSystemEventHandler(watcher_Created);
                                watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                                watcher.IncludeSubdirectories = false;
                                watcher.EnableRaisingEvents = true;
                            }
                        }catch (Exception){}
                    }
                }

                _full_path = value;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; UpdateText(); }
        }

        public bool IsFolder
        {
            get { return _isDir; }
            set {_isDir = value;}
        }
        #endregion

        #region Members

		private string _full_path = "";
		private int num_fonts = 0;
		private string name = "";
        private bool _isDir = true;

		private FileSystemWatcher watcher = null;
		private void watcher_Created(object sender, FileSystemEventArgs e)
		{
			// Recounting happens only while the node belongs to a FolderList tree.
			FolderList fl = this.TreeView as FolderList;
			if (fl != null)
				fl.UpdateNodeFontCount(this, FullPath);
		}

		private void watcher_Deleted(object sender, FileSystemEventArgs e)
		{
			FolderList fl = this.TreeView as FolderList;
			if (fl != null)
				fl.UpdateNodeFontCount(this, FullPath);
		}

        #endregion
    }
}
