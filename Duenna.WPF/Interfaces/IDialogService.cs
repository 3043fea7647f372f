/*
 * Message-box abstraction returning DialogResult; DesignDialogService implements it and always
 * answers OK.
 */
using Duenna.WPF.Services;

namespace Duenna.WPF.Interfaces
{
    public interface IDialogService
    {
        DialogResult ShowError(string dialogText, string dialogCaption);
        DialogResult ShowMessage(string dialogText, string dialogCaption, DialogButton dialogButton, DialogIcon dialogIcon);
    }
}
