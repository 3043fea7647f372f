/*
 * Drives the settings and new-item view models, the two trackers and the full program against the
 * in-process Services instance, then checks both what the program saved or showed and what
 * Services recorded. Services.Instance is shared by all tests. Tests stop it to exercise failure
 * paths and restart it in finally blocks, so later tests find it running even after a failed
 * assert. The "FSUIPC" collection makes xUnit run these tests one at a time, which the shared
 * service and the global service locator need. NewAccount gives each test its own user and event
 * so recorded flights and lists can be told apart.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using DORLERO.FlightSimulator.Common.Connector;
using DORLERO.FlightSimulator.Common.Data;
using Duenna.WPF.Interfaces;
using Duenna.WPF.Trackers;
using Duenna.WPF.ViewModel;
using EW.Duenna;
using Xunit;

namespace Duenna.Tests.WPF
{
    /// <summary>
    /// The online jobs against the services stand-in.
    /// </summary>
    [Collection("FSUIPC")]
    public class TrackingTests
    {
        /// <summary>
        /// Stands in for the window passed to OKCommand, recording whether the view model closed it
        /// and the DialogResult it set.
        /// </summary>
        private class Window : ICloseableAndResult
        {
            public bool Closed;
            public bool? DialogResult { get; set; }
            public void Close() => Closed = true;
        }

        /// <summary>
        /// A new user with a new event, made through the program's own tracker.
        /// </summary>
        private static (string User, FSDuennaComTracker.DuennaEvent Event) NewAccount()
        {
            Services.EnsureStarted();
            var tracker = new FSDuennaComTracker();
            // Eight hex characters of a new GUID, for example "pilot3f2a9c1b", keep names distinct
            // across tests that share Services.
            var user = "pilot" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Blocking on the tasks means any failure surfaces here as an AggregateException.
            tracker.CreateUser(user, "secret", user + "@example.com").Wait();
            return (user, tracker.CreateEvent("Relay of " + user, false).Result);
        }

        private static SettingsViewModel LoadedSettings(ProgramHarness p, FSDuennaComTracker tracker)
        {
            // The tracker is passed in explicitly so the test can later check the username and
            // event name the save copied into it.
            var vm = new SettingsViewModel(ServiceLocator.Current.GetInstance<ISettingsService>(), p.Dialog, null, tracker);
            vm.LoadSettings();
            // Loading runs asynchronously, and the Save/Cancel buttons being enabled is the only
            // signal that it has finished.
            p.WaitFor(() => vm.EnabledSaveCancelButtons, "the settings loaded");
            return vm;
        }

        [Fact]
        public void SettingsWindow_LoadsValidatesAndSaves()
        {
            var account = NewAccount();
            // Services is also touched by its own request handling, so the team list is changed
            // under the same lock the other tests use.
            lock (Services.Instance) Services.Instance.Teams.Add("Team " + account.User);
            using (var p = new ProgramHarness())
            {
                var tracker = new FSDuennaComTracker();
                var vm = LoadedSettings(p, tracker);
                Assert.True(vm.EnabledOnlineSettings);
                Assert.Contains(vm.DuennaEvents, e => e.Hash == account.Event.Hash && e.Name == account.Event.Name);
                Assert.Contains("Team " + account.User, vm.DuennaTeams);

                vm.CheckboxEnableTracking = true;
                // A single space must count as no username: the expected result is exactly one
                // "Please enter a username" dialog and a window left open.
                vm.TextUsername = " ";
                vm.TextPassword = "secret";
                vm.SelectedEvent = vm.DuennaEvents.First(e => e.Hash == account.Event.Hash);
                vm.TextSelectedTeam = "Team " + account.User;
                var window = new Window();
                vm.OKCommand.Execute(window);
                // Waiting for the buttons as well as the dialog makes sure the refused save has
                // fully finished before the next Execute.
                p.WaitFor(() => vm.EnabledSaveCancelButtons && p.Dialog.Shown.Count == 1, "the refusal");
                Assert.Contains("Please enter a username", p.Dialog.Shown[0]);
                Assert.False(window.Closed);

                vm.TextUsername = account.User;
                vm.OKCommand.Execute(window);
                // Once the username is valid, the save completes and closes the window.
                p.WaitFor(() => window.Closed, "the save");
                var settings = ServiceLocator.Current.GetInstance<ISettingsService>().Settings;
                Assert.True(settings.EnableFlightTracking);
                Assert.Equal(account.User, settings.TrackingUsername);
                Assert.Equal(account.Event.Hash, settings.TrackingEventHash);
                Assert.Equal("Team " + account.User, settings.TrackingTeam);
                // Saving also pushes the username and event name into the tracker the view model
                // was given.
                Assert.Equal(account.User, tracker.Username);
                Assert.Equal(account.Event.Name, tracker.EventName);

                // With the service stopped, loading must fail gracefully; restarting in finally
                // keeps the shared service available for later tests.
                Services.Instance.Stop();
                try
                {
                    vm = LoadedSettings(p, tracker);
                    Assert.False(vm.EnabledOnlineSettings);
                    // The failure disables the online section and reports an error, yet the
                    // settings can still be saved.
                    Assert.StartsWith("There was an error getting the Duenna Teams / Events", p.Dialog.Shown.Last());
                    vm.CheckboxVerboseMode = true;
                    window = new Window();
                    vm.OKCommand.Execute(window);
                    p.WaitFor(() => window.Closed, "the save without the service");
                    // The verbose flag is saved while the tracking username from the earlier save
                    // is left as it was.
                    Assert.True(settings.VerboseLogging);
                    Assert.Equal(account.User, settings.TrackingUsername);
                }
                finally
                {
                    Services.Instance.Start();
                }
            }
        }

        [Fact]
        public void NewItems_UserEventAndTeam()
        {
            using (var p = new ProgramHarness())
            {
                var settings = ServiceLocator.Current.GetInstance<ISettingsService>();
                var logger = ServiceLocator.Current.GetInstance<DORLERO.FlightSimulator.Common.Interfaces.ILogger>();
                var tracker = new FSDuennaComTracker();
                var user = "new" + Guid.NewGuid().ToString("N").Substring(0, 8);

                var vm = new NewItemViewModel(settings, p.Dialog, logger, tracker) { DisplayNewUser = true, TextUsername = user, Password = "pw" };
                var window = new Window();
                vm.OKCommand.Execute(window);
                // Creating a user without an email is refused; Single checks that exactly one
                // dialog was shown.
                p.WaitFor(() => vm.EnabledSaveCancelButtons, "the refusal");
                Assert.Contains("Please enter an email address", p.Dialog.Shown.Single());
                vm.TextEmail = user + "@example.com";
                vm.OKCommand.Execute(window);
                p.WaitFor(() => window.Closed, "the new user");
                // A successful creation closes the window with a true DialogResult and stores the
                // new username in the settings.
                Assert.True(window.DialogResult);
                Assert.Equal(user, settings.Settings.TrackingUsername);
                Assert.Equal("pw", Services.Instance.Users[user].Password);

                // Creating an event fills in both the event name and the hash that Services
                // assigned to it.
                vm = new NewItemViewModel(settings, p.Dialog, logger, tracker) { DisplayNewEvent = true, TextNewEvent = "Event of " + user };
                window = new Window();
                vm.OKCommand.Execute(window);
                p.WaitFor(() => window.Closed, "the new event");
                Assert.Equal("Event of " + user, settings.Settings.TrackingEventName);
                Assert.Contains(Services.Instance.Events, e => e.Hash == settings.Settings.TrackingEventHash && e.Name == "Event of " + user);

                vm = new NewItemViewModel(settings, p.Dialog, logger, tracker) { DisplayNewTeam = true, TextNewTeam = "Team of " + user };
                window = new Window();
                vm.OKCommand.Execute(window);
                // The team path is checked without waiting: it closes at once and only sets the
                // team in the settings and the tracker. The team is not added to Services' list.
                Assert.True(window.Closed);
                Assert.Equal("Team of " + user, settings.Settings.TrackingTeam);
                Assert.Equal("Team of " + user, tracker.TeamName);
                Assert.DoesNotContain("Team of " + user, Services.Instance.Teams);
            }
        }

        [Fact]
        public void ATrackedFlight_IsReportedToBothServices()
        {
            var account = NewAccount();
            var team = "Team " + account.User;
            // The callback runs inside the harness between the reset and the save, so the program
            // starts with tracking already configured.
            using (var p = new ProgramHarness(s =>
            {
                s.Settings.EnableFlightTracking = true;
                s.Settings.TrackingUsername = account.User;
                s.Settings.TrackingPassword = "secret";
                s.Settings.TrackingEventHash = account.Event.Hash;
                s.Settings.TrackingEventName = account.Event.Name;
                s.Settings.TrackingTeam = team;
            }))
            {
                p.ViewModel.Commands.ConnectCommand.Execute(null);
                // Take is only issued once the program reports READY and offers the Take button.
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "READY" && p.ViewModel.Data.DisplayTakeButton, "READY");
                p.ViewModel.Commands.AutopilotCommand.Execute(false);
                p.ViewModel.Commands.TakeCommand.Execute(null);
                p.WaitFor(() => p.ViewModel.Data.DisplayFlightLinkButton, "the flight link");

                global::OnlineServices.Flight tracked = null, api = null;
                p.WaitFor(() =>
                {
                    // The flight lists are read under the lock because Services appends to them
                    // while handling requests.
                    lock (Services.Instance)
                    {
                        tracked = Services.Instance.Flights.FirstOrDefault(f => f.Service == "tracker" && f.Start["user"] == account.User);
                        api = Services.Instance.Flights.FirstOrDefault(f => f.Service == "api" && f.Start["n"] == account.User);
                        // Nullable comparisons make this false until each flight exists. For
                        // example, a null tracked gives null >= 2, which is false, so polling
                        // continues.
                        return tracked?.Points.Count >= 2 && api?.Points.Count >= 1;
                    }
                }, "both flights with points");
                // The airport code comes from the harness's starting position.
                Assert.Equal("EGLL", api.Start["i"]);
                Assert.Equal("0,1,0", tracked.Start["info"]);
                Assert.Equal(team, api.Start["t"]);
                // Starting the flight added the configured team to Services' team list.
                Assert.Contains(team, Services.Instance.Teams);

                p.ViewModel.Commands.DropCommand.Execute(null);
                // Dropping stops both flights, and the tracker flight receives two uploads, keyed
                // "txt" and "jpg".
                p.WaitFor(() => tracked.Stopped && api.Stopped && tracked.Uploads.Count == 2, "the stops and uploads");
                Assert.Equal("ok", tracked.State);
                Assert.Contains(tracked.Points, point => point["c"] == "2");
                var text = Encoding.UTF8.GetString(tracked.Uploads["txt"]);
                Assert.Contains("Online Tracking Data:", text);
                Assert.Contains("  Flight URL : http://127.0.0.1:47811/flights/ShowFlight.php?flight=" + tracked.Id, text);
                // The image upload must start with this four-byte header.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, tracked.Uploads["jpg"].Take(4));
                // Single requires exactly one flight log in this harness's own output folder.
                Assert.Contains("Online Tracking Data:", File.ReadAllText(Directory.GetFiles(p.OutputFolder, "flightlog_*.txt").Single()));
            }
        }

        [Fact]
        public void TrackingStart_SendsNumbersWithADecimalPoint()
        {
            var account = NewAccount();
            using (var sim = new SimulatorFile())
            {
                sim.SetPosition(51.4775, -0.461389);
                FSData data = null;
                var connector = new FSUIPCConnector();
                connector.SimulatorDataReceived += (s, e) => data = e.Data;
                connector.Open();
                // One data event is enough to find the closest airport, so the connector is closed
                // straight away.
                SimulatorFile.WaitFor(() => data != null, "data");
                connector.Close();
                var closest = new DORLERO.FlightSimulator.AirportFinder.AirportFinder().FindClosestAirport(data.Aircraft.Position, data.Simulator.SimulatorVersion);

                // on a machine whose numbers have a decimal comma
                var culture = Thread.CurrentThread.CurrentCulture;
                // This culture writes decimals with a comma. If the trackers used it, -0.461389
                // would be sent as "-0,461389", splitting the comma-separated "loc" field into
                // extra parts.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    var tracker = new FSDuennaComTracker { Username = account.User, Password = "secret", EventName = account.Event.Name, EventHash = account.Event.Hash,
                        TeamName = "Team " + account.User, DuennaVersion = new Version(1, 0, 0, 0), TrackingEnabled = true };
                    var trackerId = tracker.StartTrackingAsync(data, closest).Result;
                    var apiId = new FSDuennaSoftwareTracker { Username = account.User, EventName = account.Event.Name, TeamName = "Team " + account.User, TrackingEnabled = true }
                        .StartTrackingAsync(data, closest).Result;
                    lock (Services.Instance)
                    {
                        // The first four "loc" fields must be longitude, latitude, a third number
                        // (all with six decimals and a point), and the airport code.
                        Assert.Equal("-0.461389,51.477500,0.000000,EGLL", string.Join(",", Services.Instance.Flights.Single(f => f.Service == "tracker" && f.Id == trackerId).Start["loc"].Split(',').Take(4)));
                        Assert.Equal("-0.461389", Services.Instance.Flights.Single(f => f.Service == "api" && f.Id == apiId).Start["lo"]);
                    }
                }
                finally
                {
                    // The culture is restored so later code on this thread formats numbers as
                    // before.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void VersionCheck_ReadsThePublishedVersion()
        {
            Services.EnsureStarted();
            var tracker = new FSDuennaSoftwareTracker();
            // While the service runs, the checker returns the published version; once the service
            // is stopped the call must throw.
            Assert.Equal(new Version(Services.PublishedVersion), tracker.CheckVersion());
            Services.Instance.Stop();
            try
            {
                Assert.ThrowsAny<Exception>(() => tracker.CheckVersion());
            }
            finally
            {
                Services.Instance.Start();
            }
        }

        [Fact]
        public void ValidateSettings_RefusesAWrongPassword()
        {
            var account = NewAccount();
            var tracker = new FSDuennaComTracker();
            Assert.True(tracker.ValidateSettings(account.User, "secret", account.Event.Hash, new Version(1, 0, 0, 0)).Result);
            // The wrong password comes back through Wait as an AggregateException whose inner
            // TrackingException carries the login message.
            var ex = Assert.Throws<AggregateException>(() => tracker.ValidateSettings(account.User, "wrong", account.Event.Hash, new Version(1, 0, 0, 0)).Wait());
            Assert.Equal("Login information invalid", Assert.IsType<TrackingException>(ex.InnerException).Message);
        }
    }
}
