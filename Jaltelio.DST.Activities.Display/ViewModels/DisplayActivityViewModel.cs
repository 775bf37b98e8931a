/*
 * Runs the display activity: setup reads the parameters into an update interval and orientations,
 * and creates one category view model per configured category on the activity's device. Those
 * categories hold element view models, which the activity walks to publish each element's current
 * value to automation by element name, to evaluate availability and then request a read on
 * connect, and to refresh bindings when a session opens. Categories are disposed along with the
 * activity, and the nested definition registers it under the id "display".
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework;
using Framework.Activities;
using Framework.Activities.ViewModels;
using Ioc;
using Newtonsoft.Json;
using Automation;
using Utilities;

[Export(LifeStyle = ComponentLifeStyle.Transient)]
public class DisplayActivityViewModel : ActivityViewModel<DisplayActivityViewModel.Parameters>
{
    private TimeSpan? updateInterval;

    private DisplayCategoryViewModel[]? categoryViewModels;


    /// <summary>
    /// Categories and elements without their own interval fall back to this, so an unset parameter
    /// gives a one-second refresh for the whole activity.
    /// </summary>
    public TimeSpan UpdateInterval => updateInterval ?? TimeSpan.FromSeconds(1);

    
    public IEnumerable<DisplayCategoryViewModel> CategoryViewModels => this.categoryViewModels!;


    
    public DisplayOrientation CategoryOrientation { get; private set; }


    public DisplayOrientation ElementOrientation { get; private set; }


    protected override void OnDispose()
    {
        base.OnDispose();

        this.categoryViewModels.DisposeMany();
    }


    protected override async Task OnSetupAsync(Parameters? parameters)
    {
        await base.OnSetupAsync(parameters);

        // Kept nullable so UpdateInterval can tell an unset interval from an explicit one; with no
        // parameters at all, categories stack vertically and elements lie horizontally.
        this.updateInterval = parameters?.UpdateInterval;
        this.CategoryOrientation = parameters?.CategoryOrientation ?? DisplayOrientation.Vertical;
        this.ElementOrientation = parameters?.ElementOrientation ?? DisplayOrientation.Horizontal;

        if (parameters?.Categories.IsEmpty() == false)
        {
            // Each category view model is created with this activity's device as its model and set
            // up from its configuration; without categories the field stays null, which the
            // OrEmpty calls in the other handlers tolerate.
            this.categoryViewModels = parameters.Categories.Select(c => this.GetViewModelFactory<DisplayCategoryViewModel>().CreateViewModel(this.Device, vm => vm.Setup(c))).ToArray();
        }
    }


    protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
    {
        await base.OnSetupAutomationContextAsync(context);

        var elementViewModels = this.categoryViewModels.OrEmpty().SelectMany(vm => vm.ElementViewModels).ToArray();

        for (var i = 0; i < elementViewModels.Length; i++)
        {
            // The element is copied into a loop-body local so each lambda reads its own element;
            // capturing i instead would leave every lambda with the final index.
            var elementViewModel = elementViewModels[i];

            context.WithProperty(elementViewModel.DeviceElement.Name, () => elementViewModel.CurrentValue);
        }
    }


    protected override async void OnConnected()
    {
        base.OnConnected();

        foreach (var categoryViewModel in categoryViewModels.OrEmpty())
        {
            foreach (var elementViewModel in categoryViewModel.ElementViewModels)
            {
                // Availability is evaluated first because RequestElementUpdate returns early for
                // elements not marked available; the read follows once that evaluation task
                // completes.
                elementViewModel.EvaluateAvailabilityAsync().ContinueWith(_ => elementViewModel.RequestElementUpdate());
            }
        }
    }


    protected override void OnSessionOpened()
    {
        base.OnSessionOpened();

        foreach (var categoryViewModel in this.categoryViewModels.OrEmpty())
        {
            foreach (var elementViewModel in categoryViewModel.ElementViewModels)
            {
                // Only raises a CurrentValue change notification so bindings re-read the value; no
                // device read happens here.
                elementViewModel.Update();
            }
        }
    }


    
    [Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
    private class Definition : ActivityDefinitionBase<DisplayActivityViewModel, Parameters>
    {
        /// <summary>
        /// Used as the activity id and, through HelpContext and HelpContent, to build the help
        /// path, here "Activities/display.hlp".
        /// </summary>
        public override string Id => "display";


        public override string TitleStringId => "Display";


        public override string HelpContext => Id;

        public override string HelpContent => $"Activities/{Id}.hlp";
    }


    public class Parameters
    {
        public TimeSpan? UpdateInterval { get; set; }


        public DisplayCategoryConfiguration[]? Categories { get; set; }


        public DisplayOrientation CategoryOrientation { get; set; }


        public DisplayOrientation ElementOrientation { get; set; }
    }
}
