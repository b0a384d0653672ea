using System;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using DD.SysDev;
using System.Windows.Forms;
using ATV31Drivev1ModbusDeviceServices.Common;
using CommonServiceTools;
using ParametersManager.Valorizations.Groups;
using ArchitectureLayer.Services;
using ArchitectureLayer;
using ParametersManager.Valorizations.Attributes;
using ATV31Faults;
using ParametersManager.Valorizations.Model;

using Ps2ParametersManager;
using ParametersManager.Valorizations.Parameters;
using ATV31Drivev1ModbusDeviceServices.Properties;



namespace ATV31Drivev1Services
{
    /// <summary>
    /// The base service reads drive parameters into the offline configuration. Subclasses supply
    /// the connection.
    /// </summary>
    public abstract class ATV31RefreshConfigurationDriveV1 : SynchronousService
    {
        #region Constants

        private const string DEVICE_SERVICE_ID = "RefreshConfigurationDevice";

        //Groupe des groupes de paramètres à synchroniser pour la configuration modbus
        private const string GROUP_PARAMETERS_SYNCHRO = "ModbusSL_ParametersSynchro";

        #region Attributs utilisés sur les paramètres

        //Attribut Rank des paramètres de l'application 
        private const string ATTRIBUTE_RANK = "Rank";
        //Attribut Valeur des paramètres de l'application
        private const string ATTRIBUTE_VALUE = "Value";
        //Attribut editing des paramètres de l'application
        private const string ATTRIBUTE_EDITING = "editing";

        #endregion

        #region Chemin de accès aux paramètres suivants

        //Chemin d'accès à la progressBar
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";
        //Attribut value de la progressBar
        private Int16Attribute progressBarValueAttribute;

        //Chemin d'accès du label pour afficher des warnings
        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        //Attribut text du label pour afficher des warnings
        private StringAttribute warningLabelAttribute;

        //Chemin d'accès du label pour l'affichage de l'avancement d'une opération
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        //Attribut text du label pour l'affichage de l'avancement d'une opération
        private StringAttribute currentOperationLabelAttribute;

        private const string PARAM_COD_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#COD";
        private const string PARAM_LAC_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#LAC";
        private const string PARAM_ERCO_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#ERCO";

        #endregion

        #endregion

        #region Fields

        // reference to the current device brick for the service
        protected readonly IDeviceBrick m_SystemDeviceBrick;

        //Outils de communication
        protected ATV31Drivev1ModbusDeviceServices.Common.ServiceTools communicationTools;

        private DeviceBrick currentDevice;
        private readonly DeviceBrick systemDevice;

        private IPs2ParametersManagerPort ps2PmPort;

        protected string m_ConnectionId = string.Empty;

        #endregion Fields

        #region Construtors / Destructor

        public ATV31RefreshConfigurationDriveV1(IDeviceBrick serviceOwner)
            : base(DEVICE_SERVICE_ID, (IServiceOwner)serviceOwner)
        {
            // keep a reference to our system device brick
            m_SystemDeviceBrick = serviceOwner;

            //Recupération du device
            currentDevice = (DeviceBrick)serviceOwner;

            // The progress bar and status labels are looked up on the root device's extra-data
            // parameters manager, not on this device.
            systemDevice = (DeviceBrick)GetRootDevice(currentDevice);

            //Recupération du pm via le ps2pm
            ps2PmPort = ((DeviceBrick)m_SystemDeviceBrick).ParametersManager as IPs2ParametersManagerPort;
        }

        /// <summary>
        /// Recupére le parent tout en haut
        /// </summary>
        /// <param name="deviceBrick"></param>
        /// <returns></returns>
        protected IDeviceBrick GetRootDevice(DeviceBrick deviceBrick)
        {
            IDeviceBrick device = deviceBrick;

            // The walk stops at a device with no parent, or at a device that is its own parent,
            // which avoids an endless loop.
            while ((device.ParentDevice != null) && (device.ParentDevice != device))
            {
                device = device.ParentDevice;
            }
            return device;
        }

        #endregion Construtors / Destructor

        #region Methods

        /// <summary>
        /// This is not called by this class.
        /// </summary>
        protected abstract bool Connect();

        /// <summary>
        /// Méthode lancée avant l'exécution du service. 
        /// Désactive la cohérence, rétablit les réglages usine si besoin et initialise l'affichage de l'avancement.
        /// </summary>
        /// <returns>true</returns>
        public override bool BeforeExecute()
        {
            //Désactiver la cohérence afin d'avoir une interface utilisateur plus fluide
            ps2PmPort.DisableConsistency();

            // The LAC check and the possible factory reset come before the upload, so the values
            // read from the drive overwrite the factory defaults.
            if (IsOffLineFactorySettingRequired())
            {
                //Il faut rétablir les reglages usine
                ps2PmPort.ResetToFactorySettings();
            }

            //Initialiser la connexion
            return Initialize();
        }

        /// <summary>
        /// Récupération des attributs d'avancement et affichage du libellé de l'opération
        /// </summary>
        /// <returns>true</returns>
        private bool Initialize()
        {
            //Recupération des attributs ou labels nécessaires pour les avancement
            progressBarValueAttribute = (Int16Attribute)systemDevice.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH);
            // Both attributes are cast directly, so a missing path makes these casts or the label
            // update below fail.
            currentOperationLabelAttribute = (StringAttribute)systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);

