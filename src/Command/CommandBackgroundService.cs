/*
 * Keeps the command panel's model in step with the ATV31 drive's own parameters and writes the
 * drive's LFR reference. On the first DoExecute that succeeds, Initialize picks the drive module
 * brick, caches its attributes and the matching panel attributes in fields, and registers three
 * links; later calls reuse those fields. Each pass copies speed limits and labels into the panel,
 * mirrors the fault-reset and reverse permissions, and writes LFR through the tool built by
 * CommandBaseService. Between passes, NotificationLinkedDataHasChanged reacts to RRS, LSP and HSP
 * changes and clamps FRS into the LSP to HSP range.
 */
using System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.Architecture;
using ATV31Drivev1ModbusDeviceServices.Common;
using System.Windows.Forms;
using CommonServiceTools;
using Linker;
using DeviceView.CommandPanel.Commands.Generic.Component;

namespace ATV31Drivev1ModbusDeviceServices.Command
{
    class CommandBackgroundService : CommandBaseService, ILinkerOwner
    {
        /// <summary>
        /// Element path of the brick holding the environment model. The constructor resolves it
        /// into pmBrick, and every ..._ATTRIBUTE_PATH constant below is looked up in that brick.
        /// </summary>
        const string MDL_ENVIRONMENT_PATH = "ATV31#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        const string COMMAND_PANEL_RESET_ALLOWED_ATTRIBUTE_PATH = "MDL#Environment|CFG#CommandStates|PRM#Command.ResetAllowed|ATB#command.state";
        const string COMMAND_PANEL_REVERSE_ALLOWED_ATTRIBUTE_PATH = "MDL#Environment|CFG#CommandStates|PRM#Command.ReverseAllowed|ATB#command.state";
        const string COMMAND_PANEL_FWD_STATE_ATTRIBUTE_PATH = "MDL#Environment|CFG#CommandStates|PRM#Command.ForwardState|ATB#command.state";
        const string COMMAND_PANEL_RW_STATE_ATTRIBUTE_PATH = "MDL#Environment|CFG#CommandStates|PRM#Command.ReverseState|ATB#command.state";
        const string CONNECTED_ATTRIBUTE_PATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#DeviceConnexionId|PRM#connexionId|ATB#value";
        const string STATE_FAULT_RESET_ALLOWED_ATTRIBUTE_PATH = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#FaultResetAllowed|ATB#value";
        /// <summary>
        /// Path of the brick whose Topology model tells Initialize which drive module to load. It
        /// is resolved into BrickDevicePm.
        /// </summary>
        const string DEVICE_MODULE_PROVIDER = "ATV31#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel";
        /// <summary>
        /// Refreshed from connectionAtt on each pass that gets past initialization. It keeps its
        /// last value when connectionAtt is null.
        /// </summary>
        string m_ConnectionId = string.Empty;
        const string SERVICE_ID = "CommandBackgroundService";
        /// <summary>
        /// Link ids passed to RegisterLink in Initialize. NotificationLinkedDataHasChanged compares
        /// against them to tell the three linked values apart.
        /// </summary>
        const string RRS_VAL = "RRS_VAL";
        const string LSP_VAL = "LSP_VAL";
        const string HSP_VAL = "HSP_VAL";

        /// <summary>
        /// Drive module brick chosen by Initialize. The *_Drive attributes are read from it.
        /// </summary>
        ParametersManagerBrick BrickDrive;



        /// <summary>
        /// The _Syst fields are command-panel attributes in pmBrick that DoExecute and
        /// NotificationLinkedDataHasChanged overwrite. FRS min and max come from the drive's LSP
        /// and HSP, and the labels from the LFT and HMIS drive fields. All of these stay null until
        /// Initialize has run.
        /// </summary>
        ParametersManager.Valorizations.Attributes.Attribute FRS_DISP_Min_Syst;
        ParametersManager.Valorizations.Attributes.Attribute FRS_DISP_Min_Drive;
        ParametersManager.Valorizations.Attributes.Attribute FRS_DISP_Max_Syst;
        ParametersManager.Valorizations.Attributes.Attribute FRS_DISP_Max_Drive;

