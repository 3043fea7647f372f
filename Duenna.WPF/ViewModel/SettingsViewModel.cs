/*
 * Drives the settings window, keeping a local copy of each option in bindable properties until the
 * user confirms. LoadSettings copies the stored settings in and fetches events and teams from the
 * tracker, turning the online section off if that fails. SaveSettings checks the form and the
 * output folder, asks the tracker to validate the credentials, and then writes back to both the
 * settings service and the shared tracker before persisting. The create-new commands open a
 * NewItemViewModel dialog that shares the same services; on success they pull the new value from
 * the tracker into the lists and selections. Nothing is loaded in the constructor, so the form is
 * empty until LoadSettings is called.
 */
using Duenna.WPF.Interfaces;
using Duenna.WPF.Model;
using Duenna.WPF.Services;
using Duenna.WPF.Trackers;
using EW.Duenna;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using static Duenna.WPF.Trackers.FSDuennaComTracker;

namespace Duenna.WPF.ViewModel
{
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Chooses which form OpenNewItemWindow shows and how its result is read back.
        /// </summary>
        private enum NewItem
        {
            NewUser,
            NewEvent,
            NewTeam
        }

        /// <summary>
        /// Format string; {0} receives the folder path.
        /// </summary>
        private const string FOLDER_UNABLE_READ = "Unable to read folder {0}, please select a new folder";

        /// <summary>
        /// True only after events and teams have loaded; while false, SaveSettings skips every
        /// tracking setting.
        /// </summary>
        private bool enabledOnlineSettings;
        private bool enabledSaveCancelButtons;

        private bool checkboxConnectAutomatically;
        private bool checkboxVerboseMode;
        private bool checkboxEnableTracking;
        private bool checkboxPrivateTracking;

        private string textOutputLocation;
        private string textUsername;
        private string textSelectedTeam;
        private DuennaEvent selectedEvent;

        private readonly ISettingsService settingsService;
        private readonly IOService ioService;
        private readonly IDialogService dialog;
        private readonly FSDuennaComTracker fsDuennaComTracker;
        /// <summary>
        /// Starts as a logger that does nothing and is replaced from the service locator in
        /// SetupVM, so in design mode it stays the null logger.
        /// </summary>
        private ILogger logger = NullLogger.Instance;

        public RelayCommand<ICloseable> CloseCommand { get; private set; }
        public RelayCommand<ICloseable> OKCommand { get; private set; }
        public RelayCommand OutputFolderCommand { get; private set; }
        public RelayCommand CreateNewUserCommand { get; private set; }
        public RelayCommand CreateNewTeamCommand { get; private set; }
        public RelayCommand CreateNewEventCommand { get; private set; }

        public ObservableCollection<DuennaEvent> DuennaEvents { get; private set; }
        public ObservableCollection<string> DuennaTeams { get; private set; }

        public bool EnabledOnlineSettings { get => enabledOnlineSettings; set => Set(ref enabledOnlineSettings, value); }
        public bool EnabledSaveCancelButtons { get => enabledSaveCancelButtons; set => Set(ref enabledSaveCancelButtons, value); }

        public bool CheckboxConnectAutomatically { get => checkboxConnectAutomatically; set => Set(ref checkboxConnectAutomatically, value); }
        public bool CheckboxVerboseMode { get => checkboxVerboseMode; set => Set(ref checkboxVerboseMode, value); }
        public bool CheckboxEnableTracking { get => checkboxEnableTracking; set => Set(ref checkboxEnableTracking, value); }
        public bool CheckboxPrivateTracking { get => checkboxPrivateTracking; set => Set(ref checkboxPrivateTracking, value); }

