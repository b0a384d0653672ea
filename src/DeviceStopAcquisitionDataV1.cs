/*
 * Stop-acquisition service that does no device work. Its execution returns the same two-element
 * success-and-message shape as the start service.
 */
using ArchitectureLayer.Services;

using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;

namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// Service specific to the ATV31 to stop scope acquisition in the device.
    /// </summary>
    public class DeviceStopAcquisitionDataV1 : SynchronousService
    {
        protected const string SERVICE_ID = "DeviceStopAcquisition";

        public DeviceStopAcquisitionDataV1(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
        }
        
        protected override object[] DoExecute(params object[] arguments)
        {
            // Arguments are ignored; the result is always success with an empty message.
            return new object[] { true, string.Empty };
            
        }
    }
}
