/*
 * Uploads a drive's parameters into the device model as a transfer service, then fills derived
 * fault-history entries. BeforeTransfer unlocks the device and, only if that succeeds, sets the
 * status-bar labels, opens a ServiceTools connection with progress, and fills the fault-code
 * table. The two Process overrides read one parameter or a whole group through that ServiceTools,
 * so they rely on BeforeTransfer. AfterTransfer copies fault history and ERCO, and relocks the
 * device unless the current use case is a connect or online-project action. It then closes the
 * connection and clears the status bar.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Kernel;
using ATV31Drivev1ModbusDeviceServices.Common;
using CommonServiceTools;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.Presentation;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;
using ATV31Drivev1ModbusDeviceServices.Properties;
using ParametersManager.Valorizations.Attributes;

namespace ATV31Drivev1ModbusDeviceServices.Upload
{
    [DefaultService(true)]
    public class UploadDrivev1 : TransferService
    {
        private const string UPLOAD_DEVICE_SERVICE_ID = "UploadDevice";
        private const string UPLOAD_GROUP_ID = "ModbusSL_UploadDevice";

        // xml model path for operation done in action service
        private const string CONNECT_ACTION = "ConnectToDevice";
        /// <summary>
        /// CurrentUC values ending with either this name or CONNECT_ACTION skip RelockDevice in
        /// AfterTransfer.
        /// </summary>
        private const string CREATE_ONLINE_ACTION = "CreateProjectOnlineAction";

        // for progress bar
        private ushort i;
        /// <summary>
        /// Created in BeforeTransfer only when UnlockDevice succeeds; both Process overrides,
        /// UpdateFaultHistory and AfterTransfer read through it.
        /// </summary>
        protected ServiceTools communicationTools;
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";
        private Int16Attribute progressBarValueAttribute;
        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private StringAttribute warningLabelAttribute;
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        private StringAttribute currentOperationLabelAttribute;
        private string progressTitle;
        /// <summary>
        /// ERCO is read from RAM in AfterTransfer and written back to its own Value attribute.
        /// </summary>
        private const string PARAM_ERCO_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#ERCO";
        private const string ATTRIBUTE_VALUE = "Value";
        /// <summary>
        /// Attribute that receives the fault name for DP entries and the raw value for EP entries.
        /// </summary>
        private const string ATTRIBUTE_VALUE_FAULT_HIST = "ValueHistory";
        #region Constructors
        public UploadDrivev1(DeviceBrick serviceOwner)
            : base(UPLOAD_DEVICE_SERVICE_ID, serviceOwner, UPLOAD_GROUP_ID)
        {
            // device is the inherited field; the lines below read its ParentDevice at once, so the
            // owner must already have a parent device.
            device = serviceOwner;

            // The status-bar attributes are resolved once here and reused by every transfer; the
            // direct casts throw InvalidCastException if an attribute of another type is found.
            progressBarValueAttribute = (Int16Attribute)device.ParentDevice.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH);
            currentOperationLabelAttribute = (StringAttribute)device.ParentDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);
            warningLabelAttribute = (StringAttribute)device.ParentDevice.ExtraDataParametersManager.GetAttribute(WARNINGLABEL_PATH);
        }
        /// <summary>
        /// Per-instance table from fault code to fault name, filled on the first BeforeTransfer
        /// that gets past UnlockDevice and kept afterwards.
        /// </summary>
        Dictionary<int, String> faultDict = new Dictionary<int, String>();
        #endregion

        #region Overrides methods
        /// <summary>
        /// i is passed before it is incremented, so the first parameter reports position 0 against
        /// the group's parameter count. i is reset only in BeforeTransfer and AfterTransfer, so it
        /// keeps counting across groups within one transfer.
        /// </summary>
        protected override CommonServiceTools.Result ProcessTransferMBOneParam(IParameter param, IGroup currentGroup)
        {
            communicationTools.NotifyProgress(progressTitle, (uint)currentGroup.GetParameters().Count, i++);

            return communicationTools.UploadOneParameter(param);
        }

        /// <summary>
        /// Whole-group upload; ServiceTools receives the progress title directly and i is not
        /// advanced here.
        /// </summary>
        protected override CommonServiceTools.Result ProcessTransferMBOneGroup(IGroup currentGroup)
        {
            return communicationTools.UploadOneFamily(currentGroup, progressTitle);
        }

        /// <summary>
        /// When UnlockDevice fails, the method returns false with the labels, connection, progress
        /// and counter left untouched.
        /// </summary>
        protected override bool BeforeTransfer()
        {
            // don't check the software version during upload

            downgraded_com = false;

            bool result = UnlockDevice(1);

            if (result)
            {
                // The labels are set only after a successful unlock; AfterTransfer empties both
                // again.
                currentOperationLabelAttribute.ChangeFromString(this, Resources.CURRENT_OPERATION_UPLOAD);
                warningLabelAttribute.ChangeFrom(this, Resources.WARNING_MESSAGE);

                communicationTools = new ServiceTools(device);
                // InitConnection must come before CreateProgress and the first upload; it is
                // paired with FinalizeConnection in AfterTransfer.
                communicationTools.InitConnection();

                communicationTools.CreateProgress(kernel);
                InitializeFaultDict();
                
                i = 0;
                progressTitle = Resources.PROGRESS_TITLE_UPLOD;
            }

            return result;                  
        }

        /// <summary>
        /// Initializes the fault dictionary: 
        ///   keys = parameter value
        ///   values = fault type for fault history colored pop-up message. 
        /// This dictionary allows navigating the fault history without having to navigate the 
        /// whole fault list parameter (ERCT_L1). 
        /// </summary>
        private void InitializeFaultDict()
        {
            // Filled only while empty: Dictionary.Add throws ArgumentException on a duplicate key,
            // so a second BeforeTransfer on the same instance must not add the entries again.
            if (faultDict != null && faultDict.Count == 0)
            {
                // Fault message mapping
                faultDict.Add(0 ,"NOF");
                // Codes that are not listed, for example 2 or 6, are absent keys;
                // UpdateFaultHistory then writes an empty name for them.
                faultDict.Add(1,"LFT");
                faultDict.Add(3,"CFF");
                faultDict.Add(4,"CFI");
                faultDict.Add(5,"SLF");
                faultDict.Add(8,"EPF");
                faultDict.Add(9,"OCF");
                faultDict.Add(10,"CRF");
                faultDict.Add(13,"LFF");
                faultDict.Add(16,"OHF");
                faultDict.Add(17,"OLF");
                faultDict.Add(18,"OBF");
                faultDict.Add(19,"OSF");
                faultDict.Add(20,"OP1");
                faultDict.Add(21,"PHF");
                faultDict.Add(22,"USF");
                faultDict.Add(23,"SCF");
                faultDict.Add(24,"SOF");
                faultDict.Add(25,"TNF");
                faultDict.Add(26,"IF1");
                faultDict.Add(27,"IF2");
                faultDict.Add(28,"IF3");
                faultDict.Add(29,"IF4");
                faultDict.Add(30,"EF2");
                faultDict.Add(31,"SC1");
                faultDict.Add(32,"SCG");
                faultDict.Add(33,"OPF");
                faultDict.Add(34,"COF");
                faultDict.Add(35,"BLF");
                faultDict.Add(36,"OC1");
                faultDict.Add(55,"SCF4");
            }
        }

        /// <summary>
        /// Fault history and ERCO are read first, while the connection opened in BeforeTransfer is
        /// still in use and before FinalizeConnection is called.
        /// </summary>
        protected override bool AfterTransfer()
        {
           
            // fill fault history parameters
            UpdateFaultHistory();
            IParameter param = device.ParametersManager.GetElement(PARAM_ERCO_PATH) as IParameter;
            ushort paramValue = 0;
            if (param != null) // var has to be present in data model
            {
                // The read result is not checked, so Value is written either way; paramValue
                // starts at 0, and a successful read replaces it.
                communicationTools.ReadParameter(param, ref paramValue);
                param.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
            }

            bool canLock = true;
            // The brick path is built from the kernel's DomainId, so the CurrentUC lookup follows
            // the current domain.
            string brickPath = kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
            string currentUCPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";

            string currentUC = kernel.ElementsProvider
                                   .GetElement < ParametersManagerBrick >
                                   (brickPath).GetElement(currentUCPath).AsIAttribute().AsString();

            // Example: a CurrentUC ending in "ConnectToDevice" skips RelockDevice and the method
            // returns true; any other use case returns RelockDevice's result.
            if (!currentUC.EndsWith(CONNECT_ACTION) && !currentUC.EndsWith(CREATE_ONLINE_ACTION))
            {
                canLock = RelockDevice();
            }
                       
            // Runs even when RelockDevice returns false, so the connection is finalized before the
            // method reports the lock result.
            communicationTools.FinalizeConnection();
            i = 0;
            // The progress counter and bar go back to zero and both labels are emptied for the
            // next transfer.
            progressBarValueAttribute.ChangeFrom(this, "0");
            // Clean labels
            currentOperationLabelAttribute.ChangeFrom(this, string.Empty);
            warningLabelAttribute.ChangeFrom(this, string.Empty);

            return canLock;
        }

        /// <summary>
        /// Updates Fault History parameters
        /// </summary>
        private void UpdateFaultHistory()
        {            
            // Each of the four DP entries gets the RAM code in Value and its name from faultDict
            // in ValueHistory. The four EP entries get the same raw value in both attributes, with
            // no lookup. A missing _W parameter skips its writes, but the RAM read still runs.
            try
            {
                // Shared by every read below and set back to 0 before each one, so a missing RAM
                // parameter or a failed read gives its entry 0, never the entry before it.
                ushort paramValue = 0;

                // Both lookups use as, so a missing or differently typed element yields null
                // instead of throwing.
                IParameter paramDP1 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#DP1") as IParameter;
                IParameter paramDP1_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP1_W") as IParameter;

                if (paramDP1 != null)
                {
                    communicationTools.ReadParameter(paramDP1, ref paramValue);
                }
                if (paramDP1_w != null)
                {
                    paramDP1_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);

                    // The ushort code widens to the int key. Example: code 9 stores "OCF" in
                    // ValueHistory; code 2 is not a key and takes the else branch.
                    if (faultDict.ContainsKey(paramValue))
                    {
                        string val = faultDict[paramValue];
                        if (!string.IsNullOrEmpty(val))
                        {
                            paramDP1_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, val);
                        }
                    }
                    else
                    {
                        // An unknown code keeps the raw value and clears the fault name, so no
                        // previous name stays beside it.
                        paramDP1_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, string.Empty);
                        Trace.WriteLine("GHD Issue : Key not found for ParamValue-->" + paramValue);
                    }
                }

                IParameter paramDP2 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#DP2") as IParameter;
                IParameter paramDP2_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP2_W") as IParameter;

                paramValue = 0;
                if (paramDP2 != null)
                {
                    communicationTools.ReadParameter(paramDP2, ref paramValue);
                }
                if (paramDP2_w != null)
                {
                    // Same pattern as DP1: the code goes to Value, and the name or an empty string
                    // goes to ValueHistory.
                    paramDP2_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    if (faultDict.ContainsKey(paramValue))
                    {
                        string val = faultDict[paramValue];
                        if (!string.IsNullOrEmpty(val))
                        {
                            paramDP2_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, val);
                        }

                    }
                    else
                    {
                        paramDP2_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, string.Empty);
                        Trace.WriteLine("GHD Issue : Key not found for ParamValue-->" + paramValue);
                    }
                }

                IParameter paramDP3 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#DP3") as IParameter;
                IParameter paramDP3_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP3_W") as IParameter;

                paramValue = 0;
                if (paramDP3 != null)
                {
                    communicationTools.ReadParameter(paramDP3, ref paramValue);
                }
                if (paramDP3_w != null)
                {
                    paramDP3_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    if (faultDict.ContainsKey(paramValue))
                    {
                        string val = faultDict[paramValue];
                        if (!string.IsNullOrEmpty(val))
                        {
                            paramDP3_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, val);
                        }

                    }
                    else
                    {
                        paramDP3_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, string.Empty);
                        Trace.WriteLine("GHD Issue : Key not found for ParamValue-->" + paramValue);
                    }
                }

                IParameter paramDP4 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#DP4") as IParameter;
                IParameter paramDP4_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP4_W") as IParameter;

                paramValue = 0;
                if (paramDP4 != null)
                {
                    communicationTools.ReadParameter(paramDP4, ref paramValue);
                }
                if (paramDP4_w != null)
                {
                    paramDP4_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    if (faultDict.ContainsKey(paramValue))
                    {
                        string val = faultDict[paramValue];
                        if (!string.IsNullOrEmpty(val))
                        {
                            paramDP4_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, val);
                        }

                    }
                    else
                    {
                        paramDP4_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, string.Empty);
                        Trace.WriteLine("GHD Issue : Key not found for ParamValue-->" + paramValue);
                    }
                }

                IParameter paramEP1 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#EP1") as IParameter;
                IParameter paramEP1_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#EP1_W") as IParameter;

                paramValue = 0;
                if (paramEP1 != null)
                {
                    communicationTools.ReadParameter(paramEP1, ref paramValue);
                }
                if (paramEP1_w != null)
                {
                    paramEP1_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    // EP entries are not looked up in faultDict, so ValueHistory receives the same
                    // number as Value.
                    paramEP1_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, paramValue);
                }

                IParameter paramEP2 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#EP2") as IParameter;
                IParameter paramEP2_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#EP2_W") as IParameter;

                paramValue = 0;
                if (paramEP2 != null)
                {
                    communicationTools.ReadParameter(paramEP2, ref paramValue);
                }
                if (paramEP2_w != null)
                {
                    paramEP2_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    paramEP2_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, paramValue);
                }

                IParameter paramEP3 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#EP3") as IParameter;
                IParameter paramEP3_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#EP3_W") as IParameter;

                paramValue = 0;
                if (paramEP3 != null)
                {
                    communicationTools.ReadParameter(paramEP3, ref paramValue);
                }
                if (paramEP3_w != null)
                {
                    paramEP3_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    paramEP3_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, paramValue);
                }

                IParameter paramEP4 = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#EP4") as IParameter;
                IParameter paramEP4_w = device.ParametersManager.GetElement("MDL#DeviceParameters|CFG#HistoryFaults|PRM#EP4_W") as IParameter;

                paramValue = 0;
                if (paramEP4 != null)
                {
                    communicationTools.ReadParameter(paramEP4, ref paramValue);
                }
                if (paramEP4_w != null)
                {
                    paramEP4_w.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, paramValue);
                    paramEP4_w.GetAttribute(ATTRIBUTE_VALUE_FAULT_HIST).ChangeFrom(this, paramValue);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the method: entries written before it keep their new values,
                // and the later entries keep their previous ones.
                Trace.WriteLine("GHD Issue :" + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// base.EndExecute is not called, so only this body runs; it copies m_TransfertResult into
        /// a local and returns.
        /// </summary>
        public override void EndExecute()
        {
            var serviceResult = m_TransfertResult;
        }
    }
}
