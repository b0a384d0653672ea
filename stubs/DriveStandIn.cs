// Stand-in for an ATV31 drive on the link: a register map that stores and returns the values
// written to it by address, refuses writes to its read-only registers, and answers nothing
// while it is switched off.
using System.Collections.Generic;

namespace HostFrame
{
    public class DriveStandIn
    {
        private readonly Dictionary<ushort, ushort> registers = new Dictionary<ushort, ushort>();

        /// <param name="deviceModule">The device module the drive reports, such as DriveAtv312.</param>
        public DriveStandIn(string deviceModule)
        {
            DeviceModule = deviceModule;
            Powered = true;
        }

        public string DeviceModule { get; }

        public bool Powered { get; set; }

        public HashSet<ushort> ReadOnlyRegisters { get; } = new HashSet<ushort>();

        /// <summary>
        /// Every write accepted from the link, in order, as address and value.
        /// </summary>
        public List<KeyValuePair<ushort, ushort>> Writes { get; } = new List<KeyValuePair<ushort, ushort>>();

        /// <summary>
        /// A register never written holds 0.
        /// </summary>
        public ushort this[ushort address]
        {
            get
            {
                ushort value;
                registers.TryGetValue(address, out value);
                return value;
            }
            set { registers[address] = value; }
        }

        /// <summary>
        /// Write from the link; false when the register is read-only.
        /// </summary>
        internal bool Write(ushort address, ushort value)
        {
            if (ReadOnlyRegisters.Contains(address))
                return false;
            this[address] = value;
            Writes.Add(new KeyValuePair<ushort, ushort>(address, value));
            return true;
        }
    }
}
