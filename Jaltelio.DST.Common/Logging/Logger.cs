/*
 * Sends each log entry to every logger that the providers gave for one scope. The level-named
 * helpers all go through Write, passing no metadata. An exception thrown by one target is
 * swallowed, so the remaining targets still get the entry and the caller never sees the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Logging
{
    /// <summary>
    /// Writes the entries of one scope to every logger provider of its <see cref="LogManager"/>.
    /// </summary>
    public class Logger : ILogger
    {
        //  Constructor
        //
        internal Logger(
            IEnumerable<ILogger> loggers)
        {
            // Copied once, so the set of targets stays fixed for the life of this logger.
            this.loggers = loggers.ToArray();
        }


        //  Methods
        //
        public void Write(
            LogLevel level,
            Exception e,
            JObject metadata,
            string message)
        {
            foreach (var logger in loggers)
            {
                try
                {
                    logger.Write(level, e, metadata, message);
                }
                catch
                {
                    // A failing log target must not break the caller.
                }
            }
        }

        public void Error(string message) => Write(LogLevel.Error, null, null, message);

        /// <summary>
        /// The exception's own message becomes the entry text. A null exception gives a null
        /// message instead of throwing.
        /// </summary>
        public void Error(Exception e) => Write(LogLevel.Error, e, null, e?.Message);

        public void Error(Exception e, string message) => Write(LogLevel.Error, e, null, message);

        public void Warning(string message) => Write(LogLevel.Warning, null, null, message);

        public void Info(string message) => Write(LogLevel.Info, null, null, message);

        public void Debug(string message) => Write(LogLevel.Debug, null, null, message);

        public void Verbose(string message) => Write(LogLevel.Verbose, null, null, message);


        //  Fields
        //
        private readonly ILogger[] loggers;
    }
}
