/*
 * Dialog asking for a new site name, with a nested validator that reports an error when the typed
 * name is already in ExistingSiteNames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Dialog;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(ComponentLifeStyle.Transient)]
    public class CreateSiteDialogViewModel : DialogViewModelBase
    {
        private string siteName;

        /// <summary>
        /// Starts as an empty array, so the validator's Contains call has something to search even
        /// if no caller sets it.
        /// </summary>
        public string[] ExistingSiteNames { get; set; } = new string[0];

        public override string Title => Strings.Get("CreateSite");

        [FormProperty("Name", "", ShowIsRequiredText = true, Validator = typeof(SiteNameValidator))]
        public string SiteName { get { return siteName; } set { SetPropertyBackingField(ref siteName, value); } }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return "create-site-dialog";
        }

        class SiteNameValidator : FormPropertyValidatorBase<CreateSiteDialogViewModel>
        {
            public override IEnumerable<FormPropertyValidation> Validate()
            {
                // Exact, case-sensitive match: with existing names {"North"}, "North" fails while
                // "north" passes.
                if (Context.ExistingSiteNames.Contains(Context.SiteName))
                {
                    yield return new FormPropertyValidation(FormPropertyValidationStatus.Error, string.Format(Context.Strings.Get("ThisNameAlreadyExist"), Context.SiteName));
                }
            }
        }
    }
}
