/*
 * Sets the layout direction of categories or elements, serialized to JSON by name.
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


[JsonConverter(typeof(StringEnumConverter))]
public enum DisplayOrientation
{
    Vertical,
    Horizontal
}
