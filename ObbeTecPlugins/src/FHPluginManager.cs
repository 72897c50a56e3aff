/*
 * Finds plugin assemblies next to the executable, creates every exported type that implements
 * IObbeTecPlugin and keeps the instances in pluginsByName. The constructor drives it: it makes
 * sure the shared configuration exists, then InitPlugin lists the *.plugin.dll files through
 * GetPluginDllFiles and passes them to LoadPlugins. CreatePluginMenuItems later turns each loaded
 * GUI plugin into a menu item.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using ObbeTec.Controls;

namespace ObbeTec.Plugins
{
	public class FHPluginManager : IObbeTecPlugin
	{

		public FHPluginManager()
		{
			// The configuration is loaded, and saved at exit, once, by the first manager.
			if (PluginCommon.Configuration == null)
				new PluginCommon();
			InitPlugin();
		}

		public string GetProductName()
		{
			return "ObbeTec Plugin Manager";
		}

		public string GetProductVersion()
		{
			return "0.1";
		}

		public Control CreateLayout()
		{
			return null;
		}

		public virtual bool InstallIsCorrupt()
		{
			return false;
		}


		/// <summary>
		/// Items follow the Hashtable's enumeration order, not load order. Every item shares one
		/// click handler, which can read the plugin back from the sender's ObbeTecPlugin property.
		/// </summary>
		public virtual void CreatePluginMenuItems(Menu.MenuItemCollection parentItems, EventHandler menuItemClickHandler)
		{
			foreach (IObbeTecPlugin p in pluginsByName.Values)
			{
				if ((p != null) && (p.IsGUIPlugin()))
				{
					PluginMenuItem pmi = new PluginMenuItem(p.GetProductName(), p);
					pmi.Click +=new EventHandler(menuItemClickHandler);
					parentItems.Add(pmi);
				}
			}
		}

		public virtual bool IsGUIPlugin() 
		{ 
			return false;
		}

		/// <summary>
		/// Maps file name to FileInfo and returns null when the folder can't be listed. A missing
		/// folder is created before the error is logged, and a failure to create it is ignored.
		/// </summary>
		protected virtual Hashtable GetPluginDllFiles(string path)
		{
			Hashtable ht = null;
			try
			{
				DirectoryInfo di = new DirectoryInfo(path);
				FileInfo [] fi = di.GetFiles("*.plugin.dll");
				ht = new Hashtable(fi.Length);
				foreach (FileInfo f in fi)
				{
					ht.Add(f.Name, f);
				}
			}
			catch (Exception e)
			{
				if (!System.IO.Directory.Exists(path))
				{
					try
					{
						System.IO.Directory.CreateDirectory(path);
					}
					catch (Exception)
					{
						;
					}
				}
				Console.Error.WriteLine("Failed to load plugins because: {0}", e.ToString());
			}
			return ht;
		}

		/// <summary>
		/// Keys are GetProductName() + "." + GetProductVersion(); for example, name "Viewer" and
		/// version "1.0" give "Viewer.1.0".
		/// </summary>
		public Hashtable pluginsByName = new Hashtable(20);

		public virtual void InitPlugin()
		{
			Hashtable ht = GetPluginDllFiles(Application.StartupPath);
			LoadPlugins(ht);
			ht.Clear();
			ht = null;
		}

		protected virtual void LoadPlugins(Hashtable plugins)
		{
			if (plugins != null)
			{
				IDictionaryEnumerator ide = plugins.GetEnumerator();
				while (ide.MoveNext())
				{    
					FileInfo fi = null;
					string key = (string)ide.Key;
					// For dot-prefixed names fi stays null, so the file is only logged and never
					// loaded.
					if (key.StartsWith("."))
					{
						/// skip file names which start with '.'
						key = key.Substring(1);
						Console.Out.WriteLine("Skipping {0}", key);
					}
					else
					{
						fi = (FileInfo) ide.Value;
					}
					IObbeTecPlugin p = null;
					if (fi != null)
					{
						try
						{
							// Each matching exported class needs a public parameterless
							// constructor. Any failure, including a duplicate name-and-version
							// key, jumps to the catch: the assembly's remaining types are skipped,
							// while those already added stay. Plugins are only constructed here;
							// InitPlugin is not called on them.
							Assembly curassembly = Assembly.LoadFile(fi.FullName);
							foreach (Type t in curassembly.GetExportedTypes()) 
							{
								if (t.GetInterface(typeof(IObbeTecPlugin).FullName) != null)
								{
									Console.Out.WriteLine("Loading plugin of type {0}", t.FullName);
									p = (IObbeTecPlugin)curassembly.CreateInstance(t.FullName);
									pluginsByName.Add(p.GetProductName() + "." + p.GetProductVersion(), p);
								}
							}
						}
						catch (Exception e)
						{
							Console.Error.WriteLine("Error loading plugin {0}: {1}", key, e.ToString());
						}
					}
				}
			}
		}

		public virtual void Dispose()
		{
		}
	}
}
