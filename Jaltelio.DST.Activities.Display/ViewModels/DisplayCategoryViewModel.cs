/*
 * Groups the element view models of one display category over a shared device model. Its update
 * interval and element orientation come from the parent activity view model, found among its
 * ancestors.
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using Framework;
using Ioc;
using Presentation.ViewModels;
using Utilities;

[Export(LifeStyle = ComponentLifeStyle.Transient)]
public class DisplayCategoryViewModel : ViewModelBase<IDevice>
{
    private TimeSpan? updateInterval;

    private DisplayElementViewModel[]? elementViewModels;


    public IEnumerable<DisplayElementViewModel> ElementViewModels => this.elementViewModels!;

    
    public string? Caption { get; private set; }


    
    /// <summary>
    /// A null category interval defers to the activity's, which itself defaults to one second.
    /// </summary>
    public TimeSpan UpdateInterval => this.updateInterval ?? this.ActivityViewModel.UpdateInterval;


    
    public DisplayActivityViewModel ActivityViewModel => this.FindAncestorViewModelOfType<DisplayActivityViewModel>()!;


    
    public DisplayOrientation ElementOrientation => ActivityViewModel.ElementOrientation;


    internal void Setup(DisplayCategoryConfiguration configuration)
    {
        this.Caption = configuration.Caption;
        this.updateInterval = configuration.UpdateInterval;
        // Elements whose name the device cannot resolve are dropped instead of created, so an
        // unknown element name simply leaves that element out. Null Elements gives an empty array.
        // The element's own Setup depends on this filter to receive a resolvable name.
        this.elementViewModels = configuration.Elements.OrEmpty().Select(e => this.Model.GetElement(e.ElementName) == null ? null : this.GetViewModelFactory<DisplayElementViewModel>().CreateViewModel(this.Model, vm => vm.Setup(e))).WhereNotNull().ToArray();
    }


    protected override void OnDispose()
    {
        base.OnDispose();

        this.elementViewModels.DisposeMany();
    }
}
