/*
 * Backs a dialog in which the user picks one of a device's sessions; the form field gets its
 * choices from the nested SessionOptions, which returns the _availableSessionOptions array, and
 * the chosen session info is read back through SelectedDeviceSessionInfo.
 */
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Services.Domain;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class OpenDeviceSessionDialogViewModel : DialogViewModelBase<IDevice>
    {
        private SelectableOption<DeviceSessionInfo> _selectedSessionOption;
        private readonly SelectableOption<DeviceSessionInfo>[] _availableSessionOptions;

        public override string Title => Strings.Get( "SelectSession" );

        /// <summary>
        /// Unwraps the DeviceSessionInfo from the option currently selected in the form field.
        /// </summary>
        public DeviceSessionInfo SelectedDeviceSessionInfo => SelectedDeviceSessionInfoOption.Value;

        [FormProperty( "Session", ShowIsRequiredText = true, Options = typeof( SessionOptions ) )]
        private SelectableOption<DeviceSessionInfo> SelectedDeviceSessionInfoOption
        {
            get => _selectedSessionOption;
            set => SetPropertyBackingField( ref _selectedSessionOption, value);
        }

        private class SessionOptions : FormPropertyOptionsProviderBase<OpenDeviceSessionDialogViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions() => Context._availableSessionOptions;
        }
    }
}
