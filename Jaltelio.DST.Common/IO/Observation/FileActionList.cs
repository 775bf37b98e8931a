/*
 * Keeps the ordered history of actions seen for one file, one entry per notification, so repeats
 * such as two modifications stay as two entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Jaltelio.DST.IO.Observation
{
    public class FileActionList : IFileActionList
    {
        //  Constructor
        //
        public FileActionList(
            FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }


        //  Properties
        //
        public FileInfo FileInfo { get; }

        /// <summary>
        /// Counts recorded actions, not distinct kinds; the observer leaves out lists whose count
        /// is zero when it flushes.
        /// </summary>
        public int Count => actions.Count;


        //  Methods
        //
        public void FileAdded() => actions.Add(FileAction.Added);

        public void FileRemoved() => actions.Add(FileAction.Removed);

        public void FileModified() => actions.Add(FileAction.Modified);

        public void Clear() => actions.Clear();

        public IEnumerator<FileAction> GetEnumerator() => actions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();


        //  Fields
        //
        private readonly List<FileAction> actions = new List<FileAction>();
    }
}
