/*
 * Debounces file system events for one directory. Each watcher event is recorded under its full
 * path in a shared dictionary and restarts a one-shot timer. When the timer fires, FlushActions
 * takes the collected lists and raises FileAction once with all of them. The dictionary is guarded
 * by a lock because watcher events and the timer callback can run on different threads. A missing
 * directory leaves the observer without a watcher, so it reports nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.IO.Observation
{
    /// <summary>
    /// Watches a directory and reports the collected file actions once no new action came for <see cref="Timeout"/> milliseconds.
    /// </summary>
    public class FileSystemObserver : DisposableBase, IFileSystemObserver
    {
        //  Constructor
        //
        public FileSystemObserver(
            string path,
            bool includeSubdirectories)
        {
            Path = path;

            // The timer is created before the directory check so that OnDispose can dispose it
            // unconditionally; it does not fire until Change is called.
            timer = new Timer(_ => FlushActions());

            if (!Directory.Exists(path))
            {
                this.LogWarning($"Unable to observe directory \"{path}\": it does not exist.");
                return;
            }

            watcher = new FileSystemWatcher(path)
            {
                IncludeSubdirectories = includeSubdirectories,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
            };
            watcher.Created += (s, e) => AddAction(e.FullPath, l => l.FileAdded());
            watcher.Deleted += (s, e) => AddAction(e.FullPath, l => l.FileRemoved());
            watcher.Changed += (s, e) => AddAction(e.FullPath, l => l.FileModified());
            // A rename is split into a removal of the old path and an addition of the new one, so
            // each path's list stays meaningful on its own.
            watcher.Renamed += (s, e) =>
            {
                AddAction(e.OldFullPath, l => l.FileRemoved());
                AddAction(e.FullPath, l => l.FileAdded());
            };
            watcher.EnableRaisingEvents = true;
        }


        //  Properties
        //
        public string Path { get; }

        public int Timeout { get; set; } = 500;


        //  Events
        //
        public event EventHandler<FileActionEventArgs> FileAction;


        //  Methods
        //
        public void FlushActions()
        {
            IFileActionList[] lists;
            lock (actionLists)
            {
                // Snapshot and clear happen under one lock, so actions that arrive while handlers
                // run go into fresh lists for the next flush.
                lists = actionLists.Values.Where(l => l.Count > 0).ToArray();
                actionLists.Clear();
            }

            if (lists.Length == 0)
                return;

            try
            {
                // Handler exceptions are logged instead of rethrown, because this runs on the
                // timer's thread where nothing would catch them.
                FileAction?.Raise(this, new FileActionEventArgs(lists));
            }
            catch (Exception e)
            {
                this.LogError(e, $"An error occurred while handling file actions in \"{Path}\".");
            }
        }


        //  Implementation
        //
        private void AddAction(
            string fullPath,
            Action<IFileActionList> add)
        {
            lock (actionLists)
            {
                if (!actionLists.TryGetValue(fullPath, out var list))
                {
                    list = new FileActionList(new FileInfo(fullPath));
                    actionLists.Add(fullPath, list);
                }

                add(list);
            }

            // Each action pushes the due time Timeout ms forward and disables repeats, so with
            // Timeout 500, actions at 0 and 300 ms flush together at 800 ms. The name is fully
            // qualified because the Timeout property hides System.Threading.Timeout.
            timer.Change(Timeout, System.Threading.Timeout.Infinite);
        }

        protected override void OnDispose()
        {
            // watcher is null when the directory did not exist at construction.
            watcher?.Dispose();
            timer.Dispose();

            base.OnDispose();
        }


        //  Fields
        //
        private readonly FileSystemWatcher watcher;
        private readonly Timer timer;
        private readonly Dictionary<string, IFileActionList> actionLists = new Dictionary<string, IFileActionList>();
    }
}
