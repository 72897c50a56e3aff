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
		public void J19_PluginFromPluginDllIsListedAndOpensOneTab()
		{
			Plugin main = TestHome.MainWindow;
			IObbeTecPlugin fontManager = PluginCommon.PluginManager.pluginsByName["Font Manager.0.1"] as IObbeTecPlugin;
			// Loaded by FHPluginManager from FontManager.plugin.dll, the same assembly the program references.
			Assert.Same(typeof(FontCase).Assembly, fontManager.GetType().Assembly);

			PluginMenuItem item = Plugin.mnuPlugins.MenuItems.Cast<PluginMenuItem>().Single(m => m.ObbeTecPlugin == fontManager);
			item.PerformClick();
			item.PerformClick();
			Assert.Single(main.pluginTabs.TabPages.Cast<PluginTabPage>(), p => p.ObbeTecPlugin == fontManager);
			Assert.Same(fontManager, ((PluginTabPage)main.pluginTabs.SelectedTab).ObbeTecPlugin);
		}
	}
}
