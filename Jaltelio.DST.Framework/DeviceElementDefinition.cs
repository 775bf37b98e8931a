/*
 * Builds the runtime description of one device element from its contract. Load copies the plain
 * settings, wraps the title, information, unit and category texts in proxies made by the injected
 * ILanguageServices, and turns nested contract parts (scaling, range, options, conditions,
 * composition, simulation) into their framework types. The container creates the instance and must
 * fill _languageServices before Load is called. Properties with private setters are fixed by Load,
 * while those with public setters can be changed later by other code.
 */
using System;
using System.Linq;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Framework
{
    [Export(new Type[] { }, LifeStyle = ComponentLifeStyle.Transient)]
    public class DeviceElementDefinition
    {
        // Filled by the container through the Import attribute. Load passes every text through it
        // to make a proxy, so it must be set before Load runs.
        [Import(true)]
        private readonly ILanguageServices _languageServices;

        // These back Title, Information, Unit and Category, and each read of those properties
        // converts the proxy to a string. They are null until Load assigns them.
        private StringProxy _titleProxy;
        private StringProxy _informationProxy;
        private StringProxy _unitProxy;
        private StringProxy _categoryProxy;

        public void Load(DeviceElementDefinitionContract contract)
        {
            Name = contract.Name;
            // Title falls back to Name when the contract has none. For example, a contract with
            // Name "Temp" and no Title gets a proxy built from "Temp".
            _titleProxy = _languageServices.CreateProxy(contract.Title ?? Name);
            _informationProxy = _languageServices.CreateProxy(contract.Information);
            _unitProxy = _languageServices.CreateProxy(contract.Unit);
            _categoryProxy = _languageServices.CreateProxy(contract.Category);
            DefaultValue = contract.DefaultValue;
            TrueLabel = contract.TrueLabel;
            FalseLabel = contract.FalseLabel;
            Access = contract.Access;
            ValueType = contract.ValueType;
            EditorType = contract.EditorType;
            IsInverted = contract.Inverted;
            IsRecorded = contract.Recorded;
            IsSnapshotted = contract.Snapshotted;
            DecimalCount = contract.DecimalCount;
            Signed = contract.Signed;
            ValidationRegex = contract.ValidationRegex;
            ValidationErrorText = contract.ValidationErrorText;
            PlaceholderText = contract.PlaceholderText;
            FallbackValue = contract.FallbackValue;

            // This is only overwritten when the contract gives a value. Otherwise the current
            // value is kept, which is false on a new instance.
            if (contract.ShowIsRequiredText.HasValue) ShowIsRequiredText = contract.ShowIsRequiredText.Value;

            // Scaling, Range, Options, Conditions, Composition and Simulation stay null when the
            // contract omits them, so readers must check for null rather than expect empty objects
            // or arrays.
            if (contract.Scaling != null)
            {
                Scaling = new DeviceElementProperty(contract.Scaling);
            }

            if (contract.Range != null)
            {
                Range = new DeviceElementRange(contract.Range);
            }

            if (contract.Options != null)
            {
                Options = contract.Options.OrEmpty().Select(c => new DeviceElementOption(c)).ToArray();
            }

            if (contract.Conditions != null)
            {
                Conditions = contract.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();
            }

            if (contract.Composition != null)
            {
                Composition = new DeviceElementComposition(contract.Composition);
            }

            if (contract.Simulation != null)
            {
                Simulation = new DeviceElementSimulationDefinition(contract.Simulation);
            }

            if (contract.PopUpMessage != null)
            {
                // The contract's own pop-up object is kept, and its Caption and Text are replaced
                // in place with proxies, so the change is also visible through the contract.
                PopUpMessage = contract.PopUpMessage;
                PopUpMessage.Caption = _languageServices.CreateProxy(PopUpMessage.Caption);
                PopUpMessage.Text = _languageServices.CreateProxy(PopUpMessage.Text);
            }
        }

        public string Name { get; private set; }
        public string Title => _titleProxy;
        public string Information => _informationProxy;
        public string Unit => _unitProxy;
        public string Category => _categoryProxy;
        public object DefaultValue { get; private set; }
        public string TrueLabel { get; private set; }
        public string FalseLabel { get; private set; }
        public bool IsInverted { get; private set; }
        public bool IsRecorded { get; private set; }
        public bool IsSnapshotted { get; private set; }
        // Load does not set this; only other code assigns it.
        public bool IsVirtual { get; set; }
        public int? DecimalCount { get; set; }
        public bool Signed { get; private set; }
        public string ValidationRegex { get; set; }
        public string ValidationErrorText { get; set; }
        public string PlaceholderText { get; set; }
        public bool ShowIsRequiredText { get; set; }
        public string FallbackValue { get; set; }
        public DeviceElementAccess? Access { get; private set; }
        public DeviceElementValueType? ValueType { get; private set; }
        public DeviceElementEditorType? EditorType { get; private set; }
        public DeviceElementProperty Scaling { get; private set; }
        public DeviceElementRange Range { get; private set; }
        public DeviceElementOption[] Options { get; private set; }
        public DeviceElementComposition Composition { get; private set; }
        public DeviceElementSimulationDefinition Simulation { get; private set; }
        public DeviceElementPopUpMessage PopUpMessage { get; set; }
        public DeviceElementCondition[] Conditions { get; private set; }
    }
}
