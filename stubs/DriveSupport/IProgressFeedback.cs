// Stand-in for the DriveSupport (Optibus drive) library: the progress sink a firmware application reports to.
namespace DriveSupport
{
    public interface IProgressFeedback
    {
        int Minimum { get; set; }

        int Maximum { get; set; }

        int Current { get; set; }

        string Title { get; set; }

        string Message { get; set; }

        bool Cancel { get; }

        bool IsEnabled { get; set; }

        bool HideProgressBar { get; set; }
    }
}
