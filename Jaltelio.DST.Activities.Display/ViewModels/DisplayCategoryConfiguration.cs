/*
 * Configures one display category: optional caption, an optional interval that overrides the
 * activity's, and its elements.
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;

using System;

public class DisplayCategoryConfiguration
{
    
    public string? Caption { get; set; }


    
    public TimeSpan? UpdateInterval { get; set; }


    
    public DisplayElementConfiguration[]? Elements { get; set; }
}
