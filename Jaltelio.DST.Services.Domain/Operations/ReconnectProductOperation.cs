/*
 * Device operation "reconnect-product" that reconnects the device's product by calling
 * ReconnectProductAsync; it takes no parameters.
 */
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Operations {
    [Export]
    public class ReconnectProductOperation : DeviceOperationBase<ReconnectProductOperation.Parameters>, ILoggable {
        protected override async Task OnInvokeAsync(Parameters parameters) {
            await Device.ReconnectProductAsync();
        }

        public class Parameters {}

        [Export(typeof(IDeviceOperationFactory))]
        public class Factory : FactoryBase<ReconnectProductOperation> {
            public override string OperationName => "reconnect-product";
        }
    }
}
