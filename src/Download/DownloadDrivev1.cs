using System;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using CommonServiceTools;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Attributes;
using ATV31Drivev1ModbusDeviceServices.Properties;
using ATV31Drivev1ModbusDeviceServices.Common;

namespace ATV31Drivev1ModbusDeviceServices.Download
{
    /// <summary>
    /// Download Service
    /// </summary>
    [ArchitectureLayer.Architecture.Attributes.DefaultService(true)]
    public class DownloadDrivev1 : TransferService
    {
        #region consts

        /// <summary>
        /// Service ID
        /// </summary>
        private const string DOWNLOAD_DEVICE_SERVICE_ID = "DownloadDevice";

        /// <summary>
        /// Associated GUI Group
        /// </summary>
        private const string DOWNLOAD_GROUP_ID = "ModbusSL_DownloadDevice";

        #endregion

        #region fields

        /// <summary>
        /// Parameter counter
        /// </summary>
        UInt16 i = 0;

        /// <summary>
        /// Communication tools
        /// </summary>
        protected ServiceTools communicationTools;

        /// <summary>
        /// Progress title
        /// </summary>
        string progressTitle;

        #endregion

        #region window/kernel managment objects

        /// <summary>
        /// Classes of the progress bar services.
        /// </summary>
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";
        /// <summary>
        /// These status bar attributes are looked up once in the constructor and reused for every
        /// transfer, then cleared in AfterTransfer.
        /// </summary>
        private Int16Attribute progressBarValueAttribute;

        // warningLabel
        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private StringAttribute warningLabelAttribute;

        // currentOperationLabel
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        private StringAttribute currentOperationLabelAttribute;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of Download
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public DownloadDrivev1(DeviceBrick serviceOwner)
            : base(DOWNLOAD_DEVICE_SERVICE_ID, serviceOwner, DOWNLOAD_GROUP_ID)
        {
            // The device must be assigned before the lookups below, which reach the status bar
            // through device.ParentDevice.
            this.device = serviceOwner;

            // window managment
            this.progressBarValueAttribute = (Int16Attribute)device.ParentDevice.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH);
            // The casts throw if an attribute at these paths is not of the expected type.
            this.currentOperationLabelAttribute = (StringAttribute)device.ParentDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);
            this.warningLabelAttribute = (StringAttribute)device.ParentDevice.ExtraDataParametersManager.GetAttribute(WARNINGLABEL_PATH);
        }

        #endregion

        #region Transfer process

        /// <summary>
        /// Transfers or simulates the transfer of a parameter.
        /// </summary>
        /// <param name="param">The parameter to transfer.</param>
        /// <param name="currentGroup">The group containing the parameter.</param>
        /// <returns>Transfer result.</returns>
        protected override CommonServiceTools.Result ProcessTransferMBOneParam(IParameter param, IGroup currentGroup)
        {
            // progress bar management
            communicationTools.NotifyProgress(this.progressTitle, (uint)currentGroup.GetParameters().Count, this.i++);

            // send the param
            return communicationTools.DownloadOneParameter(param);
        }
        #endregion

        #region Transfer Family process

        /// <summary>
        /// Transfers or simulates the transfer of a group.
        /// </summary>
        /// <param name="currentGroup">The group to transfer.</param>
        /// <returns>Transfer result.</returns>
        protected override CommonServiceTools.Result ProcessTransferMBOneGroup(IGroup currentGroup)
        {
            // A group is downloaded in one call, so per-parameter progress from
            // ProcessTransferMBOneParam is not used on this path.
            return this.communicationTools.DownloadOneFamily(currentGroup, this.progressTitle);
        }
        #endregion

        /// <summary>
        /// Pre-transfer processing : device unlocking and communication setup.
        /// </summary>
        /// <returns>True if the pre-transfer succeeds otherwise, false.</returns>
        protected override bool BeforeTransfer()
        {
            // Each download starts with downgraded_com reset, so a value from an earlier transfer
            // is not carried over.
            downgraded_com = false;

            // Nothing else is set up unless unlocking succeeds; on false the transfer stops here
            // with the status bar unchanged.
            bool unlocked = this.UnlockDevice(2);
            if (unlocked)
            {
                // The status bar messages are shown only once the device is unlocked.
                this.currentOperationLabelAttribute.ChangeFromString(this, Resources.CURRENT_OPERATION_DWNLOAD);
                this.warningLabelAttribute.ChangeFrom(this, Resources.WARNING_MESSAGE);

                // communication tools
                this.communicationTools = new ServiceTools(device);
                // The connection is opened before the progress window is created, and a fresh
                // ServiceTools is built for each transfer.
                this.communicationTools.InitConnection();
                this.communicationTools.CreateProgress(kernel);
                // The counter restarts at zero so the progress of this download does not continue
                // from a previous one.
                this.i = 0;
                progressTitle = Resources.PROGRESS_TITLE_DOWNLOAD;
            }

            return unlocked;
        }

        /// <summary>
        /// Post-transfer processing : device relocking.
        /// </summary>
        /// <returns>True if the post-transfer succeeds otherwise, false.</returns>
        protected override bool AfterTransfer()
        {
            // Relocking runs before the connection is finalized, so the relock request still has
            // an open connection.
            bool relock = this.RelockDevice();
            // This assumes BeforeTransfer succeeded; communicationTools is only created after a
            // successful unlock.
            this.communicationTools.FinalizeConnection();

            // The counter and status bar are reset even when relocking fails, so the status bar
            // never keeps download messages.
            this.i = 0;
            this.progressBarValueAttribute.ChangeFrom(this, @"0");
            this.currentOperationLabelAttribute.ChangeFrom(this, string.Empty);
            this.warningLabelAttribute.ChangeFrom(this, string.Empty);

            return relock;
        }
    }
}
