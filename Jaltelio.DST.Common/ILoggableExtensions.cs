/*
 * Gives every ILoggable five log methods named after their levels. All of them go through Write,
 * which gets the logger for the object's runtime type from LogManager.Current. Write then passes
 * the level, exception, metadata and message on to that logger.
 */
using System;
using System.ComponentModel;
using Jaltelio.DST.Logging;

/// <summary>
/// The log methods of every <see cref="ILoggable"/> (global namespace, so that every caller finds them).
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class ILoggableExtensions
{
    public static void LogError(this ILoggable self, string message) => Write(self, LogLevel.Error, null, message);

    /// <summary>
    /// The exception's own message becomes the log text, and a null exception gives a null message.
    /// </summary>
    public static void LogError(this ILoggable self, Exception exception) => Write(self, LogLevel.Error, exception, exception?.Message);

    public static void LogError(this ILoggable self, Exception exception, string message) => Write(self, LogLevel.Error, exception, message);

    public static void LogWarning(this ILoggable self, string message) => Write(self, LogLevel.Warning, null, message);

    public static void LogInfo(this ILoggable self, string message) => Write(self, LogLevel.Info, null, message);

    public static void LogDebug(this ILoggable self, string message) => Write(self, LogLevel.Debug, null, message);

    public static void LogVerbose(this ILoggable self, string message) => Write(self, LogLevel.Verbose, null, message);

    private static void Write(ILoggable self, LogLevel level, Exception exception, string message)
    {
        // Metadata is attached only when the logging object also implements ILogMetadataProvider;
        // otherwise null is passed on.
        var metadata = (self as ILogMetadataProvider)?.GetMetadata();

        LogManager.Current
            .GetLogger(self?.GetType())
            .Write(level, exception, metadata, message);
    }
}
