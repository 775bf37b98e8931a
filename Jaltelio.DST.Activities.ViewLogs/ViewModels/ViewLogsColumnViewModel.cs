/*
 * Holds one column's display data for the log grid: the bound property name and the configured
 * title, which Strings translates each time Header is read.
 */
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Activities.ViewLogs.ViewModels;

[Export(LifeStyle = ComponentLifeStyle.Transient)]
public class ViewLogsColumnViewModel : ViewModelBase<IDevice>
{
    private string? _header;

    public string Header => Strings.Get(_header);

    public string? Property { get; set; }

    internal void Setup(ColumnConfiguration configuration)
    {
        _header = configuration.Title;
        Property = configuration.Property;
    }
}
