namespace Jaltelio.DST.Services.Connectivity
{
    using System;
    using Newtonsoft.Json.Linq;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Contracts;
    using Jaltelio.DST.Utilities;

    /// <summary>
    /// A profile element mapped to a Modbus register: a single address or an address range,
    /// optionally narrowed to a bit field inside the register.
    /// </summary>
    public class ModbusDeviceElement : ProfileDeviceElement
    {
        private ushort? address;
        private ValueRange addressRange;
        private ValueRange range;
        private ValueRange bits;

        public ModbusDeviceElement(string name)
            : base(name)
        {
            this.address = null;
            this.RegType = ModbusRegisterType.Holding;
        }

        public ModbusDeviceElement(ProfileDeviceElementContract contract)
            : this(contract.Name)
        {
            var content = contract.Content?.ToObject<ModbusProfileDeviceElementContentContract>();
            // Without content, the element keeps only its name, a Holding register type and no
            // address.
            if (content == null)
            {
                return;
            }

            // Save profile data
            this.RegType = content.RegisterType;

            // Address
            switch (content.Address.Type)
            {
                case ModbusBitsAndAddressType.Single:
                    this.Address = content.Address.SingleValue;
                    break;
                case ModbusBitsAndAddressType.Range:
                    // Each range setter keeps the other bound from the current range, so both must
                    // be set to get the full range.
                    this.AddressStart = content.Address.RangeValue.Min;
                    this.AddressEnd = content.Address.RangeValue.Max;
                    break;
            }

            if (content.Bits?.Type != null)
            {
                // Single bit 3 gives BitsMin = BitsMax = 3, so the mask is 0x0008. Range 4..7
                // gives mask 0x00F0.
                switch (content.Bits.Type)
                {
                    case ModbusBitsAndAddressType.Single:
                        this.BitsMin = content.Bits.SingleValue;
                        this.BitsMax = content.Bits.SingleValue;
                        break;
                    case ModbusBitsAndAddressType.Range:
                        this.BitsMin = content.Bits.RangeValue.Min;
                        this.BitsMax = content.Bits.RangeValue.Max;
                        break;
                }
            }

            this.Security = content.Security;
            this.ModbusId = content.ModbusId;
        }

        public ModbusDeviceElement(ModbusDeviceElement other)
            : base(other)
        {
            // Bounds are copied through the setters. A source with no address yields Address 0
            // here, because the getter falls back to 0.
            this.Address = other.Address;
            this.addressRange = other.addressRange;
            this.RegType = other.RegType;
            this.RangeMin = other.RangeMin;
            this.RangeMax = other.RangeMax;
            this.BitsMax = other.BitsMax;
            this.BitsMin = other.BitsMin;
            this.ModbusId = other.ModbusId;
            this.Security = other.Security;
        }

        protected override ProfileDeviceElement Clone()
        {
            return new ModbusDeviceElement(this);
        }

        public string Security { get; }

        public ModbusRegisterType RegType { get; set; }

        public ushort Address
        {
            get
            {
                return this.address ?? 0;
            }

            set
            {
                this.address = value;
            }
        }

        public byte? ModbusId { get; set; }

        public ushort AddressStart
        {
            get
            {
                // With no range, a single-address element reads as [a, a]. For example, Address 40
                // gives Start = End = 40.
                return (ushort)(this.addressRange?.Min ?? this.address ?? 0);
            }

            set
            {
                var min = value;
                var max = this.addressRange?.Max ?? 0;
                this.addressRange = new ValueRange(min, max);
            }
        }

        public ushort AddressEnd
        {
            get
            {
                return (ushort)(this.addressRange?.Max ?? this.address ?? 0);
            }

            set
            {
                var min = this.addressRange?.Min ?? 0;
                var max = value;
                this.addressRange = new ValueRange(min, max);
            }
        }

        public int RangeMax
        {
            get
            {
                return this.range?.Max ?? 0;
            }

            set
            {
                var max = value;
                var min = this.range?.Min ?? 0;
                this.range = new ValueRange(min, max);
            }
        }

