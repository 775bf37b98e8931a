/*
 * Supplies device event handler definitions and sequence definitions; both IProduct and
 * IFirmwarePackage inherit it.
 */
namespace Jaltelio.DST.Framework
{
    public interface IEventHandlerProvider
    {
        DeviceEventHandlerDefinition[] EventHandlers { get; }
        DeviceSequenceDefinition[] Sequences { get; }
    }
}
