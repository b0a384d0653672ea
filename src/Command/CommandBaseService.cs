/*
 * Shared base for the ATV31 command services. It resolves the owning device brick and its parent
 * system device, exposes the drive's CMD and LFR parameters, and builds the communication tool
 * that subclasses use to read and write them. Subclasses call CreateServiceTools in DoExecute and
 * check iCommonServiceTools for null before using it.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using CommonServiceTools;
using ATV31Drivev1ModbusDeviceServices.Common;
using PARAM_VAL = ParametersManager.Valorizations.Parameters;
using DeviceView.CommandPanel.Commands.Generic.Component;

namespace ATV31Drivev1ModbusDeviceServices.Command
{
    abstract class CommandBaseService : SynchronousService
    {
        const string PARAMETER_PATH_LFR = "MDL#DeviceParameters|CFG#RAM|PRM#LFR";
        const string PARAMETER_PATH_CMD = "MDL#DeviceParameters|CFG#RAM|PRM#CMD";

        DeviceBrick device;
        SystemDeviceBrick systemDevice;
        private readonly IDeviceBrick _DeviceBrickOwner;

        protected const string _ConnectedDataId = "ConnectedData";
        const string CANOPEN_ID = "5acf9421-8950-4d76-845d-0dba019a4944";
        const string MODBUS_SRL = "59629a40-285f-11db-a98b-0800200c9a66";

        public ICommonServiceTools iCommonServiceTools;

        protected CommandBaseService(string serviceId, IServiceOwner serviceOwner)
            : base(serviceId, serviceOwner)
        {
            // serviceOwner must be both an IDeviceBrick and a DeviceBrick, or these casts throw. A
            // null ParentDevice leaves systemDevice null, and CreateServiceTools then creates no
            // tool.
            this._DeviceBrickOwner = (IDeviceBrick)serviceOwner;
            this.device = (DeviceBrick)serviceOwner;
            systemDevice = (SystemDeviceBrick)device.ParentDevice;
        }

        protected DeviceBrick DeviceBrick
        {
            get
            {
                return this.device;
            }
        }

        protected SystemDeviceBrick SystemDevice
        {
            get
            {
                return this.systemDevice;
            }
        }

        protected PARAM_VAL.IParameter CMD_Parameter
        {
            get
            {
                // The parameter is looked up again on every access rather than cached.
                return (PARAM_VAL.IParameter)this._DeviceBrickOwner.ParametersManager.GetElement(PARAMETER_PATH_CMD);
            }
        }

        protected PARAM_VAL.IParameter LFR_Parameter
        {
            get
            {
                return (PARAM_VAL.IParameter)this._DeviceBrickOwner.ParametersManager.GetElement(PARAMETER_PATH_LFR);
            }
        }

        protected void CreateServiceTools()
        {
            if (systemDevice != null)
            {
                // The active protocol id selects the tool: the CANopen id gets CANOpenServiceTools
                // and the serial Modbus id gets ServiceTools. Any other id leaves the field
                // unchanged.
                if (systemDevice.ProtocolManager.GetActiveProtocol() == CANOPEN_ID)
                {
                    iCommonServiceTools = new CANOpenServiceTools(this._DeviceBrickOwner);
                }
                else if (systemDevice.ProtocolManager.GetActiveProtocol() == MODBUS_SRL)
                {
                    iCommonServiceTools = new ServiceTools(this._DeviceBrickOwner);
                }
            }
        }

        protected void DeleteServiceTools()
        {
            // After this, callers' null checks fail until CreateServiceTools runs again.
            iCommonServiceTools = null;
        }

        protected IDeviceBrick DeviceBrickOwner
        {
            get
            {
                return this._DeviceBrickOwner;
            }
        }

        /// <summary>
        /// Returns the value of an UnsignedShortDataComponentDefault stored under
        /// "CommandValueComponent" in the first argument's dictionary. It returns 0 when the
        /// dictionary, the key or that component type is missing, and arguments must hold at least
        /// one element.
        /// </summary>
        protected UInt16 GetSpeed(Object[] arguments)
        {
            ushort val = 0;
            IDictionary<string, object> dico = arguments[0] as IDictionary<string, object>;
            if ((dico != null) && dico.ContainsKey("CommandValueComponent"))
            {
                UnsignedShortDataComponentDefault component = dico["CommandValueComponent"] as UnsignedShortDataComponentDefault;
                if (component != null)
                {
                    val = component.GetValue();
                }
            }
            return val;
        }
    }
}
