/*
 * Polls a drive's monitored parameters one step per DoExecute call, alternating between a slow
 * round-robin list and the whole fast-monitoring group. BeforeExecute must run first. It builds
 * the ServiceTools used for every read, then calls getMonitoredParameters, which fills the slow
 * list with the active monitoring group minus anything also in the fast group. Each DoExecute then
 * uploads either one slow parameter or, once the list is exhausted, the fast group. A successful
 * upload is handed to the fault manager. Every call ends by refreshing the speed configuration and
 * the three analog-input assignment attributes.
 */
using ArchitectureLayer;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Model;
using System.Collections.Generic;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;
using CommonServiceTools;
using DD.ProtMgr.Architecture;
using ATV31Drivev1ModbusDeviceServices.Common;
using ATV31Faults;
using ParametersManager.Valorizations.Attributes;

namespace ATV31Drivev1ModbusDeviceServices.Monitoring
{
    public class MonitoreParametersDriveV1 : SynchronousService
    {
        // Used Services IDs
        private const string SERVICE_ID = "Monitoring";

        //fast monitoring timeout
        private const int TIME_OUT = 30000;

        // Monitoring parameters
        private IList<IParameter> LstMonitoredParameters = new List<IParameter>();
        /// <summary>
        /// Filled from the FastMonitoring group; a parameter found here is kept out of
        /// LstMonitoredParameters and is read only when the whole group is uploaded.
        /// </summary>
        private IList<IParameter> LstFastMonitoredParameters = new List<IParameter>();

        private IDeviceBrick currentDevice;
        /// <summary>
        /// Created anew in each BeforeExecute and null until then, so DoExecute, UpdateSPD and
        /// UpdateAnalogAssignmentParameters depend on BeforeExecute having run first.
        /// </summary>
        protected ServiceTools communicationTools;
        /// <summary>
        /// Refreshed from the same ServiceTools after every upload that returns CommunicationDone;
        /// it receives the tools on each Update call rather than holding them.
        /// </summary>
        protected FaultsParametersSynchro m_FaultManagement;

        private IProtocolsManagerPort protocolsManager;

        // Kernel Ports
        private readonly IModel deviceModel;
        private IParametersManagerPort devicePm;

        #region Variables
        /// <summary>
        /// Count of the slow list as of the last getMonitoredParameters call; DoExecute compares
        /// currentParam against it to decide when to switch to the fast group.
        /// </summary>
        private int totalMonitoredParameters;
        /// <summary>
        /// Round-robin position of this instance, so each monitored device keeps its own.
        /// </summary>
        private int currentParam;
        private string connectionId;
        private IGroup monitoringGroup;
        private IGroup fastMonitoringGroup;
        private string connectedAttPath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#DeviceConnexionId|PRM#connexionId|ATB#value";
        private string BrickPath = "ATV31#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        #endregion // Variables

        /// <summary>
        /// Constructor of the service, initializes it
        /// </summary>
        /// <param name="serviceOwner"> The device to which the service is associated</param>
        public MonitoreParametersDriveV1(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, (IServiceOwner)serviceOwner)
        {
            currentDevice = serviceOwner;

            // The references taken here are kept for the life of the service instance;
            // getMonitoredParameters and both Update helpers require devicePm to be non-null,
            // while only the model lookup below checks it.
            devicePm = currentDevice.ParametersManager;
            protocolsManager = currentDevice.ProtocolsManager;

            m_FaultManagement = new FaultsParametersSynchro(currentDevice, null, false);
            
            if (devicePm != null)
                deviceModel = devicePm.GetModel("DeviceParameters");
        }

        /// <summary>
        /// Rebuilds both lists from the parameter model; the direct casts to IGroup throw
        /// InvalidCastException if an element of another type is found, and a null element passes
        /// the cast and throws at GetParameters.
        /// </summary>
        public void getMonitoredParameters()
        {
            monitoringGroup = (IGroup)devicePm.GetElement("MDL#DeviceParameters|GRP#ActiveMonitoringParameterList");
            fastMonitoringGroup = (IGroup)devicePm.GetElement("MDL#DeviceParameters|GRP#FastMonitoring");
            // The fast list is replaced by whatever GetParameters returns rather than merged with
            // its previous contents.
            LstFastMonitoredParameters = fastMonitoringGroup.GetParameters();

            // Cleared first, so a second call (BeforeExecute again) does not add them twice.
            LstMonitoredParameters.Clear();
            foreach (IParameter elem in monitoringGroup.GetParameters())
            {
                // Contains uses the parameters' Equals, so a parameter present in both groups is
                // uploaded only with the fast group. Example: monitoring group {A, B, C} and fast
                // group {B} give the slow list {A, C}.
                if (!LstFastMonitoredParameters.Contains(elem))
                    LstMonitoredParameters.Add(elem);
            }

            totalMonitoredParameters = LstMonitoredParameters.Count;
        }

