/*
 * Base for the stored contracts, giving each one a string Id.
 */
namespace Jaltelio.DST.Framework.Contracts {
    public abstract class ModelContract {
        public string Id { get; set; }
    }
}
