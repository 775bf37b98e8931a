/*
 * Message severities; the element view model maps each to a brush.
 */
namespace Jaltelio.DST.Activities.Messages.ViewModels
{
    public enum MessageType
    {
        Info,
        Success,
        Warning,
        Alert
    }
}