        #region Overrides methods
        
        /// <summary>
        /// Called before execution starts: new ServiceTools, fresh lists, round-robin position back
        /// to 0. Always returns true, so a problem here shows up as an exception, not as a false
        /// result.
        /// </summary>
        public override bool BeforeExecute()
        {
            communicationTools = new ServiceTools(currentDevice);

            getMonitoredParameters();

            currentParam = 0;

            return true;
        }

        /// <summary>
        /// Instructs the DLL which methods should be executed for monitoring while being
        /// in Standby state: The fast monitoring parameters and the fault monitoring 
        /// parameters
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // result[0] is set when the upload returned CommunicationDone, result[1] when it
            // returned CommunicationFailed; any other Result value leaves both false.
            object[] result = new object[2] { false, false }; // operation success , device_disconnected			

            CommonServiceTools.Result opResult;
            // Round robin example with three slow parameters: calls 1 to 3 upload indices 0, 1 and
            // 2, call 4 finds currentParam equal to 3 and uploads the fast group while resetting
            // to 0, and call 5 starts over. With an empty slow list every call uploads the fast
            // group.
            if (LstMonitoredParameters.Count > 0 && currentParam < totalMonitoredParameters)
            {
                opResult = communicationTools.UploadOneParameter(LstMonitoredParameters[currentParam]);
                currentParam = currentParam + 1;
            }
            else
            {
                opResult = communicationTools.UploadOneFamily(fastMonitoringGroup);
                currentParam = 0;
            }

            // Fault parameters are refreshed only after an upload that reported CommunicationDone;
            // a failed or other result skips the fault update.
            if (opResult == CommonServiceTools.Result.CommunicationDone)
            {
                if (!m_FaultManagement.Update(communicationTools))
                {
                    opResult = CommonServiceTools.Result.CommunicationFailed;
                }

                result[0] = true;
            }
            else if (opResult == CommonServiceTools.Result.CommunicationFailed)
            {
                result[1] = true;
            }

           // Both refreshes run on every call, whatever the upload result, and issue their own
           // reads through communicationTools.
           UpdateSPD();
           UpdateAnalogAssignmentParameters();

            return result;
        }

        /// <summary>
        /// Analog assignment attributes
        /// </summary>
        private void UpdateAnalogAssignmentParameters()
        {
            ushort paramValue = 0;

            IAttribute attributeAI1R = (IAttribute)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#AI1R|ATB#Value");
            IAttribute attributeAI2R = (IAttribute)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#AI2R|ATB#Value");
            IAttribute attributeAI3R = (IAttribute)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#AI3R|ATB#Value");

            IParameter paramAI1R = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#AI1R");
            IParameter paramAI2R = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#AI2R");
            IParameter paramAI3R = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#AI3R");

            // A missing RAM parameter skips its read and leaves its attribute unchanged; the
            // attribute is looked up separately, so it must exist whenever its parameter does. An
            // attribute changes only on CommunicationDone.
            if ((paramAI1R != null) && communicationTools.ReadParameter(paramAI1R, ref paramValue) == CommonServiceTools.Result.CommunicationDone)
            {
                attributeAI1R.ChangeFrom(this, paramValue);
            }

            paramValue = 0;
            if ((paramAI2R != null) && communicationTools.ReadParameter(paramAI2R, ref paramValue) == CommonServiceTools.Result.CommunicationDone)
            {
                attributeAI2R.ChangeFrom(this, paramValue);
            }

            paramValue = 0;
            if ((paramAI3R != null) && communicationTools.ReadParameter(paramAI3R, ref paramValue) == CommonServiceTools.Result.CommunicationDone)
            {
                attributeAI3R.ChangeFrom(this, paramValue);
            }
        }

