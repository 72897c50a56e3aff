using System;
using System.Windows.Forms;

namespace ObbeTec.Plugins.ToolForm.GUI {
	public class Program {
		/// <summary>
		/// Start order of Plugin.cs: the constructor shows the splash and registers the window as
		/// the application plugin, CreateLayout builds it, then it runs.
		/// </summary>
		[STAThread]
		public static void Main() {
			Plugin plugin = new Plugin();
			plugin.CreateLayout();
			Application.Run(plugin.GetPluginForm());
		}
	}
}
