/*
 * Builds and holds the items of a workspace area menu. Callers chain AddCaption, AddSeparator and
 * AddSelectable; each creates an item through a view-model factory, runs its Setup and appends it
 * through AddItem. CleanUp then trims separators left at either end. Opening the menu refreshes
 * every item, and choosing a selectable item closes the menu before running its callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class WorkspaceAreaMenuViewModel : ViewModelBase, IMenuBuilder
    {
        private readonly ObservableCollection<IWorkspaceAreaMenuItemViewModel> itemViewModels = new ObservableCollection<IWorkspaceAreaMenuItemViewModel>();
        private bool isOpen;

        /// <summary>
        /// True once any item exists; AddItem raises the change for this property, since it is
        /// computed from the collection.
        /// </summary>
        public virtual bool IsEnabled => !itemViewModels.IsEmpty();

        public bool IsOpen { get { return isOpen; } set { SetPropertyBackingField(ref isOpen, value, OnIsOpenChanged); } }

        public IEnumerable<IWorkspaceAreaMenuItemViewModel> ItemViewModels => itemViewModels;

        public void Update()
        {
            foreach (var itemViewModel in itemViewModels)
            {
                itemViewModel.Update();
            }
        }

        /// <summary>
        /// Returns this, so calls can be chained; the IMenuBuilder methods return the same instance
        /// as IMenuBuilder.
        /// </summary>
        public WorkspaceAreaMenuViewModel AddItem(IWorkspaceAreaMenuItemViewModel itemViewModel)
        {
            itemViewModels.Add(itemViewModel);
            NotifyPropertyChanged(nameof(IsEnabled));
            return this;
        }

        public IMenuBuilder AddCaption(string captionStringId)
        {
            var item = GetViewModelFactory<WorkspaceAreaMenuCaptionViewModel>().CreateViewModel(vm =>
            {
                vm.Setup(captionStringId);
            });
            return AddItem(item);
        }

        public IMenuBuilder AddSeparator()
        {
            var vm = GetViewModelFactory<WorkspaceAreaMenuSeparatorViewModel>().CreateViewModel();
            return AddItem(vm);
        }

        public void CleanUp()
        {
            // Leading separators are removed first, then trailing ones: [separator, caption,
            // separator, separator] becomes [caption], and an all-separator list ends empty.
            // FirstOrDefault and LastOrDefault return null on an empty list, which ends each loop.
            while (itemViewModels.FirstOrDefault() is WorkspaceAreaMenuSeparatorViewModel)
            {
                itemViewModels.RemoveAt(0);
            }

            while (itemViewModels.LastOrDefault() is WorkspaceAreaMenuSeparatorViewModel)
            {
                itemViewModels.RemoveAt(itemViewModels.Count - 1);
            }
        }

        public IMenuBuilder AddSelectable(string id, Uri iconUri, string captionStringId, Func<Task> onSelectedAsync, Func<bool> canSelect = null)
        {
            var item = GetViewModelFactory<WorkspaceAreaMenuSelectableViewModel>().CreateViewModel(vm =>
            {
                vm.Setup(id, iconUri, captionStringId, async () =>
                {
                    // The menu closes before the callback is awaited, so it is already shut while
                    // a long action runs or if the action throws.
                    IsOpen = false;
                    await onSelectedAsync();
                }, canSelect);
            });
            return AddItem(item);
        }

        public IMenuBuilder AddSelectable(string id, Uri iconUri, string captionStringId, Action onSelected)
        {
            // Wraps the synchronous action in an async lambda and passes no canSelect, so the item
            // is always selectable. An exception from the action surfaces through that lambda's
            // task, where the item's command logs it.
            return AddSelectable(id, iconUri, captionStringId, async () => onSelected(), null);
        }

        private void OnIsOpenChanged()
        {
            // Only opening triggers Update, so captions and command availability are current each
            // time the menu is shown; closing does nothing.
            if (IsOpen)
            {
                Update();
            }
        }
    }
}
