/*
 * Loads product metas at startup and builds products on demand, one for each version folder.
 * InitializeAsync scans each subfolder of the "Products" content directory for a meta file and
 * fills the meta cache, which GetProductMetas and GetProductMeta read. CreateProduct reads a
 * version folder's contract package. That package holds the definition, an optional complement,
 * layouts, the parent folder's meta, and alarms with a shared trips table. It merges the package
 * into one ProductContract, loads a Product from it, and caches the product by id. The read
 * helpers log failures and return null, and CreateProduct turns a null package into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Json;
using Jaltelio.DST.Versioning;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Help;

namespace Jaltelio.DST.Services.Domain.Services
{
    [Export(typeof(IProductServices), LifeStyle = ComponentLifeStyle.Singleton)]
    internal class ProductServices : IProductServices, ILoggable
    {
        // Product cache
        private readonly Dictionary<string, Product> _productsById = new Dictionary<string, Product>();
        /// <summary>
        /// Filled only by InitializeAsync. When two metas share an id, the one enumerated first is
        /// kept.
        /// </summary>
        private readonly Dictionary<string, ProductMeta> _productMetasById = new Dictionary<string, ProductMeta>();

        [Import] private readonly IContentServices _contentServices;
        [Import] private readonly IVersioningServices _versioningServices;
        [Import] private readonly IHelpServices _helpServices;
        [Import] private readonly IProfileServices _profileServices;
        [Import] private readonly ProductFactory _productFactory;
        [Import] private readonly ProductMetaFactory _productMetaFactory;

        #region Initialization

        /// <summary>
        /// Load all product files in the root product folder.
        /// </summary>
        public async Task InitializeAsync()
        {
            var productDirectories = _contentServices.GetContentDirectory("Products").GetDirectoriesOrEmpty();

            foreach (DirectoryInfo productDirectory in productDirectories)
            {
                // Null means the folder has no readable meta file. The reason is already logged,
                // so the folder is just skipped.
                var productMetaContract = ReadProductMetaContract(productDirectory);
                if (productMetaContract == null)
                {
                    continue;
                }

                var productMeta = _productMetaFactory.Create();

                productMeta.Load(productMetaContract, productDirectory);

                // A duplicate id is logged as an error and the later meta is dropped, not merged.
                if (_productMetasById.ContainsKey(productMeta.Id))
                {
                    this.LogError("Multiple product meta files with the same id: \"" + productMeta.Id + "\" was found.");
                }
                else
                {
                    _productMetasById.Add(productMeta.Id, productMeta);
                    this.LogInfo("Successfully loaded meta: \"" + productMeta.Title + "\"  (" + productMeta.Id + ").");
                }
            }
        }
        public async Task<string[]> LoadVersionsAsync(IProductMeta productMeta)
        {
            // Each subfolder of the meta's directory is one version, named by its folder name.
            // This method has no await, so it completes synchronously.
            return productMeta.Directory.GetDirectories().Select(v => v.Name).ToArray();
        }
        public async Task<IEnumerable<IProductVersion>> GetAllVersionsSorted(IProductMeta selectedProductMeta)
        {
            // The order comes from ProductHelper.GetVersionNamesByPriorityOrder, not from
            // directory order.
            return ProductHelper.GetVersionNamesByPriorityOrder(await LoadVersionsAsync(selectedProductMeta));
        }
        public string LatestProductSupportVersion(IProductMeta meta)
        {
            // Blocking on Result works here because the chain under it has no real await and
            // completes synchronously.
            var allVersions = GetAllVersionsSorted(meta).Result;
            // Returns the name of the first version in priority order.
            return allVersions.FirstOrDefault().Name;
        }
        public async Task<IEnumerable<IProduct>> GetProductSupportAllVersions(IProductMeta selectedProductMeta)
        {
            var allVersions = await GetAllVersionsSorted(selectedProductMeta);

            var productSupportAllVersions = new List<IProduct>();
            // Products are created one at a time in priority order. A version folder without a
            // definition file makes the whole call throw.
            foreach (var version in allVersions)
            {
                var product = await CreateProduct(selectedProductMeta, version.Name);
                productSupportAllVersions.Add(product);
            }
            return productSupportAllVersions;
        }


        #endregion
        #region IProductManager Members

        /// <summary>
        /// Create a product based on the product definition and load the profile for the specified communication bus and protocol.
        /// </summary>
        /// <param name="productMeta">Product meta (common product information for all versions)</param>
        /// <param name="bus">Type of the communication bus.</param>
        /// <param name="protocol">Type of the protocol.</param>
        /// <param name="version">Product version</param>
        public async Task<IProduct> CreateProduct(IProductMeta productMeta, BusType bus, ProtocolType protocol, string version)
        {
            var product = await CreateProduct(productMeta, version);
            // The profile is loaded from the meta, version, bus and protocol, not from the product
            // instance, and only after the product was built.
            await _profileServices.LoadProfileAsync(productMeta, version, bus, protocol);
            return product;
        }
        public async Task<IProduct> CreateProduct(IProductMeta productMeta, string version)
        {
            // A null version falls back to the folder named "Default".
            if(version == null)
            {
                version = "Default";
                this.LogInfo("Setting product support version to 'default'");
            }

            var versionDirectory = productMeta.Directory.GetDirectory(version);

            // Returns null if the folder has no definition file or any read fails, with the cause
            // already logged.
            var contractPackage = ReadProductContractPackage(versionDirectory);
            if (contractPackage == null)
            {
                throw new InvalidOperationException("Unable to load the product contracts from folder: " + versionDirectory.FullName + ".");
            }

            var mergedContract = MergeProductContracts(contractPackage);

            var product = _productFactory.Create();

            // The cast requires the concrete ProductMeta type, such as those built in
            // InitializeAsync.
            product.Load(mergedContract, (ProductMeta)productMeta, version);

            // Only the first product cached for an id registers its "Help" folder, so help comes
            // from the version created first.
            if (!_productsById.ContainsKey(product.Id))
            {
                _productsById.Add(product.Id, product);

                _helpServices.RegisterHelpContext(product.Id, contractPackage.ProductDirectory.GetDirectory("Help"));
            }
            

            // A missing serial number format is logged but doesn't stop the product from being
            // returned, and the contract's NoSerialNumber flag suppresses the error.
            if (!mergedContract.NoSerialNumber && product.SerialNumberFormatting.IsNullOrEmpty())
            {
                this.LogError("The product: \"" + product.Meta.Title + "\" (" + product.Meta.Id + ") has no definition for serial number specified.");
            }

            return product;
        }
        public IEnumerable<IProduct> GetProducts()
        {
            // Returning shallow copy to make sure we don't mess with the original collection.
            return _productsById.Values.OrderByDescending(p => p.Meta.Significance).ToArray();
        }
        public IProduct GetProduct(string productId)
        {
            // A null id yields null instead of reaching the dictionary lookup.
            return productId == null ? null : _productsById.GetValueOrDefault(productId);
        }
        public IEnumerable<IProductMeta> GetProductMetas()
        {
            return _productMetasById.Values.OrderByDescending(p => p.Significance).ToArray();
        }
        public IProductMeta GetProductMeta(string productId)
        {
            return productId == null ? null : _productMetasById.GetValueOrDefault(productId);
        }
        public IEnumerable<DirectoryInfo> GetProductVersionDirectories(IProductMeta productMeta)
        {
            // A null meta yields null, which GetProductVersions treats as no versions.
            return productMeta?.Directory.GetDirectories();
        }
        public async Task<IEnumerable<IProduct>> GetProductVersions(IProductMeta productMeta)
        {
            // Unlike GetProductSupportAllVersions, all versions are created concurrently and kept
            // in directory order rather than priority order. If any single version fails, the
            // whole task faults.
            return (await Task.WhenAll(GetProductVersionDirectories(productMeta).OrEmpty().Select(version => version.Name).Select(versionName => CreateProduct(productMeta, versionName)))).ToList();
        }

        public int GetNumberOfProducts()
        {
            // Counts subfolders directly, so folders without a valid meta file are counted too.
            // The result can be larger than the number of metas from GetProductMetas.
            var productDirectories = _contentServices.GetContentDirectory("Products").GetDirectoriesOrEmpty();

            int numberOfProducts = 0;
            foreach (var productDirectory in productDirectories)
            {
                numberOfProducts++;
            }
            return numberOfProducts;
        }

        #endregion
        #region Loading

        /// <summary>
        /// Only the first "*.meta.json" file is used. Any exception is logged and turned into null,
        /// so one bad folder doesn't stop InitializeAsync.
        /// </summary>
        private ProductMetaContract ReadProductMetaContract(DirectoryInfo productDirectory)
        {
            try
            {
                // Consume product meta
                var productMetaFile = productDirectory.GetFiles("*.meta.json").FirstOrDefault();

                if (productMetaFile == null || !productMetaFile.Exists)
                {
                    this.LogError("Missing product meta file when loading product contracts from folder: " + productDirectory.FullName + ".");
                    return null;
                }

                var productMetaContract = _versioningServices.LoadContract<ProductMetaContract>(productMetaFile);

                return productMetaContract;
            }
            catch (Exception ex)
            {
                this.LogError("Unexpected error when loading product contracts from folder: " + productDirectory.FullName + ". Reason: " + ex.Message + ".");
                return null;
            }
        }
        /// <summary>
        /// The folder passed in is a version folder, and the shared meta file sits one level up.
        /// </summary>
        public ProductContractPackage ReadProductContractPackage(DirectoryInfo productDirectory)
        {
            try
            {
                // Consume product definition
                var productDefinitionFile = productDirectory.GetFiles("*.pd.json").FirstOrDefault();

                // Only the definition file is mandatory. Without it the whole package is rejected.
                if (productDefinitionFile == null || !productDefinitionFile.Exists)
                {
                    this.LogError("Missing product definition file when loading product contracts from folder: " + productDirectory.FullName + ".");
                    return null;
                }

                // Consume product complement
                var productComplementFile = productDirectory.GetFiles("*.pc.json").FirstOrDefault();

                // A complement is optional. When none is found, nothing is logged and
                // ProductComplementContract stays null.
                if (productComplementFile != null && !productComplementFile.Exists)
                {
                    this.LogWarning("Missing product complement file when loading product contracts from folder: " + productDirectory.FullName + ".");
                }

                // Consume layout definitions
                var layoutDefinitionFiles = productDirectory.GetFiles("*.pl.json");

                // Look in parent directory for product meta file
                var productMetaFile = productDirectory.Parent?.GetFiles("*.meta.json").FirstOrDefault();

                // All contracts go through the versioning service. A failure in any of them lands
                // in the catch below and makes the package null.
                var contractPackage = new ProductContractPackage
                {
                    ProductDirectory = productDirectory,
                    ProductMetaContract = _versioningServices.LoadContract<ProductMetaContract>(productMetaFile),
                    ProductDefinitionContract = _versioningServices.LoadContract<ProductContract>(productDefinitionFile),
                    ProductComplementContract = productComplementFile != null && productComplementFile.Exists ? _versioningServices.LoadContract<ProductContract>(productComplementFile) : null,
                    ProductLayoutContracts = layoutDefinitionFiles.Select(f => _versioningServices.LoadContract<ProductLayoutContract>(f)).ToArray()
                };


                //load product alarms


                var mtsFile = _contentServices.GetContentDirectory("Products").GetFiles("Trips.json").FirstOrDefault();

                // The alarms contract, and with it the trips table, is attached only when the
                // version folder has a "*.alm.json" file.
                var alarmFile = productDirectory.GetFiles("*.alm.json").FirstOrDefault();
                if (alarmFile != null)
                {
                    contractPackage.ProductAlarmsContract = _versioningServices.LoadContract<ProductAlarmsContract>(alarmFile);

                    // The name match is exact and case-sensitive. If the product's alarms already
                    // define "trips", the shared table is not added. For example, tables [faults]
                    // become [faults, trips].
                    if (!contractPackage.ProductAlarmsContract.Tables.Any(x => x.Name.Equals("trips")))
                    {
                        var mtsTable = _versioningServices.LoadContract<AlarmTableContract>(mtsFile);

                        var tables = contractPackage.ProductAlarmsContract.Tables.ToList();

                        tables.Add(mtsTable);

                        contractPackage.ProductAlarmsContract.Tables = tables.ToArray();

                    }
                }

                return contractPackage;
            }
            catch (Exception ex)
            {
                this.LogError("Unexpected error when loading product contracts from folder: " + productDirectory.FullName + ". Reason: " + ex.Message + ".");
                return null;
            }

        }

        /// <summary>
        /// The base contract is the complement if one exists, otherwise the definition. Device
        /// elements are merged by name, and title, id and description always come from the meta.
        /// </summary>
        private ProductContract MergeProductContracts(ProductContractPackage contractPackage)
        {
            // Merge device elements with same name
            var mergedDeviceElements = contractPackage.ProductDefinitionContract.DeviceElements.OrEmpty().Where(e => e.Name != null).ToDictionary(e => e.Name, e => e);

            var complementDeviceElements = (contractPackage.ProductComplementContract?.DeviceElements).OrEmpty().Where(e => e.Name != null).ToArray();

            // Conditions are taken whole from the complement when it exists, so the definition's
            // conditions are ignored even if the complement has none.
            var productConditions = (contractPackage.ProductComplementContract ?? contractPackage.ProductDefinitionContract).Conditions.OrEmpty().ToArray();

            foreach (var complementDeviceElement in complementDeviceElements)
            {
                // Remove device element with same name
                if (mergedDeviceElements.TryConsumeValue(complementDeviceElement.Name, out var productDeviceElement))
                {
                    // Properties are overridden one top-level JSON property at a time, with no
                    // deep merge. For example, a definition element {Name:"A", Type:"X", Min:0}
                    // plus a complement {Name:"A", Min:5} gives {Name:"A", Type:"X", Min:5}.
                    var jsonObject = productDeviceElement.ToJObject();

                    // Override any existing properties else just add them (so we keep default stuff like element type)
                    foreach (var pair in complementDeviceElement.ToJObject().Properties())
                    {
                        jsonObject[pair.Name] = pair.Value;
                    }

                    var mergedDeviceElement = jsonObject.ToObject<DeviceElementDefinitionContract>();

                    // The merged element is added back under the same name, since the lookup above
                    // consumed the original entry.
                    mergedDeviceElements.Add(mergedDeviceElement.Name, mergedDeviceElement);
                }
                else
                {
                    // Device element does not exist in product definition, just add it.
                    mergedDeviceElements.Add(complementDeviceElement.Name, complementDeviceElement);
                }
            }

            // Cloning leaves the loaded contract objects in the package untouched while the fields
            // below are rewritten.
            var contract = (contractPackage.ProductComplementContract ?? contractPackage.ProductDefinitionContract).Clone();

            // Update device elements
            contract.DeviceElements = mergedDeviceElements.Values.ToArray();

            // Include acutal alarms if available 
            contract.Alarms = contractPackage.ProductAlarmsContract ?? contract.Alarms;

            // Take product layout from product definition in favor of meta, as we allow complement to overwrite layouts (We need one extra c# type in that case)
            contract.Layouts = contract.Layouts ?? contractPackage.ProductLayoutContracts;

            contract.Conditions = productConditions;

            // Override title / description / id
            contract.Title = contractPackage.ProductMetaContract.Title;
            // The contract id is always replaced by the meta id, even when the definition or
            // complement sets its own.
            contract.Id = contractPackage.ProductMetaContract.Id;
            contract.Description = contractPackage.ProductMetaContract.Description;

            return contract;
        }

        #endregion
        #region Factories

        /// <summary>
        /// Composition factory that ProductServices imports to create Product instances, which
        /// CreateProduct then fills through Load.
        /// </summary>
        [Export]
        private class ProductFactory : CompositionFactory<Product, ProductContract>
        {
        }

        /// <summary>
        /// Composition factory that creates the ProductMeta instances InitializeAsync fills through
        /// Load.
        /// </summary>
        [Export]
        private class ProductMetaFactory : CompositionFactory<ProductMeta, ProductMetaContract>
        {
        }

        #endregion
    }
}
