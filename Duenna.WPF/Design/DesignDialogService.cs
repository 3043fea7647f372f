/*
 * Design-time IDialogService that never shows a message box.
 */
using Duenna.WPF.Interfaces;
using Duenna.WPF.Services;

namespace Duenna.WPF.Design
{
    /// <summary>
    /// DesignTime dialog service used for displaying message boxes
    /// </summary>
    public sealed class DesignDialogService : IDialogService
    {
        public DialogResult ShowError(string dialogText, string dialogCaption)
        {
            // Returns OK without showing anything, so code branching on the result takes its OK
            // path.
            return DialogResult.OK;
        }

        public DialogResult ShowMessage(string dialogText, string dialogCaption, DialogButton dialogButton, DialogIcon dialogIcon)
        {
            return DialogResult.OK;
        }
    }
}
