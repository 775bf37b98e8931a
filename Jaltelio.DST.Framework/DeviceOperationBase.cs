/*
 * Base for device operations that take JSON parameters. The caller runs InitializeAsync first,
 * which stores the name, the device and the exclusive-mode override, then InvokeAsync one or more
 * times, then UninitializeAsync. Each async hook by default calls its synchronous counterpart, so
 * a subclass overrides whichever form suits it. InvokeAsync deserializes the JObject into
 * TParameters before it calls the hook. ThrowException reads Name and Device, so it is meant for
 * use after initialization. A nested factory base exposes the operations through the non-generic
 * operation factory interface.
 */
namespace Jaltelio.DST.Framework
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using Jaltelio.DST.FactoryModel;
    using Jaltelio.DST.FactoryModel.Composition;

    public class DeviceOperationBase<TParameters> : IDeviceOperation where TParameters : class
    {
        public string Name { get; private set; }
        public IDevice Device { get; private set; }
        public bool OverrideExclusiveMode { get; private set; }

        /// <summary>
        /// The fields are assigned before the hook runs, so OnInitialize can already use Device.
        /// </summary>
        public async Task InitializeAsync(string name, IDevice device, bool overrideExclusiveMode)
        {
            this.Name = name;
            this.Device = device;
            this.OverrideExclusiveMode = overrideExclusiveMode;
            
            await this.OnInitializeAsync();
        }

        [SuppressMessage("ReSharper", "AsyncConverter.AsyncAwaitMayBeElidedHighlighting")]
        public async Task InvokeAsync(JObject jParameters)
        {
            // Null JSON gives null parameters instead of an exception, so hooks must accept null.
            var parameters = jParameters?.ToObject<TParameters>();
            
            await this.OnInvokeAsync(parameters);
        }
        
        public async Task UninitializeAsync()
        {
            await this.OnUninitializeAsync();
        }

        /// <summary>
        /// An override that does not call base skips the synchronous OnInitialize; the same applies
        /// to the other async hooks.
        /// </summary>
        protected virtual async Task OnInitializeAsync()
        {
            this.OnInitialize();
        }
        
        protected virtual void OnInitialize()
        {
        }

        protected virtual async Task OnUninitializeAsync()
        {
            this.OnUninitialize();
        }
        
        protected virtual void OnUninitialize()
        {
        }

        protected virtual async Task OnInvokeAsync(TParameters parameters)
        {
            this.OnInvoke(parameters);
        }
        
        protected virtual void OnInvoke(TParameters parameters)
        {
        }
        
        /// <summary>
        /// Builds its message from Name and Device, so calling it before InitializeAsync fails
        /// while the exception is being constructed.
        /// </summary>
        protected void ThrowException(string message)
        {
            throw new DeviceOperationFailedException(this, message);
        }

        /// <summary>
        /// Lets a typed operation factory serve as the non-generic factory; the explicit Create
        /// casts the product, so TOperation must implement IDeviceOperation or that cast throws.
        /// </summary>
        public abstract class FactoryBase<TOperation> : CompositionFactory<TOperation>, IDeviceOperationFactory where TOperation : class
        {
            public abstract string OperationName { get; }

            protected FactoryBase()
                : base(null)
            {
            }

            IDeviceOperation IFactory<IDeviceOperation>.Create() => (IDeviceOperation)this.Create();
        }
    }
}
