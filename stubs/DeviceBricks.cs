// Stand-in for the host frame's device bricks: the system device and the drive device under it,
// each with its parameter models and the protocol manager, and the compatibility monitoring that
// the host offers to the state services.
using ArchitectureLayer.Kernel;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using HostFrame;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IServiceOwner
    {
        IDeviceBrick ParentDevice { get; }
        IParametersManagerPort ParametersManager { get; }
        IParametersManagerPort ExtraDataParametersManager { get; }
        IProtocolsManagerPort ProtocolsManager { get; }
    }

    /// <summary>
    /// Device built by the host from a device module.
    /// </summary>
    public class DeviceBrick : IDeviceBrick
    {
        public DeviceBrick(string moduleName, KernelBrick kernel, IDeviceBrick parentDevice, IParametersManagerPort parametersManager,
            IParametersManagerPort extraDataParametersManager, IProtocolsManagerPort protocolsManager)
        {
            ModuleName = moduleName;
            Kernel = kernel;
            ParentDevice = parentDevice;
            ParametersManager = parametersManager;
            ExtraDataParametersManager = extraDataParametersManager;
            ProtocolsManager = protocolsManager;
        }

        public string ModuleName { get; }
        public KernelBrick Kernel { get; }
        public IDeviceBrick ParentDevice { get; }
        public IParametersManagerPort ParametersManager { get; }
        public IParametersManagerPort ExtraDataParametersManager { get; }
        public IProtocolsManagerPort ProtocolsManager { get; }
    }

    /// <summary>
    /// Device at the top, holding the link to the drive.
    /// </summary>
    public class SystemDeviceBrick : DeviceBrick
    {
        public SystemDeviceBrick(string moduleName, KernelBrick kernel, IParametersManagerPort parametersManager,
            IParametersManagerPort extraDataParametersManager, IProtocolsManagerPort protocolsManager)
            : base(moduleName, kernel, null, parametersManager, extraDataParametersManager, protocolsManager)
        {
        }

        public IProtocolsManagerPort ProtocolManager
        {
            get { return ProtocolsManager; }
        }
    }
}

namespace DD.SysDev.Presentation
{
    /// <summary>
    /// Compares the device module that the connected drive reports with the one the device is
    /// configured with.
    /// </summary>
    public class CompatibilityMonitoring
    {
        private const string SERVICE_READ_IDENTIFICATION = "READ_IDENTIFICATION";
        private readonly DeviceBrick device;

        public CompatibilityMonitoring(DeviceBrick device)
        {
            this.device = device;
            InconsistentMode = string.Empty;
        }

        /// <summary>
        /// Empty while the connected drive matches the configured module, else names both.
        /// </summary>
        public string InconsistentMode { get; private set; }

        public void LaunchCompatibilityCheck()
        {
            string connectionId = device.ParentDevice.ExtraDataParametersManager.GetAttribute(HostPaths.CONNECTION_ID).AsString();
            object[] reply = device.ProtocolsManager.ExecuteCommunicationService(SERVICE_READ_IDENTIFICATION, connectionId);
            if (reply != null && (string)reply[0] != device.ModuleName)
                InconsistentMode = string.Format("{0} connected, {1} configured", reply[0], device.ModuleName);
        }

        /// <summary>
        /// Asks the user whether to go on with the configured module. With no host window, the
        /// question goes to the status bar's warning label.
        /// </summary>
        public void ShowQuestionBox()
        {
            device.ParentDevice.ExtraDataParametersManager.GetAttribute(HostPaths.WARNING_LABEL)
                .ChangeFrom(this, "The drive does not match the configuration (" + InconsistentMode + "). Keep the configuration?");
        }
    }
}
