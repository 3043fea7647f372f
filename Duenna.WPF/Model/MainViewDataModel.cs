/*
 * Holds every value the main view binds to: status and tracker texts, button visibility flags, two
 * style selectors, and the checked and enabled states of three toggles. Each setter stores its
 * value through MvvmLight's ObservableObject.Set, which raises PropertyChanged only when the new
 * value differs from the old one. Some setters also write a second property, either the sub status
 * visibility or a toggle caption, so one assignment can notify two bindings. The constructor puts
 * the model into a disconnected state and then calls ResetData. ResetData can also be called on
 * its own to clear the per-flight texts without touching the connection status.
 */
using EW.Duenna;
using EW.Duenna.Enums;
using GalaSoft.MvvmLight;

namespace Duenna.WPF.Model
{
    /// <summary>
    /// Datamodel for the Main View
    /// </summary>
    public class MainViewDataModel : ObservableObject
    {
        /// <summary>
        /// Within this class every write to these fields goes through the matching property's Set
        /// call. Assigning a field directly would change the value without notifying bindings, and
        /// the view would go stale.
        /// </summary>
        private string textVersion;
        private string textStatus;
        private string textSubStatus;

        /// <summary>
        /// Per-flight tracker texts, which ResetData returns to placeholder values.
        /// </summary>
        private string textTrackerLocation;
        private string textTrackerAirportLocation;
        private string textTrackerAircraft;
        private string textTrackerMaxValues;
        private string textTrackerOverspeed;
        private string textTrackerInverted;
        private string textTrackerTimeDateUTC;
        private string textTrackerBaton;
        private string textTrackerNumBatonErrors;
        private string textTrackerBatonErrorDescription;

        /// <summary>
        /// Status bar texts; the constructor starts both at disconnected values.
        /// </summary>
        private string textStatusBarConnection;
        private string textStatusBarFlightsim;

        private string textErrorMessage;

        private string textDuennaTooltipMessage;

        /// <summary>
        /// Toggle captions. The Checked* setters overwrite these on every assignment, so a value
        /// set here directly lasts only until the next toggle change.
        /// </summary>
        private string commandTextAutoBaton;
        private string commandTextBatonWingman;
        private string commandTextAutopilot;

        /// <summary>
        /// Visibility flags for buttons and panels; the constructor starts all of them at false.
        /// </summary>
        private bool displayFlightLinkButton;
        private bool displayNavButtons;
        private bool displayConnectButton;
        private bool displayTakeButton;
        private bool displayResetButton;
        private bool displayDropButton;
        private bool displaySubStatus;
        private bool displayErrorMessage;
        private bool displaySettingsButton;

        /// <summary>
        /// Style selectors, stored as a bool and a FlightStatus, that the converters turn into
        /// Style resources.
        /// </summary>
        private bool styleTrackerErrorMessage;
        private FlightStatus styleFlightStatus;

        /// <summary>
        /// Checked state of the three toggles; each setter also rewrites the matching CommandText*
        /// caption.
        /// </summary>
        private bool checkedAutoBaton;
        private bool checkedAutopilot;
        private bool checkedBatonWingman;

        /// <summary>
        /// Enabled* flags are plain stored values with no side effects, unlike the Checked*
        /// setters.
        /// </summary>
        private bool enabledAutoBaton;
        private bool enabledAutopilot;
        private bool enabledBatonWingman;

