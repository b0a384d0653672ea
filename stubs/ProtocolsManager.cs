// Stand-in for the host frame's protocol manager: the link to the drive stand-in under a real
// protocol lock, the command lock and the device unlocking that the host keeps, and the active
// protocol. A request gets no answer (null) while the drive is switched off or when it names
// another connection id than the link's.
using System;
using System.Globalization;
using System.Threading;
using HostFrame;

namespace DD.ProtMgr.Architecture
{
    public interface IProtocolsManagerPort
    {
        bool LockProtocol();
        void ReleaseProtocolLock();
        object[] ExecuteCommunicationService(string serviceName, params object[] parameters);
        bool IsInTimeout();
        string GetActiveProtocol();
    }

    /// <summary>
    /// Communication services, each taking the connection id first:
    /// READ_PARAMETER (address, count, timeout) replies the connection id, then each register as
    /// hex text; WRITE_PARAMETER (address, value, timeout) replies whether the drive took it;
    /// READ_IDENTIFICATION replies the drive's device module; REGISTER_LOCK (locked services),
    /// GET_LOCK_ID and UNREGISTER_LOCK reply the command lock id (0: none); UNLOCK_DEVICE (access
    /// level) and RELOCK_DEVICE reply true.
    /// </summary>
    public class ProtocolsManagerPort : IProtocolsManagerPort
    {
        private const int LOCK_TIME_OUT = 3000;
        private readonly object protocolLock = new object();
        private string connectionId;
        private DriveStandIn drive;
        private int lastLockId;

        public ProtocolsManagerPort(string activeProtocol)
        {
            ActiveProtocol = activeProtocol;
        }

        public string ActiveProtocol { get; set; }

        public int CommandLockId { get; private set; }

        public byte LockedServices { get; private set; }

        public int UnlockLevel { get; private set; }

        public void Open(string connectionId, DriveStandIn drive)
        {
            this.connectionId = connectionId;
            this.drive = drive;
        }

        public bool LockProtocol()
        {
            return Monitor.TryEnter(protocolLock, LOCK_TIME_OUT);
        }

        public void ReleaseProtocolLock()
        {
            if (Monitor.IsEntered(protocolLock))
                Monitor.Exit(protocolLock);
        }

        public bool IsInTimeout()
        {
            return drive == null || !drive.Powered;
        }

        public string GetActiveProtocol()
        {
            return ActiveProtocol;
        }

        public object[] ExecuteCommunicationService(string serviceName, params object[] parameters)
        {
            if (IsInTimeout() || (string)parameters[0] != connectionId)
                return null;

            switch (serviceName)
            {
                case "READ_PARAMETER":
                    ushort address = Convert.ToUInt16(parameters[1]);
                    object[] reply = new object[Convert.ToInt32(parameters[2]) + 1];
                    reply[0] = connectionId;
                    for (int i = 1; i < reply.Length; i++)
                        reply[i] = drive[(ushort)(address + i - 1)].ToString("X4", CultureInfo.InvariantCulture);
                    return reply;
                case "WRITE_PARAMETER":
                    return new object[] { drive.Write(Convert.ToUInt16(parameters[1]), Convert.ToUInt16(parameters[2])) };
                case "READ_IDENTIFICATION":
                    return new object[] { drive.DeviceModule };
                case "REGISTER_LOCK":
                    if (CommandLockId == 0)
                        CommandLockId = ++lastLockId;
                    LockedServices = Convert.ToByte(parameters[1]);
                    return new object[] { CommandLockId };
                case "GET_LOCK_ID":
                    return new object[] { CommandLockId };
                case "UNREGISTER_LOCK":
                    CommandLockId = 0;
                    LockedServices = 0;
                    return new object[] { CommandLockId };
                case "UNLOCK_DEVICE":
                    UnlockLevel = Convert.ToInt32(parameters[1]);
                    return new object[] { true };
                case "RELOCK_DEVICE":
                    UnlockLevel = 0;
                    return new object[] { true };
                default:
                    throw new NotSupportedException(serviceName);
            }
        }
    }
}
