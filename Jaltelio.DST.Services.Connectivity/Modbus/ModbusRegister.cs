/*
 * Holds one register's address and value, and marks the register dirty whenever its value is set.
 */
namespace Jaltelio.DST.Services.Connectivity.Modbus
{
    public class ModbusRegister
    {
        #region Properties

        public ushort Address { get; }

        private ushort registerValue;
        public ushort Value
        {
            get
            {
                return registerValue;
            }
            set
            {
                registerValue = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Always true for every instance.
        /// </summary>
        public bool NeedsCaching { get; }

        public bool IsDirty { get; set; }

        #endregion

        #region Constructors

        public ModbusRegister(ushort address)
        {
            Address = address;
            // This assignment goes through the setter, so a new register starts out dirty.
            Value = 0;
            NeedsCaching = true;
        }

        #endregion
    }
}
