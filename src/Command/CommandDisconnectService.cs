/*
 * Disconnect command: sets the 0x1100 bits in CMD, releases the lock and drops the tool. The
 * CANOpen tool always takes this path; the serial tool takes it only while it holds a command
 * lock. The result is true when nothing was done.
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
    class CommandDisconnectService : CommandBaseService
    {
        const string SERVICE_ID = "DisconnectCommandService";
        const UInt16 _CMD_DEFAULT = 0x0000;
        const UInt16 _CMD_SECURE_WRITE_MASK = 0x1100;

        ServiceTools ServiceTools;

        IDeviceBrick deviceBrick;
        public CommandDisconnectService(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.deviceBrick = (IDeviceBrick)serviceOwner;
        }
        
        protected override object[] DoExecute(params object[] arguments)
        {
            ushort cd_command = _CMD_DEFAULT;
            CreateServiceTools();
            bool result = true;
            if (iCommonServiceTools != null)
            {
                if (iCommonServiceTools.GetType().ToString() == "ATV31Drivev1ModbusDeviceServices.Common.CANOpenServiceTools")
                {
                    result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
                    // If the read fails, the write after it is skipped. Otherwise, for example,
                    // 0x0006 becomes 0x1106.
                    cd_command = (ushort)(cd_command | _CMD_SECURE_WRITE_MASK);
                    result = (result && (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS));
                    // UnregisterLock comes first in the && so it runs even when the read or write
                    // failed. The lock is always released and the tool dropped in this branch.
                    result = (iCommonServiceTools.UnregisterLock() == Result.SUCCESS) && result;
                    DeleteServiceTools();
                }
                else if (iCommonServiceTools.GetCommadLockId() > 0)
                {
                    result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
                    cd_command = (ushort)(cd_command | _CMD_SECURE_WRITE_MASK);
                    result = (result && (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS));
                    result = (iCommonServiceTools.UnregisterLock() == Result.SUCCESS) && result;
                    DeleteServiceTools();
                }
            }

            return new object[] { result };
        }
    }
}
