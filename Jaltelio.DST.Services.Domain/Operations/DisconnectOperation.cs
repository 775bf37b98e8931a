/*
 * Device operation "disconnect" that disconnects the device with the reason ManualDisconnect; it
 * takes no parameters.
 */
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Services.Domain.Operations {
    [Export]
    public class DisconnectOperation : DeviceOperationBase<DisconnectOperation.Parameters> {
        protected override async Task OnInvokeAsync(Parameters parameters) {
            // The reason tells the device this was a manual request, not a lost connection.
            await Device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
        }

        public class Parameters { }

        [Export(typeof(IDeviceOperationFactory))]
        public class Factory : FactoryBase<DisconnectOperation> {
            public override string OperationName => "disconnect";
        }
    }
}
