using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.Architecture;
using ArchitectureLayer.Services;
using ATV31Drivev1ModbusDeviceServices.Common;
using System;
using CommonServiceTools;

namespace ATV31Drivev1ModbusDeviceServices.Command
{
    [DefaultService(true)]
    class CommandResetService : CommandBaseService
    {
        const string SERVICE_ID = "ResetCommandService";
        const UInt16 _CMD_REARM_FAULT = 0x0080;
        const UInt16 _CMD_DEFAULT = 0x0000;
       
        ServiceTools ServiceTools;

        IDeviceBrick deviceBrick;
        public CommandResetService(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.deviceBrick = (IDeviceBrick)serviceOwner;

        }
        
        /// <summary>
        /// Sets the 0x0080 rearm bit and then clears it, so the bit does not stay set in CMD after
        /// the call. Example: 0x0004 is written as 0x0084, then as 0x0004. Returns false when no tool
        /// matches the active protocol.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool result = false;

            CreateServiceTools();
            if (iCommonServiceTools == null)
                return new object[] { result };
            UInt16 cd_command = _CMD_DEFAULT;
            result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
            if (result)
            {
                cd_command |= _CMD_REARM_FAULT;
                result = (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS);
            }

            // This clearing step runs whatever the first step returned, and the returned result
            // comes from this step alone.
            result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
            if (result)
            {
                cd_command = (UInt16)(cd_command & ~_CMD_REARM_FAULT);
                result = (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS);
            }

            return new object[] { result };

        }
    }
}