		/// <summary>
        /// v 1.5 SPD Tracking - monitoring of SPD
        /// This method uses the SDS parameter to identify the corresponding SPDn parameters. e.g  1.5 means SPD2
        /// </summary>
        private void UpdateSPD()
        {
            ushort paramValue = 0;

            int sdsValue = 0;
            // Both SPD configuration attributes receive the chosen SPDn parameter's DisplayedValue
            // text, not the raw number that was read.
            IAttribute attributeSPDConf = (IAttribute)devicePm.GetElement("MDL#DeviceParameters|CFG#SPDConf|PRM#SPD|ATB#Value");
            IAttribute attributeSPDConf_DisplayedValue = (IAttribute)devicePm.GetElement("MDL#DeviceParameters|CFG#SPDConf|PRM#SPD|ATB#DisplayedValue");

            IParameter paramSDS = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#SDS");

            // If SDS cannot be read, no SPDn parameter is read and both configuration attributes
            // keep their previous values.
            if (communicationTools.ReadParameter(paramSDS, ref paramValue) == CommonServiceTools.Result.CommunicationDone)
            {
                // Integer division picks the branch: raw SDS 0 to 9 gives 0 and selects SPD1, 10
                // to 109 gives 1 to 10 and selects SPD2, and 110 or more selects SPD3. Example:
                // raw 15 / 10 = 1, so SPD2.
                sdsValue = paramValue / 10;

               if (sdsValue <= 10 && sdsValue > 0)
               {
                    IParameter paramSPD2 = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#SPD2");
                    // Value and the SPD configuration copy change only on a successful read, so a
                    // failed read never leaves the raw SDS value in Value.
                    CommonServiceTools.Result res = communicationTools.ReadParameter(paramSPD2, ref paramValue);
                    // desired value for values table
                    if (res == CommonServiceTools.Result.CommunicationDone)
                        ((IAttribute)paramSPD2.GetAttribute("Value")).ChangeFrom(this, paramValue);
                    // actual displayed value
                    string displayedVal = ((IAttribute)paramSPD2.GetAttribute("DisplayedValue")).AsString();
                    if (res == CommonServiceTools.Result.CommunicationDone)
                    {
                        attributeSPDConf.ChangeFrom(this, displayedVal);
                        attributeSPDConf_DisplayedValue.ChangeFrom(this, displayedVal);
                    }
                }
                else if (sdsValue <= 1)
               {
                    IParameter paramSPD1 = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#SPD1");
                    CommonServiceTools.Result res = communicationTools.ReadParameter(paramSPD1, ref paramValue);
                    if (res == CommonServiceTools.Result.CommunicationDone)
                        ((IAttribute)paramSPD1.GetAttribute("Value")).ChangeFrom(this, paramValue);
                    // actual displayed value
                    string displayedVal = ((IAttribute)paramSPD1.GetAttribute("DisplayedValue")).AsString();
                    // DisplayedValue is read even after a failed read, but it is copied to the
                    // configuration attributes only on CommunicationDone, as in the other two
                    // branches.
                    if (res == CommonServiceTools.Result.CommunicationDone)
                    {
                        attributeSPDConf.ChangeFrom(this, displayedVal);
                        attributeSPDConf_DisplayedValue.ChangeFrom(this, displayedVal);
                    }
                }
                else
                {
                    IParameter paramSPD3 = (IParameter)devicePm.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#SPD3");
                    CommonServiceTools.Result res = communicationTools.ReadParameter(paramSPD3, ref paramValue);
                    if (res == CommonServiceTools.Result.CommunicationDone)
                        ((IAttribute)paramSPD3.GetAttribute("Value")).ChangeFrom(this, paramValue);
                    // actual displayed value
                    string displayedVal = ((IAttribute)paramSPD3.GetAttribute("DisplayedValue")).AsString();
                    // desired value for values table
                    if (res == CommonServiceTools.Result.CommunicationDone)
                    {
                        attributeSPDConf.ChangeFrom(this, displayedVal);
                        attributeSPDConf_DisplayedValue.ChangeFrom(this, displayedVal);
                    }
                }
            }
        }
        #endregion
    }
}
