using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.Services.Connectivity.Modbus
{
    public class ModbusTransmissionRange
    {
        private List<ModbusDeviceElement> elements;
        private byte defaultModbusId;

        #region Properties

        public byte ModbusId { get; }

        public ushort AddressStart { get; private set; }
        public ushort RegisterSize { get; private set; }
        public ModbusRegisterType RegisterType { get; private set; }

        #endregion

        #region Construction

        public ModbusTransmissionRange(byte defaultModbusId, byte modbusId)
        {
            this.defaultModbusId = defaultModbusId;
            ModbusId = modbusId;
            elements = new List<ModbusDeviceElement>();
            AddressStart = 0;
            RegisterSize = 0;
        }

        public ModbusTransmissionRange(byte defaultModbusId, byte modbusId, ModbusDeviceElement element)
            : this(defaultModbusId, modbusId)
        {
            TryAdd(element);
        }

        #endregion

        /// <summary>
        /// Attempt to add a device element to this range.
        /// </summary>
        /// <param name="element">The device element to add.</param>
        /// <returns>If the element is added.</returns>
        public bool TryAdd(ModbusDeviceElement element)
        {
            // The first element defines the range: its address becomes the start and its register
            // type the one every later element must share.
            if (!elements.Any())
            {
                elements.Add(element);
                AddressStart = element.Address;
                RegisterSize = 1;
                RegisterType = element.RegType;
                return true;
            }

            // The modbus id of the element must match that of the range
            byte modbusId = element.ModbusId ?? defaultModbusId;
            if (ModbusId != modbusId)
            {
                return false;
            }

            // The modbus type of the element must match that of the range
            if (element.RegType != RegisterType)
            {
                return false;
            }

            // An element at an address already in the range shares that register
            if (elements.Any(e => e.Address == element.Address))
            {
                elements.Add(element);
                return true;
            }

            // The element must be an adjacent address
            if (IsAdjacent(element.Address))
            {
                // If the address is less than the range's start address, prepend
                if (element.Address < AddressStart)
                {
                    elements.Add(element);
                    AddressStart = element.Address;
                    RegisterSize++;
                    return true;
                }

                // If the address is greater than the range's start address, append
                if (element.Address > AddressStart)
                {
                    elements.Add(element);
                    RegisterSize++;
                    return true;
                }
            }

            return false;
        }

        public Dictionary<ModbusDeviceElement, object> MapReadValues(ushort[] values)
        {
            var result = new Dictionary<ModbusDeviceElement, object>();

            // A null array yields null, while an empty one yields an empty dictionary.
            if (values != null)
            {
                for (var i = 0; i < values.Length; i++)
                {
                    // values[i] belongs to register AddressStart + i; with start 40 and three
                    // values, registers 40, 41 and 42 are mapped.
                    var addr = AddressStart + i;
                    foreach (var element in elements.Where(e => e.Address == addr))
                    {
                        result.Add(element, element.ToReadable(values[i]));
                    }
                }

                return result;
            }

            return null;
        }

        #region Helpers

        private bool IsAdjacent(ushort address)
        {
            // The sums are int, so at start 0 the lower bound is -1 and never matches, and the
            // upper bound cannot wrap to 0. Start 10 with size 3 covers 10 to 12, so 9 and 13 are
            // adjacent.
            return address == AddressStart - 1 || address == AddressStart + RegisterSize;
        }

        #endregion
    }
}
