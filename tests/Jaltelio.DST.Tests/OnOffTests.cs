/*
 * Checks two switch-like activities against a simulated concertor_6020 device, using
 * FirmwareWizardTests' helpers to connect and to open each activity. Raw element values are
 * written to and read from the simulator directly, not through the device. The activity must
 * reflect each change and write its own status back. Checks poll because the device picks up
 * values asynchronously, and each test removes its devices, simulator, container and user data
 * root in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Activities.OnOff.ViewModels;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Services.Simulation;
using Xunit;

namespace Jaltelio.DST.Tests
{
    [Collection("simulated concertor_6020")]
    public class OnOffTests
    {
        /// <summary>
        /// Converts the simulator's raw value to double, so comparisons work whatever numeric type
        /// it holds.
        /// </summary>
        private static async Task<double> ReadRawAsync(ISimulator simulator, string name) =>
            Convert.ToDouble((await simulator.ReadValuesAsync(new[] { name })).Single().Value);

        private static Task WriteRawAsync(ISimulator simulator, string name, object value) =>
            simulator.WriteValuesAsync(new[] { new DeviceElementValue(name, value) });

        [Fact]
        public async Task OnOffFollowsThePumpAndSwitchingOnWritesTheOnValueAndRaisesTheOnEvent()
        {
            var root = DeviceTests.NewUserDataRoot();
            var (container, simulator, device) = await FirmwareWizardTests.ConnectAsync(root);
            try
            {
                var onOff = await FirmwareWizardTests.OpenAsync<OnOffActivityViewModel>(container, device, "on-off");

                // The state follows the element as the simulated pump changes it.
                await WriteRawAsync(simulator, "RunCommand", 1);
                await FirmwareWizardTests.WaitUntilAsync(() => onOff.Status, "on");
                await WriteRawAsync(simulator, "RunCommand", 0);
                await FirmwareWizardTests.WaitUntilAsync(() => !onOff.Status, "off");

                // Switching on writes the on value; the on event "pump-on" runs its sequence, which leaves forced off.
                await WriteRawAsync(simulator, "ForcedOff", 1);
                // Reads ForcedOff from the device at once, with a zero interval, so the device
                // holds the forced-off state before the pump is switched on.
                await device.UpdateElementsAsync(new[] { "ForcedOff" }, TimeSpan.Zero);
                Assert.True(onOff.CanChangeStatus);
                // Setting Status writes RunCommand. The wait also requires ForcedOff to return to
                // 0, which comes from the sequence run by the on event.
                onOff.Status = true;
                await FirmwareWizardTests.WaitUntilAsync(async () => await ReadRawAsync(simulator, "RunCommand") == 1 && await ReadRawAsync(simulator, "ForcedOff") == 0, "switched on");
                onOff.Dispose();
            }
            finally
            {
                await container.Resolve<IDeviceServices>().DeleteAllDevicesAsync();
                await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(simulator);
                container.Dispose();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task AdaptiveLevelFollowsTheControlModeAndSwitchesIt()
        {
            var root = DeviceTests.NewUserDataRoot();
            var (container, simulator, device) = await FirmwareWizardTests.ConnectAsync(root);
            try
            {
                var adaptiveLevel = await FirmwareWizardTests.OpenAsync<AdaptiveLevelActivityViewModel>(container, device, "adaptive-level");

                await WriteRawAsync(simulator, "ControlMode", 1);
                // ControlMode 1 reads as status 1, and setting Status writes the matching
                // ControlMode back to the simulator.
                await FirmwareWizardTests.WaitUntilAsync(() => adaptiveLevel.Status == 1);

                adaptiveLevel.Status = 0;
                await FirmwareWizardTests.WaitUntilAsync(async () => await ReadRawAsync(simulator, "ControlMode") == 0);
                adaptiveLevel.Status = 1;
                await FirmwareWizardTests.WaitUntilAsync(async () => await ReadRawAsync(simulator, "ControlMode") == 1);

                // Disconnecting leaves the status undefined: neither adaptive nor level.
                await device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
                // No wait here: the status must already be neither 0 nor 1 once DisconnectAsync
                // has completed.
                Assert.NotEqual(0, adaptiveLevel.Status);
                Assert.NotEqual(1, adaptiveLevel.Status);
                adaptiveLevel.Dispose();
            }
            finally
            {
                await container.Resolve<IDeviceServices>().DeleteAllDevicesAsync();
                await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(simulator);
                container.Dispose();
                Directory.Delete(root, true);
            }
        }
    }
}
