/*
 * Wires up the application at launch. It builds the simulator connector, settings, logger and map
 * builders, and runs the export and new-version checks. It then registers everything in a Unity
 * container and publishes that container through CommonServiceLocator. Order matters: settings
 * load before the logger, which reads its folder and verbosity from them. The locator is set last,
 * so nothing can be resolved from it until Start returns.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using CommonServiceLocator;
using EW.Duenna.Builders;
using EW.Duenna.Interfaces;
using EW.Duenna.Map;
using DORLERO.FlightSimulator.AirportFinder;
using DORLERO.FlightSimulator.Common.Connector;
using DORLERO.FlightSimulator.Common.Export;
using DORLERO.FlightSimulator.Common.Interfaces;
using Duenna.WPF.Interfaces;
using Duenna.WPF.Model;
using Duenna.WPF.Services;
using Duenna.WPF.Trackers;
using Duenna.WPF.ViewModel;
using Unity;

namespace Duenna.WPF
{
    static class Startup
    {
        /// <summary>
        /// Any exception from the logger setup is rethrown out of here. A failed settings load is
        /// recovered inside CreateSettingService.
        /// </summary>
        public static void Start(string[] args)
        {
            var uc = new UnityContainer();

            // create services
            var flightSimConnector = new FSUIPCConnector();
            var versionTracker = new FSDuennaSoftwareTracker();

            var settingsService = CreateSettingService();

            var logger = CreateLoggingService(settingsService.Settings);
          
            ISecret secret = new Secret();
            // The key bytes are decoded as ASCII back into a string for the map builder.
            var mapBoxBuilder = MapBoxBuilder.CreateBuilder(Encoding.ASCII.GetString(secret.MapBoxKey.ToArray()));

            // create monitor configuration
            var monitorConfig = new EW.Duenna.MonitorConfiguration
            {
                FlightSim = flightSimConnector,
                AirportFinder = new AirportFinder(),
                ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version,
                TextBuilder = TextBuilder.CreateBuilder(),
                ImageBuilder = ImageBuilder.CreateBuilder(mapBoxBuilder, null)
            };

            // The connector passed here is the same instance held by monitorConfig and registered
            // below. An attached exporter therefore sees the data from the connector the monitor
            // uses.
            CheckForExport(args, flightSimConnector, settingsService.Settings);
            CheckForNewVersion(versionTracker);

            uc.RegisterInstance(logger);
            uc.RegisterInstance(settingsService);
            uc.RegisterInstance<IFlightSimConnector>(flightSimConnector);
            // The tracker is registered both under IVersionChecker and under its own type, so both
            // resolve to this one instance.
            uc.RegisterInstance<IVersionChecker>(versionTracker);
            uc.RegisterInstance(monitorConfig);
            uc.RegisterInstance(versionTracker);
            uc.RegisterInstance(new FSDuennaComTracker());

            // Register the monitoring dependency
            uc.RegisterType<IMonitor, EW.Duenna.Monitor>();
            
            // RegisterType with no lifetime manager uses Unity's default transient lifetime, so
            // each resolve creates a new object.
            uc.RegisterType<IWindowFactory, WindowFactory>();
            uc.RegisterType<IWindowManager, WindowManager>();
            uc.RegisterType<IDialogService, DialogService>();
            uc.RegisterType<IOService, FileDialogService>();
            uc.RegisterType<MainViewModel>();
            uc.RegisterType<AboutViewModel>();
            uc.RegisterType<ReviewViewModel>();
            uc.RegisterType<SettingsViewModel>();

            // The Unity container is exposed through CommonServiceLocator, where App.xaml.cs also
            // reads the logger.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(uc));
        }
      
        private static void CheckForNewVersion(IVersionChecker versionChecker)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            try
            {
                var newVersion = versionChecker.CheckVersion();
                if (newVersion > version)
                {
                    MessageBox.Show(
                        $"A new version of FS Duenna has been released.\r\n\r\nCurrent Version : {version}\r\nNew Version : {newVersion}\r\n\r\nPlease visit http://flightsim-tracker.example to update to the latest version",
                        "FS Duenna", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception)
            {
                // eat this because we do not want to upset the user about version issues
            }
        }

        private static void CheckForExport(string[] args, FSUIPCConnector sim, SettingsModal settings)
        {
            // The match is against whole arguments, ignoring case. "ExportData" matches, but
            // "-exportdata" does not.
            if (args.Contains("exportdata", System.StringComparer.InvariantCultureIgnoreCase))
            {
                MessageBox.Show(
                    "Export Data function has been activated.  This will generate a large csv file containing all the FSUIPC output, this file is only written on Duenna Exit, therefore the memory needed for Duenna will expand during use.  Please do not run Duenna in this mode for very long as it may cause performance degradation.  Thank you",
                    "FS Duenna Export Data", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // The exporter is given the settings' FileOutputLocation as its output folder.
                var exporter = new FSExport(settings.FileOutputLocation);
                sim.AttachExporter(exporter);
            }
        }

        private static ILogger CreateLoggingService(SettingsModal settings)
        {
            try
            {
                return new DuennaLogger(settings.FileOutputLocation) { Verbose = settings.VerboseLogging };
            }
            catch (System.Exception ex)
            {
                // if we can't log then something is wrong (usually file permissions)
                MessageBox.Show(
                    $"There was an error accessing the program log location.\r\n\r\nError : {ex.Message}",
                    "FS Duenna Logger Exception", MessageBoxButton.OK, MessageBoxImage.Hand);

                // The exception is rethrown after the message, so Start does not finish and no
                // services are registered.
                throw;
            }

        }

        /// <summary>
        /// If loading fails, the settings are reset to defaults and the same service is returned.
        /// An exception from ResetSettings is not caught here.
        /// </summary>
        private static ISettingsService CreateSettingService()
        {
            var settingsService = new SettingsService();
            try
            {
                // load the settings
                settingsService.LoadSettings();
            }
            catch (System.Exception ex)
            {
                // Try loading the settings...if this fails then they are corrupt...so it is easier just to reset them
                MessageBox.Show(
                    $"There was an error accessing the program settings. Settings will be reset.\r\n\r\nError : {ex.Message}",
                    "FS Duenna Exception", MessageBoxButton.OK, MessageBoxImage.Hand);

                //reset them
                settingsService.ResetSettings();
            }

            return settingsService;
        }
    }
}
