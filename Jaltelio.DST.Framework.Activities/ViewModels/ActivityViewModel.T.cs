namespace Jaltelio.DST.Framework.Activities.ViewModels
{
    using System.Threading.Tasks;

    /// <summary>
    /// Base view model for activities with parameters
    /// </summary>
    /// <typeparam name="TParameters"></typeparam>
    public class ActivityViewModel<TParameters> : ActivityViewModel
    {
        /// <summary>
        /// Called to initialize this
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override async Task OnSetupAsync(object parameters) => await this.OnSetupAsync((TParameters)parameters);

        /// <summary>
        /// Called to initialize this with typed parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected virtual async Task OnSetupAsync(TParameters parameters)
        {
        }
    }
}
