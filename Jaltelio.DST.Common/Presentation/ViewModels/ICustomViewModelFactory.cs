/*
 * Factory that builds a view model from a model and a parent view model. The covariant type
 * parameter lets it stand in where a factory of a base view model type is expected.
 */
using Jaltelio.DST.FactoryModel;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface ICustomViewModelFactory<out TViewModel> : IFactory<TViewModel> where TViewModel : class, IViewModel
	{
		#region methods

		TViewModel CreateViewModel<TModel>(TModel model, IViewModel parentViewModel) where TModel : class;

		#endregion methods
	}
}
