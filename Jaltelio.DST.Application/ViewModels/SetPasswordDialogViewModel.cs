/*
 * Dialog with a single required password field, titled by the localized "SetPassword" string and
 * with no validator attached.
 */
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Dialog;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(ComponentLifeStyle.Transient)]
    public class SetPasswordDialogViewModel : DialogViewModelBase
    {
        private string _password;

        public override string Title => Strings.Get("SetPassword");

        [FormProperty("Password", "", ShowIsRequiredText = true)]
        public string Password { get { return _password; } set { SetPropertyBackingField(ref _password, value); } }
    }
}
