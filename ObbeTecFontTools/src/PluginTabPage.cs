/*
 * A tab page tagged with its plugin; OnPluginItemClick matches tabs to plugins through this
 * reference.
 */
using System.Drawing;
using System.Windows.Forms;

using ObbeTec.Plugins;

namespace ObbeTec.Plugins.ToolForm.GUI {
	public class PluginTabPage : TabPage {
		private IObbeTecPlugin plugin = null;
	
		public PluginTabPage(string title, IObbeTecPlugin plugin) : base() {
			Text = title;
			this.ObbeTecPlugin = plugin;
			this.DockPadding.All = 0;
			this.BackColor = SystemColors.Control;
		}
		public IObbeTecPlugin ObbeTecPlugin {
			get { return plugin; }
			set { plugin = value; }
		}
	}
}
