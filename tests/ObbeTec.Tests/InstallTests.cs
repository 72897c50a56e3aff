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

			List.InstallSelected();
			string installed = Path.Combine(TestHome.Fonts, "Instal.ttf");
			Assert.True(File.Exists(installed));
			Assert.Equal("Instal.ttf", FontsKeyValue("Instal Sans (True Type)"));
			Assert.True(row.FontCase.IsInstalled);
			TestHome.Pump();
			Assert.Equal("5", TestHome.MainWindow.Controls.OfType<StatusBar>().Single().Panels[1].Text);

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