        ParametersManager.Valorizations.Attributes.Attribute FRS_Min_Syst;
        ParametersManager.Valorizations.Attributes.Attribute FRS_Min_Drive;
        ParametersManager.Valorizations.Attributes.Attribute FRS_Max_Syst;
        ParametersManager.Valorizations.Attributes.Attribute FRS_Max_Drive;

        /// <summary>
        /// The drive's current FRS value. CheckFRSValue writes it back when it falls outside LSP
        /// and HSP.
        /// </summary>
        ParametersManager.Valorizations.Attributes.Attribute FRS_VAL_Drive;

        ParametersManager.Valorizations.Attributes.Attribute LFT_SHORT_LABEL_Syst;
        ParametersManager.Valorizations.Attributes.Attribute LFT_SHORT_LABEL_Drive;
        ParametersManager.Valorizations.Attributes.Attribute LFT_DISP_VAL_Syst;
        ParametersManager.Valorizations.Attributes.Attribute LFT_DISP_VAL_Drive;

        ParametersManager.Valorizations.Attributes.Attribute HMIS_SHORT_LABEL_Syst;
        ParametersManager.Valorizations.Attributes.Attribute HMIS_SHORT_LABEL_Drive;
        ParametersManager.Valorizations.Attributes.Attribute HMIS_DISP_VAL_Syst;
        ParametersManager.Valorizations.Attributes.Attribute HMIS_DISP_VAL_Drive;

        ParametersManagerBrick pmBrick;

        /// <summary>
        /// Drive values behind the three links: RRS decides whether reverse is allowed, and LSP and
        /// HSP bound FRS.
        /// </summary>
        ParametersManager.Valorizations.Attributes.Attribute RRS_VAL_Drive;
        ParametersManager.Valorizations.Attributes.Attribute LSP_VAL_Drive;
        ParametersManager.Valorizations.Attributes.Attribute LSP_DISP_VAL_Drive;
        ParametersManager.Valorizations.Attributes.Attribute HSP_VAL_Drive;
        ParametersManager.Valorizations.Attributes.Attribute HSP_DISP_VAL_Drive;

        /// <summary>
        /// Resolved once in the constructor. It is null when pmBrick was not found.
        /// </summary>
        ParametersManager.Valorizations.Attributes.IAttribute connectionAtt;
        ParametersManagerBrick BrickDevicePm;
        /// <summary>
        /// Panel flag that DoExecute sets from the device's FaultResetAllowed state on every pass
        /// past initialization.
        /// </summary>
        ParametersManager.Valorizations.Attributes.BooleanAttribute ATBResetCommandAllowed;

        IDeviceBrick deviceBrick;
        ILinker linker;
        ServiceTools ServiceTools;
        /// <summary>
        /// Stays true until Initialize succeeds once. A failed Initialize leaves it true, so the
        /// next DoExecute tries again.
        /// </summary>
        bool firstLoop = true;

        public CommandBackgroundService(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // pmBrick must be found for DoExecute and Initialize to work; only the connection
            // lookup below allows it to be null.
            pmBrick = serviceOwner.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(MDL_ENVIRONMENT_PATH);
            if (pmBrick != null)
                connectionAtt = pmBrick.parameterManagerPort.GetAttribute(CONNECTED_ATTRIBUTE_PATH);
            this.BrickDevicePm = serviceOwner.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(DEVICE_MODULE_PROVIDER);
            this.deviceBrick = serviceOwner;
        }

        /// <summary>
        /// Returns a one-element array holding the result. It is false when Initialize fails;
        /// otherwise it is the outcome of the LFR write, or true when no write was attempted.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool result = true;

            ParametersManager.Valorizations.Attributes.Attribute faultCodeTCAT = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value");
            ParametersManager.Valorizations.Attributes.Attribute driveStatusTCAT = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DriveStatus|ATB#value");
            ParametersManager.Valorizations.Attributes.Attribute globalStatusTCAT = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DeviceCurrentStatus|ATB#value");

