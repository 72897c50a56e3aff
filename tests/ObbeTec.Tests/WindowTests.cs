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
			list.PreviewSize = 12;
			list.RemeasureAll();
			Assert.Equal(1, PrintedPages(list));
			list.PreviewSize = 150;
			list.RemeasureAll();
			int all = PrintedPages(list);
			Assert.True(all > 1);

			list.SetSelected(0, true);
			typeof(FontCaseListBox).GetField("_printSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(list, true);
			Assert.Equal(1, PrintedPages(list));
			typeof(FontCaseListBox).GetField("_printSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(list, false);
			list.PreviewSize = 24;
			list.RemeasureAll();
		}

		[Fact]
		public void J12_DroppedFilesAndZipArchivesLoadAsTheDragAndDropEntry()
		{
			string folder = TestHome.Folder("j12 drop");
			string one = TestHome.MakeFont("DejaVuSans.ttf", folder, "one.ttf", "Droppd");
			string two = TestHome.MakeFont("DejaVuSerif.ttf", folder, "two.ttf", "Droppd");
			string zipped = TestHome.MakeFont("DejaVuSansMono.ttf", TestHome.Folder("j12 zip"), "zipped.ttf", "Zipped");
			string zip = Path.Combine(folder, "fonts.zip");
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				archive.CreateEntryFromFile(zipped, "zipped.ttf");
			string broken = Path.Combine(folder, "broken.zip");
			File.WriteAllText(broken, "not a zip");

			FontCaseListBox list = List;
			DataObject data = new DataObject(DataFormats.FileDrop, new[] { one, two, zip, broken });
			TestHome.Call(list, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			TestHome.Pump();
			Assert.Equal("Drag-'n-Drop", TestHome.Field<ComboBox>(TestHome.FontManager, "cmbHistory").Text);
			Assert.Equal(new[] { "Droppd Sans, Book", "Droppd Serif, Book", "Zipped Sans Mono, Book" }, list.Items.Cast<FontCaseListBoxItem>().Select(i => i.FontCase.ToString()).OrderBy(s => s, StringComparer.Ordinal));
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
			main.Close();
			TestHome.Pump();
			NotifyIcon tray = TestHome.Field<NotifyIcon>(main, "notifyIcon");
			Assert.False(main.IsDisposed);
			Assert.False(main.ShowInTaskbar);
			Assert.True(tray.Visible);

			tray.ContextMenu.MenuItems[0].PerformClick();
			TestHome.Pump();
			Assert.True(main.ShowInTaskbar && main.Visible);
			Assert.False(tray.Visible);
			Assert.Equal(listHeight, TestHome.List.Height);

			SplashForm splash = TestHome.Field<SplashForm>(main, "splash");
			Timer close = new Timer { Interval = 200 };
			close.Tick += delegate { if (splash.Visible) { close.Stop(); splash.DialogResult = DialogResult.OK; } };
			close.Start();
			TestHome.Call(main, "OnAboutClick", main, EventArgs.Empty);
			Assert.StartsWith("Copyright", splash.SplashStatusText);
		}

		[Fact]
		public void J17_FontManagerSettingsAreWrittenAtDisposeAndRestored()
		{
			Hashtable loaded = new Hashtable(FontCase.AllLoadedFonts);
			int installed = FontCase.AllLoadedFonts.CountInstalled, difference = FontCase.AllLoadedFonts.CountDifference;
			ObbeTec.Plugins.FontCases.Plugin first = new ObbeTec.Plugins.FontCases.Plugin();
			first.CreateLayout();
			TestHome.Field<FontCaseListBox>(first, "listBox1").PreviewSize = 40;
			TestHome.Field<FontCaseListBox>(first, "listBox1").PrintItemBackground = false;
			TestHome.Field<FontCaseListBox>(first, "listBox1").ShowFontDetails = true;
			first.IncludeSubfolders = true;
			((CharView)TestHome.Field<ObbeTec.Controls.CollapsePanel>(first, "charViewPanel").ContentControl).CellSize = 90;
			first.Dispose();
			foreach (DictionaryEntry e in loaded)
				FontCase.AllLoadedFonts[e.Key] = e.Value;
			FontCase.AllLoadedFonts.CountInstalled = installed;
			FontCase.AllLoadedFonts.CountDifference = difference;

			string file = Path.Combine(TestHome.Folder("j17"), "settings.cfg");
			PluginCommon.SaveConfig(file);
			PluginCommon.LoadConfig(file, true);
			ObbeTec.Plugins.FontCases.Plugin next = new ObbeTec.Plugins.FontCases.Plugin();
			next.CreateLayout();
			FontCaseListBox list = TestHome.Field<FontCaseListBox>(next, "listBox1");
			Assert.Equal(40u, list.PreviewSize);
			Assert.False(list.PrintItemBackground);
			Assert.True(list.ShowFontDetails);
			Assert.True(next.IncludeSubfolders);
			Assert.Equal(90, ((CharView)TestHome.Field<ObbeTec.Controls.CollapsePanel>(next, "charViewPanel").ContentControl).CellSize);
		}

		[Fact]
		public void J18_EntriesAboveTheLevelAreLoggedAndTheLogIsRotatedPast80KB()
		{
			PluginCommon.AddErrorEntry("j18 notification", ErrorSeverity.Notification);
			PluginCommon.AddErrorEntry("j18 normal entry", ErrorSeverity.Normal);
			string log = PluginCommon.ErrorLogContents;
			Assert.DoesNotContain("j18 notification", log);
			Assert.Contains("Normal]> j18 normal entry", log);
			Assert.Contains("j18 normal entry", ((TextBox)new ErrorLogViewer().Controls[0]).Text);

			string path = PluginCommon.ErrorLogFilePath.Replace('\\', '/');
			StringBuilder lines = new StringBuilder();
			for (int i = 0; lines.Length < 100 * 1024; i++)
				lines.Append("line " + i + " of the old log\n");
			File.WriteAllText(path, lines.ToString());
			PluginCommon.AddErrorEntry("j18 after rotation", ErrorSeverity.Error);
			string rotated = PluginCommon.ErrorLogContents;
			Assert.True(new FileInfo(path).Length < 81 * 1024);
			Assert.StartsWith("line ", rotated);
			Assert.EndsWith("Error]> j18 after rotation\n", rotated.Replace("\r", ""));
		}
	}
}