        public string TextVersion
        {
            get
            {
                return textVersion;
            }
            set
            {
                Set(ref textVersion, value);
            }
        }
        public string TextStatus
        {
            get
            {
                return textStatus;
            }
            set
            {
                Set(ref textStatus, value);
            }
        }
        public string TextSubStatus
        {
            get
            {
                return textSubStatus;
            }
            set
            {
                Set(ref textSubStatus, value);
                // Recomputed on every set, even when Set found the text unchanged. For example,
                // null, empty or whitespace text hides the sub status, while "ABC" shows it.
                DisplaySubStatus = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string TextTrackerLocation
        {
            get
            {
                return textTrackerLocation;
            }
            set
            {
                Set(ref textTrackerLocation, value);
            }
        }
        public string TextTrackerAirportLocation
        {
            get
            {
                return textTrackerAirportLocation;
            }
            set
            {
                Set(ref textTrackerAirportLocation, value);
            }
        }
        public string TextTrackerAircraft
        {
            get
            {
                return textTrackerAircraft;
            }
            set
            {
                Set(ref textTrackerAircraft, value);
            }
        }
        public string TextTrackerMaxValues
        {
            get
            {
                return textTrackerMaxValues;
            }
            set
            {
                Set(ref textTrackerMaxValues, value);
            }
        }
        public string TextTrackerOverspeed
        {
            get
            {
                return textTrackerOverspeed;
            }
            set
            {
                Set(ref textTrackerOverspeed, value);
            }
        }
        public string TextTrackerInverted
        {
            get
            {
                return textTrackerInverted;
            }
            set
            {
                Set(ref textTrackerInverted, value);
            }
        }
        public string TextTrackerTimeDateUTC
        {
            get
            {
                return textTrackerTimeDateUTC;
            }
            set
            {
                Set(ref textTrackerTimeDateUTC, value);
            }
        }
        public string TextTrackerBaton
        {
            get
            {
                return textTrackerBaton;
            }
            set
            {
                Set(ref textTrackerBaton, value);
            }
        }
        public string TextTrackerNumBatonErrors
        {
            get
            {
                return textTrackerNumBatonErrors;
            }
            set
            {
                Set(ref textTrackerNumBatonErrors, value);
            }
        }
        public string TextTrackerBatonErrorDescription
        {
            get
            {
                return textTrackerBatonErrorDescription;
            }
            set
            {
                Set(ref textTrackerBatonErrorDescription, value);
            }
        }
        public string TextStatusBarConnection
        {
            get
            {
                return textStatusBarConnection;
            }
            set
            {
                Set(ref textStatusBarConnection, value);
            }
        }
        public string TextStatusBarFlightsim
        {
            get
            {
                return textStatusBarFlightsim;
            }
            set
            {
                Set(ref textStatusBarFlightsim, value);
            }
        }

        /// <summary>
        /// Unlike TextSubStatus, setting this does not touch DisplayErrorMessage; that flag has to
        /// be set separately for the message to appear.
        /// </summary>
        public string TextErrorMessage
        {
            get
            {
                return textErrorMessage;
            }
            set
            {
                Set(ref textErrorMessage, value);
            }
        }

        public string TextDuennaTooltipMessage
        {
            get
            {
                return textDuennaTooltipMessage;
            }

            set
            {
                Set(ref textDuennaTooltipMessage, value);
            }
        }

        public string CommandTextAutoBaton
        {
            get
            {
                return commandTextAutoBaton;
            }
            set
            {
                Set(ref commandTextAutoBaton, value);
            }
        }
        public string CommandTextBatonWingman
        {
            get
            {
                return commandTextBatonWingman;
            }
            set
            {
                Set(ref commandTextBatonWingman, value);
            }
        }
        public string CommandTextAutopilot
        {
            get
            {
                return commandTextAutopilot;
            }
            set
            {
                Set(ref commandTextAutopilot, value);
            }
        }

        public bool DisplayFlightLinkButton
        {
            get
            {
                return displayFlightLinkButton;
            }
            set
            {
                Set(ref displayFlightLinkButton, value);
            }
        }
        public bool DisplayNavButtons
        {
            get
            {
                return displayNavButtons;
            }
            set
            {
                Set(ref displayNavButtons, value);
            }
        }
        public bool DisplayConnectButton
        {
            get
            {
                return displayConnectButton;
            }
            set
            {
                Set(ref displayConnectButton, value);
            }
        }
        public bool DisplayTakeButton
        {
            get
            {
                return displayTakeButton;
            }
            set
            {
                Set(ref displayTakeButton, value);
            }
        }
        public bool DisplayResetButton
        {
            get
            {
                return displayResetButton;
            }
            set
            {
                Set(ref displayResetButton, value);
            }
        }
        public bool DisplayDropButton
        {
            get
            {
                return displayDropButton;
            }
            set
            {
                Set(ref displayDropButton, value);
            }
        }
        public bool DisplaySubStatus
        {
            get
            {
                return displaySubStatus;
            }
            set
            {
                Set(ref displaySubStatus, value);
            }
        }
        public bool DisplayErrorMessage
        {
            get
            {
                return displayErrorMessage;
            }
            set
            {
                Set(ref displayErrorMessage, value);
            }
        }
        public bool DisplaySettingsButton
        {
            get
            {
                return displaySettingsButton;
            }
            set
            {
                Set(ref displaySettingsButton, value);
            }
        }

        /// <summary>
        /// If bound through BoolToStyleConverter, true selects the InvalidText style and false
        /// selects ValidText.
        /// </summary>
        public bool StyleTrackerErrorMessage
        {
            get
            {
                return styleTrackerErrorMessage;
            }
            set
            {
                Set(ref styleTrackerErrorMessage, value);
            }
        }
        /// <summary>
        /// Bound through StatusToStyleConverter, which maps WithinBatonCriteria to valid,
        /// PossibleViolation to caution and every other status to invalid.
        /// </summary>
        public FlightStatus StyleFlightStatus
        {
            get
            {
                return styleFlightStatus;
            }
            set
            {
                Set(ref styleFlightStatus, value);
            }
        }

        public bool CheckedAutoBaton
        {
            get
            {
                return checkedAutoBaton;
            }
            set
            {
                // The caption is written before the flag, so a PropertyChanged handler for
                // CheckedAutoBaton already sees the new caption. True gives "ARMED" and false
                // gives "DISARMED".
                CommandTextAutoBaton = value ? "ARMED" : "DISARMED";
                Set(ref checkedAutoBaton, value);
            }
        }
        public bool CheckedAutoPilot
        {
            get
            {
                return checkedAutopilot;
            }
            set
            {
                // Same order as CheckedAutoBaton, using the captions "ENABLED" and "DISABLED".
                CommandTextAutopilot = value ? "ENABLED" : "DISABLED";
                Set(ref checkedAutopilot, value);
            }
        }
        public bool CheckedBatonWingman
        {
            get
            {
                return checkedBatonWingman;
            }
            set
            {
                // Same order as CheckedAutoBaton, using the captions "ENABLED" and "DISABLED".
                CommandTextBatonWingman = value ? "ENABLED" : "DISABLED";
                Set(ref checkedBatonWingman, value);
            }
        }

        public bool EnabledAutoBaton
        {
            get
            {
                return enabledAutoBaton;
            }
            set
            {
                Set(ref enabledAutoBaton, value);
            }
        }
        public bool EnabledAutoPilot
        {
            get
            {
                return enabledAutopilot;
            }
            set
            {
                Set(ref enabledAutopilot, value);
            }
        }
        public bool EnabledBatonWingman
        {
            get
            {
                return enabledBatonWingman;
            }
            set
            {
                Set(ref enabledBatonWingman, value);
            }
        }

        /// <summary>
        /// No binding is attached yet during construction, so these assignments only fix the start
        /// values; many of them repeat the field defaults.
        /// </summary>
        public MainViewDataModel()
        {
            TextVersion = "FS Duenna";
            TextStatus = "NOT CONNECTED";
            // Empty text also drives DisplaySubStatus to false through the TextSubStatus setter,
            // ahead of the explicit assignment below.
            TextSubStatus = string.Empty;
            TextStatusBarConnection = "NOT CONNECTED";
            TextStatusBarFlightsim = "NONE";

            CommandTextAutoBaton = "DISARMED";
            // CheckedBatonWingman is not assigned in the constructor, so this line alone gives the
            // wingman caption its start value.
            CommandTextBatonWingman = "DISABLED";
            CommandTextAutopilot = "DISABLED";

            DisplayFlightLinkButton = false;
            DisplayNavButtons = false;
            DisplayConnectButton = false;
            DisplayTakeButton = false;
            DisplayResetButton = false;
            DisplayDropButton = false;
            DisplaySubStatus = false;
            DisplayErrorMessage = false;
            DisplaySettingsButton = false;

            // Disconnected is neither of the two statuses StatusToStyleConverter styles specially,
            // so it is shown with InvalidStatus.
            StyleFlightStatus = FlightStatus.Disconnected;
            // These setters also write "DISARMED" and "DISABLED" into the AutoBaton and Autopilot
            // captions.
            CheckedAutoBaton = false;
            CheckedAutoPilot = false;

            EnabledAutoBaton = false;
            EnabledAutoPilot = false;

            // Fills the tracker texts with placeholders; this sets DisplayFlightLinkButton to
            // false a second time.
            ResetData();
        }

        /// <summary>
        /// Returns the per-flight texts to "NO ACTIVE FLIGHT" and clears the error and tooltip
        /// text. Connection status, toggle states and every visibility flag except the flight link
        /// button are left as they are.
        /// </summary>
        public void ResetData()
        {
            TextTrackerAircraft = "NO ACTIVE FLIGHT";
            TextTrackerAirportLocation = "NO ACTIVE FLIGHT";
            TextTrackerBaton = "NO ACTIVE FLIGHT";
            TextTrackerInverted = "NO ACTIVE FLIGHT";
            TextTrackerLocation = "NO ACTIVE FLIGHT";
            TextTrackerMaxValues = "NO ACTIVE FLIGHT";
            TextTrackerOverspeed = "NO ACTIVE FLIGHT";
            TextTrackerTimeDateUTC = "NO ACTIVE FLIGHT";
            // The error count gets its own placeholder, and the error description is emptied
            // instead of getting the no-flight text.
            TextTrackerNumBatonErrors = "NO ERRORS";
            TextTrackerBatonErrorDescription = string.Empty;

            TextErrorMessage = string.Empty;
            TextDuennaTooltipMessage = string.Empty;

            // Through BoolToStyleConverter, false selects the ValidText style.
            StyleTrackerErrorMessage = false;
            DisplayFlightLinkButton = false;
        }
    }
}
