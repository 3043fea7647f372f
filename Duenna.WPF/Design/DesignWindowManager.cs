using System.Windows;
using Duenna.WPF.Interfaces;

namespace Duenna.WPF.Design
{
    /// <summary>
    /// Design time WindowManager, doesn't do anything
    /// </summary>
    internal class DesignWindowManager : IWindowManager
    {
        /// <summary>
        /// Every call is ignored so design-time view models can request windows without opening
        /// anything.
        /// </summary>
        public void CloseWindow(string view)
        {
        }

        public void ShowModalDialog(string view)
        {
        }

        public void ShowWindow(string view)
        {
        }
    }
}
