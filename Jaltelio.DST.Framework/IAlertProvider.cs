/*
 * Tells whether a given Alert is available and signals when that set changes; IDevice extends it.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework {
    public interface IAlertProvider {
        bool IsAlertAvailable(Alert alert);

        event EventHandler AvailableAlertsChanged;
    }
}
