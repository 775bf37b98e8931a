/*
 * Asynchronously decodes a log file at one path into another, with the log type given as a string.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Framework {
    public interface IAlarmLogServices {
        Task DecodePareoLog(string inputFilePath, string outputFilePath, string logType);
    }
}
