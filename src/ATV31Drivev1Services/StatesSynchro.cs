using ArchitectureLayer.Services;
using ATV31Drivev1Services.State;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace ATV31Drivev1Services.State
{
    /// <summary>
    /// Status registers of the drive read by the states synchronisation.
    /// </summary>
    public enum eRegisterType
    {
        cRegisterETA,
        cRegisterETI,
        cRegisterLRS1,
        HMIS,
    }
}

namespace ATV31Drivev1Services
{
    /// <summary>
    /// The base service reads the drive's status registers on every cycle and publishes the drive
    /// states into the system device's Environment model. Subclasses supply the connection and
    /// the register reads.
    /// </summary>
    public abstract class StatesSynchro : SynchronousService
    {
        #region Constants

        private const string DEVICE_SERVICE_ID = "StatesSynchro";

        /// <summary>
        /// Fault bit of ETA: a fault is present and can be reset.
        /// </summary>
        private const ushort ETA_FAULT_MASK = 0x0008;

        private const string FAULT_RESET_ALLOWED_PATH = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#FaultResetAllowed|ATB#value";
        private const string DRIVE_STATUS_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DriveStatus|ATB#value";
        private const string DEVICE_STATUS_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DeviceCurrentStatus|ATB#value";

        #endregion

        #region Fields

        // reference to the current device brick for the service
        protected readonly IDeviceBrick m_SystemDeviceBrick;

        protected string m_ConnectionId = string.Empty;

        #endregion Fields

        protected StatesSynchro(IDeviceBrick serviceOwner)
            : base(DEVICE_SERVICE_ID, serviceOwner)
        {
            m_SystemDeviceBrick = serviceOwner;
        }

        #region Methods

        /// <summary>
        /// Reads one status register of the drive; false when the read fails.
        /// </summary>
        protected abstract bool GetRegisterValue(eRegisterType register, ref ushort value);

        /// <summary>
        /// Takes the connection id into m_ConnectionId.
        /// </summary>
        protected abstract bool Connect();

        /// <summary>
        /// Connects while there is no connection id, then reads ETA, ETI, LRS1 and HMIS, stopping
        /// at the first failed read. Only when all succeed are the states published: the fault
        /// reset is allowed while ETA shows a fault, DriveStatus is HMIS and DeviceCurrentStatus is
        /// ETA. Returns { true } when all the reads succeeded.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            ushort eta = 0, eti = 0, lrs1 = 0, hmis = 0;

            bool result = (m_ConnectionId != string.Empty || Connect())
                          && GetRegisterValue(eRegisterType.cRegisterETA, ref eta)
                          && GetRegisterValue(eRegisterType.cRegisterETI, ref eti)
                          && GetRegisterValue(eRegisterType.cRegisterLRS1, ref lrs1)
                          && GetRegisterValue(eRegisterType.HMIS, ref hmis);

            if (result)
            {
                IParametersManagerPort environment = m_SystemDeviceBrick.ParentDevice.ExtraDataParametersManager;
                environment.GetAttribute(FAULT_RESET_ALLOWED_PATH).ChangeFrom(this, (eta & ETA_FAULT_MASK) != 0);
                environment.GetAttribute(DRIVE_STATUS_PATH).ChangeFrom(this, hmis);
                environment.GetAttribute(DEVICE_STATUS_PATH).ChangeFrom(this, eta);
            }

            return new object[] { result };
        }

        #endregion
    }
}
