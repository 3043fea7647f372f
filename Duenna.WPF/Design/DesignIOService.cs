/*
 * Design-time IOService; both methods open nothing and return an empty string.
 */
using Duenna.WPF.Interfaces;

namespace Duenna.WPF.Design
{
    internal class DesignIOService : IOService
    {
        public string ShowFileDialog()
        {
            return "";
        }

        public string ShowFolderBrowserWindow()
        {
            return "";
        }
    }
}
