using Jaltelio.DST.Presentation.ViewModels.Forms;

namespace Jaltelio.DST.Presentation.ViewModels.ChildWindow
{
    /// <summary>
    /// Represents the base implementation of a child window view model.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    /// <seealso cref="FormViewModelBase{TModel}" />
    public abstract class ChildWindowViewModelBase<TModel> : FormViewModelBase<TModel> where TModel : class
    {
        /// <summary>
        /// Gets the title.
        /// </summary>
        public abstract string Title { get; }
    }

    /// <summary>
    /// Represents the base implementation of a child window view model.
    /// </summary>
    /// <seealso cref="ChildWindowViewModelBase{TModel}" />
    public abstract class ChildWindowViewModelBase : ChildWindowViewModelBase<object>
    {
    }
}
