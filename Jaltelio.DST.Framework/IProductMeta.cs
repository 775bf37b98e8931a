/*
 * Product-level metadata that IProduct reaches through Meta. It holds a title, description,
 * significance, whether the serial number may change, connection presets and a directory.
 */
using System.IO;

namespace Jaltelio.DST.Framework
{
    public interface IProductMeta : IModel
    {
        string Title { get; }
        string Description { get; }
        int Significance { get; }
        bool AllowSerialNumberChange { get; }
        IConnectionPreset[] ConnectionPresets { get; }
        DirectoryInfo Directory { get; }
    }
}
