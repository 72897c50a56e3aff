using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ObbeTec.Plugins;
using ObbeTec.Plugins.ToolForm.GUI;

namespace ObbeTec.Tests
{
	/// <summary>
	/// The home folder the tests run in (test.runsettings), with their own registry and startup
	/// folder, fonts-dejavu-core's fonts as the installed fonts, and the main window built once as
	/// Main builds it.
	/// </summary>
	public static class TestHome
	{
		public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
		public static readonly string Fonts = Path.Combine(Home, ".fonts");
		public static readonly string Shortcut = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_DIRS"), "autostart", "ObbeTec Font Tools.lnk");
		public static readonly string StartupBackup = Path.Combine(Application.StartupPath, "obbetec_sushc.bak");
		static Plugin mainWindow;

		static TestHome()
		{
			// Only the tests' own home, which test.runsettings gives with their registry in it, is used,
			// and of it only the folders the tests fill are emptied of an earlier run's leftovers.
			string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			if (registry == null || !registry.StartsWith(Home + "/"))
				throw new InvalidOperationException("The tests run in a home of their own: run them with test.runsettings.");
			foreach (string own in new[] { Fonts, registry, Environment.GetEnvironmentVariable("XDG_CONFIG_DIRS") })
				if (Directory.Exists(own))
					Directory.Delete(own, true);
			Directory.CreateDirectory(Fonts);
			foreach (string name in new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSansMono.ttf", "DejaVuSerif.ttf" })
				File.Copy(Path.Combine("/usr/share/fonts/truetype/dejavu", name), Path.Combine(Fonts, name));
			// As the installer did (and start.sh does), the startup shortcut is in place.
			Directory.CreateDirectory(Path.GetDirectoryName(Shortcut));
			if (!File.Exists(Shortcut))
				File.WriteAllText(Shortcut, "ObbeTecFontTools.exe INSYSTRAY");
			// The program keeps its settings and the shortcut's backup beside it, here the test host.
			AppDomain.CurrentDomain.ProcessExit += delegate
			{
				File.Delete(PluginCommon.ConfigurationPath.Replace('\\', '/'));
				File.Delete(StartupBackup);
				File.Delete(ProgramConfig);
				File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "obbetec_sushc.bak"));
			};
			// The test host is not the program's folder: for the main window built here, plug-ins are
			// loaded from the tests' own (RunProgram runs the program from there).
			PluginCommon.PluginManager = new TestFolderPluginManager();
			// A message box left without an answer would hang the run: it ends the run instead.
			Form waiting = null;
			int seconds = 0;
			messageBoxGuard = new System.Threading.Timer(delegate
			{
				Form box = null;
				try { box = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<Form>(Application.OpenForms), f => f.GetType().Name == "MessageBoxForm"); }
				catch (InvalidOperationException) { }
				seconds = box != null && box == waiting ? seconds + 1 : 0;
				waiting = box;
				if (seconds == 10)
				{
					Console.Error.WriteLine("A message box \"" + box.Text + "\" waits for an answer no test gives: the run ends.");
					Environment.Exit(1);
				}
			}, null, 1000, 1000);
		}

		static System.Threading.Timer messageBoxGuard;

		class TestFolderPluginManager : FHPluginManager
		{
			public override void InitPlugin()
			{
				LoadPlugins(GetPluginDllFiles(Path.GetDirectoryName(typeof(TestHome).Assembly.Location)));
			}
		}

		/// <summary>
		/// Runs the program as its users start it, from its folder (the tests' own, which holds it and
		/// its plug-in), and ends it with File > Exit (Alt+F, X) once its window is shown; Ctrl+X,
		/// which the text boxes take for Cut, must not end it. Returns what it printed.
		/// </summary>
		public static string RunProgram()
		{
			const string title = "search --name \"^ObbeTec Font Tools, 0.2.5$\"";
			string[] others = Xdotool(title).Split('\n');
			using (System.Diagnostics.Process program = Start("mono", "ObbeTecFontTools.exe"))
			{
				System.Threading.Tasks.Task<string> output = program.StandardOutput.ReadToEndAsync();
				// its window is the one of that title that was not there before (this test host has one)
				bool cut = false, endedByCut = false;
				for (int i = 0; i < 60 && !program.WaitForExit(1000); i++)
					foreach (string window in Xdotool(title).Split('\n'))
						if (window.Length > 0 && Array.IndexOf(others, window) < 0)
						{
							if (!cut)
							{
								cut = true;
								Xdotool("key --window " + window + " ctrl+x");
								endedByCut = program.WaitForExit(2000);
							}
							Xdotool("key --window " + window + " alt+f x");
						}
				if (!program.HasExited)
					program.Kill();
				Xunit.Assert.False(endedByCut, "Ctrl+X ended the program");
				return output.Result;
			}
		}

		/// <summary>
		/// Runs the program as its startup shortcut does, hidden in the tray (trayer's), and ends it
		/// with the tray menu's Exit.
		/// </summary>
		public static void RunProgramInTray()
		{
			using (System.Diagnostics.Process tray = Start("trayer", "--edge top --align left --widthtype request"))
			using (System.Diagnostics.Process program = Start("mono", "ObbeTecFontTools.exe INSYSTRAY"))
			{
				for (int i = 0; i < 60 && !program.WaitForExit(1000); i++)
					foreach (string panel in Xdotool("search --classname ^panel$").Split('\n'))
						if (panel.Length > 0)
						{
							Xdotool("mousemove --window " + panel + " 12 12 click 3 sleep 1");
							foreach (string menu in Xdotool("search --onlyvisible --name \"^Menu PopUp$\"").Split('\n'))
								if (menu.Length > 0)
									Xdotool("mousemove --window " + menu + " 20 38 click 1");
						}
				if (!program.HasExited)
					program.Kill();
				tray.Kill();
			}
		}

		/// <summary>The configuration file of the program that RunProgram runs.</summary>
		public static readonly string ProgramConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObbeTecFontTools.cfg");

		public static PluginCommon.PluginConfiguration ReadConfig(string path)
		{
			using (Stream s = File.OpenRead(path))
				return (PluginCommon.PluginConfiguration)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(s);
		}

		/// <summary>A process started in the tests' folder, its output read by the caller.</summary>
		static System.Diagnostics.Process Start(string file, string arguments)
		{
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(file, arguments);
			start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			return System.Diagnostics.Process.Start(start);
		}

		/// <summary>Runs a shell command line in the tests' folder.</summary>
		public static void Sh(string command)
		{
			using (System.Diagnostics.Process sh = Start("sh", "-c \"" + command + "\""))
				sh.WaitForExit();
		}

		public static string Xdotool(string arguments)
		{
			using (System.Diagnostics.Process xdotool = Start("timeout", "30 xdotool " + arguments))
			{
				string output = xdotool.StandardOutput.ReadToEnd();
				xdotool.WaitForExit();
				return output;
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

		/// <summary>The Font Manager plug-in's panel in the main window, and its controls.</summary>
		public static ObbeTec.Plugins.FontCases.Plugin FontManager
		{
			get { return (ObbeTec.Plugins.FontCases.Plugin)MainWindow.pluginTabs.TabPages[0].Controls[0]; }
		}

		public static ObbeTec.Plugins.FontCases.FontCaseListBox List
		{
			get { return Field<ObbeTec.Plugins.FontCases.FontCaseListBox>(FontManager, "listBox1"); }
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)Field(owner, name);
		}

		public static object Field(object owner, string name)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f.GetValue(owner);
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		/// <summary>Calls a non-public method, such as the On... methods that raise a control's events.</summary>
		public static object Call(object owner, string name, params object[] args)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (m != null)
					return m.Invoke(owner, args);
			}
			throw new MissingMethodException(owner.GetType().Name, name);
		}

		/// <summary>Lets the message loop run the work the program posted to it, such as its font loading.</summary>
		public static void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>A copy of one of fonts-dejavu-core's fonts under another name.</summary>
		public static string CopyFont(string dejavuName, string folder, string fileName)
		{
			string path = Path.Combine(folder, fileName);
			File.Copy(Path.Combine("/usr/share/fonts/truetype/dejavu", dejavuName), path, true);
			return path;
		}

		/// <summary>
		/// A font of a family no other test has: a copy of one of fonts-dejavu-core's fonts whose
		/// names say family (six letters) where they said "DejaVu".
		/// </summary>
		public static string MakeFont(string dejavuName, string folder, string fileName, string family)
		{
			byte[] font = File.ReadAllBytes(Path.Combine("/usr/share/fonts/truetype/dejavu", dejavuName));
			foreach (System.Text.Encoding encoding in new System.Text.Encoding[] { System.Text.Encoding.BigEndianUnicode, System.Text.Encoding.ASCII })
			{
				byte[] from = encoding.GetBytes("DejaVu"), to = encoding.GetBytes(family);
				for (int i = 0; i + from.Length <= font.Length; i++)
				{
					int j = 0;
					while (j < from.Length && font[i + j] == from[j])
						j++;
					if (j == from.Length)
						Array.Copy(to, 0, font, i, to.Length);
				}
			}
			string path = Path.Combine(folder, fileName);
			File.WriteAllBytes(path, font);
			return path;
		}

		/// <summary>"Hamburgefonts" drawn in the font as its row draws it, 40 pixels high: '1' for each dark pixel, '0' for each light one.</summary>
		public static string Drawn(ObbeTec.Plugins.FontCases.FontCase font)
		{
			using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(300, 60))
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
			{
				System.Drawing.Rectangle r = new System.Drawing.Rectangle(0, 0, 300, 60);
				g.Clear(System.Drawing.Color.White);
				font.Height = 40;
				font.RecreateFontHandle();
				UtilityLibrary.General.TextUtil.DrawTextFromHFont(g, "Hamburgefonts", font.FontHandle, ref r, 0);
				return string.Concat(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 300 * 60), i => b.GetPixel(i % 300, i / 300).R < 128 ? "1" : "0"));
			}
		}

		/// <summary>Where the directory entry of a font file's table begins: its tag, checksum, offset and length.</summary>
		public static int TableEntry(byte[] font, string tag)
		{
			for (int entry = 12; entry < 12 + 16 * (font[4] << 8 | font[5]); entry += 16)
				if (System.Text.Encoding.ASCII.GetString(font, entry, 4) == tag)
					return entry;
			throw new ArgumentException("No " + tag + " table");
		}

		/// <summary>Answers the next message boxes the program shows, in turn, as the user would.</summary>
		public static void AnswerMessageBoxes(params DialogResult[] answers)
		{
			System.Collections.Generic.Queue<DialogResult> left = new System.Collections.Generic.Queue<DialogResult>(answers);
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None)
					{
						f.DialogResult = left.Dequeue();
						if (left.Count == 0)
							timer.Stop();
						return;
					}
				}
			};
			timer.Start();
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
