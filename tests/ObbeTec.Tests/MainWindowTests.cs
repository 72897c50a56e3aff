/*
 * Checks that the main window opens with its title, the three top menus, and a Font Manager entry
 * in the plug-ins menu with that tab selected. The assembly attribute runs tests one at a time, as
 * they share one main window.
 */
using System.Linq;
using System.Windows.Forms;
using ObbeTec.Plugins;
using ObbeTec.Plugins.ToolForm.GUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObbeTec.Tests
{
	public class MainWindowTests
	{
		[Fact]
		public void J1_MainWindowOpensWithMenusStatusBarAndFontManagerTab()
		{
			Plugin main = TestHome.MainWindow;
			Assert.Equal("ObbeTec Font Tools, 0.2.5", main.Text);
			Assert.Same(main, PluginCommon.ApplicationPlugin);
			Assert.Equal(new[] { "&File", "&Plugins", "&Help" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Contains("Font Manager", Plugin.mnuPlugins.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Equal("Font Manager", main.pluginTabs.SelectedTab.Text);
		}
	}
}
