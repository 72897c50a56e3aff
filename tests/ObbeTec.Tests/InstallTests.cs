using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ObbeTec.Plugins;
using ObbeTec.Plugins.FontCases;
using UtilityLibrary.Win32;
using Xunit;

namespace ObbeTec.Tests
{
	/// <summary>Installing, uninstalling and deleting the selected rows of a folder's list.</summary>
	public class InstallTests
	{
		static FontCaseListBox List { get { return TestHome.List; } }

		static string FontsKeyValue(string name)
		{
			using (RegistryKey fonts = FontCaseFunctions.GetCurrentWindowsFontsFolderKey(false))
				return (string)fonts.GetValue(name);
		}

		/// <summary>Lists a folder holding one font of its own family and selects its row.</summary>
		static FontCaseListBoxItem SelectNewFont(string family)
		{
			string folder = TestHome.Folder(family);
			TestHome.MakeFont("DejaVuSans.ttf", folder, family + ".ttf", family);
			FontManagerTests.Show(folder);
			FontCaseListBox list = List;
			FontCaseListBoxItem row = list.Items.Cast<FontCaseListBoxItem>().Single();
			list.SetSelected(0, true);
			return row;
		}

		[Fact]
		public void J8_InstallCopiesTheFileRegistersAndLoadsIt()
		{
			FontCaseListBoxItem row = SelectNewFont("Instal");
			Assert.False(row.FontCase.IsInstalled);
			string kept = TestHome.Folder("j8 kept");
			FontCase serif = FontCase.FromFile(TestHome.CopyFont("DejaVuSerif.ttf", kept, "serif.ttf"), FontCase.InstanceType.Private);
			FontCase keptSerif = FontCase.FromFile(TestHome.MakeFont("DejaVuSerif.ttf", kept, "kept.ttf", "Keptsf"), FontCase.InstanceType.Private);
			// The install changes the fonts folder in a later second than fontconfig last read it.
			System.Threading.Thread.Sleep(1100);

			List.InstallSelected();
			string installed = Path.Combine(TestHome.Fonts, "Instal.ttf");
			Assert.True(File.Exists(installed));
			Assert.Equal("Instal.ttf", FontsKeyValue("Instal Sans (True Type)"));
			Assert.True(row.FontCase.IsInstalled);
			TestHome.Pump();
			Assert.Equal("5", TestHome.MainWindow.Controls.OfType<StatusBar>().Single().Panels[1].Text);
			// A font loaded before is drawn in its own face once fontconfig has read the changed fonts
			// folder again, which the tests' fontconfig does when 1 s has passed.
			System.Threading.Thread.Sleep(1100);
			Assert.Contains('1', TestHome.Drawn(serif));
			Assert.Equal(TestHome.Drawn(serif), TestHome.Drawn(keptSerif));

			row.FontCase.Uninstall(true);
			File.Delete(Path.Combine(PluginCommon.FontsBackupFolder, "Instal.ttf"));
		}

		[Fact]
		public void J9_UninstallMovesTheFileToTheBackupAndLoadsItPrivately()
		{
			FontCaseListBoxItem row = SelectNewFont("Uninst");
			List.InstallSelected();
			List.SetSelected(0, true);

			List.UninstallSelected();
			string backup = Path.Combine(PluginCommon.FontsBackupFolder, "Uninst.ttf");
			Assert.True(File.Exists(backup));
			Assert.False(File.Exists(Path.Combine(TestHome.Fonts, "Uninst.ttf")));
			Assert.Null(FontsKeyValue("Uninst Sans (True Type)"));
			Assert.False(row.FontCase.IsInstalled);
			Assert.Equal(FontCase.InstanceType.Private, row.FontCase.FontResourceManager.InstType);
			File.Delete(backup);

			// A font an earlier start installed, once fontconfig lists it (the tests' fontconfig reads the
			// changed fonts folder again when 1 s has passed), is drawn from the backup after it is
			// uninstalled, not from the file that left the fonts folder.
			System.Threading.Thread.Sleep(1100);
			TestHome.MakeFont("DejaVuSerif.ttf", TestHome.Fonts, "Unsold.ttf", "Unsold");
			using (RegistryKey fonts = FontCaseFunctions.GetCurrentWindowsFontsFolderKey(true))
				fonts.SetValue("Unsold Serif (True Type)", "Unsold.ttf");
			System.Threading.Thread.Sleep(1100);
			FontManagerTests.Show("Installed");
			string serif = TestHome.Drawn(List.Items.Cast<FontCaseListBoxItem>().Single(i => i.FontCase.ToString() == "DejaVu Serif, Book").FontCase);
			List.SetSelected(List.Items.Cast<FontCaseListBoxItem>().ToList().FindIndex(i => i.FontCase.ToString() == "Unsold Serif, Book"), true);
			row = (FontCaseListBoxItem)List.SelectedItem;
			List.UninstallSelected();
			backup = Path.Combine(PluginCommon.FontsBackupFolder, "Unsold.ttf");
			string drawn = TestHome.Drawn(row.FontCase);
			File.Delete(backup);
			Assert.Equal(serif, drawn);
		}

		[Fact]
		public void J10_DeleteAsksThenRemovesTheFilesAndRows()
		{
			FontCaseListBoxItem row = SelectNewFont("Delete");
			TestHome.AnswerMessageBoxes(DialogResult.Yes);
			List.DeleteSelected();
			Assert.False(File.Exists(row.FontCase.FilePath));
			Assert.Empty(List.Items);

			// An installed file asks once whether to uninstall first.
			row = SelectNewFont("Delins");
			List.InstallSelected();
			List.SetSelected(0, true);
			FontCase installed = row.FontCase;
			installed.FilePath = installed.FontResourceManager.LoadedFilePath;
			TestHome.AnswerMessageBoxes(DialogResult.Yes, DialogResult.OK);
			List.DeleteSelected();
			Assert.False(File.Exists(Path.Combine(TestHome.Fonts, "Delins.ttf")));
			Assert.Null(FontsKeyValue("Delins Sans (True Type)"));
			Assert.True(FontCase.UninstallBeforeDeleting);
			// The file that uninstalling moved to the backup folder is the one deleted.
			string backup = Path.Combine(PluginCommon.FontsBackupFolder, "Delins.ttf");
			bool left = File.Exists(backup);
			File.Delete(backup);
			Assert.False(left);

			// A font an earlier run installed is uninstalled when it is deleted from the fonts folder's
			// list, whose paths are written with "/" where the installed list's are written with "\".
			FontCase.UninstallBeforeDeleting = false;
			TestHome.MakeFont("DejaVuSans.ttf", TestHome.Fonts, "Delold.ttf", "Delold");
			using (RegistryKey fonts = FontCaseFunctions.GetCurrentWindowsFontsFolderKey(true))
				fonts.SetValue("Delold Sans (True Type)", "Delold.ttf");
			FontManagerTests.Show("Installed");
			FontManagerTests.Show(TestHome.Fonts);
			List.SetSelected(List.Items.Cast<FontCaseListBoxItem>().ToList().FindIndex(i => i.FontCase.FilePath.EndsWith("/Delold.ttf")), true);
			TestHome.AnswerMessageBoxes(DialogResult.Yes, DialogResult.OK);
			List.DeleteSelected();
			Assert.False(File.Exists(Path.Combine(TestHome.Fonts, "Delold.ttf")));
			Assert.Null(FontsKeyValue("Delold Sans (True Type)"));
			backup = Path.Combine(PluginCommon.FontsBackupFolder, "Delold.ttf");
			left = File.Exists(backup);
			File.Delete(backup);
			Assert.False(left);
		}
	}
}
