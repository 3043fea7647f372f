using Duenna.WPF.Model;

namespace Duenna.WPF.Interfaces
{
    /// <summary>
    /// Defines functionality of a settings service
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Stores Settings Data
        /// </summary>
        SettingsModal Settings { get; }

        /// <summary>
        /// Loads settings data into Settings object
        /// </summary>
        void LoadSettings();

        /// <summary>
        /// Persist Settings object to storage location
        /// </summary>
        void SaveSettings();
    }
}
