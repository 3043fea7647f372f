using Duenna.WPF.Interfaces;
using System.Windows;

namespace Duenna.WPF.Services
{
    /// <summary>
    /// Opens windows by name, each one owned by the main window.
    /// </summary>
    internal class WindowManager : IWindowManager
    {
        private readonly IWindowFactory windowFactory;

        public WindowManager(IWindowFactory factory)
        {
            windowFactory = factory;
        }

        /// <summary>
        /// Closes a newly created window rather than one already open.
        /// </summary>
        public void CloseWindow(string view)
        {
            var window = GetWindow(view);
            window.Close();
        }

        /// <summary>
        /// Blocks until the dialog is closed.
        /// </summary>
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
            return window;
        }
    }
}
