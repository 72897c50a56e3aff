/*
 * A menu item that carries the plugin it was built for, so a shared click handler can tell which
 * plugin was chosen.
 */
using System.Windows.Forms;
using ObbeTec.Controls;

namespace ObbeTec.Plugins
{
	public class PluginMenuItem : IconMenuItem
	{
		private IObbeTecPlugin guiPlugin = null;

		public PluginMenuItem(string txt, IObbeTecPlugin p) : base(txt)
		{
			guiPlugin = p;
		}

		public IObbeTecPlugin ObbeTecPlugin
		{
			get { return guiPlugin; }
			set { guiPlugin = value; }
		}
	}
}
