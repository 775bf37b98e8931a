/*
 * Presents one device element. Setup binds it to a named element of the device model and stores
 * its interval, caption string id, mode and conditions. OnReadyAsync then subscribes to value
 * changes, schedules periodic reads and runs a first availability check followed by a read.
 * Availability comes from the configured conditions, whose referenced elements are refreshed
 * before evaluation while connected. Reads are skipped while the activity is inactive, the device
 * is not plainly connected or the element is unavailable. Bindings learn of new values through
 * CurrentValue notifications, and help is checked at setup and loaded on demand by a command.
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;

using System;
using System.Linq;
using System.Threading.Tasks;
using Framework;
using Framework.Activities.ViewModels;
using Help;
using Ioc;
using Logging;
using Presentation.ViewModels;
using Commands;
using Scheduling;
using Utilities;

[Export(LifeStyle = ComponentLifeStyle.Transient)]
public class DisplayElementViewModel : ViewModelBase<IDevice>
{
    private TimeSpan? _updateInterval;
    private string? _captionStringId;
    private HelpInfo? _helpInfo;
    private DeviceElementCondition[]? _conditions;
    private bool _isAvailable;

    [Import(true)]
    private readonly ISchedulingServices _schedulingServices;
    [Import(true)]
    private readonly IHelpServices _helpServices;

    
    public DisplayElementViewModel()
    {
        this.LoadHelpCommand = Commands.CreateAsyncCommand("load-help", this.LoadHelpAsync);
    }

    
    public IDeviceElement DeviceElement { get; private set; }

    
    public DisplayElementMode Mode { get; private set; }

    
    public string Caption
    {
        get
        {
            // A configured caption string id is looked up in the localized strings; a blank or
            // missing one falls back to the device element's own title.
            var value = String.IsNullOrWhiteSpace(_captionStringId) ? this.DeviceElement.Title : this.Strings.Get(_captionStringId);

            if (this.Mode == DisplayElementMode.Raw)
            {
                // Raw mode is marked in the caption, so a title "Speed" is shown as "Speed (RAW)".
                value += " (RAW)";
            }

            return value;
        }
    }


    
    public string Unit => this.DeviceElement.Unit;


    
    public string? CurrentValue => this.GetCurrentValue();


    
    public ICommand LoadHelpCommand { get; }


    
    public bool HasHelp { get; private set; }



    
    public bool IsAvailable
    {
        get => _isAvailable;
        set => this.SetPropertyBackingField(ref _isAvailable, value);
    }


    
    public HelpInfo? HelpInfo
    {
        get => _helpInfo;
        set => this.SetPropertyBackingField(ref _helpInfo, value);
    }


    private string? GetCurrentValue()
    {
        if (this.Mode == DisplayElementMode.Raw)
        {
            // Raw mode shows the last raw reading converted to Int32; with no reading yet it
            // returns an empty string rather than null.
            var value = this.DeviceElement.LastReadRawValue;

            if (value == null)
            {
                return String.Empty;
            }

            value = value.Convert<Int32>();

            return String.Format(value.ToString()!);
        }

        // Other modes use the element's own formatting, handed the localized string lookup.
        return this.DeviceElement.GetCurrentValueFormatted(this.Strings.Get);
    }


    
    /// <summary>
    /// Falls back through the category to the activity, so with no element or category interval the
    /// element is read every second.
    /// </summary>
    public TimeSpan UpdateInterval => this._updateInterval ?? this.CategoryViewModel.UpdateInterval;


    internal DisplayActivityViewModel ActivityViewModel => this.FindAncestorViewModelOfType<DisplayActivityViewModel>()!;


    internal DisplayCategoryViewModel CategoryViewModel => this.FindAncestorViewModelOfType<DisplayCategoryViewModel>()!;


    internal void Setup(DisplayElementConfiguration configuration)
    {
        this.Mode = configuration.Mode;
        // The category has already checked that this name resolves, so DeviceElement is used below
        // without a null check.
        this.DeviceElement = this.Model.GetElement(configuration.ElementName);
        _updateInterval = configuration.UpdateInterval;
        _captionStringId = configuration.Title;
        // Help is looked up per product at "Elements/<element name>.hlp", the same path
        // LoadHelpAsync loads.
        this.HasHelp = _helpServices.HasHelp(this.Model.Product.Meta.Id, $"Elements/{this.DeviceElement.Name}.hlp");
        _conditions = configuration.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();
    }


    internal void Update()
    {
        this.NotifyPropertyChanged(nameof(this.CurrentValue));
    }


    protected override async Task OnReadyAsync()
    {
        await base.OnReadyAsync();

        // Subscribing keeps CurrentValue fresh when the value changes outside the scheduled reads;
        // OnDispose removes the handler.
        this.DeviceElement.CurrentValueChanged += this.HandleCurrentValueChanged;

        // Reads repeat at the resolved UpdateInterval, with the IsDisposed check handed to the
        // scheduler alongside the read.
        _schedulingServices.Schedule(this.UpdateInterval, SchedulationMode.WaitForCompletion, this.RequestElementUpdate, () => this.IsDisposed);

        this.EvaluateAvailabilityAsync().ContinueWith(_ => this.RequestElementUpdate());
    }


    private async Task LoadHelpAsync()
    {
        this.HelpInfo = await _helpServices.LoadHelpAsync(this.Model.Product.Meta.Id, $"Elements/{this.DeviceElement.Name}.hlp");
    }


    
    public async Task EvaluateAvailabilityAsync()
    {
        // Nothing is evaluated for an inactive activity, so IsAvailable keeps its previous value,
        // which is false until a first evaluation.
        if (this.ActivityViewModel.IsActive == false)
        {
            return;
        }

        if (this.Model.CheckConnectionState(isExclusiveModeAccepted: false, isConnectingAccepted: false, isDisconnectingAccepted: false))
        {
            // Elements referenced by the conditions are refreshed once each, with Distinct
            // removing shared names, and only while connected; otherwise conditions are judged on
            // the values already held.
            var elementNames = _conditions.OrEmpty().SelectMany(c => c.GetReferencedDeviceElementNames()).Distinct().ToArray();

            if (elementNames.Any())
            {
                await this.Model.UpdateElementsAsync(elementNames, TimeSpan.FromMilliseconds(100), overrideExclusiveMode: false);
            }
        }

        try
        {
            // A null result from EvaluateConditions counts as unavailable; an exception is logged
            // and leaves IsAvailable unchanged.
            this.IsAvailable = this.Model.EvaluateConditions(_conditions.OrEmpty()) ?? default;
        }
        catch (Exception ex)
        {
            this.LogError($"Failed to update display element availability for: {this.Caption}. Reason: {ex.Message}");
        }
    }


    internal async void RequestElementUpdate()
    {
        if (this.ActivityViewModel.IsActive == false)
        {
            return;
        }

        // Reads need an active activity, a plain connected state and a positive availability
        // result; any failing check skips this request silently.
        if (this.Model.CheckConnectionState(isExclusiveModeAccepted: false, isConnectingAccepted: false, isDisconnectingAccepted: false) == false)
        {
            return;
        }

        if (!this.IsAvailable)
        {
            return;
        }

        try
        {
            await this.Model.UpdateElementsAsync([this.DeviceElement.Name], TimeSpan.FromMilliseconds(100), overrideExclusiveMode: false);

            this.NotifyPropertyChanged(nameof(this.CurrentValue));
        }
        catch (Exception ex)
        {
            // A failure after the connection has dropped is not logged; only failures while still
            // connected are reported.
            if (this.Model.CheckConnectionState(isExclusiveModeAccepted: false, isConnectingAccepted: false, isDisconnectingAccepted: false) == false)
            {
                return;
            }

            this.LogError($"Failed to update elements. Reason: {ex.Message}");
        }
    }


    protected override void OnDispose()
    {
        // Unsubscribing stops the device element from reaching this view model through its event
        // handler after disposal.
        this.DeviceElement.CurrentValueChanged -= this.HandleCurrentValueChanged;

        base.OnDispose();
    }


    private void HandleCurrentValueChanged(object? sender, EventArgs e) => this.NotifyPropertyChanged(nameof(CurrentValue));
}
