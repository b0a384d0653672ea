using ATV31Drivev1ModbusDeviceServices.Common;
using CommonServiceTools;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Parameters;

namespace ATV31Faults
{
    /// <summary>
    /// Reads the drive's last fault and publishes it as the current fault of the system device.
    /// </summary>
    public class FaultsParametersSynchro
    {
        private const string PARAMETER_PATH_LFT = "MDL#DeviceParameters|CFG#RAM|PRM#LFT";
        private const string CURRENT_FAULT_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value";
        private const string ATTRIBUTE_VALUE = "Value";

        private readonly IDeviceBrick m_DeviceBrick;

        /// <param name="device">The drive device.</param>
        /// <param name="communicationTools">The tools of a first update; null for none.</param>
        /// <param name="updateNow">True to update at once with communicationTools.</param>
        public FaultsParametersSynchro(IDeviceBrick device, ServiceTools communicationTools, bool updateNow)
        {
            m_DeviceBrick = device;
            if (updateNow)
                Update(communicationTools);
        }

        /// <summary>
        /// Uploads LFT and publishes its value as CurrentFault; false when the read fails, and the
        /// current fault is then left as it was.
        /// </summary>
        public bool Update(ServiceTools communicationTools)
        {
            IParameter lastFault = m_DeviceBrick.ParametersManager.GetElement(PARAMETER_PATH_LFT) as IParameter;
            bool result = communicationTools.UploadOneParameter(lastFault) == Result.CommunicationDone;
            if (result)
            {
                m_DeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(CURRENT_FAULT_PATH)
                             .ChangeFrom(this, lastFault.GetAttribute(ATTRIBUTE_VALUE).AsObject());
            }
            return result;
        }
    }
}
