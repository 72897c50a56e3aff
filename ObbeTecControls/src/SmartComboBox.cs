/*
 * An owner-drawn combo box that draws each item's text in its own font with path ellipsis. When
 * file-system icons are enabled, it draws the shell icon for the item's path in front of the text.
 * The system small-icon image list and the icon table are static, created by the first instance
 * and reused by later ones. A context menu copies the selected item to the clipboard and is
 * enabled only while an item is selected.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using UtilityLibrary;
using UtilityLibrary.Win32;
using UtilityLibrary.General;
using Microsoft.Win32;
using System.IO;
using System.Collections;

namespace ObbeTec.Controls
{
	public class SmartComboBox : ComboBox
	{
		//Private Data Members
		static SysImageList sysImg = null;
		/// <summary>
		/// GetIcon looks up entries here by system image list index before asking the image list
		/// for the icon.
		/// </summary>
		static Hashtable loadedIcons = null;
		Icon _defaultIcon =null;
		bool _enableFileIcons =false;
		protected DrawTextFormatFlags textFlags = DrawTextFormatFlags.DT_SINGLELINE | DrawTextFormatFlags.DT_VCENTER | DrawTextFormatFlags.DT_PATH_ELLIPSIS;
		private Font _itemFont;


		public SmartComboBox()
		{
			if (sysImg == null) 
			{
				// load system image list
				sysImg = new SysImageList(SysImageListSize.smallIcons);

				// initialize loaded icons hashtable
				loadedIcons  = new Hashtable(10, .5f);
			}

			this.DrawMode = DrawMode.OwnerDrawFixed;

			this.MaxDropDownItems = 15;

			// The row height matches the small icon height, so each row fits one icon.
			this.ItemHeight = sysImg.Size.Height;
			
			//Applying the Tahoma font
			try
			{
				// If creating the Tahoma font throws, the default control font family is used at
				// the same size.
				this.ItemFont = new Font("Tahoma", 7.75f);
			}
			catch
			{
				this.ItemFont = new Font(Control.DefaultFont.FontFamily, 7.75f);
			}

			//Setup the context menu
			MenuItem miCopy = new MenuItem("Copy highlighted item",new EventHandler(this.CopyHighlighted));
			this.ContextMenu = new ContextMenu(new MenuItem[]{miCopy});
			this.ContextMenu.Popup +=new EventHandler(ContextMenu_Popup);
			base.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		public Font ItemFont
		{
			get
			{
				// An unset font falls back to the control's DefaultFont on first read.
				if (_itemFont == null)
				{
					_itemFont = DefaultFont;
				}

				return _itemFont;
			}
			set
			{
				_itemFont = value;
			}
		}

		public Icon DefaultIcon
		{
			get { return _defaultIcon; }
			set { _defaultIcon = value; }
		}

		public bool EnableFileSystemIcons
		{
			get { return _enableFileIcons; }
			set { _enableFileIcons = value; }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			Console.WriteLine(this + " OnMouseDown! " + e);
		}

		protected virtual Icon GetIcon(string path, bool selected)
		{
			if (File.Exists(path) || Directory.Exists(path))
			{
				// The path must exist on disk; the selected state asks the shell for the selected
				// variant of the icon.
				int iIndex = sysImg.IconIndex(path, true, ((selected) ? 
					ShellIconStateConstants.SHGFI_SELECTED : 0));
				Icon icon = (Icon) loadedIcons[iIndex];

				if (icon == null) 
					icon = sysImg.Icon(iIndex);

				return icon;
			}
			else
				return this.DefaultIcon;
		}

		private void CopyHighlighted(object sender, EventArgs e)
		{
			this.OnCopyHighlighted (e); 
		}

		public virtual void OnCopyHighlighted(EventArgs e)
		{
			object obj = base.SelectedItem;
			// This places the selected item object itself on the clipboard; true keeps it there
			// after the application exits.
			if (obj != null)	Clipboard.SetDataObject(obj, true);
		}

		protected virtual int ToColorRef(Color c)
		{
			// This packs the color as a GDI COLORREF 0x00BBGGRR: R 255, G 128, B 0 gives 0x80FF =
			// 33023.
			return (Convert.ToInt32(c.B)<<16) + Convert.ToInt32(c.R) + (Convert.ToInt32(c.G)<<8);
		}
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem (e);

			//Grab the text and set the appropriate colors
			e.DrawBackground();
			bool selected = (e.State & DrawItemState.Selected) != 0;
			Icon icon = null;


			//Set the appropriate text color
			Color textColor = SystemColors.WindowText;
			if (selected)	textColor = SystemColors.HighlightText;

	
			// Index -1 is the edit portion of the box, which is drawn from Text.
			string text = (e.Index >= 0) ? base.Items[e.Index].ToString() : this.Text;
	
			int iTextColor = ToColorRef(textColor);
			// The text color is set on the GDI device context, which needs the COLORREF form.
			IntPtr hDC = e.Graphics.GetHdc();
			WindowsAPI.SetTextColor(hDC, iTextColor);
			e.Graphics.ReleaseHdc(hDC);
			
			//Figure out the Icon and the text position (icon needs to be positioned first)
			Rectangle textBounds = e.Bounds;
			if (this.EnableFileSystemIcons)
			{
				icon = GetIcon(text, selected);
				textBounds.X += 1;
				if (icon!=null) e.Graphics.DrawIconUnstretched(icon, textBounds); 
				// Example with 16-pixel icons and bounds at X 0, width 200: X becomes 1, width
				// 180, the offset gives X 17, then inflating by -4 gives X 21 and width 172; the
				// space is reserved even when no icon is found.
				textBounds.Width -= sysImg.Size.Width + 4;
				textBounds.Offset(sysImg.Size.Width,0);
				textBounds.Inflate(-4,0);
			}	
			
			//Draw the string
			TextUtil.DrawText(e.Graphics,text,this.ItemFont,textBounds,(int)textFlags);
			e.DrawFocusRectangle();
		}



		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			//Enable the items only when an item is selected
			bool state = this.SelectedItem != null;
			// The context menu items are enabled only while an item is selected.
			foreach (MenuItem mi in this.ContextMenu.MenuItems)
				mi.Enabled = state;
		}
	}
}
