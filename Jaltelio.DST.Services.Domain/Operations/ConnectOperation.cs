/*
 * Device operation "connect" that asks the device to reconnect; it takes no parameters and adds
 * nothing to the device's own reconnect logic.
 */
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Operations {
    [Export]
    public class ConnectOperation : DeviceOperationBase<ConnectOperation.Parameters>, ILoggable {
        protected override async Task OnInvokeAsync(Parameters parameters) {
            await Device.ReconnectAsync();
        }

        public class Parameters { }

        [Export(typeof(IDeviceOperationFactory))]
        public class Factory : FactoryBase<ConnectOperation> {
            public override string OperationName => "connect";
        }
    }
}
