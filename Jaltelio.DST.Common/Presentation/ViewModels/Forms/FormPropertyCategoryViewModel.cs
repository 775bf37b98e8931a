/*
 * Groups form property view models under a category name, reading them through a supplied delegate
 * each time instead of holding a list. Setup must run before IsVisible or FormPropertyViewModels
 * is read, because both call that delegate. Refresh tells bindings to re-read IsVisible.
 */
using System;
using System.Linq;

using System.Collections.Generic;

using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class FormPropertyCategoryViewModel : ViewModelBase
    {
        #region Fields

        private Func<IEnumerable<IFormPropertyViewModel>> getFormPropertyViewModels;

        #endregion
        #region Properties

        /// <summary>
        /// The category is visible when at least one of its properties is, so an empty category is
        /// hidden.
        /// </summary>
        public bool IsVisible => this.getFormPropertyViewModels().Any(v => v.IsVisible);

        #endregion
        #region Methods

        public void Setup(String categoryName, Func<IEnumerable<IFormPropertyViewModel>> getFormPropertyViewModels)
        {
            this.CategoryName = categoryName;
            this.getFormPropertyViewModels = getFormPropertyViewModels;
        }

        public void Refresh()
        {
            this.NotifyPropertyChanged(nameof(this.IsVisible));
        }

        #endregion
        #region Category

        public string CategoryName { get; private set; }
        public IEnumerable<IFormPropertyViewModel> FormPropertyViewModels => this.getFormPropertyViewModels();

        #endregion
    }
}