            // Initialize runs only while firstLoop is true. Once it succeeds, later calls go
            // straight to the updates.
            if (firstLoop)
                result = Initialize();

            if (result)
            {
                if (connectionAtt != null)
                    m_ConnectionId = connectionAtt.AsString();

                // The tool is rebuilt on every pass from the active protocol. When the protocol
                // matches neither known id, the previous tool (or null) stays in place.
                CreateServiceTools();

                if (iCommonServiceTools != null)
                {
                    deviceBrick.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP1_W|ATB#ValueHistory");
                    string currentFaultPath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value";
                    deviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(currentFaultPath);

                    // The panel's FRS minimum and maximum are the drive's LSP and HSP, in raw and
                    // displayed form. NotificationLinkedDataHasChanged makes the same copies when
                    // LSP or HSP change between passes.
                    FRS_Min_Syst.ChangeFrom(this, LSP_VAL_Drive.AsObject());
                    FRS_Max_Syst.ChangeFrom(this, HSP_VAL_Drive.AsObject());
                    FRS_DISP_Min_Syst.ChangeFrom(this, LSP_DISP_VAL_Drive.AsObject());
                    FRS_DISP_Max_Syst.ChangeFrom(this, HSP_DISP_VAL_Drive.AsObject());

                    // The labels and displayed values of LFT and HMIS are copied as strings.
                    LFT_SHORT_LABEL_Syst.ChangeFrom(this, LFT_SHORT_LABEL_Drive.AsString());
                    LFT_DISP_VAL_Syst.ChangeFrom(this, LFT_DISP_VAL_Drive.AsString());

                    HMIS_SHORT_LABEL_Syst.ChangeFrom(this, HMIS_SHORT_LABEL_Drive.AsString());
                    HMIS_DISP_VAL_Syst.ChangeFrom(this, HMIS_DISP_VAL_Drive.AsString());

                    string deviceStatusPath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#StateDetection|PRM#DeviceCurrentStatus|ATB#value";
                    deviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(deviceStatusPath);
                }
            }
            else return new object[] { result };


            int CMD_ON = 1;

            ParametersManager.Valorizations.Attributes.IAttribute cmdLocalForcingActive = deviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state");
            ParametersManager.Valorizations.Attributes.IAttribute cmdRunCommandEnabled = deviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state");

            // While local forcing is active, run-command-enabled is forced to false and the LFR
            // write below is skipped.
            if (cmdLocalForcingActive.AsBoolean())
                cmdRunCommandEnabled.ChangeFrom(this, false);

            if (CMD_ON != 0 && !cmdLocalForcingActive.AsBoolean() && (iCommonServiceTools != null))
            {
                // The target from the tool is the value written to LFR.
                ushort target = iCommonServiceTools.GetTarget();
                // The CANOpen tool is recognised by its full type name and always gets the write;
                // any other tool writes only while it holds a command lock. Only
                // SECURE_WRITE_ERROR counts as failure. For example, a target of 1500 is written
                // to LFR and result stays true for any other return code.
                if (iCommonServiceTools.GetType().ToString() == "ATV31Drivev1ModbusDeviceServices.Common.CANOpenServiceTools")
                    result = (iCommonServiceTools.WriteFunction(LFR_Parameter, target) != Result.SECURE_WRITE_ERROR);
                else if (iCommonServiceTools.GetCommadLockId() > 0)
                    result = (iCommonServiceTools.WriteFunction(LFR_Parameter, target) != Result.SECURE_WRITE_ERROR);
            }


            // The panel's reset-allowed flag mirrors the device state's FaultResetAllowed on every
            // pass.
            BooleanAttribute RefFaultReset = (BooleanAttribute)pmBrick.parameterManagerPort.GetAttribute(STATE_FAULT_RESET_ALLOWED_ATTRIBUTE_PATH);
            ATBResetCommandAllowed = (BooleanAttribute)pmBrick.parameterManagerPort.GetAttribute(COMMAND_PANEL_RESET_ALLOWED_ATTRIBUTE_PATH);
            ATBResetCommandAllowed.ChangeFrom(this, RefFaultReset.AsBoolean());

