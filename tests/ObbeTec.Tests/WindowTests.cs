/*
 * These tests drive the font list's printing, file dropping, the tray, saved settings and the
 * error log through the shared window in TestHome, reaching private fields and methods by
 * reflection. Printed pages are counted by swapping the list's PrintDocument controller for a
 * PreviewPrintController, which keeps each page instead of sending it to a printer. The list and
 * main window are shared, so a test that changes them puts them back: J11 resets the preview size
 * and the print-selected flag, and J15 brings the window back from the tray after each close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObbeTec.Plugins;
using ObbeTec.Plugins.FontCases;
using ObbeTec.Plugins.ToolForm.GUI;
using Xunit;
using Plugin = ObbeTec.Plugins.ToolForm.GUI.Plugin;

namespace ObbeTec.Tests
{
	/// <summary>Printing, dropping files, the tray, settings and the error log.</summary>
	public class WindowTests
	{
		static FontCaseListBox List { get { return TestHome.List; } }

		/// <summary>
		/// A fresh controller on each call keeps pages from an earlier print out of the count.
		/// Print returns after every page is rendered, so the number of page infos is the page
		/// count.
		/// </summary>
		static int PrintedPages(FontCaseListBox list)
		{
			PrintDocument document = TestHome.Field<PrintDocument>(list, "printDoc");
			PreviewPrintController preview = new PreviewPrintController();
			document.PrintController = preview;
			document.Print();
			return preview.GetPreviewPageInfo().Length;
		}

		[Fact]
		public void J11_PagesFollowTheListAndPrintSelectedPrintsOnlyTheSelectedRows()
		{
			FontManagerTests.Show("Installed");
			FontCaseListBox list = List;
			// A preview after Print... does not print, and Print... after it does; the printer here is
			// a controller that keeps its pages, behind the status dialog that Print... leaves.
			PrintDocument document = TestHome.Field<PrintDocument>(list, "printDoc");
			PreviewPrintController printer = new PreviewPrintController();
			// Wrapping the keeping controller in a status dialog matches the controller that
			// Print... leaves behind, while the inner controller still collects the pages.
			document.PrintController = new PrintControllerWithStatusDialog(printer);
			// The preview dialog sits in a static field, so every list shares it; it is read here
			// only so the queued call can close it.
			Form preview = (Form)typeof(FontCaseListBox).GetField("printPreviewDialog", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			// The close is queued because PrintPreview shows the dialog modally and would not
			// return otherwise; the pump lets the dialog finish opening first.
			list.BeginInvoke(new MethodInvoker(() => { TestHome.Pump(); preview.Close(); }));
			list.PrintPreview();
			// The preview rendered through its own controller, so the swapped-in printer still
			// holds no pages.
			Assert.Empty(printer.GetPreviewPageInfo());
			document.Print();
			Assert.NotEmpty(printer.GetPreviewPageInfo());

			// At size 12 every row fits on one page; RemeasureAll makes the row heights follow the
			// new size before printing.
			list.PreviewSize = 12;
			list.RemeasureAll();
			Assert.Equal(1, PrintedPages(list));
			// At size 150 the same rows spread over more than one page.
			list.PreviewSize = 150;
			list.RemeasureAll();
			// Another list (here one already gone) prints nothing onto this list's pages.
			new FontCaseListBox().Dispose();
			int all = PrintedPages(list);
			Assert.True(all > 1);

			// Only row 0 is selected and the private flag turns on printing of selected rows, so
			// one page results.
			list.SetSelected(0, true);
			typeof(FontCaseListBox).GetField("_printSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(list, true);
			Assert.Equal(1, PrintedPages(list));
			typeof(FontCaseListBox).GetField("_printSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(list, false);
			// The flag and a size of 24 are restored for later tests that use the same list.
			list.PreviewSize = 24;
			list.RemeasureAll();
		}

		[Fact]
		public void J12_DroppedFilesAndZipArchivesLoadAsTheDragAndDropEntry()
		{
			string folder = TestHome.Folder("j12 drop");
			// The two loose fonts share the family name Droppd; the zipped font is made in another
			// folder so only the archive can bring it in.
			string one = TestHome.MakeFont("DejaVuSans.ttf", folder, "one.ttf", "Droppd");
			string two = TestHome.MakeFont("DejaVuSerif.ttf", folder, "two.ttf", "Droppd");
			string zipped = TestHome.MakeFont("DejaVuSansMono.ttf", TestHome.Folder("j12 zip"), "zipped.ttf", "Zipped");
			string zip = Path.Combine(folder, "fonts.zip");
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				archive.CreateEntryFromFile(zipped, "zipped.ttf");
			string broken = Path.Combine(folder, "broken.zip");
			// A text file named .zip fails to open as an archive; the failure is logged and the
			// other dropped items still load.
			File.WriteAllText(broken, "not a zip");
			// A dropped folder is loaded too, giving the Foldrd font.
			string dropped = TestHome.Folder("j12 folder");
			TestHome.MakeFont("DejaVuSansMono.ttf", dropped, "folder.ttf", "Foldrd");

			FontCaseListBox list = List;
			DataObject data = new DataObject(DataFormats.FileDrop, new[] { one, two, zip, broken, dropped });
			// The protected handler is called directly with FileDrop data in place of a real drag.
			TestHome.Call(list, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			TestHome.Pump();
			Assert.Equal("Drag-'n-Drop", TestHome.Field<ComboBox>(TestHome.FontManager, "cmbHistory").Text);
			// Names are sorted ordinally because the load order is not fixed by the test.
			Assert.Equal(new[] { "Droppd Sans, Book", "Droppd Serif, Book", "Foldrd Sans Mono, Book", "Zipped Sans Mono, Book" }, list.Items.Cast<FontCaseListBoxItem>().Select(i => i.FontCase.ToString()).OrderBy(s => s, StringComparer.Ordinal));
			// Zip entries are extracted into the user fonts temp folder, which is emptied by
			// ClearUserFontsTempFolder.
			Assert.True(File.Exists(Path.Combine(PluginCommon.UserFontsTempFolder, "zipped.ttf")));
			Assert.Contains("Failed to read the zip file", PluginCommon.ErrorLogContents);

			// at exit
			PluginCommon.ClearUserFontsTempFolder();
			Assert.Empty(Directory.GetFileSystemEntries(PluginCommon.UserFontsTempFolder));
		}

		[Fact]
		public void J15_ClosingHidesToTheTrayAndShowBringsTheWindowBack()
		{
			Plugin main = TestHome.MainWindow;
			int listHeight = TestHome.List.Height;
			// The location before hiding must come back unchanged when the window is restored.
			Point hiddenAt = main.Location;
			// Close hides the window to the tray instead of disposing it.
			main.Close();
			TestHome.Pump();
			NotifyIcon tray = TestHome.Field<NotifyIcon>(main, "notifyIcon");
			Assert.False(main.IsDisposed);
			Assert.False(main.ShowInTaskbar);
			Assert.True(tray.Visible);

			// The first tray menu item restores the window.
			tray.ContextMenu.MenuItems[0].PerformClick();
			TestHome.Pump();
			Assert.True(main.ShowInTaskbar && main.Visible);
			Assert.False(tray.Visible);
			Assert.Equal(hiddenAt, main.Location);
			Assert.Equal(listHeight, TestHome.List.Height);
			// A left double-click on the icon restores too; Mono raises DoubleClick once the button is up.
			main.Close();
			TestHome.Pump();
			// Click count 2 with the left button stands for the double-click.
			TestHome.Call(tray, "OnDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
			TestHome.Pump();
			Assert.True(main.ShowInTaskbar && main.Visible);
			Assert.Equal(hiddenAt, main.Location);
			// Started with INSYSTRAY, the window goes to the tray once it is loaded, and only then: Mono
			// loads it again when it makes it again, as Show does, and a Close while it does so does not
			// return, so a Show that has not returned after 30 s ends the run.
			main.Close();
			TestHome.Pump();
			// With the private flag set, the next load sends the window back to the tray.
			typeof(Plugin).GetField("InitInSysTray", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(main, true);
			// The timer fires once after 30 s and exits the process if the Show inside it has not
			// returned.
			using (new System.Threading.Timer(delegate { Console.Error.WriteLine("Show has not returned: the run ends."); Environment.Exit(1); }, null, 30000, System.Threading.Timeout.Infinite))
				tray.ContextMenu.MenuItems[0].PerformClick();
			TestHome.Pump();
			Assert.True(tray.Visible && !main.ShowInTaskbar);
			tray.ContextMenu.MenuItems[0].PerformClick();
			TestHome.Pump();
			Assert.True(main.ShowInTaskbar && main.Visible);
			// Size works again: a press on its up arrow raises it.
			NumericUpDown size = TestHome.Field<NumericUpDown>(TestHome.Field<FontCaseOptionsBar>(TestHome.FontManager, "options"), "numericUpDown1");
			decimal sizeBefore = size.Value;
			// Eight pixels in from the right edge and four down lands on the up arrow, so one
			// click adds one to the value.
			Point up = size.PointToScreen(new Point(size.Width - 8, 4));
			TestHome.Xdotool("mousemove " + up.X + " " + up.Y + " click 1");
			TestHome.Pump();
			Assert.Equal(sizeBefore + 1, size.Value);
			size.Value = sizeBefore;

			// Help > About closes by its close box; a box that does not close it is given up on after 5 s.
			SplashForm splash = TestHome.Field<SplashForm>(main, "splash");
			// The timer ticks every 200 ms; the first tick with the splash shown clicks near its
			// top-right corner, and after 25 more ticks (about 5 s) it sets Abort to end the
			// dialog.
			int ticks = 0;
			Timer close = new Timer { Interval = 200 };
			close.Tick += delegate
			{
				if (splash.Visible && ticks++ == 0)
					TestHome.Xdotool("mousemove " + (splash.Right - 10) + " " + (splash.Top + 8) + " click 1");
				else if (ticks > 25) { close.Stop(); splash.DialogResult = DialogResult.Abort; }
			};
			close.Start();
			// OnAboutClick shows the splash modally and returns only when it is closed.
			TestHome.Call(main, "OnAboutClick", main, EventArgs.Empty);
			close.Stop();
			Assert.StartsWith("Copyright", splash.SplashStatusText);
			// Cancel means the close box ended the dialog, not the timer's Abort.
			Assert.Equal(DialogResult.Cancel, splash.DialogResult);
		}

		[Fact]
		public void J17_SettingsAreRestoredAtStartAndWrittenAgainAtExit()
		{
			// Settings as an earlier run left them; DefaultPlugin is left out, so only the exit writes it.
			PluginCommon.PluginConfiguration earlier = new PluginCommon.PluginConfiguration();
			earlier.SetConfigValue("ObbeTec Font Tools", "FormWindowSize", new Size(800, 600));
			earlier.SetConfigValue("ObbeTec Font Tools", "StartWithWindows", true);
			// Names and values alternate; PreviewSize is a uint because Assert.Equal compares the
			// boxed values, so the type read back must match.
			object[] fontManager = { "CategorizerPanelIsExpanded", false, "NavPanelWidth", 260, "PreviewSize", 40u, "PrintItemBackground", false,
				"PrintExtendedInfo", false, "CharViewPanelIsExpanded", true, "CharViewPanelHeight", 150, "CharViewPanelCellSize", 90,
				"IncludeSubfolders", true, "ShowFontDetails", true };
			for (int i = 0; i < fontManager.Length; i += 2)
				earlier.SetConfigValue("Font Manager", (string)fontManager[i], fontManager[i + 1]);
			// Ended with File > Exit while shown, and with the tray's Exit while hidden in the tray.
			foreach (Action run in new Action[] { () => TestHome.RunProgram(), TestHome.RunProgramInTray })
			{
				// The earlier settings are written before each run, so both ways of exiting start
				// from the same file.
				using (Stream s = File.Create(TestHome.ProgramConfig))
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, earlier);

				run();
				PluginCommon.PluginConfiguration saved = TestHome.ReadConfig(TestHome.ProgramConfig);
				// DefaultPlugin was never written beforehand, so finding it proves the exit wrote
				// the settings.
				Assert.Equal("Font Manager", saved.GetConfigValue("ObbeTec Font Tools", "DefaultPlugin"));
				Assert.Equal(new Size(800, 600), saved.GetConfigValue("ObbeTec Font Tools", "FormWindowSize"));
				for (int i = 0; i < fontManager.Length; i += 2)
					Assert.Equal(fontManager[i + 1], saved.GetConfigValue("Font Manager", (string)fontManager[i]));
			}
		}

		[Fact]
		public void J18_EntriesAboveTheLevelAreLoggedAndTheLogIsRotatedPast80KB()
		{
			// The Notification entry falls below the logged level and is left out, while the
			// Normal one is written.
			PluginCommon.AddErrorEntry("j18 notification", ErrorSeverity.Notification);
			PluginCommon.AddErrorEntry("j18 normal entry", ErrorSeverity.Normal);
			string log = PluginCommon.ErrorLogContents;
			Assert.DoesNotContain("j18 notification", log);
			Assert.Contains("Normal]> j18 normal entry", log);
			// The viewer's first control is a text box showing the log.
			Assert.Contains("j18 normal entry", ((TextBox)new ErrorLogViewer().Controls[0]).Text);

			string path = PluginCommon.ErrorLogFilePath.Replace('\\', '/');
			StringBuilder lines = new StringBuilder();
			// Lines are appended until the text passes 100 KB, well over the 80 KB at which the
			// log is rotated.
			for (int i = 0; lines.Length < 100 * 1024; i++)
				lines.Append("line " + i + " of the old log\n");
			File.WriteAllText(path, lines.ToString());
			// Adding an entry rotates the oversized log before writing.
			PluginCommon.AddErrorEntry("j18 after rotation", ErrorSeverity.Error);
			string rotated = PluginCommon.ErrorLogContents;
			Assert.True(new FileInfo(path).Length < 81 * 1024);
			// After rotation the log is under 81 KB and still begins at a whole old line, with the
			// new entry last; carriage returns are stripped so either line ending passes.
			Assert.StartsWith("line ", rotated);
			Assert.EndsWith("Error]> j18 after rotation\n", rotated.Replace("\r", ""));
		}
	}
}
