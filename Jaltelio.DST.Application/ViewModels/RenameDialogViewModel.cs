/*
 * Reusable rename dialog whose title and duplicate-name message come from string ids supplied by
 * the caller. Setup must run first: it stores both ids and copies the existing names into an
 * array. The nested validator checks the entered name against that array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Dialog;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(ComponentLifeStyle.Transient)]
    public class RenameDialogViewModel : DialogViewModelBase
    {
        private string name;
        private string titleStringId;
        private string anotherUsageStringId;

        public string[] ExistingNames { get; private set; } = new string[0];

        public override string Title => Strings.Get(titleStringId);

        public void Setup(string titleStringId, string anotherUsageStringId, IEnumerable<string> existingNames)
        {
            this.titleStringId = titleStringId;
            this.anotherUsageStringId = anotherUsageStringId;
            // ToArray takes a snapshot, so later changes to the caller's sequence do not affect
            // validation.
            ExistingNames = existingNames.ToArray();
        }

        [FormProperty("Name", "", ShowIsRequiredText = true, Validator = typeof(NameValidator), IsSelectionRequestEnabled = true)]
        public string Name { get { return name; } set { SetPropertyBackingField(ref name, value); } }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return "rename-site-dialog";
        }

        class NameValidator : FormPropertyValidatorBase<RenameDialogViewModel>
        {
            public override IEnumerable<FormPropertyValidation> Validate()
            {
                if (Context.ExistingNames.Contains(Context.Name))
                {
                    // The localized text found under anotherUsageStringId is formatted with the
                    // entered name as argument {0}, so that text may use the placeholder to show
                    // the name.
                    string message = string.Format(Context.Strings.Get(Context.anotherUsageStringId), Context.Name);
                    yield return new FormPropertyValidation(FormPropertyValidationStatus.Error, message);
                }
            }
        }
    }
}
