/*
 * Device helpers that build a log label of the quoted name, the product title in brackets and the
 * id in parentheses, and that reset or apply every element's edited value, doing nothing when
 * Elements is null.
 */
using Jaltelio.DST.Framework;

public static class IDeviceExtensions
{
    public static string GetLogString(this IDevice self)
    {
        return $"\"{self.Name}\" [{self.Product.Meta.Title}] ({self.Id})";
    }

    public static void ResetEditedValues(this IDevice self)
    {
        foreach (var element in self.Elements.OrEmpty())
        {
            element.ResetEditedValue();
        }
    }

    public static void ApplyEditedValues(this IDevice self)
    {
        foreach (var element in self.Elements.OrEmpty())
        {
            element.ApplyEditedValue();
        }
    }
}
