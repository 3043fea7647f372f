/*
 * Builds the program's main view model inside a Unity container registered much like the real
 * startup, but with recording dialog and window services, so tests can drive it and inspect what
 * it would have shown. The constructor has a fixed order. It starts the shared services and
 * initializes the dispatcher, then positions the simulator. Next it resets and saves the settings
 * with the caller's tweak and reads them back. Only then does it register every instance, set the
 * global service locator and resolve MainViewModel. Dispose cleans up the view model before
 * releasing the simulator file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonServiceLocator;
using Duenna.WPF.Interfaces;
using Duenna.WPF.Services;
using Duenna.WPF.ViewModel;
using GalaSoft.MvvmLight.Threading;
using System.Drawing;
using System.Linq;
using System.Text;
using DORLERO.FlightSimulator.Common.Connector;
using DORLERO.FlightSimulator.Common.Interfaces;
using Duenna.WPF;
using Duenna.WPF.Trackers;
using EW.Duenna;
using EW.Duenna.Builders;
using EW.Duenna.Interfaces;
using EW.Duenna.Map;
using Unity;

namespace Duenna.Tests.WPF
{
    /// <summary>
    /// The program with Startup's registrations, on the FSUIPC stand-in, with only the WPF dialogs
    /// and windows replaced (Startup itself shows message boxes, which Mono can't load). Settings
    /// live in isolated storage, which Mono keeps under the simulator file's application data.
    /// </summary>
    internal sealed class ProgramHarness : IDisposable
    {
        public SimulatorFile Sim { get; } = new SimulatorFile();
        /// <summary>
        /// Each harness owns its own SimulatorFile, so log files written here are kept apart from
        /// those of other harnesses; TrackingTests relies on exactly one flight log appearing here.
        /// </summary>
        public string OutputFolder => Path.Combine(Sim.Folder, "output");
        public TestDialogService Dialog { get; } = new TestDialogService();
        public TestWindowManager Windows { get; } = new TestWindowManager();
        public MainViewModel ViewModel { get; }

        public ProgramHarness(Action<SettingsService> settings = null)
        {
            Services.EnsureStarted();
            // MVVM Light's DispatcherHelper must be initialized before any view model code
            // marshals work to the UI thread through it.
            DispatcherHelper.Initialize();
            // TrackingTests expects the closest airport to this position to come back as "EGLL".
            Sim.SetPosition(51.4775, -0.461389);
            var service = new SettingsService();
            // Resetting first means the caller's callback is applied over reset values, not over
            // whatever an earlier harness saved.
            service.ResetSettings();
            service.Settings.FileOutputLocation = OutputFolder;
            settings?.Invoke(service);
            service.SaveSettings();

            // Saving and then loading means the container sees the values as read back from
            // storage, not the in-memory edits.
            service.LoadSettings();

            var uc = new UnityContainer();
            var flightSimConnector = new FSUIPCConnector();
            var versionTracker = new FSDuennaSoftwareTracker();
            // The logger reads the output location and verbosity once, when it is built, so it
            // uses the values just loaded.
            uc.RegisterInstance<ILogger>(new DuennaLogger(service.Settings.FileOutputLocation) { Verbose = service.Settings.VerboseLogging });
            uc.RegisterInstance<ISettingsService>(service);
            // The same connector instance is resolved through this interface and is also handed to
            // MonitorConfiguration, so the monitor and the view model share one simulator
            // connection.
            uc.RegisterInstance<IFlightSimConnector>(flightSimConnector);
            uc.RegisterInstance<IVersionChecker>(versionTracker);
            uc.RegisterInstance(new MonitorConfiguration
            {
                FlightSim = flightSimConnector,
                AirportFinder = new DORLERO.FlightSimulator.AirportFinder.AirportFinder(),
                ApplicationVersion = typeof(MainViewModel).Assembly.GetName().Version,
                TextBuilder = TextBuilder.CreateBuilder(),
                ImageBuilder = ImageBuilder.CreateBuilder(MapBoxBuilder.CreateBuilder(Encoding.ASCII.GetString(new Secret().MapBoxKey.ToArray())), (Image)null)
            });
            // versionTracker is registered both as IVersionChecker and as its concrete type, so
            // both resolutions return the same object.
            uc.RegisterInstance(versionTracker);
            uc.RegisterInstance(new FSDuennaComTracker());
            // IMonitor is registered as a type, not an instance, so Unity builds a new Monitor on
            // each resolution.
            uc.RegisterType<IMonitor, EW.Duenna.Monitor>();
            uc.RegisterInstance<IWindowManager>(Windows);
            uc.RegisterInstance<IDialogService>(Dialog);
            uc.RegisterType<MainViewModel>();
            // The service locator is process-wide, so each new harness replaces the previous
            // provider; TrackingTests' ServiceLocator.Current calls reach whichever harness was
            // built last.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(uc));
            ViewModel = ServiceLocator.Current.GetInstance<MainViewModel>();
        }

        public void WaitFor(Func<bool> condition, string what) => SimulatorFile.WaitFor(condition, what);

        public void Dispose()
        {
            // The view model is cleaned up before the simulator file it reads from is released.
            ViewModel.Cleanup();
            Sim.Dispose();
        }
    }

    /// <summary>
    /// Records every dialog text instead of showing it. Errors always answer OK, and messages
    /// answer with Answer, which defaults to Yes.
    /// </summary>
    internal sealed class TestDialogService : IDialogService
    {
        public readonly List<string> Shown = new List<string>();
        public DialogResult Answer = DialogResult.Yes;

        public DialogResult ShowError(string dialogText, string dialogCaption)
        {
            // Dialogs can be raised from background work while a test polls Shown, so additions
            // take a lock on the list.
            lock (Shown) Shown.Add(dialogText);
            return DialogResult.OK;
        }

        public DialogResult ShowMessage(string dialogText, string dialogCaption, DialogButton dialogButton, DialogIcon dialogIcon)
        {
            lock (Shown) Shown.Add(dialogText);
            return Answer;
        }
    }

    /// <summary>
    /// Records the view names of modal dialogs and windows. Closing a window does nothing, and
    /// unlike TestDialogService the list is not locked.
    /// </summary>
    internal sealed class TestWindowManager : IWindowManager
    {
        public readonly List<string> Shown = new List<string>();

        public void CloseWindow(string view) { }
        public void ShowModalDialog(string view) => Shown.Add(view);
        public void ShowWindow(string view) => Shown.Add(view);
    }
}
