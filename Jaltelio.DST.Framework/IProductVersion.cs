/*
 * A product version with a name and an integer number that can be sorted numerically.
 */
namespace Jaltelio.DST.Framework
{
    public interface IProductVersion : IModel
    {
        string Name { get; }
        int Number { get; }
    }
}
