using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.IO.Observation
{
    public class FileActionEventArgs : EventArgs
    {
        //  Constructor
        //
        public FileActionEventArgs(
            IEnumerable<IFileActionList> fileActionLists)
        {
            // Copied into an array, so later changes to the source sequence cannot alter what
            // handlers see.
            FileActionLists = fileActionLists.ToArray();
        }


        //  Properties
        //
        /// <summary>
        /// The actions collected per file since the last notification.
        /// </summary>
        public IFileActionList[] FileActionLists { get; }
    }
}
