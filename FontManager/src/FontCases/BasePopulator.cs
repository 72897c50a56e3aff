/*
 * Fills a font list box on the calling thread and reports completion through an event.
 * BasePopulator holds the run state: Start clears the dead flag and calls the subclass's Run, and
 * Stop, Pause and Resume flip flags that Run rechecks on every item. FontCaseListPopulator either
 * loads fonts from a file array into the shared list or re-filters an existing list, adding each
 * name the filter regex matches to the list box. When Run ends uncancelled it raises Finished with
 * the list, and the base's own handler marks the job dead again.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;

using ObbeTec.Controls;

namespace ObbeTec.Plugins.FontCases
{
	#region BasePopulator
	public abstract class BasePopulator
	{
		/// <summary>
		/// Starts true, so a job is not alive before Start; Stop and the Finished handler set it
		/// back to true.
		/// </summary>
		protected bool dead = true;
		protected bool pause = false;
		protected Thread t;

		protected ProgressInfo _progress;

		#region ====== Custom delegate ======
		public delegate void FinishedPopulatorHandler(ArrayList fontList, bool reloadCategorizers);
		#endregion

		#region ====== Custom event ======
		private event FinishedPopulatorHandler _finished;
		public event FinishedPopulatorHandler Finished
		{
			add { _finished += value; }
			remove { _finished -= value; }
		}
		#endregion

		public BasePopulator(FinishedPopulatorHandler finishedEventHandler)
		{
			this.Progress = new ProgressInfo(0, 0, 0, true);
			t = new Thread(new ThreadStart(this.Run));
			t.Name = GetType().Name;

			// The base's own handler is subscribed first, so _finished is not null after
			// construction and RaiseFinished calls it without a check; the caller's handler runs
			// after it.
			this._finished += new FinishedPopulatorHandler(BasePopulator_Finished);
			if (finishedEventHandler != null)
				this._finished += finishedEventHandler;
		}

		public abstract void Run();
		#region ====== Accessor methods ======(AM)
		public ProgressInfo Progress
		{
			get { return _progress; }
			set { _progress = value; }
		}
		#endregion

		public void RaiseFinished(ArrayList fontList, bool reloadCat)
		{
			_finished(fontList, reloadCat);
		}

		public bool IsAlive
		{
			// False once the job is stopped, paused or cancelled. Run polls this value: a paused job
			// waits in its loop until Resume, a stopped or cancelled one breaks out of it.
			get { return !dead && !pause && !Progress.Canceled; }
		}
		public void Pause()
		{
			pause = true;
		}
		public void Start()
		{
			dead = false;
			Run();
		}
		public void Stop()
		{
			dead = true;
			Progress.Canceled = true;
		}
		public void Resume()
		{
			pause = false;
		}
		private void BasePopulator_Finished(ArrayList fontList, bool reloadCat)
		{
			dead = true;
		}
	}
	#endregion

	#region FontCaseListPopulator
	public class FontCaseListPopulator : BasePopulator
	{
		public string Filter;
		public ArrayList SyncedFontList = null;
		public ArrayList FontList = null;
		public FileInfo[] FontFiles = null;
		public bool IsRunning = false;
		public FontCaseListBox ListBox = null;
		public bool ReloadCategorizers = false;

		public FontCaseListPopulator(FontCaseListBox listBox, string filter, FileInfo[] fontFiles, ArrayList fonts, bool reloadCategorizers, FinishedPopulatorHandler finishedEventHandler) : base(finishedEventHandler)
		{
			this.ListBox = listBox;
			this.Filter = filter;
			this.FontFiles = fontFiles;
			// SyncedFontList and FontList wrap the same list: loading from files appends through
			// the synchronized wrapper, while re-filtering reads through FontList.
			this.SyncedFontList = ArrayList.Synchronized(fonts);
			this.FontList = fonts;
			this.ReloadCategorizers = reloadCategorizers;
		}

		public override void Run()
		{
			// An invalid Filter pattern makes the Regex constructor throw before the list box is
			// cleared.
			Regex m = new Regex(this.Filter, RegexOptions.ECMAScript | RegexOptions.IgnoreCase);
			int imcr = 0;
			int numFonts = (this.FontFiles == null ? this.SyncedFontList.Count : this.FontFiles.Length);

			Progress.Min = 0;
			Progress.Max = numFonts;
			Progress.Val = Progress.Min;

			// Progress is reported every distProg items: 300 fonts gives 300/15 = 20, 1000 gives
			// 66 capped at 40, and fewer than 15 gives 0, so every item reports.
			int distProg = Math.Min(40, Progress.Max / 15);

			// Make the search box blank (alternative is see if we can clear only the filtered out stuff)
			ListBox.BeginUpdate();
			ListBox.Items.Clear();
			ListBox.EndUpdate();

			for (int i = 0; i < numFonts; i++)
			{
				// Run works on the UI thread, so a paused job keeps its messages coming while it waits.
				while (pause && !dead && !Progress.Canceled)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(10);
				}
				if (!IsAlive)
					break;

				FontCase ft = null;
				if (FontFiles != null)
				{
					FileInfo fi = FontFiles[i];
					if (FontCaseFunctions.IsFileLoadableFont(fi.Name))
					{
						if ((ft = FontCase.FromFile(fi.FullName, FontCase.InstanceType.Private)) != null)
							this.SyncedFontList.Add(ft);
					}
				}
				else
				{
					ft = FontList[i] as FontCase;
				}

				if (ft != null)
				{
					string val = ft.ToString();
					if (m.IsMatch(val))
						ListBox.Items.Add(new FontCaseListBoxItem(val, ft));
				}
				Progress.IncrementValue();

				++imcr;
				if (imcr >= distProg)
				{
					imcr = 0;
					PluginCommon.RaiseUpdateProgress(Progress);
				}
			}
			// The bar is set full even when the loop broke early; Finished is raised only for an
			// uncancelled job, so a stopped job stays dead through Stop.
			Progress.Val = Progress.Max;
			PluginCommon.RaiseUpdateProgress(Progress);

			if (!Progress.Canceled)
				RaiseFinished(this.SyncedFontList, this.ReloadCategorizers);
		}
	}
	#endregion
}
