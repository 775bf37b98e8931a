/*
 * Keeps the singleton-exported registry of simulators, keyed by serial number. InitializeAsync
 * reads the stored simulator contracts from the "Simulators" content, finds or creates each one's
 * product and loads one Simulator per contract. CreateSimulatorAsync adds new simulators for
 * products that are already loaded. Simulators come from the nested factory, and the Get and
 * Delete methods use the same dictionary, so InitializeAsync must run first for stored simulators
 * to be found. Disposing the service hands every registered simulator to
 * DisposeHelper.DisposeMany.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Simulation
{
    [Export(typeof(ISimulationServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class SimulationServices : DisposableBase, ISimulationServices, ILoggable
    {
        ///////////////////////////////////////////////////////////////////////////
        #region Private Declarations...
        ///////////////////////////////////////////////////////////////////////////

        [Export]
        private class SimulatorFactory : CompositionFactory<Simulator>
        {
            public SimulatorFactory() : base(null) { }
        }

        [Import]
        private readonly IProductServices _productServices = null;

        [Import]
        private readonly IContentServices _contentServices = null;

        /// <summary>
        /// Simulator instances are made through this factory rather than with new; Simulator
        /// receives its own services through [Import] fields.
        /// </summary>
        [Import]
        private readonly SimulatorFactory _simulatorFactory = null;

        /// <summary>
        /// Keyed by SerialNumber. Dictionary.Add throws on a repeated or null key, so two
        /// simulators with the same serial number can't both be registered.
        /// </summary>
        private readonly Dictionary<string, Simulator> _simulatorsBySerialNumber = new Dictionary<string, Simulator>();

        #endregion // Private Declarations
        ///////////////////////////////////////////////////////////////////////////
        #region DisposableBase Members...
        ///////////////////////////////////////////////////////////////////////////

        protected override void OnDispose()
        {
            base.OnDispose();
            // The simulators are disposed before the map is emptied, so no disposed instance stays
            // reachable through GetSimulatorAsync.
            DisposeHelper.DisposeMany(_simulatorsBySerialNumber.Values);
            _simulatorsBySerialNumber.Clear();
        }

        #endregion // DisposableBase Members
        ///////////////////////////////////////////////////////////////////////////
        #region ISimulationServices Members...
        ///////////////////////////////////////////////////////////////////////////

        public async Task InitializeAsync()
        {
            if (_contentServices == null)
            {
                throw new InvalidOperationException("ContentServices is not initialized.");
            }

            // A null content result is treated as an empty list, so having no stored simulators
            // loads nothing instead of failing.
            var contracts = await _contentServices.ReadContent<SimulatorContract>("Simulators") ?? Array.Empty<SimulatorContract>();
            foreach (var contract in contracts)
            {
                var product = _productServices.GetProduct(contract.ProductId);
                // If the product isn't loaded yet but its metadata is known, the product is
                // created on the spot; only when neither exists is the contract skipped with an
                // error log.
                if (product == null && _productServices.GetProductMeta(contract.ProductId) is IProductMeta meta)
                {
                    product = await _productServices.CreateProduct(meta, null);
                }

                if (product == null)
                {
                    this.LogError($"Unable to find product with id: \"{contract.ProductId}\".");
                    continue;
                }

                var simulator = _simulatorFactory.Create();
                simulator.Load(contract, product);
                // A duplicate serial number in stored content makes Add throw here, which ends the
                // loop and leaves the later contracts unloaded.
                _simulatorsBySerialNumber.Add(simulator.SerialNumber!, simulator);

                this.LogInfo($"Loaded simulator: \"{simulator.SerialNumber}\" for product \"{product.Meta.Title}\".");
            }
        }

        public async Task<ISimulator> CreateSimulatorAsync(string name, string productId)
        {
            // The newly generated unique id becomes the simulator's serial number and its
            // dictionary key.
            string id = UniqueIdHelper.NewString();

            // Unlike InitializeAsync, this does not fall back to creating the product from its
            // metadata; an unloaded product id throws.
            var product = _productServices.GetProduct(productId);
            if (product == null)
            {
                throw new Exception($"Unable to find product with id: \"{productId}\".");
            }

            var simulator = _simulatorFactory.Create();
            simulator.Create(id, name, product);
            _simulatorsBySerialNumber.Add(simulator.SerialNumber!, simulator);
            this.LogInfo($"Simulator created: \"{id}\" for product \"{product.Meta.Title}\".");

            return simulator;
        }

        public async Task<ISimulator?> GetSimulatorAsync(string? serialNumber)
        {
            // A null serial number and an unknown one both give null rather than throwing.
            if (serialNumber == null) return null;

            if (!_simulatorsBySerialNumber.TryGetValue(serialNumber, out var simulator))
            {
                return null;
            }

            return simulator;
        }

        public async Task DeleteSimulatorAsync(ISimulator? simulator)
        {
            if (simulator == null) return;

            // The entry is removed from the map before disposal, so GetSimulatorAsync can't hand
            // out the disposed instance. The JSON file is deleted last, and only for Simulator
            // instances.
            _simulatorsBySerialNumber.Remove(simulator.SerialNumber!);
            simulator.Dispose();
            (simulator as Simulator)?.File.Delete();
        }

        #endregion // ISimulationServices Members
    }
}