            //Affichage d'un label sur l'IHM en expliquant l'action effectuée.
            currentOperationLabelAttribute.ChangeFromString(this, Resources.PROGRESS_TITLE_UPLOD);
            return true;

        }

        /// <summary>
        /// Permet de savoir si un Off line factory setting est requis.
        /// Pour cela on compare le code clavier (dans le produit) et la page d'accucil (dans le pm).
        /// </summary>
        /// <returns></returns>
        private bool IsOffLineFactorySettingRequired()
        {
            bool isOfflineFactorySettingsRequired = false;

            //Recupération du paramètre LAC
            IParameter parameter = currentDevice.ParametersManager.GetElement(PARAM_LAC_PATH) as IParameter;
            ushort LAC_ProductValue = 0;
            // This creates the communication tools that DoExecute and EndExecute later use, so
            // BeforeExecute must run before them. Otherwise communicationTools stays null,
            // DoExecute returns { false, false } and EndExecute throws on the ERCO read.
            communicationTools = new ATV31Drivev1ModbusDeviceServices.Common.ServiceTools(m_SystemDeviceBrick);
            if (parameter != null)
            {
                //Récupération de la valeur du paramètre dans le produit
                communicationTools.ReadParameter(parameter, ref LAC_ProductValue);

                ushort LAC_PmValue = Convert.ToUInt16(parameter.GetAttribute(ATTRIBUTE_VALUE).AsObject());

                // Factory settings are restored only when the drive reports LAC as 0 while the
                // offline configuration holds a non-zero LAC. A missing LAC parameter never
                // triggers a reset.
                if (LAC_ProductValue == 0 && LAC_PmValue != 0)
                {
                    isOfflineFactorySettingsRequired = true;
                }
            }

            return isOfflineFactorySettingsRequired;
        }

        /// <summary>
        /// Exécution du rafraîchissement de la configuration
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // res[0] is true when the upload succeeds, and res[1] is true when the drive needs a
            // new connection. Both stay false for any other result.
            object[] res = { false, false };
            // The tools made by BeforeExecute are kept; they are made here only when missing.
            if (communicationTools == null)
            {
                communicationTools = new ATV31Drivev1ModbusDeviceServices.Common.ServiceTools(m_SystemDeviceBrick);
            }

            if (communicationTools != null)
            {
                CommonServiceTools.Result result = GetParameters();
                if (result == CommonServiceTools.Result.SUCCESS)
                {
                    res[0] = true;
                }
                else if (result == CommonServiceTools.Result.NEED_CONNECT)
                {
                    res[1] = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Avancement de la progressBar
        /// </summary>
        /// <param name="total"></param>
        /// <param name="current"></param>
        private void NotifyProgress(int total, int current)
        {
            ushort pourcentCompleted = 0;
            // Values of current at or above total give 100. This also keeps a zero total out of
            // the division. For example, total 8 and current 3 give (3*100)/8 = 37 by integer
            // division.
            if (current >= total)
            {
                pourcentCompleted = 100;
            }
            else
            {
                // A negative current or a negative total makes this value negative, and the cast
                // to ushort wraps it.
                pourcentCompleted = (ushort)((current * 100) / total);
            }
            progressBarValueAttribute.ChangeFrom(this, pourcentCompleted.ToString());
        }

        /// <summary>
        /// Méthode lancée en fin d'exécution du service
        /// </summary>
        public override void EndExecute()
        {
            //Enleve le libellé sur l'IHM en expliquant l'action effectuée.
            currentOperationLabelAttribute.ChangeFromString(this, string.Empty);

            //Réactiver la cohérence
            ps2PmPort.EnableConsistency();

            //Remise à 0 de la progressBar
            progressBarValueAttribute.ChangeFromString(this, "0");

            //Recupération du paramètre ERCO et de sa valeur dans le device
            IParameter erco_param = currentDevice.ParametersManager.GetElement(PARAM_ERCO_PATH) as IParameter;

            ushort erco_value = 0;
            if (erco_param != null)
            {
                // The drive's error code is written into the offline ERCO value. If ERCO is
                // absent, nothing is read.
                communicationTools.ReadParameter(erco_param, ref erco_value);
                erco_param.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, erco_value);
            }
        }

        private CommonServiceTools.Result GetParameters()
        {
            //Récupération des paramètres du controller configuré à l'aide du groupe de paramètres
            CommonServiceTools.Result communicationToolsResult = CommonServiceTools.Result.SUCCESS;
            IGroup currentParameterGroup;

            //Chaque modèle peut avoir sa liste de paramètres à synchroniser (config v1.10.0 est compatible avec atv31 du firmware v1.10.0)
            foreach (IModel currentModel in m_SystemDeviceBrick.ParametersManager.GetModels())
            {
                //Récupération du groupe de paramètres
                currentParameterGroup = currentModel.GetGroup(GROUP_PARAMETERS_SYNCHRO);
                if (currentParameterGroup != null)
                {
                    IParameter currentBackUpParameter;
                    foreach (IGroup currentGroup in currentParameterGroup.GetSubgroups())
                    {
                        // After the first failing family, later families are skipped and their
                        // progress is not created. That first failure is the result returned to
                        // DoExecute.
                        if (communicationToolsResult == CommonServiceTools.Result.SUCCESS)
                        {
                            this.communicationTools.CreateProgress(this.kernel);
                            communicationToolsResult = this.communicationTools.UploadOneFamily(currentGroup);
                        }
                    }
                    //Upload de la partie COD
                    currentBackUpParameter = currentDevice.ParametersManager.GetElement(PARAM_COD_PATH) as IParameter;
                    communicationTools.UploadOneParameter(currentBackUpParameter);
                }
            }
            return communicationToolsResult;
        }

        #endregion

    }
}
