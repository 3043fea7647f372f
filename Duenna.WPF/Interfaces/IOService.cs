/*
 * Abstraction for folder and file pickers; each call returns a string.
 */
namespace Duenna.WPF.Interfaces
{
    public interface IOService
    {
        string ShowFolderBrowserWindow();
        string ShowFileDialog();
    }
}
