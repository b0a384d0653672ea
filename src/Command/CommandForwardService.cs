/*
 * Forward command: clears bit 0x800 in CMD by read-modify-write, keeping the other bits;
 * CommandReverseService sets the same bit. Returns false when there is no tool or when the read or
 * write fails.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Parameters;
using ArchitectureLayer.Services;
using ATV31Drivev1ModbusDeviceServices.Common;
using CommonServiceTools;
using DD.SysDev.Architecture;

namespace ATV31Drivev1ModbusDeviceServices.Command
{
    class CommandForwardService : CommandBaseService
    {
        const string SERVICE_ID = "ForwardCommandService";
        const UInt16 _CMD_DEFAULT = 0x0000;
        const UInt16 _CMD_FORWARD_MASK = 0x800;

        ServiceTools ServiceTools;

        IDeviceBrick deviceBrick;
        public CommandForwardService(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.deviceBrick = (IDeviceBrick)serviceOwner;
        }
        protected override object[] DoExecute(params object[] arguments)
        {
            UInt16 cd_command = _CMD_DEFAULT;
            CreateServiceTools();
            bool result = false;

            if (iCommonServiceTools != null)
            {
                result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
                if (result)
                {
                    // Example: 0x0806 becomes 0x0006. A value without the bit is written back
                    // unchanged.
                    cd_command = (UInt16)(cd_command & ~_CMD_FORWARD_MASK);
                    result = (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS);
                }
            }
            return new object[] { result };

        }
    }
}
