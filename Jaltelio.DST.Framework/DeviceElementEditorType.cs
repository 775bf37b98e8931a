/*
 * Input control used to edit an element value, from numeric boxes to drop-downs; stored by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementEditorType {
        DecimalBox,
        IntegerBox,
        Slider,
        ToggleSwitch,
        TextBox,
        RadioButtons,
        DropDown
    }
}
