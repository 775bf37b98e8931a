namespace Jaltelio.DST.Activities.Display.ViewModels
{
    public enum MessageType
    {
        Info,
        Success,
        Warning,
        Alert
    }
}
