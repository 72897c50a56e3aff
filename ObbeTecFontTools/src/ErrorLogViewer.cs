using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ObbeTec.Plugins;

namespace ObbeTec.Plugins.ToolForm.GUI {
	/// <summary>
	/// Plain read-only view of the error log, opened by Help > View Error Log.
	/// </summary>
	public class ErrorLogViewer : Form {
		public ErrorLogViewer() {
			TextBox log = new TextBox();
			log.Multiline = true;
			log.ReadOnly = true;
			log.WordWrap = false;
			log.ScrollBars = ScrollBars.Both;
			log.Dock = DockStyle.Fill;
			// No log file is written until the first entry.
			log.Text = File.Exists(PluginCommon.ErrorLogFilePath) ? PluginCommon.ErrorLogContents : "";
			Controls.Add(log);
			Text = "Error Log";
			ClientSize = new Size(640, 400);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
		}
	}
}
