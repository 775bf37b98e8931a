/*
 * Device operation "change-product" that looks up a product's metadata by id, creates the product
 * and switches the device to it, optionally discarding sessions.
 */
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Operations {
    [Export]
    public class ChangeProductOperation : DeviceOperationBase<ChangeProductOperation.Parameters>, ILoggable {
        [Import(required: true)] private readonly IProductServices productServices;

        protected override async Task OnInvokeAsync(Parameters parameters) {
            var productMeta = productServices.GetProductMeta(parameters.ProductId);

            // An unknown id only logs an error and returns normally, so the caller sees the
            // operation complete without any change.
            if (productMeta == null) {
                this.LogError("Unknown product: " + parameters.ProductId);
                return;
            }

            // The product is always created with the profile name "Default".
            var product = await productServices.CreateProduct(productMeta, "Default");

            await Device.ChangeProductAsync(product, parameters.DiscardSessions);
        }

        public class Parameters {
            public string ProductId { get; set; }
            public string ProfileName { get; set; }
            public bool DiscardSessions { get; set; }
        }

        [Export(typeof(IDeviceOperationFactory))]
        public class Factory : FactoryBase<ChangeProductOperation> {
            /// <summary>
            /// Key under which the exported factory offers this operation.
            /// </summary>
            public override string OperationName => "change-product";
        }
    }
}
