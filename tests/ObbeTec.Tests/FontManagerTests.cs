/*
 * Drives the Font Manager tab of the shared main window and checks the rows its list shows. The
 * test reaches the tab's controls by reflection on their private fields. Show moves the history
 * box to an entry, and Pump lets the posted loading run before Rows reads the FontCase of each
 * list item. The installed list holds the four DejaVu files that TestHome copies into the fonts
 * folder, so several checks expect four rows. The tab keeps its state between tests, so the tests
 * set back the filters, sizes and panels they change.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObbeTec.Controls;
using ObbeTec.Plugins;
using ObbeTec.Plugins.FontCases;
using Xunit;
using FontFamily = ObbeTec.Plugins.FontCases.FontFamily;

namespace ObbeTec.Tests
{
	/// <summary>The Font Manager tab of the main window, as a user drives it.</summary>
	public class FontManagerTests
	{
		/// <summary>
		/// The list, history box and options bar are read afresh on each use, through TestHome's
		/// reflection on the tab's private fields.
		/// </summary>
		static FontCaseListBox List { get { return TestHome.List; } }
		static ComboBox History { get { return TestHome.Field<ComboBox>(TestHome.FontManager, "cmbHistory"); } }
		static FontCaseOptionsBar Options { get { return TestHome.Field<FontCaseOptionsBar>(TestHome.FontManager, "options"); } }

		/// <summary>
		/// The FontCase of each row, in the list's current order; the checks below sort these
		/// before comparing, so row order does not matter.
		/// </summary>
		static FontCase[] Rows
		{
			get { return List.Items.Cast<FontCaseListBoxItem>().Select(i => i.FontCase).ToArray(); }
		}

		/// <summary>Picks a history entry as the user does: another one first, since the text must change.</summary>
		internal static void Show(string entry)
		{
			ComboBox history = History;
			// An entry not yet among the items is typed into the box first; the selection below
			// looks it up by its index among the items.
			if (!history.Items.Contains(entry))
				history.Text = entry;
			// Moves to "Installed", or to the first item when "Installed" is already selected, so
			// the second selection is a real change. For example, with "Installed" at index 2 and
			// selected, the box goes to index 0 and then to the entry.
			history.SelectedIndex = history.Items.IndexOf("Installed") == history.SelectedIndex ? 0 : history.Items.IndexOf("Installed");
			TestHome.Pump();
			history.SelectedIndex = history.Items.IndexOf(entry);
			TestHome.Pump();
		}

		/// <summary>
		/// Reads the text of one panel of the window's single ProgressStatusBar; Single throws if
		/// there is none or more than one.
		/// </summary>
		static string StatusText(int panel)
		{
			return TestHome.MainWindow.Controls.OfType<ProgressStatusBar>().Single().Panels[panel].Text;
		}

		[Fact]
		public void J2_InstalledListShowsTheFontsOfTheFontsKeyDrawnInTheirFaces()
		{
			Show("Installed");
			Assert.Equal(new[] { "DejaVu Sans, Bold", "DejaVu Sans, Book", "DejaVu Sans Mono, Book", "DejaVu Serif, Book" }.OrderBy(s => s), Rows.Select(f => f.ToString()).OrderBy(s => s));
			Assert.All(Rows, f => Assert.True(f.IsInstalled && !f.IsCorrupt));
			Assert.Equal(FontWeight.FW_BOLD, Rows.Single(f => f.Style == "Bold").Weight);

			// The count is reset to 0 before the notification, so a 4 in status panel 1 can only
			// come from the recount the notification triggers.
			ObbeTec.Plugins.ToolForm.GUI.Plugin.NumInstalled = 0;
			FontCaseFunctions.SendFontsChangedNotification();
			Assert.Equal("4", StatusText(1));
		}

		[Fact]
		public void J3_FolderFontsLoadPrivatelyAndANonFontIsLeftOutAndLogged()
		{
			string folder = TestHome.Folder("j3 fonts");
			TestHome.CopyFont("DejaVuSerif-Bold.ttf", folder, "serif-bold.ttf");
			TestHome.CopyFont("DejaVuSansMono-Bold.ttf", folder, "mono-bold.otf");
			File.WriteAllText(Path.Combine(folder, "notes.ttf"), "not a font");
			// A file whose tables read, but that does not load (it has no head table), is left out each time.
			byte[] noHead = File.ReadAllBytes(TestHome.MakeFont("DejaVuSans.ttf", folder, "nohead.ttf", "Nohead"));
			// Changes the table tag "head" to "hfad". The table directory still reads, but it no
			// longer lists a head table.
			noHead[TestHome.TableEntry(noHead, "head") + 1] = (byte)'f';
			File.WriteAllBytes(Path.Combine(folder, "nohead.ttf"), noHead);

			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			TestHome.CopyFont("DejaVuSans-Bold.ttf", Path.Combine(folder, "sub"), "sub-bold.ttf");

			// Neither the non-font file nor the file without a head table is listed, and the font
			// in "sub" is not either until subfolders are included.
			Show(folder);
			Assert.Equal(new[] { "DejaVu Sans Mono, Bold", "DejaVu Serif, Bold" }.OrderBy(s => s), Rows.Select(f => f.ToString()).OrderBy(s => s));
			Assert.All(Rows, f => Assert.False(f.IsInstalled));
			Assert.Contains("notes.ttf", PluginCommon.ErrorLogContents);

			TestHome.Field<CheckBox>(TestHome.FontManager, "chkSubfold").Checked = true;
			Show(folder);
			Assert.Equal(3, List.Items.Count);
			TestHome.Field<CheckBox>(TestHome.FontManager, "chkSubfold").Checked = false;

			// The first item of the history box's context menu copies the shown entry to the
			// clipboard.
			History.ContextMenu.MenuItems[0].PerformClick();
			Assert.Equal(folder, Clipboard.GetDataObject().GetData(typeof(string)));

			// A folder typed while fonts load is loaded instead; a load that does not end in 30 s ends the run.
			string typed = TestHome.Folder("j3 typed");
			TestHome.CopyFont("DejaVuSans.ttf", typed, "typed.ttf");
			// On each progress report while "Installed" loads, the other folder is typed in. The
			// comparison keeps the handler from setting the same text again on later reports.
			EventHandler type = delegate { if (History.Text != typed) History.Text = typed; };
			PluginCommon.UpdateProgress += type;
			// A one-shot timer ends the process after 30000 ms; disposing it at the end of the
			// using block cancels it once loading returns.
			using (new System.Threading.Timer(delegate { Console.Error.WriteLine("Loading has not returned: the run ends."); Environment.Exit(1); }, null, 30000, System.Threading.Timeout.Infinite))
				try { History.Text = "Installed"; TestHome.Pump(); }
				finally { PluginCommon.UpdateProgress -= type; }
			TestHome.Pump();
			Assert.Equal(new[] { "typed.ttf" }, Rows.Select(f => Path.GetFileName(f.FilePath)));

			// A face loaded after text was drawn is drawn in its own glyphs: a renamed copy as its original.
			string drawn = TestHome.Folder("j3 drawn");
			TestHome.CopyFont("DejaVuSerif-Bold.ttf", drawn, "serif-bold.ttf");
			TestHome.MakeFont("DejaVuSerif-Bold.ttf", drawn, "drawn.ttf", "Drawnj");
			Show(drawn);
			// In name order, the first image is "DejaVu Serif, Bold" and the second is "Drawnj
			// Serif, Bold", the copy whose names MakeFont rewrote.
			string[] pixels = Rows.OrderBy(f => f.ToString()).Select(TestHome.Drawn).ToArray();
			Assert.Equal(new[] { "DejaVu Serif, Bold", "Drawnj Serif, Bold" }, Rows.Select(f => f.ToString()).OrderBy(s => s));
			Assert.Contains('1', pixels[0]);
			Assert.Equal(pixels[0], pixels[1]);
		}

		[Fact]
		public void J4_CategoryCountsMatchTheListAndACategoryShowsItsFonts()
		{
			Show("Installed");
			TreeView categories = TestHome.Field<TreeView>(TestHome.FontManager, "treeView1");
			TreeNode general = categories.Nodes.Cast<TreeNode>().Single(n => n.Text == "> General");
			// The "All" node's label carries the count, e.g. "All, 4" for the four installed rows.
			Assert.Contains(general.Nodes.Cast<TreeNode>(), n => n.Text == "All, " + List.Items.Count);

			TreeNode bold = categories.Nodes.Cast<TreeNode>().Single(n => n.Text == "Styles").Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("Bold"));
			categories.SelectedNode = bold;
			TestHome.Pump();
			Assert.Equal(new[] { "DejaVu Sans, Bold" }, Rows.Select(f => f.ToString()));
			// Selecting "All" again clears the style filter, so the later tests start from the
			// full list.
			categories.SelectedNode = general.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("All"));
			TestHome.Pump();
			Assert.Equal(4, List.Items.Count);

			// The family and pitch groupings work the same way for a caller, on GDI's enumeration,
			// which gives each face its own family.
			FamilyCategorizer families = new FamilyCategorizer();
			PitchCategorizer pitches = new PitchCategorizer();
			foreach (string face in new[] { "DejaVu Sans", "DejaVu Serif", "DejaVu Sans Mono" })
				foreach (FontCase f in FontCaseFunctions.EnumerateFonts(new UtilityLibrary.Win32.LOGFONT { lfFaceName = face }))
				{
					families.AddMember(f);
					pitches.AddMember(f);
				}
			// Lists the distinct face names filed under one family, read from the categoriser's
			// table of family to ArrayList of members.
			Func<FontFamily, string[]> faces = family => ((ArrayList)families.Category2MemberList[family]).Cast<FontCase>().Select(f => f.Name).Distinct().OrderBy(n => n).ToArray();
			Assert.Contains("DejaVu Sans", faces(FontFamily.Swiss));
			Assert.DoesNotContain("DejaVu Serif", faces(FontFamily.Swiss));
			Assert.Contains("DejaVu Serif", faces(FontFamily.Roman));
			Assert.DoesNotContain("DejaVu Sans", faces(FontFamily.Roman));
			Assert.Contains("DejaVu Sans Mono", faces(FontFamily.Modern));
			Assert.DoesNotContain("DejaVu Sans Mono", faces(FontFamily.Swiss));
			Assert.NotEmpty(pitches.Category2MemberList);
		}

		[Fact]
		public void J4_CharacterSetsAndLicenceAreReadFromTheOS2TableOfAnyVersion()
		{
			// DejaVu Sans covers code page 1258 (bit 8 of the range).
			Show("Installed");
			CharsetCategorizer sets = new CharsetCategorizer();
			Assert.Contains("Vietnamese", sets.GetCategories(Rows.Single(f => f.ToString() == "DejaVu Sans, Book")).Cast<string>());

			// Version 4 of the table is read as version 1; fsType 2 is a restricted licence; bit 16 is code page 874.
			string path = TestHome.MakeFont("DejaVuSerif.ttf", TestHome.Folder("j4 os2"), "os2.ttf", "Osfour");
			byte[] font = File.ReadAllBytes(path);
			int entry = TestHome.TableEntry(font, "OS/2");
			// Bytes 8 to 11 of the directory entry are the big-endian offset of the OS/2 table in
			// the file.
			int os2 = font[entry + 8] << 24 | font[entry + 9] << 16 | font[entry + 10] << 8 | font[entry + 11];
			font[os2 + 1] = 4;
			font[os2 + 9] = 2;
			font[os2 + 79] |= 1;
			File.WriteAllBytes(path, font);
			FontCase read = FontCase.FromFile(path, FontCase.InstanceType.Private);
			Assert.Equal("PfEd", read.Vendor);
			Assert.Equal(FontWeight.FW_NORMAL, read.Weight);
			Assert.Equal(FontEmbeddingLicense.Restricted, read.EmbeddingLicense);
			Assert.Contains("Thai", sets.GetCategories(read).Cast<string>());
			Assert.DoesNotContain("Vietnamese", sets.GetCategories(read).Cast<string>());
		}

		[Fact]
		public void J5_FindFiltersTheListByRegularExpressionInAnyCase()
		{
			Show("Installed");
			TextBox find = Options.Controls.OfType<TextBox>().Single();
			find.Text = "MONO|bold";
			// The find box is a protected OnKeyDown call away from filtering, with Enter applying
			// the text as a pattern.
			TestHome.Call(find, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			TestHome.Pump();
			Assert.Equal(new[] { "DejaVu Sans Mono, Book", "DejaVu Sans, Bold" }.OrderBy(s => s), Rows.Select(f => f.ToString()).OrderBy(s => s));

			// An empty pattern brings back all four rows.
			find.Text = "";
			TestHome.Call(find, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			TestHome.Pump();
			Assert.Equal(4, List.Items.Count);

			// A filter paused while it reports its progress waits until it is resumed, then finishes.
			FontCaseListBox filtered = new FontCaseListBox();
			// Stays -1 unless the finish callback runs, when it records the populated list's row
			// count.
			int finishedRows = -1;
			FontCaseListPopulator populator = new FontCaseListPopulator(filtered, "", null, new ArrayList(Rows), false, (fonts, reload) => finishedRows = filtered.Items.Count);
			System.Threading.Timer resume = null;
			EventHandler pause = delegate
			{
				// Only the first progress report pauses the populator. A timer thread resumes it
				// after 300 ms, while Start is still running on this thread.
				if (resume == null)
				{
					populator.Pause();
					resume = new System.Threading.Timer(state => populator.Resume(), null, 300, System.Threading.Timeout.Infinite);
				}
			};
			PluginCommon.UpdateProgress += pause;
			try { populator.Start(); }
			finally { PluginCommon.UpdateProgress -= pause; }
			// The check expects Start to return only after the paused filter has resumed and its
			// finish callback has run.
			Assert.Equal(4, finishedRows);
		}

		[Fact]
		public void J6_PreviewSizeTextAndDetailsChangeTheRows()
		{
			Show("Installed");
			FontCaseListBox list = List;
			// A larger font size gives taller rows, measured on the first row.
			Options.FontSize = 12;
			int small = list.GetItemHeight(0);
			Options.FontSize = 48;
			Assert.True(list.GetItemHeight(0) > small);

			// From 48, Add is expected to give 55 and Subtract then 47. At 150, Add is expected to
			// leave 150, and at 6, Subtract is expected to leave 6.
			TestHome.Call(list, "OnKeyDown", new KeyEventArgs(Keys.Add));
			Assert.Equal(55u, list.PreviewSize);
			TestHome.Call(list, "OnKeyDown", new KeyEventArgs(Keys.Subtract));
			Assert.Equal(47u, list.PreviewSize);
			Options.FontSize = 150;
			TestHome.Call(list, "OnKeyDown", new KeyEventArgs(Keys.Add));
			Assert.Equal(150u, list.PreviewSize);
			list.TopIndex = 0;
			// A wheel delta of -120, one notch down, is expected to scroll one row; +120 scrolls
			// back.
			TestHome.Call(list, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
			Assert.Equal(1, list.TopIndex);
			TestHome.Call(list, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
			Assert.Equal(0, list.TopIndex);
			Options.FontSize = 6;
			TestHome.Call(list, "OnKeyDown", new KeyEventArgs(Keys.Subtract));
			Assert.Equal(6u, list.PreviewSize);
			Options.FontSize = 24;

			// The placeholders are filled in for each row, e.g. "DejaVu Sans 24" at size 24.
			list.PreviewText = "<FontName> <FontSize>";
			Assert.All(list.Items.Cast<FontCaseListBoxItem>(), i => Assert.Equal(i.FontCase.FriendlyName + " 24", i.Text));
			int plain = list.GetItemHeight(0);
			list.ShowFontDetails = true;
			list.RemeasureAll();
			Assert.True(list.GetItemHeight(0) > plain);
			list.ShowFontDetails = false;
			list.PreviewText = Options.PreviewText;
			// The preview-text box ends before Find, which would hide its drop-down arrow.
			Assert.True(TestHome.Field<ComboBox>(Options, "cmbPreviewText").Right <= TestHome.Field<Label>(Options, "label1").Left);

			// A face that cannot be drawn is a corrupt row.
			FontCase broken = (FontCase)Rows.First().Clone();
			broken.Name = "No Such Face";
			list.Items.Add(new FontCaseListBoxItem("broken", broken));
			list.RemeasureAll();
			Assert.True(broken.IsCorrupt);
			Assert.False(Rows.First().IsCorrupt);
			// Removes the added row so that later tests see only the four installed ones.
			list.Items.RemoveAt(list.Items.Count - 1);
		}

		[Fact]
		public void J7_CharacterMapShowsTheSelectedFontsCharactersAndCopiesOne()
		{
			Show("Installed");
			List.SetSelected(0, true);
			CollapsePanel charMap = TestHome.Field<CollapsePanel>(TestHome.FontManager, "charViewPanel");
			charMap.Expanded = true;
			CharView view = (CharView)charMap.ContentControl;
			// The map follows the selected row, which is compared through its CacheKey.
			Assert.Equal(Rows[0].CacheKey, view.CurrentFont.CacheKey);
			CharListPanel panel = TestHome.Field<CharListPanel>(view, "charPanel");
			Assert.Equal(223, panel.Characters.Count);
			Assert.Equal("!", panel.Characters[0]);

			view.CellSize = 80;
			// Calls the slider's handler directly, as moving the slider would.
			TestHome.Call(view, "trackBar2_Scroll", view, EventArgs.Empty);
			Assert.Equal(80, panel.CellRectangle.Width);
			// Before any font is shown, the size slider sizes only the cells.
			using (CharView blank = new CharView())
				TestHome.Call(blank, "trackBar2_Scroll", blank, EventArgs.Empty);

			TestHome.Pump();
			// The cursor is put over the first cell, so the popup names that cell's character,
			// "!".
			Cursor.Position = panel.PointToScreen(new System.Drawing.Point(5, 5));
			TestHome.Call(panel.ContextMenu, "OnPopup", EventArgs.Empty);
			MenuItem copy = panel.ContextMenu.MenuItems[0];
			Assert.Equal("Copy character: !", copy.Text);
			copy.PerformClick();
			Assert.Equal("!", Clipboard.GetDataObject().GetData(typeof(string)));

			// A press on a character draws it magnified over the map.
			int height = charMap.Height;
			// The map is made taller for the press and set back afterwards.
			charMap.Height = 300;
			TestHome.Pump();
			Cursor.Position = panel.PointToScreen(new System.Drawing.Point(5, 5));
			TestHome.Pump();
			int released = DarkPixels(panel);
			// A real button press through xdotool, so the panel gets its mouse events from the
			// display.
			TestHome.Xdotool("mousedown 1");
			TestHome.Pump();
			int pressed = DarkPixels(panel);
			TestHome.Xdotool("mouseup 1");
			TestHome.Pump();
			charMap.Height = height;
			// The magnified character must add more than 1000 dark pixels to what the released map
			// shows.
			Assert.True(pressed > released + 1000, pressed + " dark pixels pressed, " + released + " released");
		}

		/// <summary>
		/// Renders the control off screen and counts pixels whose brightness is below 0.3, e.g.
		/// black text on a light background.
		/// </summary>
		static int DarkPixels(Control control)
		{
			using (System.Drawing.Bitmap shot = new System.Drawing.Bitmap(control.Width, control.Height))
			{
				control.DrawToBitmap(shot, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
				int dark = 0;
				for (int x = 0; x < shot.Width; x++)
					for (int y = 0; y < shot.Height; y++)
						if (shot.GetPixel(x, y).GetBrightness() < 0.3)
							dark++;
				return dark;
			}
		}
	}
}
