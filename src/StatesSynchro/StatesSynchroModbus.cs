/*
 * Reads drive status registers over Modbus for the inherited state synchronisation and supplies
 * the connection id it uses. Connect must succeed first, because GetRegisterValue passes
 * m_ConnectionId to every READ_PARAMETER call. Each GetRegisterValue call maps the requested
 * register to an address and reads one word under the protocol lock. It then parses the returned
 * hex text and advances the compatibility check, showing its question box at most once per
 * instance.
 */
using ArchitectureLayer;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Kernel;
using ArchitectureLayer.Services;
using ATV31Drivev1ModbusDeviceServices.Common;
using ATV31Drivev1Services.State;
using ATV31Drivev1Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.Presentation;
using ParametersManager;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Globalization;

namespace ATV31Drivev1ModbusDeviceServices.StatesSynchro
{
    [DefaultService(true)]
    public class StatesSynchroModbus : ATV31Drivev1Services.StatesSynchro
    {
        private const string SERVICE_READ_PARAMETER = "READ_PARAMETER";
        private const uint COMMUNICATION_TIME_OUT = 3000; // corresponds to 3s

        private const string BRICK_PATH = "ATV31#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        private const string CONNECTED_ATTRIBUTE_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#DeviceConnexionId|PRM#connexionId|ATB#value";
                
        /// <summary>
        /// Addresses for the four registers handled in GetRegisterValue; any other eRegisterType
        /// leaves the address at 0 and the read still goes out.
        /// </summary>
        private const ushort MODBUS_ADR_ETA = 0xC81;
        private const ushort MODBUS_ADR_ETI = 0xC86;
        private const ushort MODBUS_ADR_LRS1 = 0xCB2;
        private const ushort MODBUS_ADR_HMIS = 0xCA8;

        private CompatibilityMonitoring compatibilityMonitoring;
        /// <summary>
        /// Set once the question box has been shown and never cleared, so the box appears at most
        /// once for this service instance.
        /// </summary>
        private bool isShown = false;
        
        public StatesSynchroModbus(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
            // init compatibility monitoring
            compatibilityMonitoring = new CompatibilityMonitoring((DeviceBrick)serviceOwner);
        }

        /// <summary>
        /// Returns true and sets value only when a response arrives and its second element parses
        /// as hex. Otherwise it returns false and leaves value as the caller passed it.
        /// </summary>
        protected override bool GetRegisterValue(eRegisterType register, ref ushort value)
        {
            bool result = true;

            object[] resultArray = null;
            ushort adr = 0;

            switch (register)
            {
                case eRegisterType.cRegisterETA:
                    adr = MODBUS_ADR_ETA;
                    break;
                case eRegisterType.cRegisterETI:
                    adr = MODBUS_ADR_ETI;
                    break;
                case eRegisterType.cRegisterLRS1:
                    adr = MODBUS_ADR_LRS1;
                    break;
                case eRegisterType.HMIS:
                    adr = MODBUS_ADR_HMIS;
                    break;
            }

            // One word is requested, so the reply carries a single 16-bit value.
            ushort nb = 1;
            
            
            try
            {                                                                       
                // If the lock is refused, no read runs and resultArray stays null, which turns
                // into a false result below; exceptions from the read are swallowed with the same
                // outcome.
                if (m_SystemDeviceBrick.ProtocolsManager.LockProtocol())
                {                   
                    resultArray = m_SystemDeviceBrick.ProtocolsManager.ExecuteCommunicationService(SERVICE_READ_PARAMETER,
                    m_ConnectionId, adr, nb, COMMUNICATION_TIME_OUT);   
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Runs on every path, including after an exception from LockProtocol or the read.
                m_SystemDeviceBrick.ProtocolsManager.ReleaseProtocolLock();
            }            
          
            if (resultArray == null)
            {
                result = false;
            }
            else
            {
                try
                {
                    // resultArray[1] holds the value as hex text. Example: "1A2B" parses to 0x1A2B
                    // = 6699. A non-string element, a too-short array or text above FFFF throws
                    // and becomes false.
                    value = System.UInt16.Parse((string)resultArray[1], NumberStyles.HexNumber);
                }
                catch (System.Exception)
                {
                    result = false;
                }
            }            

            // Check compatibility       
            if (compatibilityMonitoring.InconsistentMode == string.Empty)
            {
                // Runs after every read, successful or not; while InconsistentMode stays empty the
                // check is launched again on each call.
                compatibilityMonitoring.LaunchCompatibilityCheck();
            }
            else if (compatibilityMonitoring.InconsistentMode != string.Empty && !isShown)
            {
                // isShown is set before ShowQuestionBox runs, so the box is not shown a second
                // time even if that call throws.
                isShown = true;
                compatibilityMonitoring.ShowQuestionBox();
            }

            return result;
        }

        /// <summary>
        /// Same lookup as ParametersSynchroModbus.Connect: false when the brick or attribute is
        /// missing, otherwise the attribute's text becomes m_ConnectionId.
        /// </summary>
        protected override bool Connect()
        {
            bool result = false;

            // Get attribute connected
            ParametersManagerBrick parametersManagerBrickSystemDevice = kernel.ElementsProvider
                                                                               .GetElement < ParametersManagerBrick >
                                                                               ( BRICK_PATH );                                       
            if (parametersManagerBrickSystemDevice != null)
            {                
                IAttribute connectedAttribute = parametersManagerBrickSystemDevice.parameterManagerPort.GetAttribute( CONNECTED_ATTRIBUTE_PATH );
                
                if (connectedAttribute != null)
                {                    
                    m_ConnectionId = connectedAttribute.AsString();
                    result = true;
                }
            }            

            return result;
        }
    }
}