        public string TextOutputLocation { get => textOutputLocation; set => Set(ref textOutputLocation, value); }
        public string TextUsername { get => textUsername; set => Set(ref textUsername, value); }
        public string TextSelectedTeam { get => textSelectedTeam; set => Set(ref textSelectedTeam, value); }
        public DuennaEvent SelectedEvent { get => selectedEvent; set => Set(ref selectedEvent, value); }
        /// <summary>
        /// Has no change notification, so its value is announced by sending a PasswordNotification
        /// on the default messenger instead.
        /// </summary>
        public string TextPassword { get; set; }

        public SettingsViewModel(ISettingsService settings, IDialogService ds, IOService io, FSDuennaComTracker tracker)
        {
            settingsService = settings;
            ioService = io;
            fsDuennaComTracker = tracker;
            dialog = ds;
            DuennaEvents = new ObservableCollection<DuennaEvent>();
            DuennaTeams = new ObservableCollection<string>();
            // In the designer SetupVM is skipped, so the commands stay null and no service lookup
            // happens.
            if (!IsInDesignMode)
                SetupVM();
        }

        /// <summary>
        /// Save and Cancel stay disabled until both fetches finish; the finally block re-enables
        /// them after an error too.
        /// </summary>
        public async void LoadSettings()
        {
            EnabledSaveCancelButtons = false;

            CheckboxConnectAutomatically = settingsService.Settings.ConnectAutomatically;
            CheckboxVerboseMode = settingsService.Settings.VerboseLogging;
            TextOutputLocation = settingsService.Settings.FileOutputLocation;
            CheckboxEnableTracking = settingsService.Settings.EnableFlightTracking;
            CheckboxPrivateTracking = settingsService.Settings.PrivateTracking;
            TextUsername = settingsService.Settings.TrackingUsername;
            TextPassword = settingsService.Settings.TrackingPassword;
            Messenger.Default.Send(new PasswordNotification() { Password = TextPassword });

            // Cleared first so repeated loads do not duplicate entries.
            DuennaEvents.Clear();
            DuennaTeams.Clear();

            try
            {
                // Fetched in sequence, and nothing is added until both return. If either call
                // throws, the catch fills both lists with placeholders, so events and teams are
                // never half loaded.
                var events = await fsDuennaComTracker.GetEvents();
                var teams = await fsDuennaComTracker.GetTeams();

                foreach (var e in events)
                    DuennaEvents.Add(e);

                foreach (var t in teams)
                    DuennaTeams.Add(t);

                // Matches the stored event by hash. If nothing matches, SelectedEvent becomes
                // null, and saving with tracking on will then ask for an event.
                SelectedEvent = events.FirstOrDefault(a => a.Hash == settingsService.Settings.TrackingEventHash);
                TextSelectedTeam = settingsService.Settings.TrackingTeam;
                EnabledOnlineSettings = true;
            }
            catch(Exception e)
            {
                // Placeholder ERROR entries keep the selections from being blank. With
                // EnabledOnlineSettings false, SaveSettings never writes them back.
                EnabledOnlineSettings = false;
                DuennaEvents.Clear();
                DuennaTeams.Clear();
                DuennaEvents.Add(new DuennaEvent() { Name = "ERROR" });
                DuennaTeams.Add("ERROR");
                SelectedEvent = DuennaEvents[0];
                TextSelectedTeam = "ERROR";

                logger.LogError(e, nameof(LoadSettings));
                dialog.ShowError("There was an error getting the Duenna Teams / Events from flight-tracker.example. Those settings will not be saved.", "FS Duenna");
            }
            finally
            {
                EnabledSaveCancelButtons = true;
            }
        }

