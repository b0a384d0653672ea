/*
 * Checks a scope configuration before acquisition starts and reports the outcome as a two-element
 * array of a success flag and a message. The first execution stores the ScopeInterfaceAttributes
 * passed as its first argument, and every later execution checks that same object. When the
 * selected scope is "SlowScope", the rate and duration are compared first. After that, the
 * selected sub configuration is checked for associated channels and trigger conditions. The first
 * failing check supplies the message text from the resources, and an empty message means
 * acquisition may proceed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Text;

using ArchitectureLayer.Services;

using CommonServiceTools;

using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.Scope.ScopeInterface;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

using Ps2ParametersManager;

using ATV31Drivev1ModbusDeviceServices.Properties;
using ATV31Drivev1ModbusDeviceServices.Common;

namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// Service specific to the ATV31 to start scope acquisition in the device.
    /// </summary>
    public class DeviceStartAcquisitionDataV1 : SynchronousService
    {
        /// <summary>
        /// Identifier handed to the base service by the constructor.
        /// </summary>
        protected const string SERVICE_ID = "DeviceStartAcquisition";
        protected const string WRITE_PARAM_SERVICE_ID = "WriteSynchronizedParameter";

        /// <summary>
        /// The parameters manager service to use to call the read function
        /// </summary>
        public const string PARAMETERS_MANAGER_SERVICES_ID = "ParametersManagerServices";
        
        /// <summary>
        /// Limit on associated channels for the SlowScope rate check: more than this many at a
        /// period of exactly 500000.0 is rejected.
        /// </summary>
        protected const int NUMBER_OF_CHANNELS = 4;
        protected const int NUMBER_OF_TRIGGER_INSTANT_VARIABLES = 3;

        #region -- members ------------------------------------------------------------
        
        private Dictionary<double, int> samplingRateValues = new Dictionary<double, int>();

        private Dictionary<double, int> samplingDelayValues = new Dictionary<double, int>();

        private Dictionary<double, int> samplingFilterValues = new Dictionary<double, int>();
        
        /// <summary>
        /// The service owner.
        /// </summary>
        protected readonly DeviceBrick deviceBrick;

        /// <summary>
        /// Captured from the first DoExecute call and never replaced afterwards; stays null until
        /// then.
        /// </summary>
        private ScopeInterfaceAttributes scopeInterfaceAttrs;

        /// <summary>
        /// Set after the first DoExecute even when the argument was not a ScopeInterfaceAttributes,
        /// so a null capture is not retried and every later call returns null.
        /// </summary>
        protected bool bInitialized;

        #endregion -- members

        #region -- private paths ----------------------------------------------------------------

        /// <summary>
        /// Path to model parameters.
        /// </summary>
        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";

        /// <summary>
        /// Path to the device scope state parameter.
        /// </summary>
        private const string DEVICE_SCOPE_STATE_PATH = "MDL#Environment|CFG#DeviceStates|PRM#DeviceScopeState|ATB#IsScopeTriggeredViaSoMove";

        private const string MODEL_PATH = "ATV31#DEV#DriveAtv312#DeviceModule.CD.ParameterModel";
        
        #endregion -- private paths ----------------------------------

        /// <summary>
        /// A SystemDeviceBrick owner leaves deviceBrick null; any other owner is cast to
        /// DeviceBrick, and an owner of neither type makes the cast throw.
        /// </summary>
        public DeviceStartAcquisitionDataV1(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            if (serviceOwner is SystemDeviceBrick)
                return;

            deviceBrick = (DeviceBrick)serviceOwner;
        }
        
        /// <summary>
        /// Specify the scope feature used in execute of services.
        /// </summary>
        private enum ScopeServiceStates 
        { 
            /// <summary>
            /// Initial state.
            /// </summary>
            None, 
                
            /// <summary>
            /// The start of scope data acquisition service was requested.
            /// </summary>
            ExecuteServiceAsked, 
                
            /// <summary>
            /// The start of scope data acquisition succeeded.
            /// </summary>
            ExecutionSucceeded, 
                
            /// <summary>
            /// The start of scope data acquisition failed.
            /// </summary>
            ExecutionFailed, 
                
            /// <summary>
            /// Allow all preparation, before executing the service.
            /// </summary>
            PrepareToExecuteService, 
        }

        /// <summary>
        /// Null until the first DoExecute has captured its argument.
        /// </summary>
        public ScopeInterfaceAttributes ScopeInterfaceAttrs
        {
            get { return scopeInterfaceAttrs; }
        }

        #region -- SynchronousService override members ------------------------------------

        /// <summary>
        /// Returns null when no attributes were captured, { false, message } for the first failing
        /// check, or { true, string.Empty } when all checks pass. Example: a SlowScope whose rate
        /// text is "10" and duration text is "5" stops at the rate check and never reaches the
        /// channel check.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            Stopwatch chrono = Stopwatch.StartNew();
            string message = "";

            if (!bInitialized)
            {
                // Only arguments[0] is read; an empty arguments array makes this index throw on
                // the first call.
                scopeInterfaceAttrs = arguments[0] as ScopeInterfaceAttributes;
                bInitialized = true;
            }

            if (scopeInterfaceAttrs == null)
                return null;

            // The rate/duration check applies only to the SlowScope selection, and its failure
            // skips the channel and trigger checks.
            if (scopeInterfaceAttrs.ScopeConfig.SelectedScopeAttr.AsString().Equals("SlowScope"))
            {
                message = CheckForRateDurationCompatibility();
                if (!string.IsNullOrEmpty(message))
                    return new object[] { false, message };
            }

            message = CheckForChannelsAndTriggerParameter();

            // Check each channels and triggers parameters
            if (!string.IsNullOrEmpty(message))
                return new object[] { false, message };

            // Go to the next step
            return new object[] { true, string.Empty };
        }

        /// <summary>
        /// Counts the channels and start-trigger conditions that have a parameter path in the
        /// selected scope's sub configuration and turns the first problem found into a message.
        /// When the selected scope has no sub configuration entry, nothing is checked and an empty
        /// string comes back. The same happens when the selected trigger display has no entry.
        /// </summary>
        private string CheckForChannelsAndTriggerParameter()
        {
            int nbInvalidTrigger        = 0;
            int nbTriggers              = 0;
            int nbChannels              = 0;
            StringBuilder errorMessage  = new StringBuilder();

            ScopeSubConfigAttributes scopeSubConfigAttrs = null;
            ScopeTriggersSubConfigAttributes scopeTriggersSubConfigAttrs = null;
            List<TriggerConditionAttributes> triggerConditionsList = new List<TriggerConditionAttributes>();

            // Get necessary info from the Scope subConfiguration
            string displaySelectedScope = scopeInterfaceAttrs.ScopeConfig.SelectedScopeAttr.AsString();
            // TryGetValue leaves scopeSubConfigAttrs null for an unknown key, which the null test
            // below relies on.
            scopeInterfaceAttrs.ScopeConfig.ScopeSubConfigDic.TryGetValue(displaySelectedScope, out scopeSubConfigAttrs);

            if (scopeSubConfigAttrs != null)
            {
                int channelsCount = scopeSubConfigAttrs.ChannelsConfig.ChannelsArray.Length;
                // The numeric rate value, compared exactly against 500000.0 in the SlowScope check
                // below.
                double scopePeriod = scopeSubConfigAttrs.SelectedRateAttr.Value;

                #region -- Check all channels ------------------------------------------------------

                // A channel counts only when its slot is not null and its ParameterPath is
                // non-empty; empty slots are skipped.
                for (int i = 0; i < channelsCount; i++)
                {
                    ChannelAttributes currentChannel = scopeSubConfigAttrs.ChannelsConfig.ChannelsArray[i];

                    // Check if parameters are association
                    if (currentChannel != null)
                        if (!string.IsNullOrEmpty(currentChannel.ParameterPath.Value))
                            nbChannels++;
                }

                #endregion -- Check all channels------------------------------------------------

                #region -- Check trigger ------------------------------------------------------- 

                string displaySelecterTrigger = scopeSubConfigAttrs.TriggersConfig.SelectedDisplayAttr.AsString();
                // The lookup uses the display string of the selected trigger. An unmatched key
                // skips all trigger checks and also the "not configured" message.
                scopeSubConfigAttrs.TriggersConfig.TriggersSubConfigDic.TryGetValue(displaySelecterTrigger, out scopeTriggersSubConfigAttrs);
                if (scopeTriggersSubConfigAttrs != null)
                {
                    // Check all Trigger start conditions
                    int triggerConditionsCount = scopeTriggersSubConfigAttrs.ScopeTriggersArray[(int)TriggerType.Start].TriggerConditionsArray.Length;
                    // The stop trigger's SelectedDelayAttr value; for SlowScope any value above
                    // 0.0 is refused, while zero and negative values pass.
                    double capturePointPercentAttr  = scopeTriggersSubConfigAttrs.ScopeTriggersArray[(int)TriggerType.Stop].SelectedDelayAttr.Value;

                    // Only the Start trigger's conditions are counted; a condition counts when it
                    // is not null and has a parameter path.
                    for (int i = 0; i < triggerConditionsCount; i++)        
                    {
                        TriggerConditionAttributes currentCondition = scopeTriggersSubConfigAttrs.ScopeTriggersArray[(int)TriggerType.Start].TriggerConditionsArray[i];

                        // Check if parameters is association
                        if (currentCondition != null)
                            if (!string.IsNullOrEmpty(currentCondition.ParameterPath.Value))
                            {
                                nbTriggers++;
                                triggerConditionsList.Add(currentCondition);
                            }
                    }

                    // Check which ones are wrong
                    foreach (TriggerConditionAttributes currentCondition in triggerConditionsList)
                    {
                        if (!currentCondition.SelectedAttr.Value)
                            nbInvalidTrigger++;
                    }
                    
                    if (displaySelectedScope.Equals("SlowScope"))
                    {
                        if (capturePointPercentAttr > 0.0)
                        {
                            errorMessage.Append(Resources.TRIGGER_START_STOP_NO_POSITIVE_DELAY);
                            return errorMessage.ToString();
                        }
                        else  if (nbChannels > NUMBER_OF_CHANNELS && scopePeriod == 500000.0)
                        {
                            errorMessage.Append(Resources.SELECTED_RATE_IS_NOT_RECOMMENDED);
                            return errorMessage.ToString();
                        }
                    }

                  
                    // Reached for every scope selection. A configuration with neither an
                    // associated channel nor a start condition is rejected, and AppendLine adds a
                    // line break after the text.
                    if (nbChannels == 0 && nbTriggers == 0)
                    {
                        errorMessage.AppendLine(Resources.SCOPE_CHANNELS_NOT_CONFIGURED);                            
                    }
                }

                #endregion  -- Check trigger ---------------------------------------------------------

                triggerConditionsList = null;
            }
            return errorMessage.ToString();
        }

        #endregion -- SynchronousService override members ------------------------------

        /// <summary>
        /// Reads the display strings of the SlowScope sub configuration's selected rate and
        /// duration, parses both as doubles and rejects a rate greater than the duration. Equal
        /// values pass. A missing SlowScope entry or a null display string skips the check.
        /// double.Parse throws on text that is not a number in the current culture.
        /// </summary>
        private string CheckForRateDurationCompatibility()
        {
            StringBuilder errorMessage = new StringBuilder();

            ScopeSubConfigAttributes subConfiguration = null;
            scopeInterfaceAttrs.ScopeConfig.ScopeSubConfigDic.TryGetValue("SlowScope", out subConfiguration);

            if (subConfiguration != null)
            {
                string displayRate      = subConfiguration.SelectedRateAttr.AsString();
                string displayDuration  = subConfiguration.SelectedDurationAttr.AsString();

                var rateInts = subConfiguration.SelectedRateAttr.Parent.GetChild("#ScopeRawvalue");

                if (displayRate != null && displayDuration != null)
                {
                    double rate         = double.Parse(displayRate);
                    double duration     = double.Parse(displayDuration);

                    // Example: rate 2 and duration 1 give the SCOPE_RATEDURATION_NOT_GOOD message;
                    // rate 1 and duration 2 give an empty string.
                    if (rate > duration)
                    {
                        errorMessage.Append(Resources.SCOPE_RATEDURATION_NOT_GOOD);
                        return errorMessage.ToString();
                    }
                }
            }
            return errorMessage.ToString();
        }
    }
}
