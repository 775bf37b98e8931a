/*
 * Breadcrumb entry for one workspace area; its goto command asks the area manager to pop back to
 * that area. A separate plain class holds the text shown between entries.
 */
using Jaltelio.DST.Commands;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class BreadcrumbItemViewModel : ViewModelBase
    {
        [Import(true)]
        private readonly IWorkspaceAreaViewModelManager workspaceAreaViewModelManager;

        public BreadcrumbItemViewModel()
        {
            GotoCommand = Commands.CreateCommand("goto", OnGoto);
        }

        /// <summary>
        /// Call Setup before Caption is read, because Caption reads through WorkspaceAreaViewModel,
        /// which starts out null.
        /// </summary>
        public void Setup(IWorkspaceAreaViewModel workspaceAreaViewModel)
        {
            WorkspaceAreaViewModel = workspaceAreaViewModel;
        }

        public ICommand GotoCommand { get; }

        public IWorkspaceAreaViewModel WorkspaceAreaViewModel { get; private set; }

        public string Caption => WorkspaceAreaViewModel.Caption;

        private void OnGoto()
        {
            // The returned task is discarded, so the command returns before the pop finishes and
            // no failure of that task is observed here.
            _ = workspaceAreaViewModelManager.PopUntilWorkspaceAreaViewModelAsync(WorkspaceAreaViewModel);
        }
    }

    public class BreadcrumbSeparator
    {
        public BreadcrumbSeparator(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
