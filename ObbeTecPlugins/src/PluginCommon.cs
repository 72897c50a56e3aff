/*
 * Process-wide plugin state held in static members: a configuration of named packages of
 * serializable values saved with BinaryFormatter, user font folders, a size-capped error log,
 * shared events and the plugin manager. The first PluginCommon instance loads the configuration
 * and registers an exit handler that saves it, empties the fonts temp folder and closes the log.
 * Folder properties create their folder whenever they are read or set.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Security.Permissions;
using System.Security;
using System.Drawing;
using System.Drawing.Text;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using ObbeTec.Controls;
using UtilityLibrary.Win32;


namespace ObbeTec.Plugins
{
	public delegate void SystemFontsChangedHandler();

	public class PluginCommon
	{
		/// <summary>
		/// Holds the variables of one package. Values must be serializable or SaveConfig throws,
		/// since BinaryFormatter writes the whole object graph.
		/// </summary>
		[Serializable]
		private class PluginConfigPackage
		{
			public void SetVarValue(string varName, object varValue)
			{
				if (variables.Contains(varName))
				{
					variables[varName] = varValue;
				}
				else
				{
					variables.Add(varName, varValue);
				}
			}

			public object GetVarValue(string varName)
			{
				return variables[varName];
			}

			private Hashtable variables = new Hashtable(10, .5f);
		}


		/// <summary>
		/// A two-level store: package name to PluginConfigPackage to variable value. A package is
		/// created on its first write, so callers never register one first.
		/// </summary>
		[Serializable]
		public class PluginConfiguration
		{
			public void SetConfigValue(string package, string variable, object serializableValue)
			{
				PluginConfigPackage pcp = configPackages[package] as PluginConfigPackage;
				if (pcp == null)
				{
					pcp = new PluginConfigPackage();
					this.configPackages.Add(package, pcp);
				}
				pcp.SetVarValue(variable, serializableValue);
			}


			/// <summary>
			/// Returns null when either the package or the variable is missing, so a stored null
			/// and an absent value look the same.
			/// </summary>
			public object GetConfigValue(string package, string variable)
			{
				object ret = null;
				PluginConfigPackage pcp = configPackages[package] as PluginConfigPackage;
				if (pcp != null)
				{
					ret = pcp.GetVarValue(variable);
				}
				return ret;
			}


			private Hashtable configPackages = new Hashtable(2, .5f);
		}

		private const int BITSPIXEL = 12;

		static PluginConfiguration _config = null;
		static string _configPath = (Application.StartupPath) + "\\" + Application.ProductName + ".cfg";
		static IObbeTecPlugin _appPlug = null;
		static string _fontsBackupFolder = Application.StartupPath + @"\Font Backup";
		static string _myFontsFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\My Fonts";
		/// <summary>
		/// Must follow _myFontsFolder: reading UserFontsFolder here uses that field and also
		/// creates the My Fonts folder during type initialization.
		/// </summary>
		static string _myFontsTmpFolder = UserFontsFolder + @"\Temp";
		static StreamWriter _errStream = null;
		static ErrorSeverity _logLvl = ErrorSeverity.Notification;
		/// <summary>
		/// The manager's constructor sees Configuration still null here, so it builds a
		/// PluginCommon that loads the configuration and hooks application exit before any plugin
		/// is scanned.
		/// </summary>
		static FHPluginManager _pluginManager = new FHPluginManager();
		static public event SystemFontsChangedHandler SystemFontsChanged;


		public PluginCommon()
		{
			LoadConfig(true);
			Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
		}

		public static PluginConfiguration Configuration
		{
			get { return _config; }
		}

		public static string ConfigurationPath
		{
			get { return _configPath; }
			set { _configPath = value; }
		}

		public static void SaveConfig()
		{
			SaveConfig(null);
		}

		public static void SaveConfig(string filePath)
		{
			if (filePath == null)
			{
				filePath = ConfigurationPath;
			}
			using (Stream s = File.Open(filePath, FileMode.Create, FileAccess.Write))
			{
				BinaryFormatter f = new BinaryFormatter();
				f.Serialize(s, Configuration);
			}
		}

		public static void LoadConfig()
		{
			LoadConfig(null, true);
		}

		public static void LoadConfig(bool initIfFails)
		{
			LoadConfig(null, initIfFails);
		}

		public static void LoadConfig(string filePath, bool initIfFails)
		{
			if (filePath == null)
			{
				filePath = ConfigurationPath;
			}
			// OpenOrCreate makes an empty file if none exists. Deserializing that empty file
			// throws and falls back to an empty configuration, as do unreadable data and an object
			// of another type.
			Stream s = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			BinaryFormatter f = new BinaryFormatter();
			try
			{
				_config = f.Deserialize(s) as PluginConfiguration;
				if (_config == null)
				{
					throw new Exception();
				}
			}
			catch (Exception)
			{
				_config = new PluginConfiguration();
			}
			finally
			{
				s.Close();
			}
		}

		/// <summary>
		/// Returns the screen's bits per pixel, for example 32 on a true-color display. The screen
		/// device context is taken with a zero window handle and released before returning.
		/// </summary>
		public static int GetSystemColorDepth()
		{
			IntPtr dc = WindowsAPI.GetDC(IntPtr.Zero);
			int ret = WindowsAPI.GetDeviceCaps(dc, BITSPIXEL);
			WindowsAPI.ReleaseDC(IntPtr.Zero, dc);
			return ret;
		}

		public static IObbeTecPlugin ApplicationPlugin
		{
			get { return _appPlug; }
			set { _appPlug = value; }
		}

		public static void RaiseSystemFontsChanged()
		{
			if (SystemFontsChanged != null)
				SystemFontsChanged();
		}

		public static event EventHandler UpdateProgress; 
		/// <summary>
		/// The ProgressInfo is passed as the sender with null event args, so handlers must cast the
		/// sender.
		/// </summary>
		public static void RaiseUpdateProgress(ProgressInfo pi)
		{
			if (UpdateProgress != null)
				UpdateProgress(pi, null);
		}

		public static string FontsBackupFolder
		{
			get
			{
				CreateUserFolder(_fontsBackupFolder);
				return _fontsBackupFolder;
			}
			// The folder is created before the field changes, so a path that can't be created
			// throws and the old value stays.
			set 
			{ 
				CreateUserFolder(value);
				_fontsBackupFolder = value;
			}
		}

		public static string UserFontsFolder
		{
			get
			{
				CreateUserFolder(_myFontsFolder);
				return _myFontsFolder;
			}
			set { CreateUserFolder(value);
				_myFontsFolder = value; }
		}

		public static void CreateUserFolder(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		public static string UserFontsTempFolder
		{
			get { 
				CreateUserFolder(_myFontsTmpFolder);
				return _myFontsTmpFolder; 
			}
			// Unlike the other folder setters, this one stores the path before creating the
			// folder.
			set { 
				_myFontsTmpFolder = value;
				CreateUserFolder(value); 
			}
		}

		/// <summary>
		/// Entries that fail to delete, such as non-empty subfolders, are logged as Warning and
		/// skipped. Only a failure to list the folder itself is logged as Critical.
		/// </summary>
		public static void ClearUserFontsTempFolder()
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(UserFontsTempFolder);
				FileSystemInfo [] fsi = di.GetFileSystemInfos();
				foreach (FileSystemInfo f in fsi)
				{
					try
					{
						f.Delete();
					}
					catch (Exception e)
					{
						AddErrorEntry("Failed to delete temporary file " + f.FullName + " because "
							+e.Message, ErrorSeverity.Warning);
					}
				}
			}
			catch (Exception e)
			{
				AddErrorEntry("Failed to clear temporary directory: " + e.Message, ErrorSeverity.Critical);
			}
		}

		/// <summary>
		/// Closes the open writer so every entry is on disk before reading. The next ErrorStream
		/// access reopens the log in append mode.
		/// </summary>
		public static string ErrorLogContents
		{
			get 
			{ 
				if (ErrorStream != null)
				{
					ErrorStream.Close();
					ErrorStream = null;
				}
				StreamReader sr = new StreamReader(ErrorLogFilePath);
				string ret = sr.ReadToEnd();
				sr.Close();
				return ret;
			}
		}


		public static StreamWriter ErrorStream
		{
			// The writer is opened lazily. Just before opening, a log over 81,920 bytes is trimmed
			// to its last 80 KB.
			get {
				if (_errStream == null)
					{
						FileInfo fi = new FileInfo(ErrorLogFilePath);
						if ((fi.Exists) && (fi.Length > 80*1024))
							RotateErrorLog(80*1024);
					_errStream = new StreamWriter(ErrorLogFilePath, true); 
					}
				return _errStream;
			}
			set { _errStream = value; }
		}

		/// <summary>
		/// Example: a 100,000-byte log with maxSize 81,920 gives a cut at 18,080. Reading resumes
		/// there, the rest of that partial line is discarded, and the remaining whole lines go to
		/// the .bak file. A log at or under maxSize is left alone.
		/// </summary>
		public static void RotateErrorLog(long maxSize)
		{
			FileInfo errLog = new FileInfo(ErrorLogFilePath);
			FileInfo errLogBackup = new FileInfo(errLog.FullName + ".bak");
			long cutOfFLoc = (errLog.Length) - maxSize;
			if (cutOfFLoc > 0)
			{
				StreamReader sr = new StreamReader(File.OpenRead(errLog.FullName));
				FileStream fs = File.OpenWrite(errLogBackup.FullName);
				sr.BaseStream.Seek(cutOfFLoc, SeekOrigin.Begin);
				sr.ReadLine();// skip to whole line
				byte [] bytesToWrite = Encoding.Default.GetBytes(sr.ReadToEnd());
				fs.Write(bytesToWrite, 0, bytesToWrite.Length);
				fs.Close();
				sr.Close();
				
				// The backup holds the log's last whole lines, at most maxSize bytes; it replaces the log.
				if (errLogBackup.Exists)
				{
					if (errLogBackup.Length <= maxSize)
					{
						errLog.Delete();
						errLogBackup.MoveTo(errLog.FullName);
					}
				}
			}
		}

		public static string ErrorLogFilePath 
		{
			get { return Application.UserAppDataPath + @"\obbetec_error.log"; }
		}

		public static ErrorSeverity ErrorLogLevel
		{
			get { return _logLvl; }
			set { _logLvl = value; }
		}

		/// <summary>
		/// Only severities strictly above ErrorLogLevel are written. With the default Notification,
		/// Notification entries are dropped and Normal or higher appear as "&lt;time&gt;,
		/// Warning]&gt; text". Write errors are swallowed, so logging never throws.
		/// </summary>
		public static void AddErrorEntry(string errorLogEntry, ErrorSeverity lvl)
		{
			if (lvl > ErrorLogLevel)
			{
				try
				{
					ErrorStream.WriteLine(DateTime.Now.ToString() + ", " + 
						lvl.ToString() + "]> " + errorLogEntry);
					ErrorStream.Flush();
				}
				catch
				{
				}
			}
		}

		public static FHPluginManager PluginManager
		{
			get { return _pluginManager; }
			// Assigning a different manager disposes the current one first; assigning the same
			// instance does nothing.
			set 
			{ 
				if (_pluginManager != value)
				{
					_pluginManager.Dispose();
					_pluginManager = null;
					_pluginManager = value;
				}
			}
		}

		/// <summary>
		/// All steps share one try, so an exception in one skips the later ones. Reading
		/// ErrorStream here opens the log if it was closed, only to close it again.
		/// </summary>
		private void Application_ApplicationExit(object sender, EventArgs e)
		{
			try
			{
				SaveConfig();
				ClearUserFontsTempFolder();
				ErrorStream.Close();
			}
			catch
			{
			}
		}
	}
}
