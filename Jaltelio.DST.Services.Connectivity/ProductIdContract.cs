/*
 * Versioned contract carrying a product identifier string.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Jaltelio.DST.Versioning;

    [Contract(1, 0)]
    public class ProductIdContract
    {
        public string Id { get; set; }
    }
}
