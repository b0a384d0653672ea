namespace ATV31Drivev1ModbusDeviceServices.Properties {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ATV31Drivev1ModbusDeviceServices.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloading the configuration into the drive...
        /// </summary>
        internal static string CURRENT_OPERATION_DWNLOAD {
            get {
                return ResourceManager.GetString("CURRENT_OPERATION_DWNLOAD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uploading the configuration from the drive...
        /// </summary>
        internal static string CURRENT_OPERATION_UPLOAD {
            get {
                return ResourceManager.GetString("CURRENT_OPERATION_UPLOAD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download
        /// </summary>
        internal static string PROGRESS_TITLE_DOWNLOAD {
            get {
                return ResourceManager.GetString("PROGRESS_TITLE_DOWNLOAD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload
        /// </summary>
        internal static string PROGRESS_TITLE_UPLOD {
            get {
                return ResourceManager.GetString("PROGRESS_TITLE_UPLOD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do not switch the drive off or disconnect it during the transfer.
        /// </summary>
        internal static string WARNING_MESSAGE {
            get {
                return ResourceManager.GetString("WARNING_MESSAGE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The sampling rate must not be greater than the acquisition duration.
        /// </summary>
        internal static string SCOPE_RATEDURATION_NOT_GOOD {
            get {
                return ResourceManager.GetString("SCOPE_RATEDURATION_NOT_GOOD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The slow scope does not accept a positive trigger delay.
        /// </summary>
        internal static string TRIGGER_START_STOP_NO_POSITIVE_DELAY {
            get {
                return ResourceManager.GetString("TRIGGER_START_STOP_NO_POSITIVE_DELAY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The selected rate is not recommended with more than 4 channels.
        /// </summary>
        internal static string SELECTED_RATE_IS_NOT_RECOMMENDED {
            get {
                return ResourceManager.GetString("SELECTED_RATE_IS_NOT_RECOMMENDED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No channel and no trigger are configured.
        /// </summary>
        internal static string SCOPE_CHANNELS_NOT_CONFIGURED {
            get {
                return ResourceManager.GetString("SCOPE_CHANNELS_NOT_CONFIGURED", resourceCulture);
            }
        }
    }
}
