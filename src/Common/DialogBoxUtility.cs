using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonServiceTools;
using DD.SysDev;
using DD.SysDev.Architecture;
using ATV31Drivev1ModbusDeviceServices.Properties;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;
using ArchitectureLayer;
using ATV31Drivev1Services;
using ArchitectureLayer.Services;
using ATV31Faults;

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
