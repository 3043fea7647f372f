/*
 * Drives the main window: it connects an injected monitor and two trackers, turns each monitor
 * data event into display text, button visibility and toggle enablement on a bindable data model,
 * and exposes user actions as relay commands. Setup runs once from the constructor, and only
 * outside design mode. It registers for a cleanup notification, attaches the logger, adds and
 * configures both trackers, subscribes to the monitor's events and may connect at once. Each data
 * event stores the latest snapshot in monitorData, which the update methods and commands such as
 * DropBaton and ResetBaton read instead of querying the monitor. Validation results are moved to
 * the UI thread, then saved to disk, shown and forwarded to the com tracker. The latched departure
 * airport and the collected flight errors carry over between updates until a reset or setup clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Duenna.WPF.Interfaces;
using Duenna.WPF.Model;
using Duenna.WPF.Services;
using Duenna.WPF.Trackers;
using EW.Duenna;
using EW.Duenna.Enums;
using EW.Duenna.Interfaces;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Interfaces;
using DORLERO.FlightSimulator.Common.Units;
using DORLERO.FlightSimulator.Common.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using DORLERO.FlightSimulator.Common.Connector;

namespace Duenna.WPF.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Private Fields

        private const string DIALOG_CAPTION = "FS Duenna";
        private const string CLOSE_DIALOG_TEXT = "Closing Application\r\n\r\nAre you sure you wish to terminate the application?";
        /// <summary>
        /// Formatted with the exception message as {0} when the monitor fails to start, and shown
        /// in the window's error area rather than in a dialog.
        /// </summary>
        private const string CONNECT_ERROR_TEXT = "There was an error connecting to Flight Simulator. Please be sure you are using one of the following:\r\n" +
            "  Microsoft Flight Simulator 2004\r\n  Microsoft Flight Simulator X\r\n  Microosft Flight Simulator X : Steam Edition\r\n  Lockheed Martin Prepar3D v2\r\n" +
            "  Lockheed Martin Prepar3D v3\r\n  Lockheed Martin Prepar3D v4\r\n  Lockheed Martin Prepar3D v5\r\n" +
            "\r\n" +
            "Also please be sure you are using the correct version of FSUIPC (available at http://www.modules.example/download.html)\r\n" +
            "  Version 3.999z is required for FS2004\r\n" +
            "  Version 4.950 is minimum required for FSX/FSX-SE/P3D V2/V3\r\n" +
            "  Version 5.1 is minimum required for P3D V4\r\n" +
            "  Version 6.0 is minimum required for P3D V5\r\n" +
            "\r\nError Message : {0}";
        /// <summary>
        /// {0} receives the exception message from the failed monitor call, as in FUEL_TOPUP_ERROR
        /// below.
        /// </summary>
        private const string DATETIME_SYNC_ERROR = "There was an error syncing the date/time.\r\n\r\nError : {0}";
        private const string FUEL_TOPUP_ERROR = "There was an error topping up the fuel.\r\n\r\nError : {0}";
        private const string INI_FILE_UNABLE_READ = "Unable to read {0}, please select a new file";

        private readonly IMonitor monitor;
        private readonly IDialogService dialog;
        private readonly IWindowManager windowmanager;
        private readonly ISettingsService settingsService;
        private readonly FSDuennaComTracker fsDuennaComTracker;
        private readonly FSDuennaSoftwareTracker fsDuennaSoftwareTracker;
        /// <summary>
        /// Every distinct monitor message seen so far, in arrival order, feeding the tooltip;
        /// entries are pruned only while the state compares below InFlight.
        /// </summary>
        private List<string> flightErrors = new List<string>();
        /// <summary>
        /// Replaced in VMSetup by the logger from the service locator; until then, and in design
        /// mode, this instance receives the calls.
        /// </summary>
        private ILogger logger = NullLogger.Instance;
        /// <summary>
        /// Latched by GetAirport on the first InFlight update and cleared by VMSetup and
        /// ResetBaton.
        /// </summary>
        private Airport departureAirport;
        /// <summary>
        /// Time of the previous data event; it starts at the DateTime default, so the first
        /// interval shown is very large.
        /// </summary>
        private DateTime lastPointUTC;
        /// <summary>
        /// Latest snapshot from Monitor_DataReceived, read by every update method and by DropBaton
        /// and ResetBaton.
        /// </summary>
        private MonitorData monitorData;
        /// <summary>
        /// Read once here from settings, so a folder changed later in the settings dialog is not
        /// used by this instance.
        /// </summary>
        private string fileLocation;
        /// <summary>
        /// Captured in UpdateNavButtons once tracking reports an id during flight, and used by
        /// OpenFlightLink.
        /// </summary>
        private string flightID;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Creates the data and command models before setup because VMSetup fills both; in design
        /// mode setup is skipped, so the designer gets empty models with no commands, events or
        /// connection.
        /// </summary>
        public MainViewModel(IMonitor inMonitor, IDialogService ds, IWindowManager wm, ISettingsService settingsService,
            FSDuennaComTracker tracker, FSDuennaSoftwareTracker secondTracker)
        {
            this.monitor = inMonitor;
            this.dialog = ds;
            this.windowmanager = wm;
            this.settingsService = settingsService;
            this.fileLocation = this.settingsService.Settings.FileOutputLocation;
            this.fsDuennaComTracker = tracker;
            this.fsDuennaSoftwareTracker = secondTracker;
            this.Data = new MainViewDataModel();
            this.Commands = new MainViewCommandModel();

            if (!IsInDesignMode)
            {
                VMSetup();
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public MainViewDataModel Data { get; }
        public MainViewCommandModel Commands { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Also reached through the CLEANUP notification registered in VMSetup; the monitor is
        /// stopped before the base class cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            logger.Log("Shutting Down", true);
            monitor.Stop();
            base.Cleanup();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Bound through AutoBatonCommand and also called by ShowSettings to force auto-baton off.
        /// </summary>
        private void AutoBatonSet(bool autobaton)
        {
            logger.Log("AutoBaton set to " + autobaton.ToString(), true);
            monitor.SetAutoBaton(autobaton);
        }

        /// <summary>
        /// The toggle means autopilot is allowed, so it is inverted into a disable flag, and the
        /// monitor and the com tracker get the same value so they stay in step.
        /// </summary>
        private void AutopilotSet(bool autopilot)
        {
            logger.Log("Autopilot set to " + autopilot.ToString(), true);
            monitor.SetDisableAutopilot(!autopilot);
            this.fsDuennaComTracker.DisableAutopilot = !autopilot;
        }

        /// <summary>
        /// A null window does nothing; otherwise the window closes only when the user answers Yes.
        /// </summary>
        private void CloseWindow(ICloseable window)
        {
            if (window != null)
            {
                var result = dialog.ShowMessage(CLOSE_DIALOG_TEXT, DIALOG_CAPTION,
                    DialogButton.YesNo, DialogIcon.Exclamation);

                if (result == DialogResult.Yes)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Hides the connect button before starting so it cannot be pressed again mid-connect; on
        /// success autopilot is enabled, checked and allowed. If Start throws
        /// FlightSimulatorException the button returns and the message template gets the exception
        /// text; other exception types are not caught here.
        /// </summary>
        private void ConnectToFS()
        {
            logger.Log("Connecting to Flight Simulator", true);
            try
            {
                Data.DisplayConnectButton = false;
                monitor.Start();
                Data.DisplayErrorMessage = false;
                Data.EnabledAutoBaton = true;
                Data.EnabledAutoPilot = true;
                Data.CheckedAutoPilot = true;
                AutopilotSet(true);
            }
            catch (FlightSimulatorException ex)
            {
                Data.DisplayErrorMessage = true;
                Data.DisplayConnectButton = true;
                Data.TextErrorMessage = string.Format(CONNECT_ERROR_TEXT, ex.Message);
                logger.LogError(ex);
            }
        }

        private void DropBaton()
        {
            // At zero ground speed the baton drops without asking; the || short-circuits, so the
            // Yes/No confirmation appears only while the aircraft is moving.
            if (monitorData.GroundSpeed == (Velocity)0.0 || dialog.ShowMessage("Are you sure you wish to drop the baton?", DIALOG_CAPTION,
                DialogButton.YesNo, DialogIcon.Question) == DialogResult.Yes)
            {
                logger.Log("Drop Baton Pressed", true);
                monitor.DropBaton();
            }
        }

        /// <summary>
        /// The departure airport latches on the first update seen in InFlight until a reset, so later
        /// updates report "Departed from" that airport instead of the current closest one.
        /// </summary>
        private string GetAirport(DuennaState state, GeoPosition position, Airport closest)
        {
            // Only the first InFlight update latches, because later calls find departureAirport
            // already set.
            if (this.departureAirport == null && state == DuennaState.InFlight)
            {
                this.departureAirport = closest;
            }

            // Before a departure is latched this shows distance and direction to the closest
            // airport; for example, 2.43 nm prints as 2.4 nm, followed by the direction, ICAO code
            // and name.
            return (this.departureAirport == null) ?
                string.Format("{0:N1} nm {1} of {2} ({3})", position.DistanceTo(closest.Position).TotalNauticalMiles,
                position.DirectionFrom(closest.Position), closest.ICAO, closest.AirportName) :
                "Departed from " + this.departureAirport.ICAO + " (" + this.departureAirport.AirportName + ")";
        }

        /// <summary>
        /// Maps state first and flight status second to the headline text, so the same status reads
        /// differently by state: NotValidFlight gives NOT READY before flight and FLIGHT INVALID in
        /// or after it. Any unlisted state gives NOT CONNECTED.
        /// </summary>
        private string GetStatus(FlightStatus flightStatus, DuennaState state)
        {
            switch (state)
            {
                case DuennaState.ArmedNotInFlight:
                    switch (flightStatus)
                    {
                        case FlightStatus.WithinBatonCriteria:
                            return "READY";
                        case FlightStatus.PossibleViolation:
                            return "POSSIBLE VIOLATION";
                        default:
                            return "NOT READY";
                    }
                // With nearby aircraft, any status other than NotValidFlight counts as armed.
                case DuennaState.ArmedButNotInFlightNearbyAircraft:
                    return flightStatus == FlightStatus.NotValidFlight ? "NOT READY" : "BATON ARMED";
                case DuennaState.InFlight:
                    switch (flightStatus)
                    {
                        case FlightStatus.NotValidFlight:
                            return "FLIGHT INVALID";
                        case FlightStatus.PossibleViolation:
                            return "POSSIBLE VIOLATION";
                        default:
                            return "FLIGHT VALID";
                    }
                // A crashed state shows the crash text whatever the flight status is.
                case DuennaState.Crashed:
                    return "FLIGHT CRASHED";
                // Stopped is the one state that distinguishes the Crashed and Aborted statuses.
                case DuennaState.Stopped:
                    switch (flightStatus)
                    {
                        case FlightStatus.NotValidFlight:
                            return "FLIGHT INVALID";
                        case FlightStatus.PossibleViolation:
                            return "POSSIBLE VIOLATION";
                        case FlightStatus.Crashed:
                            return "FLIGHT CRASHED";
                        case FlightStatus.Aborted:
                            return "FLIGHT ABORTED";
                        default:
                            return "FLIGHT VALID";
                    }
                case DuennaState.LostConnection:
                    return "CONNECTION LOST";
                default:
                    return "NOT CONNECTED";
            }
        }

        /// <summary>
        /// Resets the monitor and allows autopilot again. It clears the latched departure airport
        /// so the next flight latches a new one, then hides the reset button and clears the data
        /// model.
        /// </summary>
        private void ResetBaton()
        {
            logger.Log("Reset Baton Pressed", true);
            monitor.ResetBaton();
            Data.CheckedAutoPilot = true;
            AutopilotSet(true);
            this.departureAirport = null;
            Data.DisplayResetButton = false;
            Data.ResetData();
            // After a lost connection the reset also returns the window to its unconnected look.
            // Toggles are unchecked and disabled, the tracker baton flag is dropped, and the
            // connect button is shown so ConnectToFS can run again.
            if (monitorData.State == DuennaState.LostConnection)
            {
                Data.TextDuennaTooltipMessage = string.Empty;
                Data.TextStatus = "NOT CONNECTED";
                Data.TextSubStatus = string.Empty;
                Data.TextStatusBarConnection = "NOT CONNECTED";
                Data.TextStatusBarFlightsim = "NONE";
                Data.CheckedAutoBaton = false;
                Data.CheckedAutoPilot = false;
                Data.CheckedBatonWingman = false;
                this.fsDuennaComTracker.HasBaton = false;
                Data.EnabledAutoBaton = false;
                Data.EnabledAutoPilot = false;
                Data.EnabledBatonWingman = false;
                Data.DisplayConnectButton = true;
            }
        }

        /// <summary>
        /// Names the file flightlog_ plus a 14-digit UTC timestamp to the second. Any failure, such
        /// as an unwritable folder, is shown in an error dialog and logged instead of being thrown.
        /// </summary>
        private void SaveGraphicsFile(Image validationImage)
        {
            try
            {
                validationImage.Save(Path.Combine(fileLocation, "flightlog_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") +
                     ".png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                this.dialog.ShowError("There was an error saving the validation image.\r\n\r\nError : " +
                    ex.Message, DIALOG_CAPTION);
                logger.LogError(ex);
            }
        }

        /// <summary>
        /// Uses the same naming as the image with a .txt extension; after writing, Process.Start
        /// opens the file with its associated program. A failure in either step is shown and
        /// logged.
        /// </summary>
        private void SaveTextFile(string validationText)
        {

            try
            {
                var filename = Path.Combine(fileLocation, "flightlog_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".txt");

                File.WriteAllText(filename, validationText);
                Process.Start(filename);
            }
            catch (Exception ex)
            {
                this.dialog.ShowError("There was an error saving the validation text.\r\n\r\nError : " +
                    ex.Message, DIALOG_CAPTION);
                logger.LogError(ex);
            }
        }

        /// <summary>
        /// Turns auto-baton off in both the view and the monitor before the modal settings dialog
        /// opens.
        /// </summary>
        private void ShowSettings()
        {
            Data.CheckedAutoBaton = false;
            AutoBatonSet(false);
            this.windowmanager.ShowModalDialog("Settings");
        }

        /// <summary>
        /// Any exception from the monitor is logged and then shown, so a failed sync does not end
        /// the command.
        /// </summary>
        private void SyncDateTime()
        {
            try
            {
                this.monitor.SyncDateTime();
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                dialog.ShowError(string.Format(DATETIME_SYNC_ERROR, ex.Message), DIALOG_CAPTION);
            }
        }

        private void TakeBaton()
        {
            logger.Log("Take Baton Pressed", true);
            monitor.TakeBaton();
        }

        /// <summary>
        /// Same handling as SyncDateTime: any exception is logged and then shown with its message.
        /// </summary>
        private void TopUpFuel()
        {
            try
            {
                this.monitor.TopUpFuel();
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                dialog.ShowError(string.Format(FUEL_TOPUP_ERROR, ex.Message), DIALOG_CAPTION);
            }
        }

        /// <summary>
        /// Opens the tracking site's flight page for the id captured in UpdateNavButtons through
        /// the shell.
        /// </summary>
        private void OpenFlightLink()
        {
            Process.Start("http://flights-tracker.example/flights/ShowFlight.php?flight=" + flightID);
        }

        /// <summary>
        /// Logs each message the first time it is seen and adds it to flightErrors, so a message
        /// repeated on every event is logged once.
        /// </summary>
        private void UpdateDuennaFlightErrors()
        {
            foreach (var message in monitorData.Messages)
            {
                if (!flightErrors.Contains(message))
                {
                    logger.Log(message, true);
                    flightErrors.Add(message);
                }
            }

            // Before flight, errors the monitor no longer reports are dropped so the tooltip
            // follows current conditions; from InFlight onward, by enum order, they accumulate.
            if (monitorData.State < DuennaState.InFlight)
            {
                flightErrors.RemoveAll(x => !monitorData.Messages.Contains(x));
            }

            // While armed on the ground, the sub-status shows at most the first two messages. Each
            // is cut at its first line break and they are joined with commas, so messages "A\nB"
            // and "C" give "A,C".
            if (monitorData.State == DuennaState.ArmedNotInFlight)
            {
                var subMessage = string.Join(",", monitorData.Messages.Take(2).Select(x =>
                    {
                        if (x.Contains('\n'))
                        {
                            x = x.Substring(0, x.IndexOf('\n'));
                        }
                        if (x.Contains('\r'))
                        {
                            x = x.Substring(0, x.IndexOf('\r'));
                        }
                        return x;
                    }).ToArray());

                if (subMessage.Contains('\n'))
                {
                    subMessage = subMessage.Substring(0, subMessage.IndexOf('\n'));
                }
                Data.TextSubStatus = subMessage.TrimEnd('\n').TrimEnd('\r');

                if (monitorData.Messages.Count == 0)
                {
                    Data.TextSubStatus = string.Empty;
                }
            }
            else
            {
                Data.TextSubStatus = string.Empty;
            }

            // Null rather than an empty string when there are no errors, so no tooltip text is
            // bound; otherwise one error per line.
            Data.TextDuennaTooltipMessage = flightErrors.Count == 0 ? null :
                    string.Join(Environment.NewLine, flightErrors).TrimEnd('\n').TrimEnd('\r');
        }

        private void UpdateFlightData()
        {
            // Measured before lastPointUTC is overwritten; events 250 ms apart show "(250 ms)" in
            // the status bar connection text.
            double monitorpollms = (DateTime.UtcNow - this.lastPointUTC).TotalMilliseconds;
            lastPointUTC = DateTime.UtcNow;
            Data.TextTrackerLocation = string.Format("{0} at {1:N1} ft - {2:N1} kts",
                monitorData.Position.ToString(true, "s"), monitorData.Altitude.TotalFeet, monitorData.GroundSpeed.TotalKnots);
            // Passes the state so GetAirport can latch the departure airport on the first InFlight
            // update.
            Data.TextTrackerAirportLocation = GetAirport(monitorData.State, monitorData.Position, monitorData.ClosestAirport);
            Data.TextTrackerAircraft = string.Format("{0} ({1} {2})", monitorData.AircraftName,
                monitorData.AircraftEngineCount, monitorData.AircraftEngineType);
            Data.TextTrackerTimeDateUTC = monitorData.FlightSimDateTime.ToLongString();
            Data.TextStatusBarFlightsim = monitorData.FlightSimulator;
            Data.TextStatusBarConnection = string.Format("CONNECTED TO FSUIPC {0} ({1:N0} ms)", monitorData.FSUIPCConnected, monitorpollms);
            Data.TextStatus = GetStatus(monitorData.FlightStatus, monitorData.State);
            Data.StyleFlightStatus = monitorData.FlightStatus;

            // Maximums, overspeed, inverted and baton figures refresh only in flight, so after
            // landing they keep the last in-flight values.
            if (monitorData.State == DuennaState.InFlight)
            {
                Data.TextTrackerMaxValues = string.Format("GS: {0:N0} kts / IAS: {1:N0} kts / ALT: {2:N0} ft / M{3:0.00}",
                    monitorData.MaxGroundSpeed.TotalKnots, monitorData.MaxIndicatedAirSpeed.TotalKnots, monitorData.MaxAltitude.TotalFeet,
                    monitorData.MaxMach.TotalMACH);
                Data.TextTrackerOverspeed = string.Format("{0:N0} Times: {1:mm\\:ss}", monitorData.NumOverspeed, monitorData.OverSpeed);
                Data.TextTrackerInverted = string.Format("{0:N0} Times: {1:mm\\:ss}", monitorData.NumInverted, monitorData.Inverted);
                Data.TextTrackerBaton = string.Format("Grabbed: {0:HH:mm:ss} Time: {1:hh\\:mm\\:ss} Distance: {2:N1} nm",
                    monitorData.BatonGrabbed, monitorData.BatonDuration, monitorData.BatonDistance.TotalNauticalMiles);
                Data.TextTrackerNumBatonErrors = (monitorData.NumBatonErrors == 0) ? "NO ERRORS" :
                    string.Format("({0}) ERROR(S)", monitorData.NumBatonErrors);
                // The error style and last error description are only set here and never cleared
                // by this method, and an empty LastError leaves the previous description shown.
                if (monitorData.NumBatonErrors > 0)
                {
                    Data.StyleTrackerErrorMessage = true;
                }
                if (!string.IsNullOrWhiteSpace(monitorData.LastError))
                {
                    Data.TextTrackerBatonErrorDescription = monitorData.LastError;
                }
            }

            // Runs after the main text so the sub-status and tooltip reflect the same snapshot.
            UpdateDuennaFlightErrors();
        }

        /// <summary>
        /// Each state changes only the buttons named in its case, and the others keep their earlier
        /// visibility. The drop button shown in flight stays until Crashed, Stopped or
        /// LostConnection hides it. States not listed change nothing.
        /// </summary>
        private void UpdateMainButtons()
        {
            switch (monitorData.State)
            {
                case DuennaState.ArmedNotInFlight:
                    if (monitorData.FlightStatus != FlightStatus.NotValidFlight)
                    {
                        Data.DisplayTakeButton = true;
                    }
                    else
                    {
                        Data.DisplayTakeButton = false;
                    }
                    break;
                case DuennaState.ArmedButNotInFlightNearbyAircraft:
                    Data.DisplayTakeButton = false;
                    break;
                case DuennaState.InFlight:
                    Data.DisplayTakeButton = false;
                    Data.DisplayDropButton = true;
                    break;
                case DuennaState.Crashed:
                case DuennaState.Stopped:
                    Data.DisplayDropButton = false;
                    break;
                case DuennaState.LostConnection:
                    Data.DisplayDropButton = false;
                    Data.DisplayResetButton = true;
                    break;
            }
        }

        private void UpdateNavButtons()
        {
            // Navigation and settings buttons are visible only while armed on the ground.
            Data.DisplayNavButtons = monitorData.State == DuennaState.ArmedNotInFlight;

            Data.DisplaySettingsButton = monitorData.State == DuennaState.ArmedNotInFlight;

            // The flight link button and id are set once tracking has an id during flight, and
            // this method never hides the button again.
            if (monitorData.State == DuennaState.InFlight && this.fsDuennaComTracker.TrackingEnabled
                && !string.IsNullOrWhiteSpace(this.fsDuennaComTracker.Flight_ID))
            {
                Data.DisplayFlightLinkButton = true;
                this.flightID = this.fsDuennaComTracker.Flight_ID;
            }
        }

        /// <summary>
        /// Toggles are enabled only while armed on the ground with a flight status up to
        /// PossibleViolation in enum order, and the wingman toggle also needs tracking enabled.
        /// These values override what ConnectToFS set on each data event.
        /// </summary>
        private void UpdateToggleButtons()
        {
            Data.EnabledAutoBaton = (monitorData.State == DuennaState.ArmedNotInFlight &&
                monitorData.FlightStatus <= FlightStatus.PossibleViolation);
            Data.EnabledBatonWingman = (monitorData.State == DuennaState.ArmedNotInFlight && this.fsDuennaComTracker.TrackingEnabled &&
                monitorData.FlightStatus <= FlightStatus.PossibleViolation);
            Data.EnabledAutoPilot = (monitorData.State == DuennaState.ArmedNotInFlight &&
                monitorData.FlightStatus <= FlightStatus.PossibleViolation);
        }

        /// <summary>
        /// Only flags the com tracker; SetupFSDuennaSoftwareTracker copies the flag to the software
        /// tracker when the monitor runs that delegate.
        /// </summary>
        private void BatonWingmanSet(bool toggle)
        {
            this.fsDuennaComTracker.HasBaton = toggle;
        }

        /// <summary>
        /// Unchecks auto-baton and wingman and clears the tracker's baton flag, keeping the view
        /// and tracker consistent with the monitor.
        /// </summary>
        private void Monitor_AutoBatonDisarmed(object sender, EventArgs e)
        {
            this.logger.Log("AutoBaton Disarmed", true);
            Data.CheckedAutoBaton = false;
            Data.CheckedBatonWingman = false;
            this.fsDuennaComTracker.HasBaton = false;
        }

        /// <summary>
        /// The snapshot is stored first because every update method reads monitorData; status text
        /// is built before the button and toggle states.
        /// </summary>
        private void Monitor_DataReceived(object sender, MonitorEventArgs e)
        {
            this.monitorData = e.Data;
            UpdateFlightData();
            UpdateNavButtons();
            UpdateMainButtons();
            UpdateToggleButtons();
        }

        /// <summary>
        /// Moved to the UI thread because it shows dialogs and windows. Text and image are handled
        /// separately, so a missing one shows an error while the other is still saved. The com
        /// tracker may rewrite each output before it is saved, shown and sent, and degree signs
        /// become asterisks only in the sent text.
        /// </summary>
        private void Monitor_ValidationReceived(object sender, ValidationEventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
               {
                   if (string.IsNullOrWhiteSpace(e.ValidationText))
                   {
                       this.dialog.ShowError("The validation text file was not generated." +
                           "\r\nPlease check log file.", DIALOG_CAPTION);
                   }
                   else
                   {
                       var trackerText = this.fsDuennaComTracker.UpdateTextOutput(e.ValidationText);
                       SaveTextFile(trackerText);
                       this.fsDuennaComTracker.SendTextOutput(trackerText.Replace('°', '*'));
                   }

                   if (e.ValidationImage == null)
                   {
                       this.dialog.ShowError("The validation image file was not generated." +
                           "\r\nPlease check log file.", DIALOG_CAPTION);
                   }
                   else
                   {
                       var trackerImage = this.fsDuennaComTracker.UpdateImageOutput(e.ValidationImage);
                       SaveGraphicsFile(trackerImage);
                       this.windowmanager.ShowWindow("Review");
                       // The Review window is opened first, then receives the image as a
                       // notification tagged DuennaImage.
                       MessengerInstance.Send<NotificationMessage<Image>>(new NotificationMessage<Image>(trackerImage, "DuennaImage"));
                       this.fsDuennaComTracker.SendImageOutput(trackerImage);
                   }

                   // The reset button appears whatever the outcome, so a new flight can be started
                   // even after a failed validation.
                   Data.DisplayResetButton = true;
               });
        }

        /// <summary>
        /// Order matters here: the logger is fetched before it is attached to the monitor and
        /// trackers, the trackers are added and configured before events are subscribed, and
        /// commands exist before any automatic connect.
        /// </summary>
        private void VMSetup()
        {
            // Lets another part of the application trigger Cleanup by sending a CLEANUP
            // notification through the default messenger.
            Messenger.Default.Register<NotificationMessage>(this, (e) =>
            {
                if (e.Notification.Equals("CLEANUP"))
                {
                    Cleanup();
                }
            });

            logger = ServiceLocator.Current.GetInstance<ILogger>();

            this.monitor.AttachLogger(this.logger);

            // Used for both the com tracker's version and the title text; version 2.3.x.x shows
            // "FS Duenna V2.3".
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            monitor.AddTracker(this.fsDuennaComTracker);

            monitor.AddTracker(fsDuennaSoftwareTracker);

            this.fsDuennaComTracker.DuennaVersion = version;
            this.fsDuennaComTracker.EventHash = this.settingsService.Settings.TrackingEventHash;
            this.fsDuennaComTracker.EventName = this.settingsService.Settings.TrackingEventName;
            this.fsDuennaComTracker.Password = this.settingsService.Settings.TrackingPassword;
            this.fsDuennaComTracker.ServerPrivate = this.settingsService.Settings.PrivateTracking;
            this.fsDuennaComTracker.TeamName = this.settingsService.Settings.TrackingTeam;
            this.fsDuennaComTracker.TrackingEnabled = this.settingsService.Settings.EnableFlightTracking;
            this.fsDuennaComTracker.Username = this.settingsService.Settings.TrackingUsername;
            this.fsDuennaComTracker.AddLogger(this.logger);

            this.fsDuennaSoftwareTracker.AddLogger(this.logger);

            this.monitor.DataReceived += Monitor_DataReceived;
            this.monitor.ValidationReceived += Monitor_ValidationReceived;
            this.monitor.AutoBatonDisarmed += Monitor_AutoBatonDisarmed;
            // Hands the monitor the copy method below so it can bring the software tracker's
            // fields up to date with the com tracker.
            this.monitor.AddDelegate(SetupFSDuennaSoftwareTracker);

            this.Data.TextVersion = string.Format("FS Duenna V{0}.{1}", version.Major, version.Minor);
            this.departureAirport = null;
            flightErrors.Clear();
            SetupCommands();

            this.Data.DisplaySettingsButton = true;
            // When auto-connect is off, the user starts the connection with the connect button
            // instead.
            if (this.settingsService.Settings.ConnectAutomatically)
            {
                ConnectToFS();
            }
            else
            {
                Data.DisplayConnectButton = true;
            }
        }

        /// <summary>
        /// Copies event, baton, team, user and tracking fields from the com tracker, which holds
        /// the values from settings and the wingman toggle.
        /// </summary>
        private void SetupFSDuennaSoftwareTracker()
        {
            fsDuennaSoftwareTracker.EventName = this.fsDuennaComTracker.EventName;
            fsDuennaSoftwareTracker.HasBaton = this.fsDuennaComTracker.HasBaton;
            fsDuennaSoftwareTracker.TeamName = this.fsDuennaComTracker.TeamName;
            fsDuennaSoftwareTracker.Username = this.fsDuennaComTracker.Username;
            fsDuennaSoftwareTracker.TrackingEnabled = this.fsDuennaComTracker.TrackingEnabled;
        }

        /// <summary>
        /// Binds each command to its handler; none has a CanExecute predicate, so availability
        /// comes only from the Data visibility and enablement flags set by the update methods.
        /// </summary>
        private void SetupCommands()
        {
            Commands.AboutCommand = new RelayCommand(() =>
                   {
                       this.windowmanager.ShowModalDialog("About");
                   });

            Commands.AutoBatonCommand = new RelayCommand<bool>(AutoBatonSet);

            Commands.AutopilotCommand = new RelayCommand<bool>(AutopilotSet);

            Commands.BatonWingmanCommand = new RelayCommand<bool>(BatonWingmanSet);

            Commands.CloseCommand = new RelayCommand<ICloseable>(CloseWindow);

            Commands.ConnectCommand = new RelayCommand(ConnectToFS);

            Commands.DropCommand = new RelayCommand(DropBaton);

            Commands.ResetCommand = new RelayCommand(ResetBaton);

            Commands.SettingsCommand = new RelayCommand(ShowSettings);

            Commands.SyncDateTimeCommand = new RelayCommand(SyncDateTime);

            Commands.TakeCommand = new RelayCommand(TakeBaton);

            Commands.TopUpFuelCommand = new RelayCommand(TopUpFuel);

            Commands.FlightLinkCommand = new RelayCommand(OpenFlightLink);
        }
        #endregion Private Methods
    }
}
