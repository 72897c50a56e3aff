/*
 * Declares the contract every loadable plugin fulfils, plus an ordered severity scale used by the
 * error log.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Text;

namespace ObbeTec.Plugins
{
	/// <summary>
	/// Member order matters, because AddErrorEntry compares severities with &gt;.
	/// </summary>
	public enum ErrorSeverity { None, Notification, Normal, Warning, Important, Error, High, Critical, Severe, Fatal};

	public interface IObbeTecPlugin : IDisposable
	{
		System.Windows.Forms.Control CreateLayout();
		void InitPlugin();
		bool InstallIsCorrupt();
		string GetProductVersion();
		string GetProductName();
		bool IsGUIPlugin();
	}
}
