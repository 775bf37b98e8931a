/*
 * Describes one displayed element: its device element name, raw or formatted mode, optional
 * interval and caption string id, and availability conditions.
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;

using System;
using Framework.Contracts;

public class DisplayElementConfiguration
{
    
    public DisplayElementMode Mode { get; set; }


    
    public string ElementName { get; set; } = default!;


    
    public TimeSpan? UpdateInterval { get; set; }


    
    public string? Title { get; set; }


    
    public DeviceElementConditionContract[]? Conditions { get; set; }
}
