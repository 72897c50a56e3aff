/*
 * A panel that carries a title and the plugin it belongs to, with no padding and the system
 * control colour.
 */
using System.Drawing;
using System.Windows.Forms;

using ObbeTec.Plugins;

namespace ObbeTec.Plugins.ToolForm.GUI {
	public class PluginPanel : Panel {
		private IObbeTecPlugin plugin = null;
	
		public PluginPanel(string title, IObbeTecPlugin plugin) : base() {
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
