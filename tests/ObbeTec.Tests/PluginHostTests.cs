using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObbeTec.Plugins;
using FontCase = ObbeTec.Plugins.FontCases.FontCase;
using ObbeTec.Plugins.ToolForm.GUI;
using Xunit;

namespace ObbeTec.Tests
{
	public class PluginHostTests
	{
		[Fact]
		public void J19_PluginDllBesideTheProgramIsLoadedListedAndOpensOneTab()
		{
			// The program's own plug-in manager loads FontManager.plugin.dll from the program's folder
			// and its tab is the one open at exit.
			File.Delete(TestHome.ProgramConfig);
			Assert.Contains("Loading plugin of type ObbeTec.Plugins.FontCases.Plugin", TestHome.RunProgram());
			Assert.Equal("Font Manager", TestHome.ReadConfig(TestHome.ProgramConfig).GetConfigValue("ObbeTec Font Tools", "DefaultPlugin"));

			Plugin main = TestHome.MainWindow;
			IObbeTecPlugin fontManager = PluginCommon.PluginManager.pluginsByName["Font Manager.0.1"] as IObbeTecPlugin;
			Assert.Same(typeof(FontCase).Assembly, fontManager.GetType().Assembly);
			PluginMenuItem item = Plugin.mnuPlugins.MenuItems.Cast<PluginMenuItem>().Single(m => m.ObbeTecPlugin == fontManager);
			item.PerformClick();
			item.PerformClick();
			Assert.Single(main.pluginTabs.TabPages.Cast<PluginTabPage>(), p => p.ObbeTecPlugin == fontManager);
			Assert.Same(fontManager, ((PluginTabPage)main.pluginTabs.SelectedTab).ObbeTecPlugin);

			// Another manager keeps the configuration as the program holds it.
			PluginCommon.Configuration.SetConfigValue("j19", "unsaved", 1);
			new FHPluginManager().Dispose();
			Assert.Equal(1, PluginCommon.Configuration.GetConfigValue("j19", "unsaved"));
		}
	}
}
