/*
 * Connect command: takes a combined command and speed lock, then rewrites CMD and LFR through the
 * tool for the active protocol. The outcome is returned as a single boolean.
 */
using System;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Parameters;
using ArchitectureLayer.Services;
using CommonServiceTools;
using DD.SysDev.Architecture;

namespace ATV31Drivev1ModbusDeviceServices.Command
{
    class CommandConnectService : CommandBaseService
    {
        const string SERVICE_ID = "ConnectCommandService";
        const UInt16 _CMD_DEFAULT = 0x0000;
        const UInt16 _CMD_SECURE_WRITE_MASK = 0x9002;
        const UInt16 _CMD_SERIAL_LINK_MASK = 0xFEFF;
        const UInt16 _LFR_DEFAULT = 0;
        const UInt16 _CMD_STOP_MASK = 0x1000;

        IDeviceBrick deviceBrick;

        public CommandConnectService(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.deviceBrick = (IDeviceBrick)serviceOwner;
        }

        /// <summary>
        /// Takes the command and speed lock first, then writes CMD, then LFR, then CMD again. Each
        /// step runs only if the previous one succeeded. Returns false when no tool matches the
        /// active protocol.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            CreateServiceTools();
            // The two lock types are OR-ed into one byte, so a single RegisterLock covers both.
            // Any return other than SUCCESS stops the sequence.
            bool result = (iCommonServiceTools != null && iCommonServiceTools.RegisterLock(new LockParameters((byte)(LockServiceType.COMMAND | LockServiceType.SPEED))) == Result.SUCCESS);
            if (result)
            {
                ushort cd_command = _CMD_DEFAULT;
                result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
                if (result)
                {
                    // Sets the 0x9002 bits, then clears bit 0x0100. Example: 0x0104 becomes
                    // 0x9106, then 0x9006.
                    cd_command = (ushort)(cd_command | _CMD_SECURE_WRITE_MASK);
                    cd_command = (ushort)(cd_command & _CMD_SERIAL_LINK_MASK);
                    result = (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS);
                }

                if (result)
                {
                    result = (iCommonServiceTools.WriteFunction(LFR_Parameter, _LFR_DEFAULT) == Result.SUCCESS);
                    if (result)
                    {
                        // CMD is read again rather than reusing cd_command, so the stop bit is
                        // OR-ed into what the drive holds after the LFR write. For example, 0x0004
                        // would become 0x1004.
                        result = (iCommonServiceTools.ReadFunction(CMD_Parameter, ref cd_command) == Result.SUCCESS);
                        if (result)
                        {
                            cd_command |= _CMD_STOP_MASK;
                            result = (iCommonServiceTools.WriteFunction(CMD_Parameter, cd_command) == Result.SUCCESS);
                        }
                    }
                }
            }

            return new object[] { result };
        }
    }
}
