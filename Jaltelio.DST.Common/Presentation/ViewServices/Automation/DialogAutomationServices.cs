using System.Collections.Concurrent;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Presentation.ViewServices.Automation
{
    /// <summary>
    /// Answers for the next message boxes, queued by an automation client through the context "dialogs"
    /// (command "push-result" with an answer "Ok", "Cancel", "Yes" or "No"); a message box takes the oldest one.
    /// </summary>
    [Export(typeof(IDialogAutomationServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class DialogAutomationServices : IDialogAutomationServices
    {
        #region Fields

        /// <summary>
        /// A singleton, so one queue of answers serves every window.
        /// </summary>
        [Import(true)]
        private readonly IAutomationServices automationServices;

        private readonly ConcurrentQueue<DialogResult> results = new ConcurrentQueue<DialogResult>();

        #endregion
        #region IDialogAutomationServices Implementation

        /// <summary>
        /// The "dialogs" context exists only after this runs; "pending-result-count" exposes how
        /// many answers are queued.
        /// </summary>
        public Task InitializeAsync()
        {
            this.automationServices.DefineContext("dialogs")
                .WithCommand<DialogAnswer>("push-result", answer => this.results.Enqueue(new DialogResult { Answer = answer }))
                .WithProperty("pending-result-count", () => this.results.Count);

            return Task.CompletedTask;
        }

        public bool TryPopResult(out DialogResult result)
        {
            // False on an empty queue, and the message box is then shown to the user.
            return this.results.TryDequeue(out result);
        }

        #endregion
    }
}
