/*
 * Shows, closes or modally shows windows picked by a view name.
 */
namespace Duenna.WPF.Interfaces
{
    public interface IWindowManager
    {
        void ShowWindow(string view);
        void CloseWindow(string view);
        void ShowModalDialog(string view);
    }
}