        /// <summary>
        /// Local checks run first, then the server validation. Each failure shows one dialog,
        /// re-enables the buttons and returns before anything is written, so the stored settings
        /// stay unchanged.
        /// </summary>
        private async void SaveSettings(ICloseable window)
        {
            EnabledSaveCancelButtons = false;
            List<string> errors = new List<string>();
            if (string.IsNullOrWhiteSpace(TextOutputLocation))
                errors.Add("File Output Location cannot be blank");

            // Tracking fields are required only when tracking is on and the online lists loaded;
            // with the ERROR placeholders in place these checks are skipped.
            if (CheckboxEnableTracking && EnabledOnlineSettings)
            {
                if (string.IsNullOrWhiteSpace(TextUsername))
                    errors.Add("Please enter a username");

                if (string.IsNullOrWhiteSpace(TextPassword))
                    errors.Add("Please enter a password");

                if(SelectedEvent == null)
                    errors.Add("Please Select an Event");

                if (string.IsNullOrWhiteSpace(TextSelectedTeam))
                    errors.Add("Please Select a team");
            }

            if (errors.Count > 0)
            {
                dialog.ShowError("There was an error saving your settings\r\n\r\nErrors:\r\n" + string.Join(Environment.NewLine, errors.ToArray()), "FS Duenna");
                EnabledSaveCancelButtons = true;
                return;
            }

            // CheckDirectoryAccess is an extension method on string; a false result stops the save
            // and shows the folder path in the message.
            if (!TextOutputLocation.CheckDirectoryAccess())
            {
                dialog.ShowError(string.Format(FOLDER_UNABLE_READ, TextOutputLocation), "FS Duenna");
                EnabledSaveCancelButtons = true;
                return;
            }

            if (EnabledOnlineSettings)
            {
                // The running assembly's version is passed to validation and later stored on the
                // tracker.
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                if (CheckboxEnableTracking)
                {
                    try
                    {
                        // SelectedEvent is not null here, because the check above adds an error
                        // when tracking is on and no event is chosen.
                        await fsDuennaComTracker.ValidateSettings(TextUsername, TextPassword, SelectedEvent.Hash, ver);
                    }
                    catch (TrackingException e)
                    {
                        logger.LogError(e, nameof(SaveSettings));
                        dialog.ShowError("There was an error validating.\r\n\r\nError : " + e.Message, "FS Duenna");
                        EnabledSaveCancelButtons = true;
                        return;
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, nameof(SaveSettings));
                        dialog.ShowError("There was an error validating. Please try again later.", "FS Duenna");
                        EnabledSaveCancelButtons = true;
                        return;
                    }
                }
                // Written even when tracking is off, so the username, team and privacy choices
                // persist; the shared tracker receives the same values at once.
                settingsService.Settings.EnableFlightTracking = CheckboxEnableTracking;
                settingsService.Settings.PrivateTracking = CheckboxPrivateTracking;
                settingsService.Settings.TrackingUsername = TextUsername;
                settingsService.Settings.TrackingPassword = TextPassword;
                settingsService.Settings.TrackingTeam = TextSelectedTeam;

                fsDuennaComTracker.Username = TextUsername;
                fsDuennaComTracker.Password = TextPassword;
                fsDuennaComTracker.TrackingEnabled = CheckboxEnableTracking;
                fsDuennaComTracker.ServerPrivate = CheckboxPrivateTracking;
                fsDuennaComTracker.TeamName = TextSelectedTeam;
                fsDuennaComTracker.DuennaVersion = ver;

                // Null only when tracking is off and no event was chosen; the previously stored
                // event is then kept.
                if (SelectedEvent != null)
                {
                    settingsService.Settings.TrackingEventHash = SelectedEvent.Hash;
                    settingsService.Settings.TrackingEventName = SelectedEvent.Name;
                    fsDuennaComTracker.EventHash = SelectedEvent.Hash;
                    fsDuennaComTracker.EventName = SelectedEvent.Name;
                }
            }

            // Must run before FileOutputLocation is overwritten below, or the change would never
            // be seen. The comparison ignores case, so a path that differs only in letter case
            // gives no message.
            if (!settingsService.Settings.FileOutputLocation.Equals(TextOutputLocation, StringComparison.InvariantCultureIgnoreCase))
            {
                dialog.ShowMessage("Output Location changes will take effect when applciation is restarted.", "FS Duenna", DialogButton.OK, DialogIcon.Asterisk);
            }

