/*
 * Reverse command: sets bit 0x800 in CMD by read-modify-write, the same bit CommandForwardService
 * clears, keeping the other bits. The result is false when there is no tool or when the read or
 * write fails.
 */
using ParametersManager.Valorizations;
using ArchitectureLayer.Services;
using ATV31Drivev1ModbusDeviceServices.Common;
using System;
using CommonServiceTools;
using DD.SysDev.Architecture;

namespace ATV31Drivev1ModbusDeviceServices.Command
{
    class CommandReverseService : CommandBaseService
    {
        const string SERVICE_ID = "ReverseCommandService";
        const UInt16 _CMD_DEFAULT = 0x0000;
        const UInt16 _CMD_REVERSE_MASK = 0x800;

        ServiceTools ServiceTools;
        IDeviceBrick deviceBrick;

        public CommandReverseService(IServiceOwner serviceOwner)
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
                    // Example: 0x0006 becomes 0x0806. A value that already has the bit is still
                    // written back, unchanged.
                    cd_command |= _CMD_REVERSE_MASK;
                    result = (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS);
                }
            }
            return new object[] { result };
        }
    }
}
