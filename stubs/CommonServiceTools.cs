// Stand-in for the host frame's common service tools: the results of communication, the
// interface of the device's communication tools, the command lock request, and the transfer
// base of the upload and download services.
using System;
using System.Linq;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using HostFrame;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;

namespace CommonServiceTools
{
    /// <summary>
    /// Result of a communication. The names of each group are the same value.
    /// </summary>
    public enum Result
    {
        SUCCESS = 0,
        Success = SUCCESS,
        DONE = SUCCESS,
        CommunicationDone = SUCCESS,

        /// <summary>
        /// The drive did not answer.
        /// </summary>
        CommunicationFailed = 1,
        NEED_CONNECT = CommunicationFailed,
        ConnectionError = CommunicationFailed,

        /// <summary>
        /// The drive refused the write.
        /// </summary>
        SECURE_WRITE_ERROR = 2,
    }

    [Flags]
    public enum LockServiceType : byte
    {
        COMMAND = 1,
        SPEED = 2,
    }

    /// <summary>
    /// Request of the command lock for the given LockServiceType flags.
    /// </summary>
    public class LockParameters
    {
        public LockParameters(byte lockedServices)
        {
            LockedServices = lockedServices;
        }

        public byte LockedServices { get; }
    }

    public interface ICommonServiceTools
    {
        Result RegisterLock(LockParameters lockParameters);
        Result UnregisterLock();
        int GetCommadLockId();
        ushort GetTarget();
        Result ReadFunction(IParameter parameter, ref ushort value);
        Result WriteFunction(IParameter parameter, ushort value);
    }

    /// <summary>
    /// Transfer of the device's group groupId: each subgroup with ProcessTransferMBOneGroup, then
    /// each parameter standing directly in the group with ProcessTransferMBOneParam, until the
    /// first failure, between BeforeTransfer and AfterTransfer. Returns { success }.
    /// </summary>
    public abstract class TransferService : SynchronousService
    {
        protected readonly string groupId;
        protected DeviceBrick device;
        protected bool downgraded_com;
        protected bool m_TransfertResult;

        protected TransferService(string serviceId, DeviceBrick serviceOwner, string groupId)
            : base(serviceId, serviceOwner)
        {
            this.groupId = groupId;
            device = serviceOwner;
        }

        protected abstract bool BeforeTransfer();
        protected abstract bool AfterTransfer();
        protected abstract Result ProcessTransferMBOneGroup(IGroup currentGroup);
        protected abstract Result ProcessTransferMBOneParam(IParameter param, IGroup currentGroup);

        protected override object[] DoExecute(params object[] arguments)
        {
            m_TransfertResult = false;
            if (BeforeTransfer())
            {
                Result result = Result.SUCCESS;
                foreach (IGroup group in device.ParametersManager.GetModels().Select(model => model.GetGroup(groupId)).Where(group => group != null))
                {
                    foreach (IGroup subgroup in group.GetSubgroups())
                    {
                        if (result == Result.SUCCESS)
                            result = ProcessTransferMBOneGroup(subgroup);
                    }
                    foreach (IParameter parameter in group.GetParameters())
                    {
                        if (result == Result.SUCCESS)
                            result = ProcessTransferMBOneParam(parameter, group);
                    }
                }
                m_TransfertResult = AfterTransfer() && result == Result.SUCCESS;
            }
            return new object[] { m_TransfertResult };
        }

        /// <summary>
        /// Unlocks the device for the transfer at the given access level; false when the drive
        /// does not answer.
        /// </summary>
        protected bool UnlockDevice(int accessLevel)
        {
            return RequestHost("UNLOCK_DEVICE", accessLevel);
        }

        protected bool RelockDevice()
        {
            return RequestHost("RELOCK_DEVICE");
        }

        private bool RequestHost(string serviceName, params object[] arguments)
        {
            string connectionId = device.ParentDevice.ExtraDataParametersManager.GetAttribute(HostPaths.CONNECTION_ID).AsString();
            object[] reply = device.ProtocolsManager.ExecuteCommunicationService(serviceName, new object[] { connectionId }.Concat(arguments).ToArray());
            return reply != null && (bool)reply[0];
        }
    }
}
