/*
 * Design-time ISettingsService. LoadSettings and SaveSettings do nothing, so Settings keeps the
 * values of a freshly constructed SettingsModal.
 */
using Duenna.WPF.Interfaces;
using Duenna.WPF.Model;

namespace Duenna.WPF.Design
{
    /// <summary>
    /// Used for Desgin time
    /// </summary>
    internal class DesignSettings : ISettingsService
    {
        public SettingsModal Settings { get; }

        public DesignSettings()
        {
            Settings = new SettingsModal();
        }

        public void LoadSettings()
        {
        }

        public void SaveSettings()
        {
        }
    }
}
