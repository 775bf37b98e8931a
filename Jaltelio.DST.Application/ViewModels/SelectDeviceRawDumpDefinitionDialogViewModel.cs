/*
 * Lets the user pick one of the device product's raw dump definitions, limited to those whose
 * protocol matches the device's current connection profile. OnCreated builds the option array
 * once, and RawDumpDefinitionOptions hands it to the form. The chosen definition is read back
 * through SelectedRawDumpDefinition, which is null while nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Services.Domain;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Services.Storage;
using Jaltelio.DST.Ioc;


namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class SelectDeviceRawDumpDefinitionDialogViewModel : DialogViewModelBase<Device>
    {
        private SelectableOption<IDeviceRawDumpDefinition> selectedRawDumpDefinitionOption;
        private SelectableOption<IDeviceRawDumpDefinition>[] availableRawDumpDefinitionOptions;

        public override string Title => "Select raw dump";

        public IDeviceRawDumpDefinition SelectedRawDumpDefinition => selectedRawDumpDefinitionOption?.Value;

        [FormProperty("Raw Dump", ShowIsRequiredText = true, Options = typeof(RawDumpDefinitionOptions))]
        SelectableOption<IDeviceRawDumpDefinition> SelectedProductOption
        {
            get => selectedRawDumpDefinitionOption;
            set => SetPropertyBackingField( ref selectedRawDumpDefinitionOption, value );
        }

        protected override void OnCreated()
        {
            // When Model.Connection is null the comparison is against null, so only definitions
            // whose Protocol equals null are kept. The array is filled before base.OnCreated()
            // runs.
            availableRawDumpDefinitionOptions = Model.Product.RawDumpDefinitions.Where( d => d.Protocol == Model.Connection?.Profile.Protocol ).Select( d => new SelectableOption<IDeviceRawDumpDefinition>( d.Title, d ) ).ToArray();
            base.OnCreated();
        }

        private class RawDumpDefinitionOptions : FormPropertyOptionsProviderBase<SelectDeviceRawDumpDefinitionDialogViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions() => Context.availableRawDumpDefinitionOptions;
        }
    }
}
