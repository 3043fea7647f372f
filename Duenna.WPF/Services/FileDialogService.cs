/*
 * Wraps two modal pickers behind IOService: a WPF open-file dialog limited to one existing .cfg
 * file, and a Windows Forms folder browser. Each returns the chosen path, or an empty string when
 * the user cancels, so callers test for empty rather than null.
 */
using Duenna.WPF.Interfaces;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Duenna.WPF.Services
{
    internal class FileDialogService : IOService
    {
        public string ShowFileDialog()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                DefaultExt = "*.cfg",
                Multiselect = false,
                Filter = "Config Files|*.cfg",
                CheckFileExists = true,
                CheckPathExists = true
            };

            var result = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool; only true means a file was accepted.
            if (result.HasValue && result.Value)
            {
                return openFileDialog.FileName;
            }

            return string.Empty;
        }

        public string ShowFolderBrowserWindow()
        {
            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = "Please Select Folder for data files to be output",
                ShowNewFolderButton = false
            };

            var result = folderBrowserDialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return folderBrowserDialog.SelectedPath;
            }

            return string.Empty;
        }
    }
}
