using ArchitectureLayer.Services;
using ATV31Drivev1ModbusDeviceServices.Properties;

namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// Result of the refresh configuration service.
    /// </summary>
    public enum RefreshResult
    {
        /// <summary>
        /// The upload succeeded.
        /// </summary>
        Success = 0,
        TimeOut = 1,
        /// <summary>
        /// The drive must be connected again.
        /// </summary>
        NeedReConnect = 2,
    }
}
