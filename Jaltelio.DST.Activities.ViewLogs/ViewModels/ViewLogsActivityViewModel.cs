/*
 * Sets up the log viewer activity. Setup turns each column configuration into a header view model
 * and a matching log column query, then fetches the entries from the device. It then applies
 * optional reversal, a length limit and a default size. The nested definition registers the
 * activity under the id "view-logs", and automation can close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Activities.ViewLogs.ViewModels;

/// <summary>
/// Format and BaseLine are only read for Timestamp columns; every other type passes just Property
/// and Type.
/// </summary>
public class ColumnConfiguration
{
    public string? Property { get; set; }
    public string? Title { get; set; }
    public LogColumnType Type { get; set; }
    public string? Format { get; set; } = null;
    public DateTime? BaseLine { get; set; } = null;
}

[Export(LifeStyle = ComponentLifeStyle.Transient)]
public class ViewLogsActivityViewModel : ActivityViewModel<ViewLogsActivityViewModel.Parameters>
{
    public IEnumerable<ViewLogsColumnViewModel>? Columns { get; set; }
    public IEnumerable<LogItem>? LogItems { get; set; }

    public int Width { get; set; }
    public int Height { get; set; }

    public string NoDataMessage => Strings.Get("#u_005181|No data available");

    protected override void OnDispose()
    {
        base.OnDispose();
    }

    protected override async Task OnSetupAsync(Parameters parameters)
    {
        await base.OnSetupAsync(parameters);

        // Columns and logColumns come from the same list in the same order, so the header at index
        // i describes the values fetched for column i.
        Columns = parameters.Columns.Select(column => GetViewModelFactory<ViewLogsColumnViewModel>().CreateViewModel(Device, vm => vm.Setup(column))).ToArray();

        var logColumns = parameters.Columns.Select(column => (column.Type == LogColumnType.Timestamp ? new LogColumnTimestamp(column.Property, column.BaseLine, column.Format) : new LogColumn(column.Property, column.Type))).ToArray();

        LogItems = Device.GetLogs(parameters.LogId, logColumns);

        // Reversal happens before the limit: with 10 entries, Reverse plus MaxLength 3 keeps
        // entries 10, 9 and 8, while without Reverse it keeps 1, 2 and 3.
        if (parameters.Reverse)
        {
            LogItems = LogItems.Reverse();
        }

        if (parameters.MaxLength != null)
        {
            LogItems = LogItems.Take(parameters.MaxLength.Value);
        }

        // Missing sizes fall back to 600 by 300.
        Width = parameters.Width ?? 600;
        Height = parameters.Height ?? 300;
    }

    protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
    {
        await base.OnSetupAutomationContextAsync(context);

        context.WithCommand("close", () => RequestClose());
    }

    protected override void OnConnected()
    {
        base.OnConnected();
    }

    protected override void OnSessionOpened()
    {
        base.OnSessionOpened();
    }

    public class Parameters
    {
        public string? LogId { get; set; }
        public List<ColumnConfiguration>? Columns { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public bool Reverse { get; set; }
        public int? MaxLength { get; set; }
    }

    [Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
    private class Definition : ActivityDefinitionBase<ViewLogsActivityViewModel, Parameters>
    {
        /// <summary>
        /// HelpContext and HelpContent are derived from Id, which gives the path
        /// "Activities/view-logs.hlp".
        /// </summary>
        public override string Id => "view-logs";

        public override string TitleStringId => "Display";

        public override string? HelpContext => Id;

        public override string? HelpContent => @"Activities/" + Id + ".hlp";
    }
}
