/*
 * Supplies the connect step for the parameter synchronisation inherited from
 * ATV31RefreshConfigurationDriveV1. Connect looks up the system device's parameters brick and
 * copies its connection-id attribute, as text, into the inherited m_ConnectionId.
 */
using ArchitectureLayer;
using ArchitectureLayer.Architecture.Attributes;
using ATV31Drivev1Services;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace ATV31Drivev1ModbusDeviceServices.ParametersSynchro
{
    [DefaultService(true)]
    public class ParametersSynchroModbus : ATV31RefreshConfigurationDriveV1
    {        
         /// <summary>
         /// These are the same brick and attribute paths that StatesSynchroModbus uses, so both
         /// services take their connection id from one attribute.
         /// </summary>
         private const string BRICK_PATH = "ATV31#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
         private const string CONNECTED_ATTRIBUTE_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#DeviceConnexionId|PRM#connexionId|ATB#value";

        public ParametersSynchroModbus(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
        }

        protected override bool Connect()
       {
           bool result = false;

           // Get attribute connected
           ParametersManagerBrick parametersManagerBrickSystemDevice = kernel.ElementsProvider
                                                                               .GetElement<ParametersManagerBrick>
                                                                               (BRICK_PATH);
           // Returns false and leaves m_ConnectionId unchanged when either the brick or the
           // attribute is missing; returns true only when both are found.
           if (parametersManagerBrickSystemDevice != null)
           {
               IAttribute connectedAttribute = parametersManagerBrickSystemDevice.parameterManagerPort.GetAttribute(CONNECTED_ATTRIBUTE_PATH);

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
