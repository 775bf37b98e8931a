/*
 * Wizard page reached when a chosen application method needs a serial port. At creation it lists
 * the available port names, preselects the first one, and copies each selection to
 * Model.SerialPort. Next is enabled only while a port is selected and always leads to the summary
 * page.
 */
using System;
using System.Linq;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.IO.Ports;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Forms;
using Jaltelio.DST.Presentation.ViewModels.Wizard;


namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    [Export]
    public class SelectPortPageViewModel : WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>
    {
        private SelectableOption<string> selectedPortOption;
        private SelectableOption<string>[] availablePortsOptions;

        public SelectPortPageViewModel()
        {
            IsFinishAvailable = false;
            IsCloseAvailable = false;
        }

        public override string Title
        {
            get { return Strings.Get(@"SelectPort"); }
        }

        public override bool CanMoveNext
        {
             get
            { 
                // If no ports were found, the selection stays null and Next stays disabled.
                return selectedPortOption != null;
            }
        }

        public override Type GetNextPageViewModelType()
        {
            return typeof(ReadyToInstallFirmwarePackagePageViewModel);
        }

        [FormProperty("Port", Options = typeof(PortOptions), ShowIsRequiredText = true)]
        private SelectableOption<string> SelectedPortOption
        {
            get { return selectedPortOption; }
            set { SetPropertyBackingField(ref selectedPortOption, value, OnSelectedPortChanged); }
        }
        
        protected override void OnCreated()
        {
            // The port list is read only here, at creation, so ports that appear later are not
            // offered on this instance.
            availablePortsOptions = SerialPortHelper.GetPortNames()
                .Select(p => new SelectableOption<string>(p, p))
                .ToArray();

            // This goes through the property rather than the field so that OnSelectedPortChanged
            // can copy the default into Model.SerialPort. With no ports, the default is null.
            SelectedPortOption = availablePortsOptions.FirstOrDefault();

            base.OnCreated();
        }

        private void OnSelectedPortChanged()
        {
            // The null-conditional writes null to Model.SerialPort when the selection is cleared.
            Model.SerialPort = selectedPortOption?.Value;
        }

        private class PortOptions : FormPropertyOptionsProviderBase<SelectPortPageViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions()
            {
                // Each option uses the port name as both its label and its value.
                return Context.availablePortsOptions;
            }
        }
    }
}
