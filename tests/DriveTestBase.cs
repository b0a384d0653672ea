using ATV31Drivev1ModbusDeviceServices.Common;
using HostFrame;
using ParametersManager.Valorizations.Attributes;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    /// <summary>
    /// A host with the device services and a connected drive stand-in, as the host frame joins them.
    /// </summary>
    public abstract class DriveTestBase
    {
        protected const string RAM = "MDL#DeviceParameters|CFG#RAM|PRM#";
        protected const string STATES = "MDL#Environment|CFG#States|";
        protected const ushort CMD = 8501, LFR = 8502;

        protected readonly Host host;
        protected readonly DriveStandIn drive = new DriveStandIn("DriveAtv312");

        protected DriveTestBase(string driveModule = "DriveAtv312")
        {
            host = new Host(typeof(ServiceTools).Assembly, driveModule);
            host.Connect("COM1", drive);
        }

        /// <summary>
        /// Attribute of the drive's model.
        /// </summary>
        protected IAttribute Model(string path)
        {
            return host.DriveDevice.ParametersManager.GetAttribute(path);
        }

        /// <summary>
        /// Attribute of the system device's extra-data model.
        /// </summary>
        protected IAttribute Environment(string path)
        {
            return host.SystemDevice.ExtraDataParametersManager.GetAttribute(path);
        }
    }
}
