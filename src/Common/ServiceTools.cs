using System;
using System.Collections.Generic;
using System.Globalization;
using ArchitectureLayer.Kernel;
using CommonServiceTools;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;

namespace ATV31Drivev1ModbusDeviceServices.Common
{
    /// <summary>
    /// Communication tools of the services over the Modbus serial link. Reads and writes go to the
    /// parameter's Modbus address through the device's protocol manager, with the connection id of
    /// the system device model, under the protocol lock.
    /// </summary>
    public class ServiceTools : ICommonServiceTools
    {
        #region Constants

        private const string SERVICE_READ_PARAMETER = "READ_PARAMETER";
        private const string SERVICE_WRITE_PARAMETER = "WRITE_PARAMETER";
        private const string SERVICE_REGISTER_LOCK = "REGISTER_LOCK";
        private const string SERVICE_UNREGISTER_LOCK = "UNREGISTER_LOCK";
        private const string SERVICE_GET_LOCK_ID = "GET_LOCK_ID";

        /// <summary>
        /// Communication timeout in milliseconds.
        /// </summary>
        private const uint COMMUNICATION_TIME_OUT = 3000;

        private const string ATTRIBUTE_MB_ADDRESS = "mbAddress";
        private const string ATTRIBUTE_VALUE = "Value";
        private const string CONNECTED_ATTRIBUTE_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#DeviceConnexionId|PRM#connexionId|ATB#value";
        private const string TARGET_ATTRIBUTE_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#FRS|ATB#Value";
        private const string BRICK_PATH = "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";

        #endregion

        #region Fields

        private readonly IDeviceBrick m_DeviceBrick;
        private string m_ConnectionId;
        private IAttribute m_ProgressAttribute;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceBrick">The drive device, under the system device holding the connection id.</param>
        public ServiceTools(IDeviceBrick deviceBrick)
        {
            m_DeviceBrick = deviceBrick;
            m_ConnectionId = GetConnectionId();
        }

        #region Connection

        private string GetConnectionId()
        {
            return m_DeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(CONNECTED_ATTRIBUTE_PATH).AsString();
        }

        /// <summary>
        /// Takes the connection id again and keeps the protocol lock until FinalizeConnection, so
        /// that no other service talks to the drive in between.
        /// </summary>
        public bool InitConnection()
        {
            m_ConnectionId = GetConnectionId();
            return m_DeviceBrick.ProtocolsManager.LockProtocol();
        }

        public void FinalizeConnection()
        {
            m_DeviceBrick.ProtocolsManager.ReleaseProtocolLock();
        }

        /// <summary>
        /// Sends a communication service with the connection id, under the protocol lock. Returns
        /// null when the lock is not taken or the drive does not answer.
        /// </summary>
        private object[] Exchange(string serviceName, params object[] arguments)
        {
            object[] parameters = new object[arguments.Length + 1];
            parameters[0] = m_ConnectionId;
            arguments.CopyTo(parameters, 1);
            try
            {
                if (m_DeviceBrick.ProtocolsManager.LockProtocol())
                    return m_DeviceBrick.ProtocolsManager.ExecuteCommunicationService(serviceName, parameters);
                return null;
            }
            finally
            {
                m_DeviceBrick.ProtocolsManager.ReleaseProtocolLock();
            }
        }

        #endregion

        #region Read / write

        private static ushort GetAddress(IParameter parameter)
        {
            return ((UInt16Attribute)parameter.GetAttribute(ATTRIBUTE_MB_ADDRESS)).Value;
        }

        /// <summary>
        /// Reads the parameter's register into value; CommunicationFailed when the drive is silent.
        /// </summary>
        public Result ReadParameter(IParameter parameter, ref ushort value)
        {
            object[] reply = Exchange(SERVICE_READ_PARAMETER, GetAddress(parameter), (ushort)1, COMMUNICATION_TIME_OUT);
            if (reply == null)
                return Result.CommunicationFailed;

            value = UInt16.Parse((string)reply[1], NumberStyles.HexNumber);
            return Result.DONE;
        }

        public Result ReadFunction(IParameter parameter, ref ushort value)
        {
            return ReadParameter(parameter, ref value);
        }

