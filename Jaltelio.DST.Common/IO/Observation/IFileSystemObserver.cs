/*
 * Observes a path and raises FileAction events; Timeout is a settable int, and callers invoke
 * FlushActions explicitly.
 */
using System;
using System.IO;

namespace Jaltelio.DST.IO.Observation
{
	public interface IFileSystemObserver
	{
		#region properties

		string Path { get; }
		int Timeout { get; set; }

		#endregion properties

		#region events

		event EventHandler<FileActionEventArgs> FileAction;

		#endregion events

		#region methods

		void FlushActions();

		#endregion methods
	}
}
