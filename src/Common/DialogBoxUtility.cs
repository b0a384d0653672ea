using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonServiceTools;
using DD.SysDev;
using DD.SysDev.Architecture;
using DD.SysDev.Architecture.Port;
using DD.SysDev.Architecture.Port.Serial.ModbusSL;
using DD.SysDev.MiscellaneousTypes;
using FaultTranslator;
using GUIDeviceProxy;
using GUILibraryInterfaces;
using GUILibraryInterfaces.Helper;
using GUILibraryInterfaces.MessageHandling.Architecture;
using GUILibraryInterfaces.MessageHandling.Presentations.Services.CollectionService;
using GUILibraryInterfaces.MessageHandling.UI;
using GUILibraryInterfaces.Verification;
using GUIProtocolSettings;
using GUIUtility;
using ATV31Drivev1ModbusDeviceServices.Properties;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Values;
using Ps2ParametersManager;
using ProtocolsManager.Device;
using ProtocolsManager.Device.Bridge;
using ProtocolsManager.Device.Bridge.Modbus;
using WrapperInterfaces;
using ProtocolsManager.Device.Bridge.ModbusSL;
using ArchitectureLayer;
using ATV31Drivev1Services;
using ArchitectureLayer.Logging;
using ATV31Drivev1ModbusDeviceServices.UI.DialogBoxControl;
using ATV31Drivev1ModbusDeviceServices.UI;
using ATV31Drivev1ModbusDeviceServices.Common.Constants;
using ArchitectureLayer.Services;
using ArchitectureLayer.BaseMessages;
using ArchitectureLayer.MessageHandling;
using ArchitectureLayer.TreeList;
using ParametersManager.Valorizations.Constraints;
using ATV31Faults;
using cydazo.GUILibraryInterfaces;
using GUIDeviceLibrary;

namespace ATV31Drivev1ModbusDeviceServices.Common
{
    /// <summary>
    /// Common methods for the services
    /// </summary>
    public static class DialogBoxUtility
    {

        /// <summary>
        /// Select dialog box to show
        /// </summary>
        public enum DialogBoxStyle
        {
            /// <summary>
            /// Dislay only an OK button
            /// </summary>
            OK,
            /// <summary>
            /// Display an Ok and a Help button
            /// </summary>
            OKHelp,
            /// <summary>
            /// Display an Ignore and a Cancel button
            /// </summary>
            IgnoreCancel,
            /// <summary>
            /// Display an Ignore, a Cancel and a Help button
            /// </summary>
            IgnoreCancelHelp,
            /// <summary>
            /// Display a Continue, an Ignore and a Cancel button
            /// </summary>
            ContinueIgnoreCancel,
            /// <summary>
            /// Display a Continue, an Ignore, a Cancel and a Help button
            /// </summary>
            ContinueIgnoreCancelHelp
        }

        /// <summary>
        /// Result of the dialogbox selected by the user
        /// </summary>
        public enum DialogBoxResult
        {
            /// <summary>
            /// The user clicked on the Cancel button
            /// </summary>
            Cancel,
            /// <summary>
            /// The user clicked on the Continue button
            /// </summary>
            Continue,
            /// <summary>
            /// The user clicked on the Ignore or Ok button
            /// </summary>
            IgnoreOrOK,
            /// <summary>
            /// The user clicked on the Help button
            /// </summary>
            Help
        }
    }
}