        /// <summary>
        /// Writes value into the parameter's register; SECURE_WRITE_ERROR when the drive refuses it.
        /// </summary>
        public Result WriteFunction(IParameter parameter, ushort value)
        {
            object[] reply = Exchange(SERVICE_WRITE_PARAMETER, GetAddress(parameter), value, COMMUNICATION_TIME_OUT);
            if (reply == null)
                return Result.CommunicationFailed;

            return (bool)reply[0] ? Result.SUCCESS : Result.SECURE_WRITE_ERROR;
        }

        #endregion

        #region Command lock

        /// <summary>
        /// Registers the command lock with the host, so that later tools of any service see it.
        /// </summary>
        public Result RegisterLock(LockParameters lockParameters)
        {
            object[] reply = Exchange(SERVICE_REGISTER_LOCK, lockParameters.LockedServices);
            return (reply != null && (int)reply[0] > 0) ? Result.SUCCESS : Result.CommunicationFailed;
        }

        public Result UnregisterLock()
        {
            return Exchange(SERVICE_UNREGISTER_LOCK) != null ? Result.SUCCESS : Result.CommunicationFailed;
        }

        /// <summary>
        /// Id of the command lock held with the host; 0 when none is held or the drive is silent.
        /// </summary>
        public int GetCommadLockId()
        {
            object[] reply = Exchange(SERVICE_GET_LOCK_ID);
            return reply == null ? 0 : (int)reply[0];
        }

        /// <summary>
        /// The panel's speed reference: the value of FRS.
        /// </summary>
        public ushort GetTarget()
        {
            return Convert.ToUInt16(m_DeviceBrick.ParametersManager.GetAttribute(TARGET_ATTRIBUTE_PATH).AsObject());
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Reads the parameter from the drive into its Value.
        /// </summary>
        public Result UploadOneParameter(IParameter parameter)
        {
            ushort value = 0;
            Result result = ReadParameter(parameter, ref value);
            if (result == Result.DONE)
                parameter.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, value);
            return result;
        }

        /// <summary>
        /// Writes the parameter's Value into the drive.
        /// </summary>
        public Result DownloadOneParameter(IParameter parameter)
        {
            return WriteFunction(parameter, unchecked((ushort)Convert.ToInt32(parameter.GetAttribute(ATTRIBUTE_VALUE).AsObject())));
        }

        public Result UploadOneFamily(IGroup family)
        {
            return TransferFamily(family, null, UploadOneParameter);
        }

        public Result UploadOneFamily(IGroup family, string progressTitle)
        {
            return TransferFamily(family, progressTitle, UploadOneParameter);
        }

        public Result DownloadOneFamily(IGroup family, string progressTitle)
        {
            return TransferFamily(family, progressTitle, DownloadOneParameter);
        }

        /// <summary>
        /// Transfers the family's parameters one by one and stops at the first failure. With a
        /// progress title, the progress follows the parameters.
        /// </summary>
        private Result TransferFamily(IGroup family, string progressTitle, Func<IParameter, Result> transfer)
        {
            IList<IParameter> parameters = family.GetParameters();
            Result result = Result.SUCCESS;
            for (ushort i = 0; i < parameters.Count && result == Result.SUCCESS; i++)
            {
                if (progressTitle != null)
                    NotifyProgress(progressTitle, (uint)parameters.Count, i);
                result = transfer(parameters[i]);
            }
            return result;
        }

        #endregion

        #region Progress

        /// <summary>
        /// Takes the status bar's progress of the kernel's system device.
        /// </summary>
        public void CreateProgress(KernelBrick kernel)
        {
            m_ProgressAttribute = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(kernel.DomainId + BRICK_PATH)
                                        .parameterManagerPort.GetAttribute(PROGRESSBARVALUE_PATH);
        }

        /// <summary>
        /// Shows current of total as a percentage; 100 once current reaches total. The status bar
        /// shows the percentage only, not the title.
        /// </summary>
        public void NotifyProgress(string title, uint total, ushort current)
        {
            uint percentCompleted = (current >= total) ? 100 : (current * 100u) / total;
            m_ProgressAttribute.ChangeFrom(this, percentCompleted);
        }

        #endregion
    }
}
