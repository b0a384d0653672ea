using DD.SysDev.Architecture;

namespace ATV31Drivev1ModbusDeviceServices.Common
{
    /// <summary>
    /// Communication tools chosen when the active protocol is CANopen. The command services
    /// need no command lock with them: they command the drive on every call.
    /// </summary>
    public class CANOpenServiceTools : ServiceTools
    {
        public CANOpenServiceTools(IDeviceBrick deviceBrick)
            : base(deviceBrick)
        {
        }
    }
}
