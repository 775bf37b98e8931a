/*
 * Transient-exported form property view model that adds nothing to FormPropertyViewModelBase.
 */
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    [Export(ComponentLifeStyle.Transient)]
    public class DefaultFormPropertyViewModel : FormPropertyViewModelBase
    {
        public DefaultFormPropertyViewModel()
        {
        }
    }
}
