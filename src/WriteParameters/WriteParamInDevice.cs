/*
 * Writes a single parameter to the device, but only when its Id belongs to the
 * "ModbusSL_DownloadDevice" group of some model known to the owner's ParametersManager. The set of
 * writable Ids is gathered once in the constructor. Each execution looks the argument up in that
 * set and holds the protocol lock around one download through ServiceTools. It returns a
 * one-element array with the success flag.
 */
using System;
using System.Collections.Generic;

using ArchitectureLayer.Services;
using CommonServiceTools;
using DD.SysDev.Architecture;

using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

using ATV31Drivev1ModbusDeviceServices.Common;

namespace ATV31Drivev1ModbusDeviceServices.WriteParameters
{
    /// <summary>
    /// Write parameter in device memory. Equivalent to "E2write" service but no BuildFrame or computing, just download.
    /// </summary>
    public class WriteParamInDevice : SynchronousService
    {
        /// <summary>
        /// Same identifier that DeviceStartAcquisitionDataV1 keeps as WRITE_PARAM_SERVICE_ID.
        /// </summary>
        private const string SERVICE_ID = "WriteSynchronizedParameter";
        private const string WRITING_GROUP_ID = "ModbusSL_DownloadDevice";

        private IDeviceBrick m_DeviceBrick;
        ServiceTools m_CommunicationTools;
        /// <summary>
        /// Keyed by parameter Id; the same Id found twice across models or groups makes Add throw
        /// in the constructor.
        /// </summary>
        Dictionary<string, IParameter> m_WritingGroup;

        public WriteParamInDevice(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            m_DeviceBrick = serviceOwner;
            m_WritingGroup = new Dictionary<string, IParameter>();
            // Filled from m_DeviceBrick, so the owner must be assigned first.
            InitializeWritingGroup();
            m_CommunicationTools = new ServiceTools(m_DeviceBrick);
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool writeResult = false;

            // Any first argument that is not an IParameter yields { false } with no communication;
            // an empty arguments array throws here.
            if (arguments[0] is IParameter)
            {
                IParameter parameterToWrite = arguments[0] as IParameter;
                // Matched by Id, so a different IParameter instance carrying a listed Id is still
                // written.
                if (m_WritingGroup.ContainsKey(parameterToWrite.Id))
                {
                    try
                    {
                        // The protocol lock is taken before the connection is opened.
                        // FinalizeConnection and ReleaseProtocolLock run in finally, even when
                        // LockProtocol returned false or the download threw; an exception leaves
                        // the result false.
                        if (m_DeviceBrick.ProtocolsManager.LockProtocol())
                        {
                            m_CommunicationTools.InitConnection();
                            // True only when the download returns Result.Success.
                            writeResult = m_CommunicationTools.DownloadOneParameter(parameterToWrite) == Result.Success;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        m_CommunicationTools.FinalizeConnection();
                        m_DeviceBrick.ProtocolsManager.ReleaseProtocolLock();
                    }
                }
            }

            return new object[] { writeResult };
        }

        /// <summary>
        /// Initiliaze the m_WritingGroup dictionnary with all the relevant parameters.
        /// </summary>
        private void InitializeWritingGroup()
        {
            foreach (IModel model in m_DeviceBrick.ParametersManager.GetModels())
            {
                IGroup group = model.GetGroup(WRITING_GROUP_ID);

                if (group != null)
                {
                    foreach (IParameter param in group.GetParameters())
                    {
                        m_WritingGroup.Add(param.Id, param);
                    }
                    
                    // Only direct parameters and those of immediate subgroups are taken; deeper
                    // subgroups are not walked.
                    foreach (IGroup subgroup in group.GetSubgroups())
                    {
                        foreach (IParameter param in subgroup.GetParameters())
                        {
                            m_WritingGroup.Add(param.Id, param);
                        }
                    }
                }
            }
        }
    }
}
