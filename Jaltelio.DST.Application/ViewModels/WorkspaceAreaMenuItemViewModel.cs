/*
 * Menu item view models for a workspace area menu: a shared base whose Update re-evaluates
 * commands and properties, plus caption, separator and selectable variants. The selectable item
 * wraps its onSelected callback in a command. That command logs any exception instead of letting
 * it escape, and it is enabled only when canSelect returns true or is absent.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Application.ViewModels
{
    public class WorkspaceAreaMenuItemViewModel : ViewModelBase, IWorkspaceAreaMenuItemViewModel
    {
        public void Update()
        {
            // Re-evaluates command availability, such as the selectable item's canSelect, and then
            // raises change notifications for every bound property.
            Commands.NotifyAll();
            NotifyAllPropertiesChanged();
        }
    }

    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class WorkspaceAreaMenuCaptionViewModel : WorkspaceAreaMenuItemViewModel
    {
        public Globalization.StringProxy Caption { get; private set; }

        public void Setup(string captionStringId)
        {
            Caption = CreateStringProxy(captionStringId);
        }
    }

    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class WorkspaceAreaMenuSeparatorViewModel : WorkspaceAreaMenuItemViewModel
    {

    }

    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class WorkspaceAreaMenuSelectableViewModel : WorkspaceAreaMenuItemViewModel
    {
        public WorkspaceAreaMenuSelectableViewModel()
        {
            // The try/catch inside the async lambda logs a failing callback, so its exception is
            // not left unobserved.
            SelectCommand = Commands.CreateCommand("select", async () =>
            {
                try
                {
                    await onSelected();
                }
                catch (System.Exception ex)
                {
                    this.LogError(ex);
                }
            }, () => canSelect?.Invoke() ?? true);
        }

        public ICommand SelectCommand { get; }

        public string Id { get; private set; }

        public Uri IconUri { get; private set; }

        public Globalization.StringProxy Caption { get; private set; }

        private Func<Task> onSelected;
        private Func<bool> canSelect;

        /// <summary>
        /// Callbacks and caption are set here rather than in the constructor because the factory
        /// creates the instance first. If the command runs before Setup, onSelected is null, and
        /// the resulting exception is caught and logged.
        /// </summary>
        public void Setup(string id, Uri iconUri, string captionStringId, Func<System.Threading.Tasks.Task> onSelected, Func<bool> canSelect)
        {
            Id = id;
            IconUri = iconUri;
            Caption = CreateStringProxy(captionStringId);
            this.onSelected = onSelected;
            this.canSelect = canSelect;
        }
    }
}
