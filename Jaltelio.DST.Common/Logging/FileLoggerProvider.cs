/*
 * Gives each scope a CustomLogger whose entries all go to one Write method shared by the provider.
 * Entries above the maximum level are dropped. The rest become one text line with optional compact
 * metadata and exception text, appended to the file named after the entry's day.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Logging
{
    /// <summary>
    /// Writes all log entries to one text file per day ("yyyy-MM-dd.log") in a directory.
    /// </summary>
    public class FileLoggerProvider : ILoggerProvider
    {
        //  Constructor
        //
        public FileLoggerProvider(
            string directoryPath,
            LogLevel maximumLevel = LogLevel.Debug)
        {
            DirectoryPath = directoryPath;
            this.maximumLevel = maximumLevel;
        }


        //  Properties
        //
        public string DirectoryPath { get; }


        //  Methods
        //
        public ILogger GetLogger(
            string scope)
        {
            return new CustomLogger((level, e, metadata, message) => Write(scope, level, e, metadata, message));
        }

        public void Dispose()
        {
        }


        //  Implementation
        //
        private void Write(
            string scope,
            LogLevel level,
            Exception e,
            JObject metadata,
            string message)
        {
            if (level > maximumLevel)
                return;

            // One timestamp sets both the line and the file name, so an entry written just after
            // midnight lands in the file of the day it carries.
            var now = DateTime.Now;
            var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {scope}: {message}";

            if (metadata != null)
                line += " " + metadata.ToString(Formatting.None);

            // The exception text, including its stack trace, follows on its own lines.
            if (e != null)
                line += Environment.NewLine + e;

            // The lock serializes appends from all loggers of this provider; the directory is
            // created on every write, so a deleted directory comes back.
            lock (writeLock)
            {
                Directory.CreateDirectory(DirectoryPath);
                File.AppendAllText(Path.Combine(DirectoryPath, $"{now:yyyy-MM-dd}.log"), line + Environment.NewLine);
            }
        }


        //  Fields
        //
        private readonly LogLevel maximumLevel;
        private readonly object writeLock = new object();
    }
}