            // A nonzero RRS allows reverse. The value is unboxed as short, so the attribute must
            // hold a short. For example, RRS 0 disables reverse, and ChangeReverseCommandAllowed
            // then puts the panel in forward.
            bool reverseCommandAllowed = (short)RRS_VAL_Drive.AsObject() != 0;

            ChangeReverseCommandAllowed(reverseCommandAllowed);

            return new object[] { result };
        }
        /// <summary>
        /// Resolves the drive module brick, caches every drive and panel attribute the service
        /// uses, and registers the three links. It returns true only if all of this completes
        /// without an exception.
        /// </summary>
        protected bool Initialize()
        {
            bool hasInitialized = false;
            try
            {
                // DeviceModuleToLoad selects the module: the literal "{}" keeps DriveAtv312, and
                // any other text selects DriveAtv31. For example, "{}" gives the path
                // ATV31#DEV#DriveAtv312#DeviceModule.CD.ParameterModel. A null attribute throws on
                // AsString and is caught below as a failed initialization.
                IAttribute attriburequestSubType = this.BrickDevicePm.GetModel("Topology").GetConfiguration("System_New").GetSubConfiguration("DriveAtv31_New").GetAttribute("DeviceModuleToLoad") as IExtendedAttribute;
                string driveModuleToLoad = "DriveAtv312";

                if (attriburequestSubType.AsString() != "{}")
                    driveModuleToLoad = "DriveAtv31";

                string brickpath = "ATV31#DEV#" + driveModuleToLoad + "#DeviceModule.CD.ParameterModel";

                BrickDrive = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(brickpath);

                // Panel attributes come from pmBrick and drive attributes from BrickDrive. If
                // either brick is null, the lookup throws and initialization counts as failed.
                FRS_DISP_Min_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#FRS_|ATB#DisplayedMinValue");
                FRS_DISP_Min_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#FRS|ATB#DisplayedMinValue");

                FRS_DISP_Max_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#FRS_|ATB#DisplayedMaxValue");
                FRS_DISP_Max_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#FRS|ATB#DisplayedMaxValue");

                FRS_Min_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#FRS_|ATB#MinValue");
                FRS_Min_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#FRS|ATB#MinValue");

                FRS_Max_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#FRS_|ATB#MaxValue");
                FRS_Max_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#FRS|ATB#MaxValue");

                FRS_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#FRS|ATB#Value");

                LFT_SHORT_LABEL_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#LFT_|ATB#ShortLabel");
                LFT_SHORT_LABEL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#LFT|ATB#ShortLabel");

                LFT_DISP_VAL_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#LFT_|ATB#DisplayedValue");
                LFT_DISP_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#LFT|ATB#DisplayedValue");

                HMIS_SHORT_LABEL_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#HMIS_|ATB#ShortLabel");
                HMIS_SHORT_LABEL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#HMIS|ATB#ShortLabel");

                HMIS_DISP_VAL_Syst = (ParametersManager.Valorizations.Attributes.Attribute)pmBrick.parameterManagerPort.GetAttribute("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#HMIS_|ATB#DisplayedValue");
                HMIS_DISP_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#HMIS|ATB#DisplayedValue");

                RRS_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#RRS|ATB#Value");
                LSP_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#LSP|ATB#Value");
                LSP_DISP_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#LSP|ATB#DisplayedValue");

                HSP_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#HSP|ATB#Value");
                HSP_DISP_VAL_Drive = (ParametersManager.Valorizations.Attributes.Attribute)BrickDrive.parameterManagerPort.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#HSP|ATB#DisplayedValue");


                // Each link path is the brick path followed by the attribute path, so the links
                // point at the same RRS, LSP and HSP attributes cached above.
                linker = (ILinker)new Linker.Linker(this, this.kernel);
                linker.RegisterLink(RRS_VAL, brickpath + "|MDL#DeviceParameters|CFG#RAM|PRM#RRS|ATB#Value");

                linker.RegisterLink(LSP_VAL, brickpath + "|MDL#DeviceParameters|CFG#RAM|PRM#LSP|ATB#Value");
                linker.RegisterLink(HSP_VAL, brickpath + "|MDL#DeviceParameters|CFG#RAM|PRM#HSP|ATB#Value");

                // Fields assigned before an exception keep their values, but a retry assigns all
                // of them again.
                firstLoop = false;
                hasInitialized = true;
            }
            catch (Exception)
            {
                hasInitialized = false;
            }

            return hasInitialized;
        }


