/*
 * Creates windows through the factory, makes each one owned by the application's main window, and
 * remembers the latest window per view name so that CloseWindow can find it. ShowWindow returns at
 * once, while ShowModalDialog blocks until the window closes.
 */
using Duenna.WPF.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Duenna.WPF.Services
{
    internal class WindowManager : IWindowManager
    {
        private readonly IWindowFactory windowFactory;
        private readonly IDictionary<string, Window> openWindows = new Dictionary<string, Window>(StringComparer.InvariantCultureIgnoreCase);

        public WindowManager(IWindowFactory factory)
        {
            windowFactory = factory;
        }

        /// <summary>
        /// Closes the window last opened for the view, if it is still open.
        /// </summary>
        public void CloseWindow(string view)
        {
            if (openWindows.TryGetValue(view, out var window))
                window.Close();
        }

        public void ShowModalDialog(string view)
        {
            var window = GetWindow(view);
            window.ShowDialog();
        }

        public void ShowWindow(string view)
        {
            var window = GetWindow(view);
            window.Show();
            window.Activate();
        }

        private Window GetWindow(string view)
        {
            var window = windowFactory.CreateWindow(view);
            window.Owner = Application.Current.MainWindow;
            window.ShowActivated = true;
            // A later window for the same view replaces the entry, so only the newest is tracked;
            // an older one stays open but is no longer reachable by name.
            openWindows[view] = window;
            window.Closed += (s, e) =>
            {
                // Removes the entry only if it still points at this window, so closing an older
                // window of the same view keeps the newer one's entry.
                if (openWindows.TryGetValue(view, out var open) && open == window)
                    openWindows.Remove(view);
            };
            return window;
        }
    }
}
