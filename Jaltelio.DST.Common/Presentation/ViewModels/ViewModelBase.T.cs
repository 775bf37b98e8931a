namespace Jaltelio.DST.Presentation.ViewModels
{
    /// <summary>
    /// Represents the base implementation of <see cref="IViewModel{TModel}"/>.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    public abstract class ViewModelBase<TModel> : ViewModelBase, IViewModel<TModel>
    {
        public new TModel Model
        {
            // Throws InvalidCastException when the model given at creation is not a TModel.
            get => (TModel)base.Model;
            protected set => base.Model = value;
        }
    }
}
