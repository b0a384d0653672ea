using System;
using ParametersManager.Valorizations.Parameters;
using CommonServiceTools;
using ParametersManager.Valorizations.Attributes;
using DD.SysDev.Architecture;
using ATV31Drivev1ModbusDeviceServices.Common;
using ATV31Drivev1ModbusDeviceServices.Properties;

namespace ATV31Drivev1ModbusDeviceServices.LifeCommunication
{
   /// <summary>
   /// Life Communication Service
   /// Maintains the communication with the device.
   /// </summary>
    internal class LifeCommunication : ArchitectureLayer.Services.SynchronousService
    {
        #region Constants

        /// <summary>
        /// Service ID
        /// </summary>
        private const string SERVICE_ID = "LifeCommunication";

        /// <summary>
        /// Path of the parameter read to check the communication
        /// </summary>
        private const string PARAMETER_PATH_ACC = "MDL#DeviceParameters|CFG#RAM|PRM#ACC";

        /// <summary>
        /// NB tries before failing
        /// </summary>
        private const UInt16 NB_TRIES = 1;
        #endregion

        #region fields

        /// <summary>
        /// The device brick
        /// </summary>
        private IDeviceBrick m_DeviceBrick;

        /// <summary>
        /// The customized communication service
        /// </summary>
        protected ServiceTools m_CommunicationTools;

        #endregion

      /// <summary>
        /// Constructor
      /// </summary>
      /// <param name="serviceOwner">Interface of device brick or device where the service is located</param>
        public LifeCommunication(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, (ArchitectureLayer.Services.IServiceOwner)serviceOwner)
      {
            m_DeviceBrick = serviceOwner;
        }

      /// <summary>
      /// Execution of the service.
      /// </summary>
      /// <param name="arguments">Arguments of the service.</param>
      /// <returns>[0] True if the service succeed; otherwise, false.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            UInt16 communicationResult = 0;

            // A new ServiceTools is built on every execution, so no connection state carries over
            // from an earlier check.
            m_CommunicationTools = new ServiceTools(m_DeviceBrick);

            // Parameter ACC is checked instead of Parameter RAMPA as it is not available with device
            IParameter parameterToTest = m_DeviceBrick.ParametersManager.GetElement(PARAMETER_PATH_ACC) as IParameter;

            // If the parameter path does not resolve, no read is attempted and the service reports
            // false.
            if (parameterToTest != null)
            {
                // With NB_TRIES at 1 this runs exactly once; raising NB_TRIES would break the
                // success test below, which needs exactly one good read.
                for (UInt16 count = 0; count < NB_TRIES; count++)
                {
                    // The value read is discarded; only the Result of the read matters for the
                    // liveness check.
                    UInt16 tempo = 0;
                    Result res = m_CommunicationTools.ReadParameter(parameterToTest, ref tempo);
                    if (res == Result.DONE)
                    {
                        communicationResult++;
                    }
                }
            }

            // Success means exactly one read returned DONE. With NB_TRIES = 3 and three good reads
            // the count would be 3 and the result false.
            return new object[] { (communicationResult == 1) };
        }
    }
}
