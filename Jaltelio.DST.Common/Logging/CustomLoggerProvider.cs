using System;

namespace Jaltelio.DST.Logging
{
    /// <summary>
    /// A logger provider that creates the logger of each scope through a callback.
    /// </summary>
    public class CustomLoggerProvider : ILoggerProvider
    {
        //  Constructor
        //
        public CustomLoggerProvider(
            Func<string, ILogger> createLogger)
        {
            this.createLogger = createLogger;
        }


        //  Methods
        //
        public ILogger GetLogger(
            string scope)
        {
            // LogManager calls this once per scope and caches the result; a null logger is left
            // out there.
            return createLogger(scope);
        }

        public void Dispose()
        {
        }


        //  Fields
        //
        private readonly Func<string, ILogger> createLogger;
    }
}
