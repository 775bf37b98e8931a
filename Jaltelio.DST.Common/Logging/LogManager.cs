/*
 * Keeps one set of logger providers and hands out one shared Logger per scope name, built from
 * what each provider returns for that scope. Initialize installs the new manager as Current before
 * it disposes the old one, so a reader of Current always gets a manager. Loggers taken from the
 * old manager still write to its providers after they are disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.Logging
{
    public class LogManager : IDisposable
    {
        //  Constructor
        //
        public LogManager(
            IEnumerable<ILoggerProvider> providers)
        {
            // Copied to an array, so the enumerable is read only once and later changes to it do
            // not reach this manager.
            this.providers = providers.ToArray();
        }


        //  Properties
        //
        /// <summary>
        /// The log manager of the application; writes nowhere until <see cref="Initialize"/> is called.
        /// </summary>
        public static LogManager Current { get; private set; } = new LogManager(new ILoggerProvider[0]);

        public IEnumerable<ILoggerProvider> Providers => providers;

        /// <summary>
        /// The folder the file logger writes to, if there is one.
        /// </summary>
        public string FileLogDirectory => providers.OfType<FileLoggerProvider>().FirstOrDefault()?.DirectoryPath;


        //  Methods
        //
        public static void Initialize(
            IEnumerable<ILoggerProvider> providers)
        {
            var previous = Current;
            Current = new LogManager(providers);
            previous.Dispose();
        }

        public Logger GetLogger(
            Type type)
        {
            // A null type maps to the empty scope name, so every null-type caller shares one
            // logger.
            return GetLogger(type?.FullName ?? string.Empty);
        }

        public Logger GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public Logger GetLogger(
            string scope)
        {
            lock (loggersByScope)
            {
                if (!loggersByScope.TryGetValue(scope, out var logger))
                {
                    // Providers that return null for the scope are left out. Logger's ToArray runs
                    // this query while the lock is still held.
                    logger = new Logger(providers.Select(p => p.GetLogger(scope)).Where(l => l != null));
                    loggersByScope.Add(scope, logger);
                }

                return logger;
            }
        }

        public void Dispose()
        {
            foreach (var provider in providers)
                provider.Dispose();
        }


        //  Fields
        //
        private readonly ILoggerProvider[] providers;
        private readonly Dictionary<string, Logger> loggersByScope = new Dictionary<string, Logger>();
    }
}
