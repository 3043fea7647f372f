/*
 * Mirrors MessageBoxResult value for value, so a cast turns a message-box result into a
 * DialogResult.
 */
using System.Windows;

namespace Duenna.WPF.Services
{
    public enum DialogResult
    {
        Cancel = MessageBoxResult.Cancel,
        No = MessageBoxResult.No,
        None = MessageBoxResult.None,
        OK = MessageBoxResult.OK,
        Yes = MessageBoxResult.Yes
    }
}
