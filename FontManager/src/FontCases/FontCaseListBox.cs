/*
 * An owner-drawn list box with variable-height rows, each showing a font sample: the item's text
 * template rendered through the font's own GDI handle, with an optional details band holding the
 * file's icon and information. OnMeasureItem renders the text with DT_CALCRECT to size each row,
 * and flags the font as corrupt when that measurement is empty or implausible. ReDrawItem paints a
 * row both for the screen and for PrintPage, which passes printer-to-screen DPI ratios so
 * screen-pixel sizes scale onto the page. printListOffset carries the next item between pages, and
 * _printSelected picks all or only selected items while Print runs. Dropped fonts, folders and zip
 * contents are collected and handed on through FontListChanged, and dragging selected rows out
 * carries their FontCase objects.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using UtilityLibrary.Win32;
using MoleZip;
using UtilityLibrary.General;
using UtilityLibrary;
using ObbeTec.Plugins;
using ObbeTec.Controls;

namespace ObbeTec.Plugins.FontCases
{
	public class FontCaseListBox : ListBox
	{
		#region Not initialized
		public event EventHandler PreviewSizeChanged;
		/// <summary>
		/// The constructor subscribes its own handler to this event, so InstallSelected and
		/// UninstallSelected raise it without a null check.
		/// </summary>
		public event EventHandler CategoriesUpdated;
		/// <summary>
		/// Raised after a drop, with the array of collected file paths as the sender and null event
		/// arguments.
		/// </summary>
		public event EventHandler FontListChanged;
		#endregion
		#region Constants
		/// <summary>
		/// Bounds for PreviewSize, which is in points: OnMeasureItem turns it into pixels as size *
		/// dpi / 72.
		/// </summary>
		public const uint	MaxPreviewSize	= 150;
		public const uint	MinPreviewSize	= 6;
		/// <summary>
		/// RemeasureAll sends this message to push a recomputed height into an existing row;
		/// WndProc answers WM_NCPAINT with a full repaint.
		/// </summary>
		private const int	LB_SETITEMHEIGHT	= 0x01A0;
		private const int	WM_NCPAINT		= 0x0085;
		#endregion
		#region Fields (16) 
		/// <summary>
		/// Shared by all instances; its height, together with the small icon's height, sets the
		/// details band of a row.
		/// </summary>
		protected	static Font	smallFont									= new Font("Tahoma", 7.25f);
		/// <summary>
		/// Static, so the preview dialog and the printer settings below are shared by every
		/// instance, and a page setup made in one list applies to all.
		/// </summary>
		protected	static FCPrintPreview printPreviewDialog	= new FCPrintPreview();
		protected	PrintDocument printDoc							= new PrintDocument();
		protected	static PrinterSettings printerSett			= new PrinterSettings();
		/// <summary>
		/// The same flags are used when measuring (with DT_CALCRECT added) and when drawing (with
		/// DT_VCENTER added), so drawn text matches its measured bounds.
		/// </summary>
		protected DrawTextFormatFlags textFlags					= DrawTextFormatFlags.DT_SINGLELINE | DrawTextFormatFlags.DT_EXTERNALLEADING;
		/// <summary>
		/// Horizontal scroll position in pixels, read in WndProc and subtracted from the icon's and
		/// sample's X on screen; printing uses 0.
		/// </summary>
		protected int	x_offset																= 0;
		protected SysImageList sysImg														= new SysImageList(SysImageListSize.smallIcons);
		/// <summary>
		/// Maps a system image-list index to its Icon, filled lazily in OnMeasureItem so items
		/// sharing a file type share one icon; every entry is disposed in Dispose.
		/// </summary>
		protected Hashtable	ImageList														= new Hashtable(5, 0.7f);
		protected	uint	_previewSize															= 24;
		/// <summary>
		/// Index into the printed list of the next item to print; it persists across PrintPage
		/// calls so each page resumes where the previous one stopped.
		/// </summary>
		protected	int	printListOffset															= 0;
		protected	bool	_printSelected														= false;
		/// <summary>
		/// Template for each row's text; ReplaceVars substitutes the placeholders per font.
		/// </summary>
		protected	String _previewText															= "<FontName>, <FontStyle> - <FontFilePath>";
		/// <summary>
		/// Area around a left press; empty when no press is pending, which keeps OnMouseMove from
		/// starting a drag.
		/// </summary>
		Rectangle _dragrect																= Rectangle.Empty;
		#endregion

		#region Public and protected properties
		public bool ShowFontDetails
		{
			get { return miShowFontDetails.Checked; }
			set { miShowFontDetails.Checked = value; }
		}
		public IconContextMenu PrintingContextMenu
		{
			get { return _printCtx; }
		}
		public String PreviewText
		{
			set 
			{
				// Rows are remeasured only when the template actually changes, since each row's
				// text and size come from it.
				bool updated = !_previewText.Equals(value);
				_previewText = value;
				if (updated)
					RemeasureAll();
			}
			get { return _previewText; }
		}
		public uint PreviewSize
		{
			set
			{
				uint old = _previewSize;
				// Clamped to 6..150: setting 200 stores 150 and setting 3 stores 6.
				_previewSize = Math.Max(MinPreviewSize, Math.Min(MaxPreviewSize, value));
				// The event fires only on a real change, so Bigger at 150 or Smaller at 6 raise
				// nothing.
				if (old != _previewSize && PreviewSizeChanged != null)
					PreviewSizeChanged(this, new EventArgs());
			}
			get { return _previewSize; }
		}
		public bool PrintItemBackground
		{
			get { return _printItemBg.Checked; }
			set { _printItemBg.Checked = value; }
		}
		public bool PrintExtendedInfo
		{
			get { return _printExtendedInfo.Checked; }
			set { _printExtendedInfo.Checked = value; }
		}

		#endregion
		#region Contructor
		public FontCaseListBox()
		{
			this.SuspendLayout();
			
			DrawMode = DrawMode.OwnerDrawVariable;
			// As Windows does for variable heights; Mono would snap the height to whole rows.
			IntegralHeight = false;
			this.SetStyle(	ControlStyles.DoubleBuffer | 
							ControlStyles.AllPaintingInWmPaint | 
							ControlStyles.UserPaint, true);
			this.HorizontalScrollbar	= true;
			this.SelectionMode			= SelectionMode.MultiExtended;
			this.AllowDrop				= true;
			Size iconSize = SystemInformation.SmallIconSize;
			IconContextMenu popupMenu	= new IconContextMenu();
			popupMenu.IconImageList		= new ImageList();
			popupMenu.IconImageList.ColorDepth	= ColorDepth.Depth32Bit;
			popupMenu.IconImageList.ImageSize	= iconSize;
			// The order of these adds fixes the indices used below: 0 install, 1 uninstall, 2
			// print, 3 preview, 4 bigger, 5 smaller, 6 delete.
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.install.ico", iconSize.Width, iconSize.Height));
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.Uninstall.ico", iconSize.Width, iconSize.Height));
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.print.ico", iconSize.Width, iconSize.Height));
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.printpreview.ico", iconSize.Width, iconSize.Height));
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.bigger.ico", iconSize.Width, iconSize.Height));
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.smaller.ico", iconSize.Width, iconSize.Height));
			popupMenu.IconImageList.Images.Add(FCCommon.GetEmbeddedIcon("Images.delete.ico", iconSize.Width, iconSize.Height));
			

			mniInstall		= new IconMenuItem(popupMenu.IconImageList.Images[0], "Install", new EventHandler(ctx_Install), Shortcut.Ins);
			mniInstall.Enabled = false;
			mniUninstall	= new IconMenuItem(popupMenu.IconImageList.Images[1], "Uninstall", new EventHandler(ctx_Uninstall), Shortcut.Del);
			mniUninstall.Enabled = false;
			mniDelete		= new IconMenuItem(popupMenu.IconImageList.Images[6], "Delete", new EventHandler(ctx_Delete), Shortcut.ShiftDel);
			mniDelete.Enabled = false;
			mniBigger		= new IconMenuItem(popupMenu.IconImageList.Images[4], "Bigger Text", new EventHandler(ctx_Bigger));
			mniSmaller		= new IconMenuItem(popupMenu.IconImageList.Images[5], "Smaller Text", new EventHandler(ctx_Smaller));

			IconMenuItem mni;
			mni				= new IconMenuItem();
			mni.Text		= "Page Setup";
			mni.Click		+= new EventHandler(btnPageSetup_Click);
			// Printing items go into _printCtx, which PrintingContextMenu exposes; the Printing
			// submenu of the row menu gets merged copies of them further down.
			PrintingContextMenu.MenuItems.Add(mni);
			mni				= new IconMenuItem(popupMenu.IconImageList.Images[2], "Print", new EventHandler(btnPrint_Click), Shortcut.CtrlP);
			PrintingContextMenu.MenuItems.Add(mni);
			_printSelectedMei = new IconMenuItem();
			_printSelectedMei.Text = "Print Selected";
			_printSelectedMei.Click += new EventHandler(_printSelectedMei_Click);
			// Starts disabled; OnSelectedIndexChanged enables it while any row is selected.
			_printSelectedMei.Enabled = false;
			PrintingContextMenu.MenuItems.Add(_printSelectedMei);
			mni				= new IconMenuItem();
			mni.Text		= "Print Preview";
			mni.IconImage	= popupMenu.IconImageList.Images[3];
			mni.Click		+= new EventHandler(btnPrintPreview_Click);
			PrintingContextMenu.MenuItems.Add(mni);
			mni				= new IconMenuItem();
			mni.Text		= "Options";
			PrintingContextMenu.MenuItems.Add(mni);

			_printItemBg					= new IconMenuItem();
			_printItemBg.Text				= "Print item background";
			_printItemBg.Click				+= new EventHandler(_printItemBg_Click);

			_printExtendedInfo				= new IconMenuItem();
			_printExtendedInfo.Text			= "Print extended information";
			_printExtendedInfo.Click		+= new EventHandler(_printExtendedInfo_Click);

			// The Options entry is a submenu holding the two print toggles.
			mni.MenuItems.AddRange(new IconMenuItem[]{
				_printItemBg,
				_printExtendedInfo
			});

			miShowFontDetails				= new IconMenuItem("Show font details");
			miShowFontDetails.Click			+= new EventHandler(miShowFontDetails_Click);
			miShowFontDetails.Checked		= this.ShowFontDetails;

			mni								= new IconMenuItem();
			mni.Text						= "Printing";
			
			// MergeMenu returns a merged copy, so _printCtx keeps its own items while the context
			// menu shows copies of them.
			foreach (MenuItem m in PrintingContextMenu.MenuItems)
				mni.MenuItems.Add(m.MergeMenu());

			popupMenu.MenuItems.AddRange(new IconMenuItem[]{
				mniInstall, mniUninstall, mniDelete, mniBigger, mniSmaller, miShowFontDetails, new IconMenuItem("-")
			});
			popupMenu.MenuItems.Add(mni);
			// Each opening of the menu updates whether Bigger and Smaller are allowed.
			popupMenu.Popup += new EventHandler(ctx_Popup);
			printPreviewDialog.UseAntiAlias = true;
			// BeginPrint rewinds printListOffset and PrintPage lays out the rows, so print and
			// preview both restart from the first item.
			printDoc.BeginPrint		+= new PrintEventHandler(this.Document_BeginPrint);
			printDoc.PrintPage		+= new PrintPageEventHandler(this.Document_PrintPage);
			this.CategoriesUpdated	+= new EventHandler(FontCaseListBox_CategoriesUpdated);
			this.DragEnter			+= new DragEventHandler(FontCaseListBox_DragEnter);
			this.DragDrop			+= new DragEventHandler(FontCaseListBox_DragDrop);
			this.ContextMenu		= popupMenu;

			this.ResumeLayout();
		}
		#endregion

		#region Public methods (9) 
		/// <summary>
		/// Runs OnMeasureItem for every row with a screen Graphics and sends each new height with
		/// LB_SETITEMHEIGHT, so existing rows take the new template or details setting; updates are
		/// suspended until all heights are set.
		/// </summary>
		public void RemeasureAll()
		{
			this.BeginUpdate();
			Graphics g = Graphics.FromHwnd(Handle);
			for (int i = 0; i < this.Items.Count; i++)
			{
				MeasureItemEventArgs args = new MeasureItemEventArgs(g, i);
				OnMeasureItem(args);
				WindowsAPI.SendMessage(this.Handle, LB_SETITEMHEIGHT, i, args.ItemHeight);
			}
			this.EndUpdate();
			g.Dispose();
			Invalidate();
		}

		/// <summary>
		/// Rows are tested in order and only those meeting the clip rectangle are drawn at ratio 1;
		/// once a row has been drawn, the first row outside the clip ends the loop because later
		/// rows lie further down.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pea)
		{
			bool drawed = false;
			Rectangle rect = pea.ClipRectangle;
			for (int i = 0; i < Items.Count; i++)
			{
				FontCaseListBoxItem item = (FontCaseListBoxItem)Items[i];
				Rectangle itemRect = GetItemRectangle(i);
				if (rect.IntersectsWith(itemRect))
				{
					ReDrawItem(item, pea, itemRect, false, 1, 1);
					drawed = true;
				}
				else if (drawed)
				{
					break;
				}
			}

			// dragImage is drawn unscaled at (10, 10) whenever it is set.
			if (dragImage != null)
				pea.Graphics.DrawImageUnscaled(this.dragImage, new Point(10, 10));
		}
		/// <summary>
		/// Fills the template from the font: &lt;FontSize&gt; becomes PreviewSize in points, and
		/// &lt;FontName&gt;, &lt;FontStyle&gt; and &lt;FontFilePath&gt; become the font's
		/// FriendlyName, Style and FilePath.
		/// </summary>
		protected String ReplaceVars(FontCase fc, String text)
		{
			String new_text			= text.Replace("<FontName>", fc.FriendlyName);
			new_text				= new_text.Replace("<FontStyle>", fc.Style);
			new_text				= new_text.Replace("<FontSize>", this.PreviewSize.ToString());
			new_text				= new_text.Replace("<FontFilePath>", fc.FilePath);
			return new_text;
		}
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			// Placeholder height; both outcomes below set the final height.
			e.ItemHeight				= 8;

			FontCaseListBoxItem item	= (FontCaseListBoxItem)Items[e.Index];
			FontCase fc					= item.FontCase;
			// The cached Index and text are refreshed on each measure, so a template change
			// reaches a row's text only through a remeasure.
			item.Index					= e.Index;
			item.Text					= ReplaceVars(fc, _previewText);
			
			// -1 marks an item whose icon was not yet looked up; the icon is cached once per
			// distinct system index.
			if (item.ImageIndex == -1) {
				item.ImageIndex = sysImg.IconIndex(fc.FilePath);

				if (!ImageList.Contains(item.ImageIndex))
					ImageList.Add(item.ImageIndex, sysImg.Icon(item.ImageIndex));
			}

			POINT point;
			
			point.x						= 0;
			// Points to pixels: 24 points at 96 dpi gives 24 * (96 / 72) = 32.
			point.y						= (int)(PreviewSize * (fc.DpiY / 72));
			// DPI is re-read when unknown (0) or when the stored height no longer matches this
			// size, such as after PreviewSize changed; the device height is then converted to
			// logical units with DPtoLP.
			bool dpiYChanged			= fc.DpiY == 0 || fc.Height != point.y;
			bool dpiXChanged			= fc.DpiX == 0;
			IntPtr hdc;
			if (dpiYChanged || dpiXChanged) {
				hdc						= e.Graphics.GetHdc();

				if (dpiYChanged) {
					fc.DpiY				= WindowsAPI.GetDeviceCaps(hdc, WindowsAPI.LOGPIXELSY);
					point.y				= (int)(PreviewSize * (fc.DpiY / 72));
					WindowsAPI.DPtoLP(hdc, ref point, 1);
				}

				if (dpiXChanged) 
					fc.DpiX				= WindowsAPI.GetDeviceCaps(hdc, WindowsAPI.LOGPIXELSX);

				e.Graphics.ReleaseHdc(hdc);
			}

			// Set before the handle is recreated so the new handle carries these values and the
			// new height.
			fc.LogFont.lfClipPrecision	= 2;
			fc.Height					= point.y;
			fc.LogFont.lfQuality		= 2;
			fc.RecreateFontHandle();
			Rectangle bounds			= Rectangle.Empty;
		
			try {
				TextUtil.DrawTextFromHFont(e.Graphics, item.Text, fc.FontHandle, ref bounds, (int)(textFlags | DrawTextFormatFlags.DT_CALCRECT));
				fc.DestroyFontHandle();
			} catch (Exception ex) {
				PluginCommon.AddErrorEntry("Couldn't calculate the text height of " + fc + ": " + ex.Message, ErrorSeverity.Severe);
				Debug.WriteLine("Couldn't split text: " + ex.Message);
			}

			// Height over average character width: 40 characters measured at 400 by 32 give 32 /
			// 10 = 3.2; a ratio above 50 or an empty rectangle marks the font corrupt.
			float ratio					= 0;
			if (bounds.Width != 0 && bounds.Height != 0)
				ratio = bounds.Height / ((float)bounds.Width / item.Text.Length);	// normalize width since it can have multiple lines

			if ((bounds.Width == 0 || bounds.Height == 0  || Math.Abs(ratio) > 50))
			{
				// A corrupt row is only as tall as the details band and is later drawn without a
				// sample.
				e.ItemHeight			= Math.Max(smallFont.Height, sysImg.Size.Height);
				e.ItemWidth				= Math.Max(this.Width, bounds.Width);
				item.Height				= e.ItemHeight;
				item.Width				= e.ItemWidth;
				fc.IsCorrupt			= true;
				return;
			}

			fc.IsCorrupt				= false;

			// Normal row: text height plus the details band when shown plus 6, e.g. 37 + 16 + 6 =
			// 59; the result is then capped at 255, the largest height a list box row takes.
			item.Height					= bounds.Height + (ShowFontDetails ? Math.Max(smallFont.Height, sysImg.Size.Height) : 0) + 6;
			item.Width					= Math.Max(this.Width, bounds.Width);
			e.ItemHeight				= Math.Min(255, item.Height);
			item.Height					= e.ItemHeight;

			// HorizontalExtent only grows, so the scroll range fits the widest sample measured so
			// far.
			int hextent					= bounds.Width;
			if (hextent > this.HorizontalExtent)
			{
				this.HorizontalExtent	= hextent;
				e.ItemWidth				= item.Width;
			}
		}
		/// <summary>
		/// Paints one row for the screen or for a printed page; dpiRatioX and dpiRatioY scale
		/// screen-pixel sizes (border, icon, details band, insets) to the target. Colors go by
		/// precedence: selected blue, then corrupt red, then installed green, else yellow.
		/// </summary>
		public void ReDrawItem(FontCaseListBoxItem item, PaintEventArgs e, Rectangle bounds, bool isPrinting, float dpiRatioX, float dpiRatioY)
		{
			FontCase fc						= item.FontCase;
			Pen p							= null;
			// A printed page is not scrolled: only the screen takes the horizontal scroll position.
			int x_offset					= isPrinting ? 0 : this.x_offset;
			// A one-pixel screen border, rounded at the target's scale: at a ratio of 6.25 it is 6
			// pixels.
			int borderWidth					= (int)(1 * dpiRatioY + 0.5);
			Brush rectBrush					= null;
			
			if (item.Selected) {
				rectBrush					= new LinearGradientBrush(bounds,
				Color.White,
				Color.FromArgb(200, 230, 255),
					LinearGradientMode.Horizontal);
				p							= new Pen(Color.FromArgb(70, 70, 160), borderWidth);
			} else if (fc.IsCorrupt) {
				rectBrush					= new LinearGradientBrush(bounds,
				Color.White,
				Color.FromArgb(255, 50, 50),
					LinearGradientMode.Horizontal);
				p							= new Pen(Color.FromArgb(150, 0, 0), borderWidth);
			} else if (fc.IsInstalled) {
				rectBrush					= new LinearGradientBrush(bounds,
				Color.White,
				Color.FromArgb(210, 255, 210),
					LinearGradientMode.Horizontal);
				p							= new Pen(Color.FromArgb(70, 160, 70), borderWidth);
			} else {
				rectBrush					= new LinearGradientBrush(bounds,
				Color.White,
				Color.FromArgb(255, 255, 230),
					LinearGradientMode.Horizontal);
				p							= new Pen(Color.FromArgb(70, 70, 0), borderWidth);
			}

			// On a printer's page (not the preview's, whose ratio is 1) libgdiplus takes a brush's
			// coordinates in points (1/72 inch) rather than in the page's pixels, so the gradient is
			// scaled to span the row there too.
			if (isPrinting && dpiRatioY != 1)
				((LinearGradientBrush)rectBrush).ScaleTransform(72 / e.Graphics.DpiX, 72 / e.Graphics.DpiY, MatrixOrder.Append);
			// On paper the background and the bottom line appear only when PrintItemBackground is
			// on.
			if (!isPrinting || PrintItemBackground)
				e.Graphics.FillRectangle(rectBrush, bounds);
			rectBrush.Dispose();

			#region Draw font info
			int lastX						= 0;
			// The icon is drawn only while its width exceeds the scroll offset, i.e. part of it is
			// still in view; lastX then shifts the details text and the sample right by the icon's
			// width.
			if (item.ImageIndex >= 0) {
				Icon ico					= (Icon)ImageList[item.ImageIndex];
				if (ico != null) {
					Rectangle rect			= bounds;
					rect.Width				= (int)(ico.Width * dpiRatioX + 0.5);
					if (rect.Width >	x_offset) {
						rect.X				-= x_offset;
						rect.Height			= (int)(ico.Height * dpiRatioY + 0.5);
						// Without details the icon is centered vertically; with details it sits at
						// the top, in the band.
						if (!ShowFontDetails)
							rect.Y			+= (bounds.Height - rect.Height) / 2;
						
						lastX				= rect.Width;

						e.Graphics.DrawIcon(ico, rect);
					}
				}
			}
			#endregion
			#region Draw font file's name
			if (ShowFontDetails) {
				Graphics g					= e.Graphics;
				// Drawn through TextUtil, which places text on a printer's page as on the screen.
				int detailsBand				= Math.Max(smallFont.Height, sysImg.Size.Height);
				// Centers the small font in the band: a band of 16 and a font of 12 put the text 2
				// screen pixels down, scaled by dpiRatioY.
				int detailsTop				= bounds.Top + (int)((detailsBand - smallFont.Height) / 2 * dpiRatioY);
				TextUtil.DrawText(g, (!isPrinting || PrintExtendedInfo) 
					? fc.ToString() + ", " + fc.FilePath + ((fc.IsInstalled) ? (" from " + fc.Vendor) : ", " + fc.Copyright) 
					: fc.ToString(), 
					smallFont, 
					new Rectangle(bounds.Left + lastX, detailsTop, bounds.Width - lastX, (int)(detailsBand * dpiRatioY)),
					(int)DrawTextFormatFlags.DT_SINGLELINE);
				// With details shown the sample sits below the band, so it starts at the left edge
				// rather than beside the icon.
				lastX					= 0;
			}
			#endregion

			if (!fc.IsCorrupt) {

				Rectangle textBounds			= bounds;
			#region Draw the font example
				textBounds.X					-= x_offset;
				// Horizontal inset of 2 scaled pixels plus the icon width when the icon stands
				// beside the sample.
				int sides						= (int)(2 * dpiRatioX) + lastX;
				// The details band height scaled, plus 1.5 before truncation: a band of 16 at
				// ratio 1 gives 17.
				int top							= (ShowFontDetails ? (int)(Math.Max(smallFont.Height, sysImg.Size.Height) * dpiRatioY + 1.5) : 0);
				textBounds.Y					+= top;
				textBounds.Height				-= top;
				textBounds.Inflate(-sides, -(int)(2 * dpiRatioY));

				// On a printer the pixel height is rescaled: 32 at 96 dpi becomes 32 * 600 / 96 =
				// 200 at 600 dpi, and DpiY is updated so later draws compare against this target.
				if (fc.DpiY != e.Graphics.DpiY) {
					// recalculate the char height ...
					float ratio					= (float)e.Graphics.DpiY / fc.DpiY;
					fc.DpiY						= e.Graphics.DpiY;
					fc.Height					= (int)(fc.Height * ratio + 0.5);
				}
				fc.RecreateFontHandle();

				// When no font handle could be created the sample is skipped, leaving just the
				// background and details.
				if (fc.FontHandle != IntPtr.Zero) {
					try {
						TextUtil.DrawTextFromHFont(e.Graphics, item.Text, fc.FontHandle, ref textBounds, (int)(DrawTextFormatFlags.DT_VCENTER | textFlags));
					} catch (Exception ex) {
						PluginCommon.AddErrorEntry("Couldn't draw text, " + item.Text + ": " + ex.Message, ErrorSeverity.Severe);
						Debug.WriteLine("DrawString: " + ex.Message);
					}
				}
			#endregion
			}

			if (!isPrinting || PrintItemBackground)
				e.Graphics.DrawLine(p,
				bounds.Left, bounds.Bottom - borderWidth,
				bounds.Right, bounds.Bottom - borderWidth);

			p.Dispose();
			p								= null;
			// The handle is created for each draw and destroyed afterwards.
			fc.DestroyFontHandle();
		}
		/// <summary>
		/// After default processing, a horizontal scroll reads the new position into x_offset and
		/// repaints everything, because rows offset their content by hand.
		/// </summary>
		protected override void WndProc(ref Message m) {

			base.WndProc (ref m);
			
			// Invalidate the whole control if we are scrolling.
			if (m.Msg == WindowsAPI.WM_HSCROLL) 
			{
				x_offset					= WindowsAPI.GetScrollPos(this.Handle, WindowsAPI.SB_HORZ);
				Invalidate();
			}
			else if (m.Msg == WM_NCPAINT) 
				Invalidate();

		}
		/// <summary>
		/// One line per wheel event whatever the delta's size; the base handler is not called, so
		/// no default wheel scrolling adds to it.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (e.Delta > 0)
			{
				WindowsAPI.SendMessage(this.Handle, WindowsAPI.WM_VSCROLL, WindowsAPI.SB_LINEUP, 0);
			} 
			else 
			{
				WindowsAPI.SendMessage(this.Handle, WindowsAPI.WM_VSCROLL, WindowsAPI.SB_LINEDOWN, 0);
			}
		}
		/// <summary>
		/// Mirrors the list box's selection into each item's Selected flag, which ReDrawItem uses
		/// for color and OnMouseMove uses to build the drag.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged (e);
			this.BeginUpdate();
			foreach (FontCaseListBoxItem fcbi in Items)
				fcbi.Selected = false;
			foreach (FontCaseListBoxItem fcbi in SelectedItems)
				fcbi.Selected = true;
			this.EndUpdate();
			_printSelectedMei.Enabled = SelectedIndices.Count > 0;

			Invalidate();
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			// Plus and minus, on the keypad or the main keyboard, resize through the same handlers
			// as the menu.
			if (e.KeyCode == Keys.Add || e.KeyValue == (int)Keys.Oemplus) {
				ctx_Bigger(mniBigger, null);
			} else if (e.KeyCode == Keys.Subtract || e.KeyValue == (int)Keys.OemMinus) {
				ctx_Smaller(mniSmaller, null);
			}
		}
		public void PrintPreview()
		{
			// Mono's preview sends the pages to the document's controller when that one already shows
			// a status dialog, as after Print, and else puts its own there and leaves it, which would
			// take every later Print; so it starts from a plain one, and the document gets its own back.
			PrintController printController				= printDoc.PrintController;
			printDoc.PrintController					= new StandardPrintController();
			printPreviewDialog.Document					= printDoc;
			// The preview uses the shared printer settings, so a page setup applies to it.
			printPreviewDialog.Document.PrinterSettings	= printerSett;
			printPreviewDialog.ShowDialog(this.FindForm());
			printDoc.PrintController					= printController;
			Invalidate();
		}
		/// <summary>
		/// Print runs the document synchronously through BeginPrint and PrintPage once the dialog
		/// is confirmed.
		/// </summary>
		public void Print()
		{
			PrintDialog dlg								= new PrintDialog();
			dlg.ShowNetwork								= true;
			printDoc.PrinterSettings					= printerSett;
			dlg.Document								= printDoc;
			if (dlg.ShowDialog(this.FindForm()) == DialogResult.OK)
			{
				dlg.Document.Print();
			}
			Invalidate();
		}
		public void PageSetup()
		{
			// The dialog edits a clone, so Cancel leaves the shared settings untouched; OK
			// replaces them for every instance.
			PrinterSettings ps				= printerSett.Clone() as PrinterSettings;
			PageSetupDialog dlg				= new PageSetupDialog();
			dlg.Document					= printDoc;
			dlg.PrinterSettings				= ps;
			if (dlg.ShowDialog(this.FindForm()) == DialogResult.OK) 
			{
				printerSett					= dlg.PrinterSettings;
			}
		}
		public void PrintSelected()
		{
			// The flag only holds during Print, which returns after all pages have run, so later
			// prints use all items again.
			_printSelected						= true;
			Print();
			_printSelected						= false;
		}
		/// <summary>
		/// Installs each selected font not yet installed, collecting the indices of successes and
		/// the messages of failures; the change notification is sent once if anything was
		/// installed, errors are shown in one box, and CategoriesUpdated repaints the rows.
		/// </summary>
		public void InstallSelected()
		{
			if (SelectedItems.Count == 0)
				return;
			
			bool anyInstalled					= false;
			String errors						= "";
			ArrayList selected					= new ArrayList(SelectedItems.Count);
			foreach (FontCaseListBoxItem fci in SelectedItems)
			{
				if (!fci.FontCase.IsInstalled)
				{
					try
					{
						fci.FontCase.Install(false);
						anyInstalled			= true;
						fci.Selected			= false;
						selected.Add(fci.Index);
					} 
					catch (Exception ex)
					{
						errors					+= "Error: " + ex.Message + "\r\n";
					} 
				}
			}

			if (anyInstalled)
				FontCaseFunctions.SendFontsChangedNotification();

			this.BeginUpdate();
			foreach (int idx in selected) 
			{
				// Guards against an index past the current item count.
				if (Items.Count > idx)
					this.SetSelected(idx, false);
			}
			this.EndUpdate();
			
			if (errors.Length > 0)
				MessageBox.Show(errors, "Errors occured", MessageBoxButtons.OK, MessageBoxIcon.Error);

			CategoriesUpdated(this, new EventArgs());
		}
		/// <summary>
		/// Mirror of InstallSelected for installed fonts, with the same error collection,
		/// deselection and single notification.
		/// </summary>
		public void UninstallSelected()
		{
			if (SelectedItems.Count == 0)
				return;
			
			String errors						= "";
			bool anyUninstalled					= false;
			ArrayList selected					= new ArrayList(SelectedItems.Count);
			foreach (FontCaseListBoxItem fci in SelectedItems)
			{
				if (fci.FontCase.IsInstalled)
				{
					try
					{
						fci.FontCase.Uninstall(false);
						anyUninstalled			= true;
						fci.Selected			= false;
						selected.Add(fci.Index);
					} 
					catch (Exception ex)
					{
						errors					= errors + "Error: " + ex.Message + "\r\n";
					} 
				}
			}
			this.BeginUpdate();
			foreach (int idx in selected) 
			{
				if (Items.Count > idx)
					this.SetSelected(idx, false);
			}
			this.EndUpdate();
			
			if (anyUninstalled)
				FontCaseFunctions.SendFontsChangedNotification();
			
			if (errors.Length > 0)
				MessageBox.Show(errors, "Errors occured", MessageBoxButtons.OK, MessageBoxIcon.Error);

			CategoriesUpdated(this, new EventArgs());
		}
		public void DeleteSelected()
		{
			if (SelectedItems.Count == 0)
				return;
			
			// The confirmation defaults to No; only files whose Delete returned true have their
			// rows removed.
			if (MessageBox.Show("Are you sure you want to delete the selected files?", "Warning", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
			{
				ArrayList deleted				= new ArrayList(SelectedItems.Count);
				FontCase fc;
				foreach (FontCaseListBoxItem fcbi in SelectedItems)
				{
					fc							= fcbi.FontCase;
					if (fc.Delete(false))
						deleted.Add(fcbi);
				}

				if (deleted.Count > 0) {
					this.BeginUpdate();
					foreach (FontCaseListBoxItem fcbi in deleted)
						Items.Remove(fcbi);
					this.EndUpdate();
					// Renumbers the cached indices, which printing and EnsureVisible read, after
					// rows were removed.
					UpdateIndeces();
				}
			}
		}
		#endregion
		#region Contructor

		
		/// <summary>
		/// Besides the base disposal, releases the system image list and every cached icon, then
		/// empties the cache.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			sysImg.Dispose(disposing);
			
			IDictionaryEnumerator iter		= ImageList.GetEnumerator();
			while (iter.MoveNext()) {
				Icon ico						= (Icon)iter.Value;
				ico.Dispose();
			}
			ImageList.Clear();
		}
		#endregion
		#region Private methods (21) 
		private	void btnPageSetup_Click(object sender, System.EventArgs e)
		{
			PageSetup();
		}
		private void btnPrint_Click(object sender, System.EventArgs e)
		{
			Print();
		}
		private void btnPrintPreview_Click(object sender, System.EventArgs e)
		{
			PrintPreview();
		}
		private void Document_PrintPage(object sender, PrintPageEventArgs e)
		{
			float y							= 0;
			float dpiXRatio					= 1;
			float dpiYRatio					= 1;

			IntPtr hdc						= WindowsAPI.GetDC(IntPtr.Zero);
			// Printer pixels per screen pixel: a 600 dpi page over a 96 dpi screen gives 6.25.
			dpiXRatio						= e.Graphics.DpiX / WindowsAPI.GetDeviceCaps(hdc, WindowsAPI.LOGPIXELSX);
			dpiYRatio						= e.Graphics.DpiY / WindowsAPI.GetDeviceCaps(hdc, WindowsAPI.LOGPIXELSY);
			WindowsAPI.ReleaseDC(IntPtr.Zero, hdc);

			int x_start						= (int)((e.MarginBounds.Left + 1) * dpiXRatio);
			int y_start						= (int)((e.MarginBounds.Top + 1) * dpiYRatio);
			
			e.Graphics.SetClip(e.MarginBounds);

			e.Graphics.PageUnit				= GraphicsUnit.Pixel;

			// The margin width in pixels: Mono's printer page reports its clip bounds unconverted.
			int clipWidth					= (int)(e.MarginBounds.Width * e.Graphics.DpiX / 100);

			IList tmpItems;
			if (!_printSelected)
				tmpItems					= Items;
			else
				tmpItems					= SelectedItems;

			IList allItems					= tmpItems;

			// y adds screen row heights, and a row that would reach the margin height minus its
			// own height is left for the next page: with a height of 900 and rows of 60, the check
			// stops at the 14th row, so 13 are printed.
			while (printListOffset < allItems.Count) {
				FontCaseListBoxItem li		= (FontCaseListBoxItem)allItems[printListOffset];

				// Only the X of the on-screen rectangle is kept; it relies on the item's cached
				// Index being current.
				Rectangle iRect				= GetItemRectangle(li.Index);
				iRect.Y						= (int)(y * dpiYRatio);
				iRect.X						= (int)(iRect.X * dpiXRatio);
				iRect.Width					= clipWidth;
				iRect.Height				= (int)(li.Height * dpiYRatio);
				iRect.Offset(x_start, y_start);
				
				y							+= li.Height;
				if (y >= e.MarginBounds.Height - li.Height) {
					break;
				}

				ReDrawItem(li, new PaintEventArgs(e.Graphics, iRect), iRect, true, dpiXRatio, dpiYRatio);
				
				printListOffset++;
			}

			// Another page is requested while items remain; the next call resumes from
			// printListOffset.
			e.HasMorePages					= printListOffset < allItems.Count;

		}
		/// <summary>
		/// Rewinds so each print or preview starts at the first item.
		/// </summary>
		private void Document_BeginPrint(object sender, PrintEventArgs e)
		{
			printListOffset					= 0;
		}
		private void _printItemBg_Click(object sender, EventArgs e)
		{
			PrintItemBackground				= !PrintItemBackground;
		}
		private void _printExtendedInfo_Click(object sender, EventArgs e)
		{
			PrintExtendedInfo				= !PrintExtendedInfo;
		}
		private void _printSelectedMei_Click(object sender, EventArgs e)
		{
			PrintSelected();
		}
		/// <summary>
		/// Grows by 15%, at least 1: 24 becomes 27 and 6 becomes 7; the setter caps the result at
		/// 150.
		/// </summary>
		protected void ctx_Bigger(object sender, EventArgs e)
		{
			PreviewSize						+= (uint)Math.Max(1, (int)(PreviewSize * 0.15));
		}
		protected void ctx_Smaller(object sender, EventArgs e)
		{
			// Shrinks by 15%, at least 1: 24 becomes 21, and at 6 the result 5 is raised back to 6
			// by the setter.
			PreviewSize						-= (uint)Math.Max(1, (int)(PreviewSize * 0.15));
		}
		protected void ctx_Install(object sender, EventArgs e)
		{
			InstallSelected();
		}
		protected void ctx_Uninstall(object sender, EventArgs e)
		{
			UninstallSelected();
		}
		protected void ctx_Delete(object sender, EventArgs e)
		{
			DeleteSelected();
		}
		/// <summary>
		/// Repaints so installation changes show in the rows' colors.
		/// </summary>
		private void FontCaseListBox_CategoriesUpdated(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Any file drop is accepted as a copy here; the files are sorted out on drop.
		/// </summary>
		private void FontCaseListBox_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("FileDrop"))
				e.Effect					= DragDropEffects.Copy;
			else
				e.Effect					= DragDropEffects.None;
		}
		/// <summary>
		/// Loadable fonts and folders are collected directly; a zip is scanned once to count
		/// entries, then its loadable fonts are extracted into the user's temporary fonts folder.
		/// The collected paths go to FontListChanged, which leaves loading to its listener.
		/// </summary>
		private void FontCaseListBox_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("FileDrop") && e.Effect == DragDropEffects.Copy) {
				Regex regex					= new Regex(@"\.zip$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				string[] data				= e.Data.GetData("FileDrop") as string[];
				ObbeTec.Controls.ProgressInfo	progress	= new ObbeTec.Controls.ProgressInfo(0, data.Length, 0, false);
				ArrayList fileList			= new ArrayList(data.Length);

				foreach (string file in data)
				{
					// Anything that can be loaded as a font, and a folder, goes in directly. Otherwise
					// the file is handled as a zip archive only when its name matches.
					if (FontCaseFunctions.IsFileLoadableFont(file) || Directory.Exists(file))	// check regardless of filesystem
					{
						fileList.Add(file);
					} else if (regex.IsMatch(file)) {
						ZipFileClass z					= new ZipFileClass();
						try {
							z.Open(file, false);
							IRecordsEnumerator re		= z.Enumerate();

							int count					= 0;
							while (re.Next()) {
								count++;
							}
							re.Reset();

							ObbeTec.Controls.ProgressInfo	pi	= new ObbeTec.Controls.ProgressInfo(0, count, 0, false);
							// Progress is raised every count / 10 entries, capped at 50: 200
							// entries report every 20, and under 10 entries give 0, which reports
							// every entry.
							int pct							= Math.Min(count/10, 50);
							int showProg					= 0;
							while (re.Next()) {
								string f					= re.value as string;
								if (f != null) {
									try {

										if (FontCaseFunctions.IsFileLoadableFont(f)) {
											FileInfo sf			= new FileInfo(f);
											// The destination uses only the entry's file name, and
											// an existing file there is reused without extracting
											// again.
											string destFile		= PluginCommon.UserFontsTempFolder + @"\" + sf.Name;
											if (!File.Exists(destFile))
												z.Extract(f, destFile);

											if (File.Exists(destFile))
												fileList.Add(destFile);
										}
									} catch (Exception ex) {
										PluginCommon.AddErrorEntry("Failed to unzip " + f + ": " + ex.Message, ErrorSeverity.Severe);

									}
								}

								showProg++;
								pi.IncrementValue();
								if (showProg >= pct) {
									showProg					= 0;
									PluginCommon.RaiseUpdateProgress(pi);
									System.Threading.Thread.SpinWait(500);
								}
							}
							pi.Val						= pi.Max;	// done unzipping
							PluginCommon.RaiseUpdateProgress(pi);

						} catch (Exception ex) {
							PluginCommon.AddErrorEntry("Failed to read the zip file: " + ex.Message, ErrorSeverity.Severe);
						} finally {
							z.Close();
						}
					}

					progress.IncrementValue();
					PluginCommon.RaiseUpdateProgress(progress);
				}

				if (fileList.Count > 0 && FontListChanged != null)
					FontListChanged(fileList.ToArray(typeof(string)), null);
			}
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			
			// A drag starts only while the left button is held after a press and the pointer has
			// left the press's drag rectangle.
			if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left
				&& _dragrect != Rectangle.Empty 
				&& !_dragrect.Contains(new Point(e.X, e.Y)))
			{
				ArrayList selected			= new ArrayList(SelectedItems.Count);
				ArrayList fcl				= new ArrayList(selected.Count);
				
				foreach (FontCaseListBoxItem item in Items) {
					if (item.Selected) {
						selected.Add(item);
						fcl.Add(item.FontCase);
					}
				}

				// The drag carries the FontCase objects of the rows flagged selected and offers
				// only a copy.
				DragDropEffects dde = base.DoDragDrop(fcl.ToArray(typeof(FontCase)), DragDropEffects.Copy);
				if (dde == DragDropEffects.Move) {
					foreach (FontCaseListBoxItem item in selected)
						Items.Remove(item);
					UpdateIndeces();
				}
			}
		}
		/// <summary>
		/// Gives each item its position in the list, kept in its Index field.
		/// </summary>
		public void UpdateIndeces()
		{
			int i						= 0;
			foreach (FontCaseListBoxItem o in Items) {
				o.Index					= i++;
			}
		}
		/// <summary>
		/// Scrolls the item to the top only when its rectangle is not fully inside the client area;
		/// it reads the item's cached Index, so that must be current.
		/// </summary>
		public void EnsureVisible(FontCaseListBoxItem item)
		{
			Rectangle rect				= GetItemRectangle(Items.IndexOf(item));
			if (!ClientRectangle.Contains(rect))
				TopIndex				= item.Index;
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// A drag starts once the pointer leaves the system's drag rectangle around the press.
			if (e.Button == MouseButtons.Left)
			{
				_dragrect = new Rectangle(new Point(e.X - SystemInformation.DragSize.Width / 2, e.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);
				// Windows reports the press's selection at once, Mono only at the button's release,
				// which a drag never gets, so the drag would carry the rows selected before the press.
				OnSelectedIndexChanged(EventArgs.Empty);
			}
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			// Clearing the rectangle ends the pending press, so later moves start no drag.
			_dragrect					= Rectangle.Empty;
		}
		#endregion

		/// <summary>
		/// Drawn by OnPaint when not null.
		/// </summary>
		Image dragImage									= null;

		/// <summary>
		/// Printing items shown through PrintingContextMenu; the row menu holds merged copies of
		/// them.
		/// </summary>
		protected IconContextMenu	_printCtx			= new IconContextMenu();
		protected IconMenuItem _printItemBg				= null;
		protected IconMenuItem _printExtendedInfo		= null;
		protected IconMenuItem _printSelectedMei		= null;
		public IconMenuItem mniInstall					= null;
		public IconMenuItem mniUninstall				= null;
		public IconMenuItem mniDelete					= null;
		protected IconMenuItem mniBigger				= null;
		protected IconMenuItem mniSmaller				= null;
		protected IconMenuItem miShowFontDetails		= null;

		#region ContextMenu

		/// <summary>
		/// Bigger is disabled at 150 and Smaller at 6, matching the setter's clamp.
		/// </summary>
		private void ctx_Popup(object sender, EventArgs e)
		{
			if (mniBigger != null)
				mniBigger.Enabled						= PreviewSize < MaxPreviewSize;
			if (mniSmaller != null)
				mniSmaller.Enabled						= PreviewSize > MinPreviewSize;
		}

		/// <summary>
		/// Row heights include the details band, so toggling it requires remeasuring every row.
		/// </summary>
		void miShowFontDetails_Click(object sender, EventArgs e)
		{
			ShowFontDetails = !ShowFontDetails;
			RemeasureAll();
		}
		#endregion
	}

}
