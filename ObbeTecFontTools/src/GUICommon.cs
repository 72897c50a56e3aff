/*
 * Static helpers and lookup data for the GUI. Font file patterns, font type lookups for an image
 * list, and a loader for resources embedded in the assembly that defines Plugin.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Drawing.Imaging;

using UtilityLibrary;
using UtilityLibrary.Win32;
using ObbeTec.Controls;

using ObbeTec.Plugins;
using ObbeTec.Plugins.FontCases;

namespace ObbeTec.Plugins.ToolForm.GUI {
	public class Common {
		public static Hashtable IconsByExt = new Hashtable(10);
		/// <summary>
		/// Each entry is one file pattern, but "*.pfb|*.pfm" packs two patterns into a single
		/// entry, so an entry can cover more than one extension.
		/// </summary>
		public static string[] FontExtensions = {
													"*.fon", "*.fnt",
													"*.ttf","*.ttc",
													"*.fot",
													"*.otf",
													"*.mmm",
													"*.pfb|*.pfm",
												};

		public static Hashtable FontCharsetStrToIntHash = new Hashtable();
		#region GUI Stuff
		public static ImageList fontTypeList = null;
		/// <summary>
		/// Indexed by font type value, in parallel with FontTypeToText; for example, type 4 gives
		/// image 2 and text "True Type". Index 3 stands for no type, so it holds -1 and an empty
		/// string.
		/// </summary>
		public static int[] FontTypeToImageListIndex = new int[6] { 
																	   4/*Win32FontInfo.System*/, 
																	   0/*Win32FontInfo.Raster*/,
																	   1/*Win32FontInfo.Vector*/,
																	   -1,
																	   2/*Win32FontInfo.TrueType*/,
																	   3/*Installed*/
																  };
		public static string[] FontTypeToText = new string[6]	{
																	"System",
																	"Raster",
																	"Vector",
																	"",
																	"True Type",
																	"Installed"
																};
		#endregion//GUI Stuff

		/// <summary>
		/// Returns null when the resource is missing. The stream stays open because GDI+ reads from
		/// it for as long as the image lives.
		/// </summary>
		public static Image GetEmbeddedImage(string resourceName) {
			Stream imageStream = GetEmbeddedResourceStream(resourceName);
			if (imageStream != null)
				return Image.FromStream(imageStream, true);
			else
				return null;
		}
		/// <summary>
		/// Resources are looked up in the assembly that defines Plugin, under its simple name plus
		/// "." plus resourceName, e.g. "Images.obbetec.ico"; returns null when no such resource
		/// exists.
		/// </summary>
		public static Stream GetEmbeddedResourceStream(string resourceName) {
			Assembly thisAssm = Assembly.GetAssembly(typeof(Plugin));
			AssemblyName thisAssmName = thisAssm.GetName();
			
			return thisAssm.GetManifestResourceStream(thisAssmName.Name+"."+resourceName);
		}
	}
	public class GuiUtils {}
}
