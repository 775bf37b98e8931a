/*
 * Simulation behavior kinds and wave shapes; unlike the neighboring enums, neither carries a JSON
 * converter attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework {
    public enum DeviceElementSimulationBehaviorType {
        Wave
    }

    public enum DeviceElementSimulationWaveBehaviorMode {
        Sine,
        Triangle,
        Square
    }
}
