using System;
namespace Duenna.WPF.Model
{
    /// <summary>
    /// Defines application settings for the application
    /// </summary>
    [Serializable]
    public class SettingsModal
    {
        /// <summary>
        /// Should Duenna connect to the Flightsim on launch
        /// </summary>
        public bool ConnectAutomatically { get; set; }

        /// <summary>
        /// True if verbose logging enabled
        /// </summary>
        public bool VerboseLogging { get; set; }

        /// <summary>
        /// Output location for the test output file
        /// </summary>
        public string FileOutputLocation { get; set; }

        /// <summary>
        /// Should Duenna track flights
        /// </summary>
        public bool EnableFlightTracking { get; set; }

        /// <summary>
        /// Should flights be private
        /// </summary>
        public bool PrivateTracking { get; set; }

        /// <summary>
        /// Username for logging on to the tracking site
        /// </summary>
        public string TrackingUsername { get; set; }

        /// <summary>
        /// Encrypted password for the tracking site
        /// </summary>
        public string TrackingPassword { get; set; }

        /// <summary>
        /// Name of the event (or other description)
        /// </summary>
        public string TrackingEventName { get; set; }

        /// <summary>
        /// Hash of the event
        /// </summary>
        public string TrackingEventHash { get; set; }

        /// <summary>
        /// Team used for the flights
        /// </summary>
        public string TrackingTeam { get; set; }        
    }
}
