// Stand-in for the MoleZip zip component that FontCaseListBox uses to read dropped .zip archives.
// Only the members the program calls are here; the reading is handed on to System.IO.Compression.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace MoleZip
{
	/// <summary>Walks the records of an open archive: Next moves on, value is the entry's name.</summary>
	public interface IRecordsEnumerator
	{
		bool Next();
		void Reset();
		object value { get; }
	}

	public class ZipFileClass
	{
		ZipArchive _archive;

		/// <summary>Opens the archive at path for reading, the only way the program opens one.</summary>
		public void Open(string path, bool writable)
		{
			_archive = ZipFile.OpenRead(path);
		}

		public IRecordsEnumerator Enumerate()
		{
			List<string> names = new List<string>();
			foreach (ZipArchiveEntry entry in _archive.Entries)
				names.Add(entry.FullName);
			return new RecordsEnumerator(names);
		}

		/// <summary>Writes the entry named entryName to destFile.</summary>
		public void Extract(string entryName, string destFile)
		{
			ZipArchiveEntry entry = _archive.GetEntry(entryName);
			if (entry == null)
				throw new FileNotFoundException("No entry " + entryName + " in the archive", entryName);
			entry.ExtractToFile(destFile);
		}

		/// <summary>Closes the archive, if one was opened.</summary>
		public void Close()
		{
			if (_archive != null)
				_archive.Dispose();
			_archive = null;
		}

		class RecordsEnumerator : IRecordsEnumerator
		{
			readonly List<string> _names;
			int _index = -1;

			public RecordsEnumerator(List<string> names)
			{
				_names = names;
			}

			public bool Next()
			{
				if (_index < _names.Count)
					_index++;
				return _index < _names.Count;
			}

			public void Reset()
			{
				_index = -1;
			}

			public object value
			{
				get { return _index >= 0 && _index < _names.Count ? _names[_index] : null; }
			}
		}
	}
}