            settingsService.Settings.ConnectAutomatically = CheckboxConnectAutomatically;
            settingsService.Settings.VerboseLogging = CheckboxVerboseMode;
            settingsService.Settings.FileOutputLocation = TextOutputLocation;
            // Only a successful save closes the window and applies the new verbose flag to the
            // logger; on failure the buttons come back so the save can be retried.
            try
            {
                settingsService.SaveSettings();
                logger.Log("Settings Updated", true, nameof(SaveSettings));
                logger.Verbose = CheckboxVerboseMode;
                window.Close();
            }
            catch (Exception e)
            {
                dialog.ShowError("There was an error saving \r\n\r\nError : " + e.Message, "FS Duenna");
                EnabledSaveCancelButtons = true;
            }
        }

        private void SetupVM()
        {
            logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
            
            CloseCommand = new RelayCommand<ICloseable>(window => window.Close());
            OKCommand = new RelayCommand<ICloseable>(SaveSettings);
            OutputFolderCommand = new RelayCommand(SetupOutputFolder);
            CreateNewUserCommand = new RelayCommand(() => OpenNewItemWindow(NewItem.NewUser));
            CreateNewTeamCommand = new RelayCommand(() => OpenNewItemWindow(NewItem.NewTeam));
            CreateNewEventCommand = new RelayCommand(() => OpenNewItemWindow(NewItem.NewEvent));
            // Online settings stay disabled until LoadSettings has fetched events and teams.
            EnabledOnlineSettings = false;
            
        }

        /// <summary>
        /// Builds a new dialog whose view model shares this one's services, raises one Display
        /// flag, sets a title and blocks in ShowDialog. Only a true result counts, and the new
        /// value is then read from the shared tracker rather than from the dialog's view model.
        /// </summary>
        private void OpenNewItemWindow(NewItem newItem)
        {
            var window = new NewItemView();
            var vm = new NewItemViewModel(settingsService, dialog, logger, fsDuennaComTracker);
            window.DataContext = vm;
            switch (newItem)
            {
                case NewItem.NewUser:
                    vm.DisplayNewUser = true;
                    vm.TextTitle = "Create New User";
                    break;
                case NewItem.NewEvent:
                    vm.DisplayNewEvent = true;
                    vm.TextTitle = "Create New Event";
                    break;
                default:
                    vm.DisplayNewTeam = true;
                    vm.TextTitle = "Create New Team";
                    break;
            }
            window.ShowActivated = true;
            var result = window.ShowDialog();
            if(result.HasValue && result.Value)
            {
                switch (newItem)
                {
                    case NewItem.NewUser:
                        // The password goes out as a notification because TextPassword does not
                        // raise property changes.
                        TextUsername = fsDuennaComTracker.Username;
                        TextPassword = fsDuennaComTracker.Password;
                        Messenger.Default.Send(new PasswordNotification() { Password = TextPassword });
                        break;
                    case NewItem.NewEvent:
                        // Built from the tracker's name and hash, then added to the list and
                        // selected, so the next save uses it.
                        var newEvent = new DuennaEvent() { Name = fsDuennaComTracker.EventName, Hash = fsDuennaComTracker.EventHash };
                        DuennaEvents.Add(newEvent);
                        SelectedEvent = newEvent;
                        break;
                    default:
                        // Appended to the list and selected; the dialog only stored the name
                        // locally, with no server call.
                        DuennaTeams.Add(fsDuennaComTracker.TeamName);
                        TextSelectedTeam = fsDuennaComTracker.TeamName;
                        break;
                }
            }
        }

        private void SetupOutputFolder()
        {
            var result = ioService.ShowFolderBrowserWindow();
            // A blank or null result from the folder browser leaves the current location
            // unchanged.
            if (!string.IsNullOrWhiteSpace(result))
                TextOutputLocation = result;
        }
    }
}
