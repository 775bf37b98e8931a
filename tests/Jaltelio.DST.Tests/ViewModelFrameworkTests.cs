/*
 * Tests the view model base classes against one container built on first use and shared by all the
 * tests in the class. The nested exported view models are small subclasses that record the calls
 * the framework makes on them or expose what it builds: creation order through a factory and child
 * registration, required form fields in a dialog, wizard page navigation, a collection kept in
 * step with a plain list, and the dialog automation answer queue. Because the container is static,
 * any component it holds as a singleton is shared between the tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewModels.Wizard;
using Jaltelio.DST.Presentation.ViewServices.Automation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class ViewModelFrameworkTests
    {
        /// <summary>
        /// Built on first use, so the assembly scan runs once for all tests.
        /// </summary>
        private static readonly Lazy<IContainer> container = new Lazy<IContainer>(() =>
        {
            var builder = new ContainerBuilder();
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            return builder.Build();
        });

        [Export]
        public class HostViewModel : ViewModelBase
        {
            /// <summary>
            /// Plain list that Items mirrors each time it is synchronized.
            /// </summary>
            public List<string> Source { get; } = new List<string>();

            public ISynchronizableViewModelCollection<ItemViewModel> Items { get; }

            public HostViewModel()
            {
                // The fetch copies Source with ToArray, so a synchronization works on a snapshot
                // and not on the live list.
                Items = GetSynchronizableViewModelCollectionFactory<ItemViewModel>()
                    .CreateCollection(fetchingCollectionAsync: async () => Source.ToArray().AsEnumerable());
            }

            public ItemViewModel CreateItem(string model, Action<ItemViewModel> setup) => GetViewModelFactory<ItemViewModel>().CreateViewModel(model, setup);
        }

        [Export]
        public class ItemViewModel : ViewModelBase<string>
        {
            [Import(true)]
            private readonly ILanguageServices languageServices;

            public List<string> Steps { get; } = new List<string>();

            /// <summary>
            /// Records whether the import, the model and the parent were already set when the
            /// factory's setup action ran.
            /// </summary>
            public void Setup() => Steps.Add($"setup imports:{languageServices != null} model:{Model} parent:{ParentViewModel is HostViewModel}");

            protected override void OnSubscribeToModel() => Steps.Add("subscribe");

            protected override void OnCreated() => Steps.Add("created");

            protected override async Task OnReadyAsync() => Steps.Add("ready");
        }

        [Export]
        public class NameDialogViewModel : DialogViewModelBase
        {
            /// <summary>
            /// Marked as required, so an empty Name is a form error.
            /// </summary>
            [FormProperty("Name", ShowIsRequiredText = true)]
            public string Name { get; set; }

            public override string Title => "Name";
        }

        [Export]
        public class TestWizardViewModel : WizardViewModelBase
        {
            protected override Type GetFirstPageViewModelType() => typeof(FirstPageViewModel);
        }

        [Export]
        public class FirstPageViewModel : WizardPageViewModelBase<TestWizardViewModel, object>
        {
            public override string Title => "First";

            public override Type GetNextPageViewModelType() => typeof(SecondPageViewModel);
        }

        [Export]
        public class SecondPageViewModel : WizardPageViewModelBase<TestWizardViewModel, object>
        {
            public override string Title => "Second";

            /// <summary>
            /// Null marks this as the last page.
            /// </summary>
            public override Type GetNextPageViewModelType() => null;
        }

        /// <summary>
        /// Polls up to 200 times at 10 ms, about two seconds, then asserts once more.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(10);

            Assert.True(condition());
        }

        [Fact]
        public async Task FactoryGivesImportsModelParentThenSetupThenLifeCycle()
        {
            var host = container.Value.Resolve<HostViewModel>();
            var item = host.CreateItem("m", vm => vm.Setup());
            await item.IsReadyAsync;

            // Setup runs after imports, model and parent are set, and before subscribe, created
            // and ready, in that order.
            Assert.Equal(new[] { "setup imports:True model:m parent:True", "subscribe", "created", "ready" }, item.Steps);
            Assert.Contains(item, host.ChildViewModels);

            item.Dispose();
            // Disposing an item removes it from its parent's children.
            Assert.DoesNotContain(item, host.ChildViewModels);
        }

        [Fact]
        public async Task DialogFormReportsRequiredFieldAndDisablesOkUntilFilled()
        {
            var dialog = container.Value.Resolve<NameDialogViewModel>();
            await dialog.IsReadyAsync;

            var name = Assert.Single(dialog.AllFormPropertyViewModels);
            Assert.Equal("Name", name.Name);
            // The required field starts empty, so both it and the dialog report errors and OK is
            // disabled.
            Assert.True(name.HasErrors);
            Assert.True(dialog.HasErrors);
            Assert.False(dialog.OkCommand.CanExecute(null));

            // Setting the form property's value writes through to the dialog's Name.
            name.Value = "Pump 1";

            Assert.Equal("Pump 1", dialog.Name);
            Assert.False(dialog.HasErrors);
            Assert.True(dialog.OkCommand.CanExecute(null));
        }

        [Fact]
        public async Task WizardMovesForwardAndBack()
        {
            var wizard = container.Value.Resolve<TestWizardViewModel>();
            await wizard.IsReadyAsync;

            var first = Assert.IsType<FirstPageViewModel>(wizard.CurrentPageViewModel);
            Assert.Same(wizard, first.WizardViewModel);
            // The first page has nothing to go back to.
            Assert.False(wizard.BackCommand.CanExecute(null));

            // Next moves pages asynchronously, so the test waits for the second page.
            wizard.NextCommand.Execute(null);
            await WaitUntil(() => wizard.CurrentPageViewModel is SecondPageViewModel);
            Assert.True(wizard.BackCommand.CanExecute(null));

            wizard.BackCommand.Execute(null);
            await WaitUntil(() => wizard.CurrentPageViewModel == first);
        }

        [Fact]
        public async Task SynchronizableCollectionFollowsItsSource()
        {
            var host = container.Value.Resolve<HostViewModel>();
            var changes = 0;
            host.Items.CollectionChanged += (s, e) => changes++;

            host.Source.AddRange(new[] { "a", "b" });
            await host.Items.SynchronizeAsync();
            // Kept to check that an item still present after a later synchronization keeps its
            // view model.
            var b = host.Items.Last();
            Assert.Equal(new[] { "a", "b" }, host.Items.Select(vm => vm.Model));

            host.Source.Remove("a");
            host.Source.Add("c");
            await host.Items.SynchronizeAsync();
            // The second call finds no differences and raises no change, so the count stays at 2:
            // one for adding a and b, one for removing a and adding c.
            await host.Items.SynchronizeAsync();

            Assert.Equal(new[] { "b", "c" }, host.Items.Select(vm => vm.Model));
            Assert.Same(b, host.Items.First());
            Assert.Equal(2, changes);
            // The view model for a was removed from the children along with its item.
            Assert.Equal(2, host.ChildViewModels.Count());
        }

        [Fact]
        public async Task QueuedDialogAnswersAreTakenInOrder()
        {
            var dialogAutomationServices = container.Value.Resolve<IDialogAutomationServices>();
            // Initialized before the "dialogs" automation context is looked up.
            await dialogAutomationServices.InitializeAsync();
            var pushResult = container.Value.Resolve<IAutomationServices>().GetContext("dialogs").GetCommand("push-result");

            await pushResult.ExecuteAsync(JToken.FromObject("No"));
            await pushResult.ExecuteAsync(JToken.FromObject("Ok"));

            // Answers come out in the order pushed, No then Ok, and a third pop finds the queue
            // empty.
            Assert.True(dialogAutomationServices.TryPopResult(out var first));
            Assert.True(dialogAutomationServices.TryPopResult(out var second));
            Assert.False(dialogAutomationServices.TryPopResult(out _));
            Assert.Equal(new[] { DialogAnswer.No, DialogAnswer.Ok }, new[] { first.Answer, second.Answer });
        }
    }
}
