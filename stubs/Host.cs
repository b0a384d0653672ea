// Stand-in for the host frame that loads the device services: it builds the kernel, the system
// device and the drive device with their parameter models read from the plug-in's model files,
// connects the drive stand-in, creates the plug-in's services for the drive and runs them by
// service id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ArchitectureLayer.Kernel;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace HostFrame
{
    /// <summary>
    /// Paths of the system device's extra-data model that the host itself uses.
    /// </summary>
    internal static class HostPaths
    {
        internal const string CONNECTION_ID = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#DeviceConnexionId|PRM#connexionId|ATB#value";
        internal const string WARNING_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
    }

    public class Host
    {
        public const string MODBUS_SL = "59629a40-285f-11db-a98b-0800200c9a66";
        public const string CANOPEN = "5acf9421-8950-4d76-845d-0dba019a4944";
        private const string DOMAIN_ID = "ATV31";

        private readonly Dictionary<string, SynchronousService> services = new Dictionary<string, SynchronousService>();

        /// <param name="deviceServices">The plug-in: its model files and its services.</param>
        /// <param name="driveModule">The drive's device module, DriveAtv312 unless the topology says DriveAtv31.</param>
        public Host(Assembly deviceServices, string driveModule = "DriveAtv312")
        {
            Kernel = new KernelBrick(DOMAIN_ID);
            ProtocolsManager = new ProtocolsManagerPort(MODBUS_SL);
            SystemDevice = new SystemDeviceBrick("SystemDeviceModule", Kernel,
                Load(deviceServices, "#SystemDeviceModule#", "SystemDeviceModule.CD.ParameterModel"),
                Load(deviceServices, "#SystemDeviceModule#", "SystemDeviceModule.CD.ExtraData.ParameterModel"),
                ProtocolsManager);
            DriveDevice = new DeviceBrick(driveModule, Kernel, SystemDevice,
                Load(deviceServices, "#DEV#" + driveModule + "#", "DeviceModule.CD.ParameterModel"), null, ProtocolsManager);

            foreach (Type type in deviceServices.GetTypes().Where(t => !t.IsAbstract && typeof(SynchronousService).IsAssignableFrom(t)))
            {
                SynchronousService service = (SynchronousService)Activator.CreateInstance(type,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { DriveDevice }, null);
                services[service.Id] = service;
            }
        }

        public KernelBrick Kernel { get; }

        public ProtocolsManagerPort ProtocolsManager { get; }

        public SystemDeviceBrick SystemDevice { get; }

        public DeviceBrick DriveDevice { get; }

        private ParametersManagerPort Load(Assembly deviceServices, string brickFolder, string brickName)
        {
            using (Stream modelFile = deviceServices.GetManifestResourceStream(brickName + ".xml"))
            {
                ParametersManagerPort parametersManager = new ParametersManagerPort(modelFile);
                Kernel.ElementsProvider.Register(DOMAIN_ID + brickFolder + brickName, new ParametersManagerBrick(parametersManager));
                return parametersManager;
            }
        }

        /// <summary>
        /// Puts the connection id into the system device's model and opens the link to the drive.
        /// </summary>
        public void Connect(string connectionId, DriveStandIn drive)
        {
            SystemDevice.ExtraDataParametersManager.GetAttribute(HostPaths.CONNECTION_ID).ChangeFrom(this, connectionId);
            ProtocolsManager.Open(connectionId, drive);
        }

        /// <summary>
        /// Runs a one-shot service: BeforeExecute, DoExecute, EndExecute.
        /// </summary>
        public object[] Execute(string serviceId, params object[] arguments)
        {
            return services[serviceId].Execute(arguments);
        }

        /// <summary>
        /// Runs one cycle of a periodic service: BeforeExecute on its first cycle, then DoExecute.
        /// </summary>
        public object[] ExecuteCycle(string serviceId, params object[] arguments)
        {
            return services[serviceId].ExecuteCycle(arguments);
        }
    }
}
