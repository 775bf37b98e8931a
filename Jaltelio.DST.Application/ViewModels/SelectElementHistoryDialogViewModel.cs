/*
 * Lets the user choose a recorded element of a device and a time window for viewing its history.
 * OnCreated keeps only elements whose definition is recorded, wraps them as options for
 * ElementOptions, and seeds the window from the device session's start and end. Callers read the
 * result through SelectedElementName, MinTime and MaxTime.
 */
using System;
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
    public class SelectElementHistoryDialogViewModel : DialogViewModelBase<IDevice>
    {
        private SelectableOption<IDeviceElement> selectedElementOption;
        private SelectableOption<IDeviceElement>[] availableElementOptions;

        private DateTime minTime;
        private DateTime maxTime;

        public override string Title => Strings.Get("SelectElementHistory");

        /// <summary>
        /// Null when no element is selected, because the null-conditional stops the whole chain.
        /// </summary>
        public string SelectedElementName => SelectedElement?.Value.Name;

        [FormProperty("Element", Options = typeof(ElementOptions))]
        SelectableOption<IDeviceElement> SelectedElement
        {
            get => selectedElementOption;
            set => SetPropertyBackingField( ref selectedElementOption, value );
        }

        [FormProperty("MinimumTime")]
        public DateTime MinTime
        {
            get => minTime;
            set => SetPropertyBackingField( ref minTime, value );
        }

        [FormProperty("MaximumTime")]
        public DateTime MaxTime
        {
            get => maxTime;
            set => SetPropertyBackingField( ref maxTime, value );
        }

        protected override void OnCreated()
        {
            // Each option shows the element's Title, while SelectedElementName returns its Name.
            availableElementOptions = Model.Elements.Where( e => e.Definition.IsRecorded ).Select( p => new SelectableOption<IDeviceElement>( p.Title, p ) ).ToArray();
            MinTime = Model.Session.StartTime;
            // A session with no EndTime is treated as still running, so the window ends at the
            // current UTC time; for example, a session that started at 09:00 and is still open at
            // 11:30 gets 09:00 to 11:30.
            MaxTime = Model.Session.EndTime ?? DateTime.UtcNow;
            base.OnCreated();
        }

        private class ElementOptions : FormPropertyOptionsProviderBase<SelectElementHistoryDialogViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions() => Context.availableElementOptions;
        }
    }
}
