using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DORLERO.FlightSimulator.Common.Interfaces;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Threading;

namespace Duenna.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// This stays null when another instance owns the mutex, so App_Exit will not release a
        /// mutex this process never got.
        /// </summary>
        private Mutex instanceMutex = null;
        
        static App()
        {
            // This must run before any use of DispatcherHelper.UIDispatcher, which App_Startup
            // calls.
            DispatcherHelper.Initialize();
        }

        public App()
        {
            this.Startup += this.App_Startup;
            this.Exit += this.App_Exit;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // A fixed en-US culture makes number and date formatting the same on every machine.
            CultureInfo culture = new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            //run single instance mutex
            var instanceGuid = $"{Environment.MachineName}_{Environment.UserName}_{Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name)}"; //unique per windows machine and user
            // The name combines machine, user and assembly, so one copy can run per user. Passing
            // true takes ownership right away when the mutex is new.
            this.instanceMutex = new Mutex(true, instanceGuid, out var isNewInstance);

            if (!isNewInstance)
            {
                this.instanceMutex = null;
                //The application is already running
                MessageBox.Show("You may only run one instance of this application.", "FS-DUENNA", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Shutdown happens after the message, and the return skips all the handler and
                // container setup.
                Application.Current.Shutdown();
                return;
            }

            //Centrally handle uncaught exceptions
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
            DispatcherHelper.UIDispatcher.UnhandledException += this.UIDispatcher_UnhandledException;
            // The full command line is passed on, with the executable path first. Only the
            // exportdata search reads it.
            Duenna.WPF.Startup.Start(Environment.GetCommandLineArgs());
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            // A thread must own a mutex to release it. Only the first instance holds this one.
            if (this.instanceMutex != null)
            {
                this.instanceMutex.ReleaseMutex();
            }
        }
        
        private void UIDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.GlobalExceptionShowException(e.Exception);
            // Handled stops WPF's default crash. The app then shuts down anyway, after showing the
            // message.
            e.Handled = true;
            Application.Current.Shutdown();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception, so ex can be null. The null access then
            // throws, and the catch below absorbs it.
            var ex = e.ExceptionObject as Exception;
            this.GlobalExceptionShowException(ex);
            // The exception may come from a worker thread, and Shutdown must run on the UI thread.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        private void GlobalExceptionShowException(Exception ex)
        {
            try
            {
                string messageText = "An unhandled exception has occured:\r\n\r\nError Message : {0}";
                // The {1} placeholder is added only when an inner exception exists, so
                // string.Format never gets a missing argument.
                if (ex.InnerException != null)
                {
                    messageText += "\r\nInner Exception : {1}";
                }

                // The logger is read from the ServiceLocator that Startup sets. Any failure here,
                // or while showing the message, is swallowed so the handler itself never throws.
                var logger = ServiceLocator.Current.GetInstance<ILogger>();
                logger.LogError(ex, "GlobalExceptionShowException");

                MessageBox.Show(string.Format(messageText, ex.Message, ex.InnerException?.Message), "FS Duenna Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                // we can't do anything more
            }
        }
    }
}
