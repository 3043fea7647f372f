/*
 * Mirrors MessageBoxButton value for value, so a plain cast converts in either direction.
 */
using System.Windows;

namespace Duenna.WPF.Services
{
    public enum DialogButton
    {
        OK = MessageBoxButton.OK,
        OKCancel = MessageBoxButton.OKCancel,
        YesNo = MessageBoxButton.YesNo,
        YesNoCancel = MessageBoxButton.YesNoCancel
    }
}
