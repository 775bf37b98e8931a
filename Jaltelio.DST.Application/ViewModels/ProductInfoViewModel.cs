/*
 * Shows one product by title and offers an open command, which hands the product to the nearest
 * ProductsWorkspaceAreaViewModel ancestor to open.
 */
using System.Threading.Tasks;

using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class ProductInfoViewModel : ViewModelBase< IProduct >
    {
        #region Construction and Destruction

        public ProductInfoViewModel()
        {
            OpenCommand = Commands.CreateAsyncCommand( name: "open", execute: OnOpenProductAsync );
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Reads through Model.Meta, so both must be set before the title is bound.
        /// </summary>
        public string Title => Model.Meta.Title;

        public ICommand OpenCommand { get; }

        #endregion


        #region Event Handlers

        private async Task OnOpenProductAsync()
        {
            // includeCurrent: false skips this view model itself; opening is left to the ancestor
            // page.
            var productsWorkspaceArea = this.FindAncestorViewModelOfType<ProductsWorkspaceAreaViewModel>( includeCurrent: false );

            await productsWorkspaceArea.OpenProductAsync( Model );
        }

        #endregion
    }
}
