/*
 * Product catalogue. It lists products and product metas, counts products, and looks both up by
 * product id. Versions are listed from per-meta directories, loaded, or returned sorted. Products
 * are created for a meta and version, optionally with bus and protocol. A product directory can be
 * read into a contract package.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Framework.Services
{
    public interface IProductServices
    {
        Task InitializeAsync();
        Task<string[]> LoadVersionsAsync(IProductMeta productMeta);
        IEnumerable<IProduct> GetProducts();
        int GetNumberOfProducts();
        IEnumerable<DirectoryInfo> GetProductVersionDirectories(IProductMeta productMeta);
        Task<IEnumerable<IProduct>> GetProductVersions(IProductMeta productMeta);
        IProduct GetProduct(string productId);
        Task<IEnumerable<IProduct>> GetProductSupportAllVersions(IProductMeta selectedProductMeta);
        IEnumerable<IProductMeta> GetProductMetas();
        IProductMeta GetProductMeta(string productId);
        /// <summary>
        /// This overload adds bus and protocol to the version, whereas the one above gives only
        /// meta and version.
        /// </summary>
        Task<IProduct> CreateProduct(IProductMeta productMeta, string version);
        Task<IProduct> CreateProduct(IProductMeta productMeta, BusType bus, ProtocolType protocol, string version);
        Task<IEnumerable<IProductVersion>> GetAllVersionsSorted(IProductMeta selectedProductMeta);
        ProductContractPackage ReadProductContractPackage(DirectoryInfo productDirectory);
        /// <summary>
        /// Synchronous and returns a string, unlike the asynchronous version listings.
        /// </summary>
        string LatestProductSupportVersion(IProductMeta meta);
    }
}
