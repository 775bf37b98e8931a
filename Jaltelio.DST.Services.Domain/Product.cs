/*
 * Holds a product's definition (device elements, event handlers, sequences, raw dumps, alarms and
 * layouts) and turns its identification, serial number and software version patterns into
 * composite format strings plus the ordered device element names that fill them. Each Setup method
 * runs ExtractFormatting on its pattern, stores the resulting format and names, then logs an error
 * for each name not found among DeviceElements, so DeviceElements and Meta must be set before
 * those methods run. Nested factories for layouts, alarm tables and device element definitions are
 * imported into the instance, and the layout and table helpers create through them and then load
 * the contract. Alarm indicators, resetters and tables are looked up by name through private
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Services.Domain.Services;
using Jaltelio.DST.Threading;

namespace Jaltelio.DST.Services.Domain
{
    [Export]
    public partial class Product : ModelBase, IProduct
    {
        /// <summary>
        /// Filled by SetupSerialNumber; the empty-array default means enumerating it before setup
        /// yields nothing instead of throwing.
        /// </summary>
        public string[] SerialNumberDeviceElementNames { get; private set; } = new string[0];

        public string[] SoftwareVersionDeviceElementNames { get; private set; } = new string[0];

        /// <summary>
        /// Element i of this array supplies placeholder {i} in IdentificationFormatting, in order
        /// of first appearance in the pattern.
        /// </summary>
        public string[] IdentificationDeviceElementNames { get; private set; } = new string[0];
    }

    // =========
    // Properties
    // =========

    public partial class Product
    {
        public ProductMeta Meta { get; private set; }

        /// <summary>
        /// Explicit interface member that exposes the concrete Meta as IProductMeta.
        /// </summary>
        IProductMeta IProduct.Meta => Meta;

        /// <summary>
        /// Composite format string such as "SN-{0}-{1:D2}", whose numeric placeholders index into
        /// SerialNumberDeviceElementNames.
        /// </summary>
        public string SerialNumberFormatting { get; private set; }

        public string SoftwareVersionFormatting { get; set; }

        public TimeSpan? HeartbeatInterval { get; private set; }

        public string Identification { get; set; }

        public string IdentificationFormatting { get; set; }

        public string Version { get; set; }

        public string SoftwareVersion { get; set; }

        public bool IsAdapter { get; private set; }

        /// <summary>
        /// This flag indicates that the product is not required to have a serial number.
        /// </summary>
        /// <remarks>
        ///I've added this flag to make sure we are not relying on a technical solution to identify something business related.
        /// </remarks>
        public bool NoSerialNumber { get; private set; }

        public string[] AdapterProductIds { get; private set; }

        public string[] Versions { get; private set; }

        public string SalesCode { get; private set; }

        public DeviceElementDefinition[] DeviceElements { get; private set; }

        public DeviceEventHandlerDefinition[] EventHandlers { get; private set; }

        public DeviceSequenceDefinition[] Sequences { get; private set; }

        public IDeviceRawDumpDefinition[] RawDumpDefinitions { get; private set; }

        public System.Collections.Generic.IEnumerable<DeviceElementCondition> CompatibilityConditions { get; private set; }

        public AlarmDefinition[] Alarms { get; private set; }

        /// <summary>
        /// Backing store for AlarmIndicators and GetAlarmIndicator, keyed by indicator name.
        /// </summary>
        private Dictionary<string, AlarmIndicator> _alarmIndicatorsByName;

        private Dictionary<string, AlarmResetter> _alarmResettersByName;

        private Dictionary<string, AlarmTable> _alarmTablesByName;

        public ProductLayout[] Layouts { get; private set; }

        IEnumerable<IProductLayout> IProduct.Layouts => Layouts;

        public IEnumerable<AlarmIndicator> AlarmIndicators => _alarmIndicatorsByName.Values;

        public IEnumerable<AlarmResetter> AlarmResetters => _alarmResettersByName.Values;

        public IEnumerable<AlarmTable> AlarmTables => _alarmTablesByName.Values;

        /// <summary>
        /// An unknown name yields null rather than an exception, so callers must check the result.
        /// </summary>
        public AlarmIndicator GetAlarmIndicator(string indicatorName) =>
            _alarmIndicatorsByName.GetValueOrDefault(indicatorName);

        public AlarmResetter GetAlarmResetter(string resetterName) =>
            _alarmResettersByName.GetValueOrDefault(resetterName);

        public AlarmTable GetAlarmTable(string tableName) => _alarmTablesByName.GetValueOrDefault(tableName);
    }

    // ========
    // Creation
    // ========

    public partial class Product
    {
        [Export]
        private class ProductLayoutFactory : CompositionFactory<ProductLayout>
        {
            public ProductLayoutFactory() : base(null)
            {
            }
        }

        [Export]
        private class AlarmTableFactory : CompositionFactory<AlarmTable>
        {
            public AlarmTableFactory() : base(null)
            {
            }
        }

        [Export]
        private class DeviceElementDefinitionFactory : CompositionFactory<DeviceElementDefinition,
            DeviceElementDefinitionContract>
        {
            /// <summary>
            /// Runs once the factory has built the instance, so every definition that comes out of
            /// this factory already has its contract loaded.
            /// </summary>
            protected override void OnObjectCreated(DeviceElementDefinition deviceElementDefinition,
                DeviceElementDefinitionContract contract)
            {
                deviceElementDefinition.Load(contract);
            }
        }

        [Import(allowDefault: true)] private readonly ProductLayoutFactory _productLayoutFactory;

        [Import(allowDefault: true)] private readonly DeviceElementDefinitionFactory _deviceElementDefinitionFactory;

        [Import(allowDefault: true)] private readonly AlarmTableFactory _alarmTableFactory;

        private IDeviceRawDumpDefinition CreateRawDumpDefinition(DeviceRawDumpDefinitionContract contract)
        {
            // Only Modbus raw dumps are supported; any other protocol throws, which aborts
            // whatever load step is building RawDumpDefinitions.
            switch (contract.Protocol)
            {
                case ProtocolType.Modbus:
                    return new ModbusDeviceRawDumpDefinition(contract);
                default:
                    throw new Exception($"Unknown raw dump protocol: {contract.Protocol}.");
            }
        }

        private void SetupIdentification(string identificationPattern)
        {
            // A missing pattern only logs a warning and returns, leaving IdentificationFormatting
            // and IdentificationDeviceElementNames as they were.
            if (identificationPattern == null)
            {
                this.LogWarning($"No identification pattern specified for \"{Meta.Title}\" ({Id})");
                return;
            }

            // An unclosed brace is logged, but execution continues and stores the failed parse's
            // outputs: null formatting and an empty name array.
            if (!ExtractFormatting(out var identificationFormatting, out var identificationDeviceElementNames,
                identificationPattern))
            {
                this.LogError(
                    $"Invalid identification pattern: \"{identificationPattern}\" in product: \"{Meta.Title}\" ({Id}), missing ending }}.");
            }

            IdentificationFormatting = identificationFormatting;
            IdentificationDeviceElementNames = identificationDeviceElementNames;

            // Each referenced name is matched against DeviceElements by exact Name; unresolved
            // names are only logged, so the stored pattern can still refer to them.
            foreach (var identificationDeviceElementName in IdentificationDeviceElementNames)
            {
                var identificationElement =
                    DeviceElements.FirstOrDefault(e => e.Name == identificationDeviceElementName);

                if (identificationElement == null)
                {
                    this.LogError(
                        $"Unknown device element: \"{identificationDeviceElementName}\" specified in identification pattern for product: \"{Meta.Title}\" ({Id}).");
                }
            }
        }

        private void SetupSerialNumber(string serialNumberDefinition)
        {
            // Unlike identification, a null definition does not return early: ExtractFormatting
            // gives "" and an empty array, which are stored, and the failure is logged only at
            // debug level.
            if (!ExtractFormatting(out var serialNumberFormatting, out var serialNumberDeviceElementNames,
                    serialNumberDefinition))
            {
                this.LogDebug($"Invalid serial number definition: \"{serialNumberDefinition}\" in product: \"{Meta.Title}\" ({Id}).");
            }
            
            SerialNumberFormatting = serialNumberFormatting;
            SerialNumberDeviceElementNames = serialNumberDeviceElementNames;

            foreach (var serialNumberDeviceElementName in SerialNumberDeviceElementNames)
            {
                var serialNumberElement =
                    DeviceElements.FirstOrDefault(e => e.Name == serialNumberDeviceElementName);

                if (serialNumberElement == null)
                {
                    this.LogError(
                        $"Unknown device element: \"{serialNumberDeviceElementName}\" specified in serial number for product: \"{Meta.Title}\" ({Id}).");
                }
            }
        }

        private void SetupSoftwareVersion(string softwareVersionDefinition)
        {
            // Same flow as SetupSerialNumber: a null definition stores "" with no names, and an
            // unclosed brace stores null formatting.
            if (!ExtractFormatting(out var softwareVersionFormatting, out var softwareVersionDeviceElementNames,
                    softwareVersionDefinition))
            {
                this.LogDebug($"Invalid software version definition: \"{softwareVersionDefinition}\" in product: \"{Meta.Title}\" ({Id}).");
            }
            
            SoftwareVersionFormatting = softwareVersionFormatting;
            SoftwareVersionDeviceElementNames = softwareVersionDeviceElementNames;

            foreach (var softwareVersionDeviceElementName in SoftwareVersionDeviceElementNames)
            {
                var softwareVersionElement =
                    DeviceElements.FirstOrDefault(e => e.Name == softwareVersionDeviceElementName);

                if (softwareVersionElement == null)
                {
                    this.LogError(
                        $"Unknown device element: \"{softwareVersionDeviceElementName}\" specified in software version for product: \"{Meta.Title}\" ({Id}).");
                }
            }
        }

        /// <summary>
        /// Rewrites "{name[:modifier]}" tokens as numbered placeholders and collects the names.
        /// Example "SN-{Serial}-{Rev:D2}": text up to the first brace gives "SN-{"; "Serial"
        /// becomes 0, giving "SN-{0}"; then "-{" is appended; "Rev" with modifier ":D2" becomes
        /// "1:D2}"; the result is "SN-{0}-{1:D2}" with names ["Serial","Rev"]. It returns false for
        /// null input (formatting "") or an unclosed brace (formatting null), and variableNames
        /// stays empty in both cases.
        /// </summary>
        private bool ExtractFormatting(out string formatting, out string[] variableNames, string input)
        {
            formatting = "";
            variableNames = new string[0];

            if (input == null)
            {
                return false;
            }

            var remainder = input;
            var indices = new Dictionary<string, int>();

            while (true)
            {
                // Text with no more opening braces is copied unchanged and ends the loop, so a
                // pattern without braces becomes its own format with no names.
                var start = remainder.IndexOf("{");

                if (start < 0)
                {
                    formatting += (remainder);
                    break;
                }

                formatting += (remainder.Substring(0, start) + "{");
                remainder = remainder.Substring(start + 1);

                var end = remainder.IndexOf("}");

                if (end < 0)
                {
                    // Reaching here means an opening brace has no closing one, so the partial
                    // format is discarded.
                    formatting = null;
                    return false;
                }

                var modifierPosition = end;
                var modifier = "";

                // The colon is searched in the whole remainder but counts only when it falls
                // before this token's closing brace; colon > 0 excludes position 0, so "{:x}"
                // yields the variable name ":x" with no modifier.
                var colon = remainder.IndexOf(":");
                if (colon > 0 && colon < end)
                {
                    modifierPosition = colon;
                    modifier = remainder.Substring(colon, end - colon);
                }

                var variableName = remainder.Substring(0, modifierPosition);
                // A name not seen before gets indices.Count, the next free number; a repeat reuses
                // its number, so "{A}{B}{A}" becomes "{0}{1}{0}" with names ["A","B"].
                var i = indices.GetValue(variableName, () => indices.Count);

                formatting += (i + modifier + "}");

                remainder = remainder.Substring(end + 1);
            }

            // Sorting by the assigned number lines the names up with their placeholders: name i
            // fills {i}.
            variableNames = indices.OrderBy(p => p.Value).Select(p => p.Key).ToArray();
            
            return true;
        }
    }

    // =========
    // Utilities
    // =========

    public partial class Product
    {
        private DeviceSequenceDefinition CreateSequenceDefinition(DeviceSequenceDefinitionContract c)
        {
            // The sequence definition receives this product together with its contract.
            return new DeviceSequenceDefinition(this, c);
        }

        private ProductLayout CreateProductLayout(ProductLayoutContract c)
        {
            // Depends on the imported _productLayoutFactory; the new layout then loads its
            // contract with this product as its owner.
            var layout = _productLayoutFactory.Create();
            layout.Load(c, this);
            return layout;
        }

        private AlarmTable CreateAlarmTable(AlarmTableContract c)
        {
            // Built through the imported _alarmTableFactory and then set up from its contract.
            var table = _alarmTableFactory.Create();
            table.Setup(c);
            return table;
        }
    }
}
