/*
 * Drives the WPF view model through its commands inside a ProgramHarness, which supplies the
 * simulator file, a scripted dialog, a window recorder and an output folder. The tests check the
 * texts and button flags the view binds to. Tests that need live data connect first through
 * Connect, which waits until the status reads READY. A second class covers the settings service
 * and the logger directly, and both classes join the FSUIPC collection so they never overlap the
 * monitor tests.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using CommonServiceLocator;
using Duenna.WPF.Interfaces;
using Duenna.WPF.Services;
using Duenna.WPF.Trackers;
using Xunit;

namespace Duenna.Tests.WPF
{
    [Collection("FSUIPC")]
    public class MainViewModelTests
    {
        /// <summary>
        /// The take button shows only once the monitor reports a ready status, so the wait needs
        /// both conditions.
        /// </summary>
        private static void Connect(ProgramHarness p)
        {
            p.ViewModel.Commands.ConnectCommand.Execute(null);
            p.WaitFor(() => p.ViewModel.Data.TextStatus == "READY" && p.ViewModel.Data.DisplayTakeButton, "READY");
        }

        /// <summary>
        /// Records whether CloseCommand called Close.
        /// </summary>
        private class Window : ICloseable
        {
            public bool Closed;
            public void Close() => Closed = true;
        }

        [Fact]
        public void Connect_ShowsTheSimulatorAndTheAirport()
        {
            using (var p = new ProgramHarness())
            {
                Assert.True(p.ViewModel.Data.DisplayConnectButton);
                Connect(p);
                Assert.Equal("Microsoft Flight Simulator X", p.ViewModel.Data.TextStatusBarFlightsim);
                Assert.StartsWith("CONNECTED TO FSUIPC 4.974", p.ViewModel.Data.TextStatusBarConnection);
                // Heathrow's 51.4775, -0.461389 in degrees, minutes and seconds: 0.4775° is 28'
                // 39" and 0.461389° is 27' 41".
                Assert.StartsWith("N51° 28' 39.000\", W000° 27' 41.000\" at ", p.ViewModel.Data.TextTrackerLocation);
                Assert.Equal("0.0 nm S of EGLL (London Heathrow)", p.ViewModel.Data.TextTrackerAirportLocation);
                Assert.False(p.ViewModel.Data.DisplayConnectButton);

                // parked and ready when the simulator goes: the connector gives up after 30 seconds
                p.ViewModel.Commands.BatonWingmanCommand.Execute(true);
                File.Delete(p.Sim.MemoryFile);
                SimulatorFile.WaitFor(() => p.ViewModel.Data.TextStatus == "CONNECTION LOST" && p.ViewModel.Data.DisplayResetButton, "the lost connection", 180);
                // Reset after a lost connection goes back to the unconnected state, not to READY.
                p.ViewModel.Commands.ResetCommand.Execute(null);
                Assert.Equal("NOT CONNECTED", p.ViewModel.Data.TextStatus);
                Assert.True(p.ViewModel.Data.DisplayConnectButton);
                Assert.False(ServiceLocator.Current.GetInstance<FSDuennaComTracker>().HasBaton);

                // After cleanup and disposal of the file there is no simulator, so the next
                // connect fails, shows its error and keeps the connect button.
                p.ViewModel.Cleanup();
                p.Sim.Dispose();
                p.ViewModel.Commands.ConnectCommand.Execute(null);
                Assert.True(p.ViewModel.Data.DisplayErrorMessage);
                Assert.True(p.ViewModel.Data.DisplayConnectButton);
                Assert.StartsWith("There was an error connecting to Flight Simulator.", p.ViewModel.Data.TextErrorMessage);
            }
        }

        [Fact]
        public void TakeFlyDrop_WritesTheValidationAndShowsTheReview()
        {
            using (var p = new ProgramHarness())
            {
                Connect(p);
                // false disables the autopilot, which the log records as DISABLED.
                p.ViewModel.Commands.AutopilotCommand.Execute(false);
                p.ViewModel.Commands.TakeCommand.Execute(null);
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "FLIGHT VALID" && p.ViewModel.Data.DisplayDropButton, "the flight");
                Assert.Equal("Departed from EGLL (London Heathrow)", p.ViewModel.Data.TextTrackerAirportLocation);

                p.Sim.SetSpeed(20);
                // Moving 0.011389° east at 51.48° N is about 0.011389 × cos 51.48° × 60 ≈ 0.43 nm,
                // which shows as 0.4 nm.
                p.Sim.SetPosition(51.4775, -0.45);
                p.WaitFor(() => p.ViewModel.Data.TextTrackerBaton.EndsWith("Distance: 0.4 nm"), "the distance flown");
                // While the aircraft moves at 20 kts, a drop asks for confirmation; answering No
                // keeps the flight.
                p.Dialog.Answer = DialogResult.No;
                p.ViewModel.Commands.DropCommand.Execute(null);
                Assert.Equal("Are you sure you wish to drop the baton?", p.Dialog.Shown.Single());
                Assert.True(p.ViewModel.Data.DisplayDropButton);

                p.Sim.SetSpeed(0);
                p.WaitFor(() => p.ViewModel.Data.TextTrackerLocation.EndsWith(" - 0.0 kts"), "the aircraft stopped");
                // Once stopped, the drop goes ahead without another question, so only one "Are you
                // sure" dialog appears in total.
                p.ViewModel.Commands.DropCommand.Execute(null);
                Assert.Single(p.Dialog.Shown, s => s.StartsWith("Are you sure"));
                Assert.True(p.ViewModel.Data.DisplayResetButton);
                // The review window and both log files exist as soon as the drop command returns.
                Assert.Equal(new[] { "Review" }, p.Windows.Shown);
                var textFile = Directory.GetFiles(p.OutputFolder, "flightlog_*.txt").Single();
                var text = File.ReadAllText(textFile);
                Assert.Contains("Flight Status :      FLIGHT VALID", text);
                Assert.Contains("Autopilot :          DISABLED", text);
                // The tracking placeholder the monitor's validation text carries has been replaced
                // before the log is written.
                Assert.DoesNotContain("@TRACKINGDATA@", text);
                // Deleted so that the second flight's log is the only text file left for Single at
                // the end.
                File.Delete(textFile);
                Assert.Single(Directory.GetFiles(p.OutputFolder, "flightlog_*.png"));
                // After the drop the status keeps the flight's result; only the drop button goes
                // away.
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "FLIGHT VALID" && !p.ViewModel.Data.DisplayDropButton, "the drop");

                p.ViewModel.Commands.ResetCommand.Execute(null);
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "READY", "the reset");
                Assert.Equal("NO ACTIVE FLIGHT", p.ViewModel.Data.TextTrackerBaton);
                Assert.False(p.ViewModel.Data.DisplayResetButton);

                // the second flight starts where the first ended, with the autopilot allowed again
                p.WaitFor(() => p.ViewModel.Data.TextTrackerAirportLocation == "0.4 nm E of EGLL (London Heathrow)", "the airport after the reset");
                p.ViewModel.Commands.TakeCommand.Execute(null);
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "FLIGHT VALID" && p.ViewModel.Data.DisplayDropButton, "the second flight");
                p.ViewModel.Commands.DropCommand.Execute(null);
                Assert.Contains("Autopilot :          ALLOWED", File.ReadAllText(Directory.GetFiles(p.OutputFolder, "flightlog_*.txt").Single()));
            }
        }

        [Fact]
        public void Toggles_ReachTheMonitor()
        {
            using (var p = new ProgramHarness())
            {
                Connect(p);
                // true arms the auto baton, shown as BATON ARMED; false returns to READY.
                p.ViewModel.Commands.AutoBatonCommand.Execute(true);
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "BATON ARMED", "the armed baton");
                p.ViewModel.Commands.AutoBatonCommand.Execute(false);
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "READY", "the disarmed baton");

                p.ViewModel.Commands.AutopilotCommand.Execute(false);
                p.ViewModel.Commands.TakeCommand.Execute(null);
                p.WaitFor(() => p.ViewModel.Data.TextStatus == "FLIGHT VALID", "the flight");
                // The same autopilot behaviour as the monitor test, reached here through the view
                // model's toggle.
                p.Sim.Write(0x07BC, 1u);
                p.WaitFor(() => Encoding.ASCII.GetString(p.Sim.Read(0x3380, 9)) == "FS Duenna", "the autopilot switched off");
                Assert.Equal(0u, BitConverter.ToUInt32(p.Sim.Read(0x07BC, 4), 0));
            }
        }

        [Fact]
        public void SyncTimeAndTopUpFuel_ReachTheSimulatorOrShowTheirError()
        {
            using (var p = new ProgramHarness())
            {
                // Before connecting, both commands fail and each shows its own error dialog, in
                // call order.
                p.ViewModel.Commands.SyncDateTimeCommand.Execute(null);
                p.ViewModel.Commands.TopUpFuelCommand.Execute(null);
                Assert.StartsWith("There was an error syncing the date/time.", p.Dialog.Shown[0]);
                Assert.StartsWith("There was an error topping up the fuel.", p.Dialog.Shown[1]);

                Connect(p);
                p.ViewModel.Commands.SyncDateTimeCommand.Execute(null);
                // Sync writes the current UTC year into the simulator.
                Assert.Equal(DateTime.UtcNow.Year, BitConverter.ToUInt16(p.Sim.Read(0x0240, 2), 0));
                p.ViewModel.Commands.TopUpFuelCommand.Execute(null);
                // Top-up also fills the second fuel field to 100 × 128 × 65536.
                Assert.Equal(100 * 128 * 65536, BitConverter.ToInt32(p.Sim.Read(0x0B94, 4), 0));
                // No new dialogs appear after connecting, so both commands succeeded.
                Assert.Equal(2, p.Dialog.Shown.Count);
            }
        }

        [Fact]
        public void Close_AsksFirst()
        {
            using (var p = new ProgramHarness())
            {
                var window = new Window();
                p.Dialog.Answer = DialogResult.No;
                // CloseCommand asks every time and closes the window only on Yes.
                p.ViewModel.Commands.CloseCommand.Execute(window);
                Assert.False(window.Closed);
                p.Dialog.Answer = DialogResult.Yes;
                p.ViewModel.Commands.CloseCommand.Execute(window);
                Assert.True(window.Closed);
                Assert.Equal(2, p.Dialog.Shown.Count);
            }
        }
    }

    [Collection("FSUIPC")]
    public class SettingsAndLogTests
    {
        [Fact]
        public void Settings_PersistAndACorruptFileIsReset()
        {
            // Runs inside a SimulatorFile, so XDG_CONFIG_HOME points into its temporary folder
            // during the isolated-storage work.
            using (new SimulatorFile())
                Settings_PersistAndACorruptFileIsResetInIsolatedStorage();
        }

        private static void Settings_PersistAndACorruptFileIsResetInIsolatedStorage()
        {
            var service = new SettingsService();
            // Starts from defaults, so the assertions see only what this test saves.
            service.ResetSettings();
            service.Settings.TrackingUsername = "pilot";
            service.Settings.VerboseLogging = true;
            service.SaveSettings();

            // A second instance shows the values come back from the store, not from memory.
            var loaded = new SettingsService();
            loaded.LoadSettings();
            Assert.Equal("pilot", loaded.Settings.TrackingUsername);
            Assert.True(loaded.Settings.VerboseLogging);

            // the program's own store, which is its assembly's
            var store = (IsolatedStorageFile)typeof(SettingsService).GetField("file", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loaded);
            // FileMode.Create truncates the saved settings and leaves just these three bytes.
            using (var stream = new IsolatedStorageFileStream("settings.xml", FileMode.Create, store))
                stream.Write(new byte[] { 60, 120, 0 }, 0, 3);
            // Loading the truncated file throws, and ResetSettings then restores the defaults
            // checked below.
            Assert.ThrowsAny<Exception>(() => loaded.LoadSettings());
            loaded.ResetSettings();
            Assert.Equal(string.Empty, loaded.Settings.TrackingUsername);
            Assert.False(loaded.Settings.VerboseLogging);
        }

        [Fact]
        public void Logger_WritesItsBannerAndInfoOnlyWhenVerbose()
        {
            var folder = Path.Combine(Path.GetTempPath(), "duenna_log_" + Guid.NewGuid().ToString("N"));
            try
            {
                // The logger creates a duenna_*.log file in the folder; Single below expects
                // exactly one.
                var logger = new DuennaLogger(folder);
                // The second argument marks an info entry, which is dropped until Verbose is set.
                logger.Log("hidden info", true, "Test");
                logger.Log("an entry", false, "Test");
                logger.Verbose = true;
                logger.Log("shown info", true, "Test");
                // Errors are written with the exception type in brackets and the message as a
                // separate line.
                logger.LogError(new InvalidOperationException("broken"), "Test");
                var log = File.ReadAllText(Directory.GetFiles(folder, "duenna_*.log").Single());
                Assert.StartsWith("********* FS Duenna Version", log);
                Assert.DoesNotContain("hidden info", log);
                Assert.Contains(" : Test : an entry", log);
                Assert.Contains(" : Test : shown info", log);
                Assert.Contains("Test : Exception - [InvalidOperationException]", log);
                Assert.Contains("Exception Message : broken", log);
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary log folder never outlives
                // the test.
                Directory.Delete(folder, true);
            }
        }
    }
}
