using Newtonsoft.Json.Linq;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    /// <summary>
    /// Represents the base implementation of <see cref="IViewModel"/> for forms,
    /// that is models whose form properties are exposed in the UI.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class FormViewModelBase : FormViewModelBase<object>
    {        
    }
}
