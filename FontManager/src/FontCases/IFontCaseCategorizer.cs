/*
 * Base for all the categorizers. A subclass maps a font to category keys, and AddMember files the
 * font into one list per key in Category2MemberList. Callers add every font, then SortCategories
 * orders each list by friendly name and then style, and Dispose empties every list and the table.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace ObbeTec.Plugins.FontCases
{
	public abstract class IFontCaseCategorizer: IDisposable
	{
		public static DefaultFontCaseSorter _sorter = new DefaultFontCaseSorter ();

		/// <summary>
		/// Keys are whatever GetCategories returns, strings or enum values, and each maps to an
		/// ArrayList of FontCase; a font can sit in several lists at once.
		/// </summary>
		public Hashtable Category2MemberList = new Hashtable (20, 0.7f);

		public class DefaultFontCaseSorter: IComparer
		{
			public int Compare(Object x, Object y)
			{
				int nRes = 0;

				try
				{
					FontCase fcX = (FontCase)x;
					FontCase fcY = (FontCase)y;
                              
					nRes = fcX.FriendlyName.CompareTo(fcY.FriendlyName);
                              
					if (nRes==0)
						nRes= fcX.Style.CompareTo(fcY.Style);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine ("DefaultFontCaseSorter: {0}", ex.ToString ());
				}

				// If a cast or comparison throws, the error is logged and 0 is returned, so the
				// pair counts as equal.
				return nRes;
			}
		}


		/// <summary>
		/// Return an ArrayList of the categories the font belongs to
		/// </summary>
		public abstract ArrayList GetCategories (FontCase fc);

		public abstract String  Name();
		public abstract String  GetCategoryName  (String CatName, FontCase fc);


		public virtual void SortCategories ()
		{
			this.SortCategories (null);
		}

           
		public virtual void SortCategories (IComparer sorter)
		{
			if (sorter==null)
				sorter = _sorter;
			
			IDictionaryEnumerator iter = this.Category2MemberList.GetEnumerator ();
			while (iter.MoveNext ())
			{
				ArrayList members = (ArrayList)iter.Value;
				members.Sort(sorter);
			}
		}

           
		public virtual void AddMember (FontCase fc)
		{
			ArrayList list = this.GetCategories (fc);
			if (list!=null)
			{
				foreach (Object o in list)
					this.AddMember (o, fc);
			}
		}
           
		public virtual void AddMember (Object category, FontCase fc)
		{
			// A missing key yields null, so the first member of a category creates its list;
			// adding the same font twice stores it twice.
			ArrayList list = (ArrayList)Category2MemberList [category];
			if (list==null)
				list = new ArrayList (20);

			list.Add (fc);

			Category2MemberList [category] = list;
		}

        
		public virtual void Dispose()
		{
			IDictionaryEnumerator iter = this.Category2MemberList.GetEnumerator ();
			while (iter.MoveNext ())
			{
				ArrayList members = (ArrayList)iter.Value;
				if (members!=null)
				{
					members.Clear ();
					members = null;
				}
			}          
			this.Category2MemberList.Clear ();
		}
	}
}
