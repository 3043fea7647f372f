/*
 * Shows WPF message boxes behind IDialogService by casting the app's dialog enums to
 * MessageBoxButton and MessageBoxImage, and the MessageBoxResult back to DialogResult, so their
 * numeric values must line up.
 */
using Duenna.WPF.Interfaces;
using System.Windows;

namespace Duenna.WPF.Services
{
    public sealed class DialogService : IDialogService
    {
        public DialogResult ShowError(string dialogText, string dialogCaption)
        {
            return (DialogResult)System.Windows.MessageBox.Show(dialogText, dialogCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public DialogResult ShowMessage(string dialogText, string dialogCaption, DialogButton dialogButton, DialogIcon dialogIcon)
        {
            return (DialogResult)System.Windows.MessageBox.Show(dialogText, dialogCaption, (MessageBoxButton)dialogButton, (MessageBoxImage)dialogIcon);
        }
    }
}
