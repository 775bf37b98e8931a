using System.Collections.Generic;
using System.Threading.Tasks;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework;

namespace Jaltelio.DST.Application.ViewModels
{
    /// <summary>
    /// The products area. Its list is rebuilt from IProductServices each time the area is
    /// activated.
    /// </summary>
    [Export]
    public class ProductsWorkspaceAreaViewModel : WorkspaceAreaViewModel
    {
        #region Fields

        /// <summary>
        /// AllowDefault lets composition succeed without an IProductServices implementation, and in
        /// that case this stays null.
        /// </summary>
        [Import(AllowDefault = true)]
        private readonly IProductServices productServices;

        /// <summary>
        /// This is created in Initialize and synchronized on every activation. It stays null until
        /// Initialize has run.
        /// </summary>
        private ISynchronizableViewModelCollection<ProductInfoViewModel> productInfoViewModels;

        #endregion
        #region Properties

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption
        {
            get { return this.Strings.Get("Products"); }
        }

        /// <summary>
        /// Gets the product info view models.
        /// </summary>
        public IEnumerable<ProductInfoViewModel> ProductInfoViewModels
        {
            get { return this.productInfoViewModels; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The collection is built here rather than in the constructor because it reads
        /// productServices. That is an imported field, so it is assigned only after construction.
        /// </summary>
        [Initialize]
        void Initialize()
        {
            // Create the synchronizable view model collection.
            this.productInfoViewModels = this
                .GetSynchronizableViewModelCollectionFactory<ProductInfoViewModel>()
                .CreateCollection<IProduct>(
                    async () => this.productServices.GetProducts()
                );
        }


        /// <summary>
        /// Opens a product.
        /// </summary>
        /// <param name="product"></param>
        internal async Task OpenProductAsync(IProduct product)
        {

        }

        /// <summary>
        /// Called when as the workspace area is activated.
        /// </summary>
        protected override async Task OnActivatedAsync()
        {
            // Base class
            await base.OnActivatedAsync();

            // Update products.
            await this.RefreshProductInfoViewModelsAsync();
        }

        /// <summary>
        /// Refreshes the product info view models.
        /// </summary>
        async Task RefreshProductInfoViewModelsAsync()
        {
            // Update.
            await this.productInfoViewModels.SynchronizeAsync();
        }
        #endregion
    }
}