        /// <summary>
        /// Writes the reverse-allowed flag. When the flag reads back false, it puts the panel in
        /// forward by setting forward state true and reverse state false, whatever those states
        /// held before.
        /// </summary>
        private void ChangeReverseCommandAllowed(bool allowed)
        {
            BooleanAttribute refReverseCommandAllowed = (BooleanAttribute)pmBrick.parameterManagerPort.GetAttribute(COMMAND_PANEL_REVERSE_ALLOWED_ATTRIBUTE_PATH);
            refReverseCommandAllowed.ChangeFrom(this, allowed);
            // The test reads the attribute back instead of using allowed, so it follows whatever
            // value the attribute holds after the change.
            if (!refReverseCommandAllowed.AsBoolean())
            {
                BooleanAttribute refFwdState = (BooleanAttribute)pmBrick.parameterManagerPort.GetAttribute(COMMAND_PANEL_FWD_STATE_ATTRIBUTE_PATH);
                BooleanAttribute refReverseState = (BooleanAttribute)pmBrick.parameterManagerPort.GetAttribute(COMMAND_PANEL_RW_STATE_ATTRIBUTE_PATH);
                refFwdState.ChangeFrom(this, true);
                refReverseState.ChangeFrom(this, false);
            }
        }

        /// <summary>
        /// Clamps the drive's FRS to the range from LSP to HSP by writing the bound back. Example:
        /// with LSP 100 and HSP 500, FRS 50 writes 100, FRS 600 writes 500, and FRS 300 writes
        /// nothing. Both tests use the FRS read at the start, and all three values must be boxed as
        /// UInt16.
        /// </summary>
        private void CheckFRSValue()
        {
            UInt16 FRS_Value = (UInt16)FRS_VAL_Drive.AsObject();
            UInt16 LSP_Value = (UInt16)LSP_VAL_Drive.AsObject();
            UInt16 HSP_Value = (UInt16)HSP_VAL_Drive.AsObject();

            if (FRS_Value < LSP_Value)
                FRS_VAL_Drive.ChangeFrom(this, LSP_VAL_Drive.AsObject());
            if (FRS_Value > HSP_Value)
                FRS_VAL_Drive.ChangeFrom(this, HSP_VAL_Drive.AsObject());
        }

        /// <summary>
        /// Ids that match none of the three links are ignored. An RRS change updates the reverse
        /// permission from newValue. An LSP or HSP change refreshes the panel bound from the cached
        /// drive attributes rather than from newValue, then re-clamps FRS.
        /// </summary>
        public virtual void NotificationLinkedDataHasChanged(object objectId, object newValue)
        {
            string _objectId = objectId as string;
            if (_objectId == RRS_VAL)
            {
                // newValue must be a boxed short; any nonzero value allows reverse.
                bool ReverseCommandAllowed = (short)newValue != 0;
                ChangeReverseCommandAllowed(ReverseCommandAllowed);
            }
            else if (_objectId == LSP_VAL)
            {
                FRS_DISP_Min_Syst.ChangeFrom(this, LSP_DISP_VAL_Drive.AsObject());
                FRS_Min_Syst.ChangeFrom(this, LSP_VAL_Drive.AsObject());
                CheckFRSValue();
            }
            else if (_objectId == HSP_VAL)
            {
                FRS_DISP_Max_Syst.ChangeFrom(this, HSP_DISP_VAL_Drive.AsObject());
                FRS_Max_Syst.ChangeFrom(this, HSP_VAL_Drive.AsObject());
                CheckFRSValue();
            }
        }
    }
}
