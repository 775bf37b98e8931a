/*
 * Sequence of FileAction values for one file, with one method per action kind, a count and Clear.
 */
using System.Collections.Generic;
using System.IO;

namespace Jaltelio.DST.IO.Observation
{
	public interface IFileActionList : IEnumerable<FileAction>
	{
		#region properties

		FileInfo FileInfo { get; }
		int Count { get; }

		#endregion properties

		#region methods

		void FileAdded();
		void FileRemoved();
		void FileModified();

		void Clear();

		#endregion methods
	}
}
