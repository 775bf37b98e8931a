/*
 * Builds one options form per firmware file in the package so the user can pick each file's
 * application method and fill in any options that method adds. Each time the page becomes ready it
 * rebuilds the per-file view models. Changing a file's method rebuilds that file's method-specific
 * child forms and asks the page to re-evaluate navigation. On Next, the page runs its base check
 * and then each file's OnNextAsync in order, which write the chosen method and any child options
 * into a per-file dictionary taken from the page's Model.FileContexts. The next page is the port
 * selection page if any chosen method needs a port, otherwise the summary page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Forms;
using Jaltelio.DST.Presentation.ViewModels.Wizard;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    [Export]
    public class FirmwareFileOptionsPageViewModel : WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>
    {
        /// <summary>
        /// One entry per firmware file, rebuilt from the package each time OnReadyAsync runs.
        /// </summary>
        private readonly ObservableCollection<FirmwareFileOptionsViewModel> _firmwareFileOptionsViewModels = new ObservableCollection<FirmwareFileOptionsViewModel>();

        public FirmwareFileOptionsPageViewModel()
        {
            IsFinishAvailable = false;
            IsCloseAvailable = false;
        }

        public override string Title
        {
            get { return Strings.Get(@"SoftwareFileOptions"); }
        }

        public override Type GetNextPageViewModelType()
        {
            // A single file whose selected method is in PortMethods is enough to route through
            // port selection. For example, one Usb file plus one file using another method still
            // leads to SelectPortPageViewModel.
            if (_firmwareFileOptionsViewModels.Any(vm => vm.IsPortRequired))
                return typeof(SelectPortPageViewModel);

            return typeof(ReadyToInstallFirmwarePackagePageViewModel);
        }

        public IEnumerable<FirmwareFileOptionsViewModel> FirmwareFileOptionsViewModels
        {
            get { return _firmwareFileOptionsViewModels; }
        }

        public override bool CanMoveNext
        {
            get
            {
                // While the list is empty, Next stays disabled. This covers an empty package and
                // the time before OnReadyAsync has filled the list.
                if (_firmwareFileOptionsViewModels.IsEmpty())
                    return false;

                // Next is allowed only when neither a file form nor any of its method-specific
                // child forms reports errors.
                return !_firmwareFileOptionsViewModels.Select(vm => vm.HasErrors ||
                                                                    vm.MethodSpecificOptionsViewModels.Any(v => v.HasErrors))
                                                                  .Any(b => b);
            }
        }

        protected override async Task OnReadyAsync()
        {
            // Clearing first keeps entries from being duplicated if OnReadyAsync runs again.
            _firmwareFileOptionsViewModels.Clear();

            foreach (IFirmwareFile firmwareFile in Model.FirmwarePackage.FirmwareFiles.ToArray())
            {
                FirmwareFileOptionsViewModel fileOptionsViewModel = GetViewModelFactory<FirmwareFileOptionsViewModel>().CreateViewModel(firmwareFile);
                _firmwareFileOptionsViewModels.Add(fileOptionsViewModel);
            }

            // The rebuilt list can change both CanMoveNext and the next-page choice, so navigation
            // state is refreshed afterwards.
            NotifyNavigationOptionsChanged();
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            // The path has the form "<activity automation id>.firmware-file-options-page.<device
            // id>". Each file view model appends this path to its own prefix.
            return WizardViewModel.ActivityViewModel.Model.AutomationId + ".firmware-file-options-page." + WizardViewModel.Device.Id;
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            // The value is a delegate, so the file names are read from the current list whenever
            // the property is evaluated, not fixed at setup time.
            context.WithProperty("file-names", () =>
            {
                return _firmwareFileOptionsViewModels.Select(vm => vm.FileName).ToArray();
            });
        }

        protected override async Task<bool> OnNextAsync()
        {
            // Files are processed in list order. The first one that returns false stops the loop,
            // so later files do not write their contexts.
            if (!(await base.OnNextAsync()))
                return false;

            foreach (var firmwareFileOptionsViewModel in _firmwareFileOptionsViewModels)
            {
                if (!(await firmwareFileOptionsViewModel.OnNextAsync()))
                    return false;
            }

            return true;
        }

        [Export]
        public class FirmwareFileOptionsViewModel : FormViewModelBase<IFirmwareFile>
        {        
            /// <summary>
            /// Methods in this list get an extra OptibusOptionsViewModel form in
            /// UpdateMethodSpecificOptionsViewModels.
            /// </summary>
            private static readonly FirmwareApplicationMethod[] OptibusMethods = { FirmwareApplicationMethod.OptibusIo, FirmwareApplicationMethod.OptibusPS, FirmwareApplicationMethod.OptibusPLC };

            // The methods whose installer opens a serial port of its own
            private static readonly FirmwareApplicationMethod[] PortMethods = OptibusMethods.Concat(new[] { FirmwareApplicationMethod.Smart_FLS, FirmwareApplicationMethod.Usb }).ToArray();

            private readonly ObservableCollection<MethodSpecificOptionsViewModel> _methodSpecificOptionsViewModels = new ObservableCollection<MethodSpecificOptionsViewModel>();

            public string FileName
            {
                // Only the last path segment is used. For example, a path ending in "fw\app.bin"
                // gives "app.bin".
                get { return new System.IO.FileInfo(Model.Path).Name; }
            }

            private SelectableOption<IFirmwareApplicationMethodDescriptor>[] _availableApplicationMethodOptions;
            private SelectableOption<IFirmwareApplicationMethodDescriptor> _selectedApplicationMethod;

            [FormProperty("ApplicationMethod", Options = typeof(ApplicationMethodOptions), ShowIsRequiredText = true)]
            private SelectableOption<IFirmwareApplicationMethodDescriptor> SelectedApplicationMethod
            {
                get { return _selectedApplicationMethod; }
                // Every change of method rebuilds the method-specific child forms through
                // OnSelectedApplicationMethodChanged.
                set { SetPropertyBackingField(ref _selectedApplicationMethod, value, OnSelectedApplicationMethodChanged); }
            }

            public IEnumerable<MethodSpecificOptionsViewModel> MethodSpecificOptionsViewModels
            {
                get { return _methodSpecificOptionsViewModels; }
            }

            public bool IsPortRequired
            {
                // This reads the descriptor of the current selection, so it relies on OnCreated
                // having set a default selection.
                get { return PortMethods.Contains(_selectedApplicationMethod.Value.Method); }
            }

            public Dictionary<string, object> FileContext
            {
                get
                {
                    // On each access the dictionary is looked up in the page's Model.FileContexts,
                    // keyed by this file's IFirmwareFile model. Child forms reach the same
                    // dictionary through MethodSpecificOptionsViewModel.FileContext.
                    return this.FindAncestorViewModelOfType<FirmwareFileOptionsPageViewModel>()
                               .Model.FileContexts
                               .GetValueOrNew(Model);
                }
            }

            protected override void OnCreated()
            {
                // Each option is labelled with the name of its method's enum value.
                _availableApplicationMethodOptions = Model.ApplicationMethods.Select(d => new SelectableOption<IFirmwareApplicationMethodDescriptor>(d.Method.ToString(), d))
                                                                             .ToArray();
                // First() throws if the file offers no application methods. The field is set
                // directly, so the change callback does not run here; instead the child forms are
                // built explicitly after base.OnCreated.
                _selectedApplicationMethod = _availableApplicationMethodOptions.First();

                base.OnCreated();

                UpdateMethodSpecificOptionsViewModels();
            }

            protected override async Task<string> GetAutomationContextPathAsync()
            {
                var pageAutomationContextPath = await this.FindAncestorViewModelOfType<FirmwareFileOptionsPageViewModel>()
                        .GetAutomationContextPathAsync();
                    
                // For example, a file named app.bin gives "file-option.app.bin." followed by the
                // page path.
                return "file-option." + FileName + "." + pageAutomationContextPath;
            }

            private void OnSelectedApplicationMethodChanged()
            {
                UpdateMethodSpecificOptionsViewModels();
            }

            /// <summary>
            /// Because this method is async void, callers do not wait for it. Optibus methods get
            /// exactly one OptibusOptionsViewModel and other methods get none. The method waits
            /// until the children are ready and then notifies the page, so CanMoveNext takes their
            /// errors into account. If no ancestor page is found, the notification is skipped.
            /// </summary>
            public async void UpdateMethodSpecificOptionsViewModels()
            {
                _methodSpecificOptionsViewModels.Clear();

                if (OptibusMethods.Contains(_selectedApplicationMethod.Value.Method))
                {
                    _methodSpecificOptionsViewModels.Add(GetViewModelFactory<OptibusOptionsViewModel>().CreateViewModel(Model));
                }

                await _methodSpecificOptionsViewModels.Select(vm => vm.IsReadyAsync).WhenAll();

                this.FindAncestorViewModelOfType<FirmwareFileOptionsPageViewModel>()?.NotifyNavigationOptionsChanged();
            }

            public async Task<bool> OnNextAsync()
            {
                // "selected-method" is written for every file before the children run, even when
                // the file has no children.
                FileContext.AddOrReplace("selected-method", _selectedApplicationMethod.Value.Method);

                foreach (var methodSpecificOptionsViewModel in _methodSpecificOptionsViewModels)
                {
                    if (!(await methodSpecificOptionsViewModel.OnNextAsync()))
                        return false;
                }

                return true;
            }

            private class ApplicationMethodOptions : FormPropertyOptionsProviderBase<FirmwareFileOptionsViewModel>
            {
                protected override IEnumerable<object> GetOptions()
                {
                    // Context is the FirmwareFileOptionsViewModel that owns the form, so each file
                    // lists only its own methods.
                    return Context._availableApplicationMethodOptions;
                }
            }
        }

        /// <summary>
        /// Base class for forms that belong to a single application method. It shares its parent
        /// file's FileContext dictionary.
        /// </summary>
        public abstract class MethodSpecificOptionsViewModel : FormViewModelBase<IFirmwareFile>
        {
            public Dictionary<string, object> FileContext
            {
                get
                {
                    return this.FindAncestorViewModelOfType<FirmwareFileOptionsViewModel>().FileContext;
                }
            }

            protected override void OnFormPropertyChanged(IFormPropertyViewModel formPropertyViewModel)
            {
                base.OnFormPropertyChanged(formPropertyViewModel);

                // Each field edit re-evaluates the page's navigation, so errors in a child form
                // enable or disable Next straight away.
                this.FindAncestorViewModelOfType<FirmwareFileOptionsPageViewModel>()?.NotifyNavigationOptionsChanged();
            }

            public virtual async Task<bool> OnNextAsync()
            {
                // By default there is nothing to store, and Next is never blocked.
                return true;
            }
        }

        [Export]
        public class OptibusOptionsViewModel : MethodSpecificOptionsViewModel
        {
            private bool _isForceApplied;

            [FormProperty("ForceApply")]
            private bool IsForceApplied
            {
                get { return _isForceApplied; }
                set { SetPropertyBackingField(ref _isForceApplied, value); }
            }

            public override async Task<bool> OnNextAsync()
            {
                // Stored under "force-apply" next to the "selected-method" entry that the parent
                // wrote just before.
                FileContext.AddOrReplace("force-apply", _isForceApplied);

                return true;
            }
        }
    }
}
