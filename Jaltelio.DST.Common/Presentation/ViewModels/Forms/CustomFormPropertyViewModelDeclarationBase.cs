/*
 * Lets a subclass pair a view-model type, given as the generic argument, with a test on a form
 * property: Condition hands out the subclass's Evaluate and FormPropertyViewModelType reports that
 * generic argument.
 */
using System;
using Jaltelio.DST.Forms;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    public abstract class CustomFormPropertyViewModelDeclarationBase<TFormPropertyViewModel> : ICustomFormPropertyViewModelDeclaration
    {
        #region Constructors

        protected CustomFormPropertyViewModelDeclarationBase()
        {
        }

        #endregion
        #region To Override

        protected abstract bool Evaluate(IFormProperty formProperty);

        #endregion
        #region ICustomFormPropertyViewModelDeclaration Implementation

        /// <summary>
        /// The delegate is bound to this instance, so each call runs the subclass's Evaluate
        /// override.
        /// </summary>
        public Func<IFormProperty, bool> Condition => this.Evaluate;
        public Type FormPropertyViewModelType => typeof(TFormPropertyViewModel);

        #endregion
    }
}
