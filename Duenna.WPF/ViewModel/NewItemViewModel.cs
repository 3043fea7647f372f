/*
 * Backs a modal dialog that creates one of three items: a tracking user, an event or a team. The
 * opener raises one Display flag and sets the title, and OK runs SaveSettings, which calls the
 * matching Save method. Each Save method checks its text fields, reports all missing data in one
 * error dialog, and on success writes the result into the shared settings service or tracker. The
 * window closes with DialogResult true only when that method returns true, so the caller can read
 * the new values back from the shared services.
 */
using Duenna.WPF.Interfaces;
using Duenna.WPF.Services;
using Duenna.WPF.Trackers;
using DORLERO.FlightSimulator.Common.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Duenna.WPF.ViewModel
{
    public class NewItemViewModel : ViewModelBase
    {
        private string textTitle;
        private string textUsername;
        private string textEmail;
        private string textNewEvent;
        private string textNewTeam;
        /// <summary>
        /// Bound to the OK and Cancel buttons; set to false while a save is in progress.
        /// </summary>
        private bool enabledSaveCancelButtons;

        /// <summary>
        /// Only one of these flags is expected to be true; SaveSettings checks user, then team,
        /// then event, and does nothing if none is set.
        /// </summary>
        private bool displayNewUser;
        private bool displayNewEvent;
        private bool displayNewTeam;

        private readonly ISettingsService settingsService;
        private readonly IDialogService dialog;
        private readonly ILogger logger;
        private readonly FSDuennaComTracker fsDuennaComTracker;
        public RelayCommand<ICloseableAndResult> CloseCommand { get; private set; }
        public RelayCommand<ICloseableAndResult> OKCommand { get; private set; }

        public string TextTitle { get => textTitle; set => Set(ref textTitle, value); }
        public string TextUsername { get => textUsername; set => Set(ref textUsername, value); }
        public string TextEmail { get => textEmail; set => Set(ref textEmail, value); }
        public string TextNewEvent { get => textNewEvent; set => Set(ref textNewEvent, value); }
        public string TextNewTeam { get => textNewTeam; set => Set(ref textNewTeam, value); }
        public bool EnabledSaveCancelButtons { get => enabledSaveCancelButtons; set => Set(ref enabledSaveCancelButtons, value); }

        public bool DisplayNewUser { get => displayNewUser; set => Set(ref displayNewUser, value); }
        public bool DisplayNewEvent { get => displayNewEvent; set => Set(ref displayNewEvent, value); }
        public bool DisplayNewTeam { get => displayNewTeam; set => Set(ref displayNewTeam, value); }

        /// <summary>
        /// Unlike the text properties above, this has no change notification; only SaveNewUser
        /// reads it.
        /// </summary>
        public string Password { get; set; }

        public NewItemViewModel(ISettingsService settings, IDialogService ds, ILogger ls, FSDuennaComTracker tracker)
        {
            settingsService = settings;
            fsDuennaComTracker = tracker;
            logger = ls;
            dialog = ds;
            // Cancel reports DialogResult false, so the caller leaves its own state unchanged.
            CloseCommand = new RelayCommand<ICloseableAndResult>(window => { window.DialogResult = false; window.Close(); });
            OKCommand = new RelayCommand<ICloseableAndResult>(SaveSettings);
            EnabledSaveCancelButtons = true;
        }

        /// <summary>
        /// The buttons stay disabled across the await so a second save cannot start, and they are
        /// re-enabled afterwards whether or not the save worked. If no Display flag is set, success
        /// stays false and the window stays open.
        /// </summary>
        private async void SaveSettings(ICloseableAndResult window)
        {
            EnabledSaveCancelButtons = false;
            bool success = false;
            if (DisplayNewUser)
                success = await SaveNewUser();
            else if (DisplayNewTeam)
                success = SaveNewTeam();
            else if (DisplayNewEvent)
                success = await SaveNewEvent();

            // On failure the window stays open with the entered data so it can be corrected; the
            // Save method has already shown its own error.
            if (success)
            {
                window.DialogResult = true;
                window.Close();
            }
            EnabledSaveCancelButtons = true;
        }

        /// <summary>
        /// Needs a non-blank event name. The hash and name returned by the tracker, not the typed
        /// text, are stored in settings. Any exception is logged, shown with its message, and
        /// turned into false.
        /// </summary>
        private async Task<bool> SaveNewEvent()
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(TextNewEvent))
                errors.Add("Please enter an event name");

            if(errors.Count > 0)
            {
                dialog.ShowError("You have not entered all the necessary data.\r\n\r\nErrors:\r\n" + string.Join(Environment.NewLine, errors.ToArray()), "FS Duenna");
                return false;
            }
            
            try
            {
                var result = await fsDuennaComTracker.CreateEvent(TextNewEvent, false);
                settingsService.Settings.TrackingEventHash = result.Hash;
                settingsService.Settings.TrackingEventName = result.Name;
            }
            catch (Exception e)
            {
                logger.LogError(e, nameof(SaveNewEvent));
                dialog.ShowError("There was an error creating your event\r\n\r\nError : " + e.Message, "FS Duenna");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes no server call: the name is only stored in settings and on the tracker, and the
        /// message tells the user the team is created later.
        /// </summary>
        private bool SaveNewTeam()
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(TextNewTeam))
                errors.Add("Please enter a team name");

            if (errors.Count > 0)
            {
                dialog.ShowError("You have not entered all the necessary data.\r\n\r\nErrors:\r\n" + string.Join(Environment.NewLine, errors.ToArray()), "FS Duenna");
                return false;
            }

            settingsService.Settings.TrackingTeam = TextNewTeam;
            fsDuennaComTracker.TeamName = TextNewTeam;
            dialog.ShowMessage("This team will be created with your account as the administrator as soon as you record your first flight", "FS Duenna", DialogButton.OK, DialogIcon.Asterisk);
            return true;
        }

        /// <summary>
        /// Collects every missing field before showing one dialog, so a blank username and a blank
        /// email give two error lines. The credentials are written to settings only after
        /// CreateUser completes without throwing.
        /// </summary>
        private async Task<bool> SaveNewUser()
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(TextUsername))
                errors.Add("Please enter a username");

            if (string.IsNullOrWhiteSpace(Password))
                errors.Add("Please enter a password");

            if (string.IsNullOrWhiteSpace(TextEmail))
                errors.Add("Please enter an email address");

            if(errors.Count > 0)
            {
                dialog.ShowError("You have not entered all the necessary data.\r\n\r\nErrors:\r\n" + string.Join(Environment.NewLine, errors.ToArray()), "FS Duenna");
                return false;
            }

            try
            {
                await fsDuennaComTracker.CreateUser(TextUsername, Password, TextEmail);
                settingsService.Settings.TrackingUsername = TextUsername;
                settingsService.Settings.TrackingPassword = Password;
            }
            catch(Exception e)
            {
                logger.LogError(e, nameof(SaveNewUser));
                dialog.ShowError("There was an error creating your user\r\n\r\nError : " + e.Message, "FS Duenna");
                return false;
            }
            return true;
        }
    }
}
