/*
 * Draws menu items by hand so that each can show a small image beside its text. The constructor
 * turns on owner drawing and hooks the measuring handler; the menu then gets a size from
 * MeasureIconItem and paints the item through OnDrawItem. Both methods handle the same three
 * layouts: a separator whose text is "-", an item on the menu bar with centered text only, and a
 * dropdown item with an icon column, text, a right-aligned shortcut and a submenu arrow. The image
 * comes from Icon, which prefers IconImage over the owning menu's image list.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ObbeTec.Controls
{
	/// <summary>
	/// A menu item that draws its icon beside its text: IconImage, or else entry IconIndex of the
	/// IconImageList of the IconContextMenu or IconMainMenu that holds it. A check mark takes the
	/// icon's place; items on the menu bar itself show their text only.
	/// </summary>
	public class IconMenuItem : MenuItem
	{
		private Image _iconImage = null;
		private int _iconIndex = -1;
		/// <summary>
		/// Width in pixels kept left of the text for the icon or check mark; measuring and drawing
		/// both use it, so a change affects both.
		/// </summary>
		private const int IconColumn = 22;

		public IconMenuItem() : this(null, "", null, Shortcut.None) { }
		public IconMenuItem(string text) : this(null, text, null, Shortcut.None) { }
		public IconMenuItem(string text, EventHandler click) : this(null, text, click, Shortcut.None) { }
		public IconMenuItem(string text, EventHandler click, Shortcut shortcut) : this(null, text, click, shortcut) { }
		public IconMenuItem(Image image, string text, EventHandler click) : this(image, text, click, Shortcut.None) { }

		public IconMenuItem(Image image, string text, EventHandler click, Shortcut shortcut) : base(text, click, shortcut)
		{
			_iconImage = image;
			OwnerDraw = true;
			// Mono measures an owner-drawn item only when its MeasureItem event has a handler.
			MeasureItem += new MeasureItemEventHandler(MeasureIconItem);
		}

		public Image IconImage
		{
			get { return _iconImage; }
			set { _iconImage = value; }
		}

		public int IconIndex
		{
			get { return _iconIndex; }
			set { _iconIndex = value; }
		}

		private bool OnMenuBar
		{
			get { return Parent is MainMenu; }
		}

		private Image Icon
		{
			get
			{
				// An explicit image wins; with no image and a negative index there is nothing to
				// look up, so null is returned.
				if (_iconImage != null || _iconIndex < 0)
					return _iconImage;
				IconContextMenu contextMenu = GetContextMenu() as IconContextMenu;
				IconMainMenu mainMenu = GetMainMenu() as IconMainMenu;
				// A context menu's list is tried before a main menu's; an index past the list's
				// end gives null rather than an exception.
				ImageList images = contextMenu != null ? contextMenu.IconImageList : (mainMenu != null ? mainMenu.IconImageList : null);
				if (images != null && _iconIndex < images.Images.Count)
					return images.Images[_iconIndex];
				return null;
			}
		}

		private string ShortcutText
		{
			get { return (ShowShortcut && Shortcut != Shortcut.None) ? new KeysConverter().ConvertToString((Keys)Shortcut) : ""; }
		}

		private void MeasureIconItem(object sender, MeasureItemEventArgs e)
		{
			if (Text == "-")
			{
				e.ItemHeight = 7;
				e.ItemWidth = 8;
				return;
			}
			using (StringFormat format = new StringFormat())
			{
				// The prefix is handled the same way when drawing, so the measured width matches
				// what is painted.
				format.HotkeyPrefix = HotkeyPrefix.Show;
				SizeF text = e.Graphics.MeasureString(Text, SystemInformation.MenuFont, PointF.Empty, format);
				if (OnMenuBar)
				{
					e.ItemWidth = (int)text.Width + 6;
					e.ItemHeight = SystemInformation.MenuHeight;
					return;
				}
				SizeF shortcut = e.Graphics.MeasureString(ShortcutText, SystemInformation.MenuFont);
				// For example, text 60 wide with a shortcut 40 wide gives 22 + 60 + (40 + 30) + 24
				// = 176; without a shortcut it gives 106.
				e.ItemWidth = IconColumn + (int)text.Width + (ShortcutText.Length > 0 ? (int)shortcut.Width + 30 : 0) + 24;
				// With a 16-pixel small icon and 13-pixel text, the height is max(20, 19) = 20.
				e.ItemHeight = Math.Max(SystemInformation.SmallIconSize.Height + 4, (int)text.Height + 6);
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);
			Graphics g = e.Graphics;
			Rectangle bounds = e.Bounds;
			// A disabled item is never highlighted, even under the mouse.
			bool selected = (e.State & (DrawItemState.Selected | DrawItemState.HotLight)) != 0 && Enabled;
			g.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Menu, bounds);
			if (Text == "-")
			{
				int y = bounds.Top + bounds.Height / 2;
				g.DrawLine(SystemPens.ControlDark, bounds.Left + 2, y, bounds.Right - 2, y);
				g.DrawLine(SystemPens.ControlLightLight, bounds.Left + 2, y + 1, bounds.Right - 2, y + 1);
				return;
			}
			Color textColor = !Enabled ? SystemColors.GrayText : (selected ? SystemColors.HighlightText : SystemColors.MenuText);
			using (StringFormat format = new StringFormat())
			using (Brush textBrush = new SolidBrush(textColor))
			{
				format.HotkeyPrefix = HotkeyPrefix.Show;
				format.FormatFlags = StringFormatFlags.NoWrap;
				format.LineAlignment = StringAlignment.Center;
				if (OnMenuBar)
				{
					format.Alignment = StringAlignment.Center;
					g.DrawString(Text, SystemInformation.MenuFont, textBrush, bounds, format);
					return;
				}
				// A box the size of a small icon, 2 pixels in from the left edge and centered
				// vertically.
				Rectangle iconRect = new Rectangle(bounds.Left + 2, bounds.Top + (bounds.Height - SystemInformation.SmallIconSize.Height) / 2, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
				Image icon = Icon;
				// A check mark or radio bullet takes the icon's place; a disabled item's icon is
				// drawn greyed.
				if (Checked)
					ControlPaint.DrawMenuGlyph(g, iconRect, RadioCheck ? MenuGlyph.Bullet : MenuGlyph.Checkmark, textColor, selected ? SystemColors.Highlight : SystemColors.Menu);
				else if (icon != null && Enabled)
					g.DrawImage(icon, iconRect);
				else if (icon != null)
					ControlPaint.DrawImageDisabled(g, icon, iconRect.X, iconRect.Y, SystemColors.Menu);

				// The text box stops 16 pixels short of the right edge, which leaves room for the
				// submenu arrow drawn 14 pixels in.
				Rectangle textRect = Rectangle.FromLTRB(bounds.Left + IconColumn + 2, bounds.Top, bounds.Right - 16, bounds.Bottom);
				g.DrawString(Text, SystemInformation.MenuFont, textBrush, textRect, format);
				if (ShortcutText.Length > 0)
				{
					// The same format is reused, now aligned far, so the shortcut sits at the
					// right end of the text box.
					format.Alignment = StringAlignment.Far;
					g.DrawString(ShortcutText, SystemInformation.MenuFont, textBrush, textRect, format);
				}
				if (MenuItems.Count > 0)
				{
					Rectangle arrow = new Rectangle(bounds.Right - 14, bounds.Top + (bounds.Height - 10) / 2, 10, 10);
					ControlPaint.DrawMenuGlyph(g, arrow, MenuGlyph.Arrow, textColor, selected ? SystemColors.Highlight : SystemColors.Menu);
				}
			}
		}
	}
}
