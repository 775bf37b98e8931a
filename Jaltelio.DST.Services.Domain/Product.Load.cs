/*
 * Fills a product from its contract, its meta object and a version text passed in apart from the
 * contract. Settings are copied across, and each list in the contract becomes an array or a
 * name-keyed dictionary of definition objects. Serial number, software version and identification
 * are set up last, after every collection has been built.
 */
using System.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Services.Domain
{
    // =======
    // Loading
    // =======

    public partial class Product
    {
        internal void Load(ProductContract contract, ProductMeta meta, string version)
        {
            // Meta is assigned before ReadFromContract runs, so that call already sees the new
            // meta object.
            Meta = meta;
            ReadFromContract(contract);

            Version = version;
            SalesCode = contract.SalesCode;
            IsAdapter = contract.IsAdapter;
            AdapterProductIds = contract.Adapters.OrEmpty();
            Versions = contract.Versions.OrEmpty();
            NoSerialNumber = contract.NoSerialNumber;
            HeartbeatInterval = contract.HeartbeatInterval;
            Identification = contract.Identification;

            // Each device element contract goes through the injected factory, and the result is
            // cast to DeviceElementDefinition. A factory result of any other type fails the cast
            // with InvalidCastException.
            DeviceElements = contract.DeviceElements.OrEmpty()
                .Select(c => (DeviceElementDefinition)_deviceElementDefinitionFactory.CreateObject(c))
                .ToArray();
            EventHandlers = contract.EventHandlers.OrEmpty().Select(c => new DeviceEventHandlerDefinition(c)).ToArray();
            Sequences = contract.Sequences.OrEmpty().Select(CreateSequenceDefinition).ToArray();
            RawDumpDefinitions = contract.RawDumps.OrEmpty().Select(CreateRawDumpDefinition).ToArray();
            CompatibilityConditions = contract.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();

            // When contract.Alarms is null, the parenthesised expression is null, and that null is
            // what OrEmpty receives.
            Alarms = (contract.Alarms?.Alarms).OrEmpty().Select(c => new AlarmDefinition(c)).ToArray();
            // ToDictionary throws ArgumentException when two indicators share a name. The same
            // holds for the resetters and tables on the next lines.
            _alarmIndicatorsByName = (contract.Alarms?.Indicators).OrEmpty().Select(c => new AlarmIndicator(c)).ToDictionary(i => i.Name);
            _alarmResettersByName = (contract.Alarms?.Resetters).OrEmpty().Select(c => new AlarmResetter(c)).ToDictionary(r => r.Name);
            _alarmTablesByName = (contract.Alarms?.Tables).OrEmpty().Select(CreateAlarmTable).ToDictionary(t => t.Name);

            Layouts = contract.Layouts.OrEmpty().Select(CreateProductLayout).ToArray();

            SetupSerialNumber(contract.SerialNumber);
            SetupSoftwareVersion(contract.SoftwareVersion);
            SetupIdentification(contract.IdentificationPattern);
        }
    }
}
