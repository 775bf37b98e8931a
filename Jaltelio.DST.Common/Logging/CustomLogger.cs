using System;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Logging
{
    /// <summary>
    /// A logger that hands every entry to a callback.
    /// </summary>
    public class CustomLogger : ILogger
    {
        //  Constructor
        //
        public CustomLogger(
            Action<LogLevel, Exception, JObject, string> write)
        {
            this.write = write;
        }


        //  Methods
        //
        public void Write(
            LogLevel level,
            Exception e,
            JObject metadata,
            string message)
        {
            // Each entry goes straight to the callback on the calling thread, with no filtering by
            // level.
            write(level, e, metadata, message);
        }


        //  Fields
        //
        private readonly Action<LogLevel, Exception, JObject, string> write;
    }
}