        public int RangeMin
        {
            get
            {
                return this.range?.Min ?? 0;
            }

            set
            {
                var min = value;
                var max = this.range?.Max ?? 0;
                this.range = new ValueRange(min, max);
            }
        }

        public int? BitsMax
        {
            get
            {
                int? max = null;

                if (this.bits != null)
                {
                    max = this.bits.Max;
                    if (max < 0)
                    {
                        // Special case to indicate no values
                        max = null;
                    }
                }

                return max;
            }

            set
            {
                // -1 is stored to mean "no bit bound". The getters turn any negative bound back
                // into null.
                var max = value ?? -1;
                var min = this.bits?.Min ?? -1; // Make sure min and max are synced correctly
                this.bits = new ValueRange(min, max);
            }
        }

        public int? BitsMin
        {
            get
            {
                int? min = null;

                if (this.bits != null)
                {
                    min = this.bits.Min;
                    if (min < 0)
                    {
                        // Special case to indicate no values
                        min = null;
                    }
                }

                return min;
            }

            set
            {
                var min = value ?? -1;
                var max = this.bits?.Max ?? 0; // Make sure min and max are synced correctly
                this.bits = new ValueRange(min, max);
            }
        }

        public ushort BitMask
        {
            get
            {
                // With no bit bounds, the whole 16-bit register is used.
                ushort mask = 0xffff;

                if (this.BitsMax != null || this.BitsMin != null)
                {
                    // At least one has a value

                    var min = this.BitsMin ?? 0;
                    // A missing bound is taken as the register edge. Min 12 alone gives 0xF000;
                    // max 3 alone gives 0x000F.
                    var max = this.BitsMax ?? 15;
                    mask = 0;
                    for (var i = min; i <= max; ++i)
                    {
                        mask = (ushort)(mask | (1 << i));
                    }
                }

                return mask;
            }
        }

        /// <summary>
        /// Converts a value to be written into a register value.
        /// Handles masking out bits and rolling down to less significant position.
        /// </summary>
        /// <param name="regVal">Current value of the register.</param>
        /// <param name="newVal">Value to convert to be inserted into the register value.</param>
        /// <returns>Masked and shifted ushort(e.g. an actual register value) to write to a modbus device.</returns>
        public ushort ToWritable(ushort regVal, object newVal)
        {
            ushort setVal = 0;

            // Modify our newVal to convert to an int variable robustly, 
            // so we can take out our fractional portion prior to our
            // bit-manipulation. This "floor" operation is necessary to
            // accurately portray undisplayed fractions to a modbus register.
            if (newVal is double)
            {
                double adjVal = (double)newVal;
                newVal = Math.Floor(adjVal);
            }

            setVal = ConversionHelper.Convert<ushort>(newVal);
            ushort mask = this.BitMask;
            // BitsMin null or 0 makes this comparison false, so no shift is done.
            if (this.BitsMin > 0)
            {
                // Adjust setVal down to actual bit position
                int adjVal = setVal; // promotion to larger type to avoid overflow
                setVal = (ushort)(adjVal << this.BitsMin);
            }

            // Example with bits 4..7: regVal 0x1234 and newVal 5.9 floor to 5 and shift to 0x50.
            // 0x1234 & 0xFF0F is 0x1204, and | 0x50 gives 0x1254. Bits above the field are cut
            // off: 20 shifts to 0x140, but only 0x40 is kept.
            regVal &= (ushort)~mask; // clear out the mask from the current value
            regVal |= (ushort)(setVal & mask); // set the value read in, kept to the mask
            return regVal;
        }

        /// <summary>
        /// Converts a register value to a readable (human) value.
        /// </summary>
        /// <param name="regVal">Value to convert (e.g. value from modbus).</param>
        /// <returns>Readable value.</returns>
        public object ToReadable(ushort regVal)
        {
            // This is the inverse of ToWritable. With bits 4..7, 0x1254 masks to 0x0050 and shifts
            // to 5.
            ushort val = (ushort)(regVal & this.BitMask);
            if (this.BitsMin > 0)
            {
                int adjVal = val; // promote to a larger type to avoid overflow
                val = (ushort)(adjVal >> this.BitsMin);
            }

            return Convert.ToUInt16(val);
        }
    }
}
