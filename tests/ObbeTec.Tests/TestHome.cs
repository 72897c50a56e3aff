using System;
using System.IO;
using System.Windows.Forms;
using ObbeTec.Plugins;
using ObbeTec.Plugins.ToolForm.GUI;

namespace ObbeTec.Tests
{
	/// <summary>
	/// The home folder the tests run in (test.runsettings), with fonts-dejavu-core's fonts as the
	/// installed fonts, and the main window built once as Main builds it.
	/// </summary>
	public static class TestHome
	{
		public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
		public static readonly string Fonts = Path.Combine(Home, ".fonts");
		static Plugin mainWindow;

		static TestHome()
		{
			if (Directory.Exists(Home))
				Directory.Delete(Home, true);
			Directory.CreateDirectory(Fonts);
			foreach (string name in new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSansMono.ttf", "DejaVuSerif.ttf" })
				File.Copy(Path.Combine("/usr/share/fonts/truetype/dejavu", name), Path.Combine(Fonts, name));
			// The test host is not the program's folder: plug-ins are loaded from the tests' own.
			PluginCommon.PluginManager = new TestFolderPluginManager();
		}

		class TestFolderPluginManager : FHPluginManager
		{
			public override void InitPlugin()
			{
				LoadPlugins(GetPluginDllFiles(Path.GetDirectoryName(typeof(TestHome).Assembly.Location)));
			}
		}

		/// <summary>The main window, built and shown as Main does.</summary>
		public static Plugin MainWindow
		{
			get
			{
				if (mainWindow == null)
				{
					mainWindow = new Plugin();
					mainWindow.CreateLayout();
					mainWindow.GetPluginForm().Show();
					Application.DoEvents();
				}
				return mainWindow;
			}
		}

		/// <summary>A scratch folder of its own, emptied first.</summary>
		public static string Folder(string name)
		{
			string path = Path.Combine(Home, name);
			if (Directory.Exists(path))
				Directory.Delete(path, true);
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
