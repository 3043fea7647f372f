/*
 * Keeps the app's settings object and persists it as XML in per-user, per-assembly isolated
 * storage. LoadSettings reads the file when it exists and otherwise falls back to the defaults
 * from ResetSettings; SaveSettings writes the current object, replacing the file. Settings stays
 * null until LoadSettings or ResetSettings runs, so one of them must come before the property is
 * used or saved.
 */
using Duenna.WPF.Interfaces;
using Duenna.WPF.Model;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace Duenna.WPF.Services
{
    internal class SettingsService : ISettingsService
    {
        public SettingsModal Settings { get; private set; }

        private IsolatedStorageFile file;
        private const string SETTINGS_FILENAME = "settings.xml";

        public SettingsService()
        {
            this.file = IsolatedStorageFile.GetUserStoreForAssembly();
        }

        public void LoadSettings()
        {
            if (file.FileExists(SETTINGS_FILENAME))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(SettingsModal));
                // Exceptions from opening the file or from deserializing it reach the caller.
                using (var stream = new IsolatedStorageFileStream(SETTINGS_FILENAME, FileMode.Open, file))
                {
                    Settings = (SettingsModal)deserializer.Deserialize(stream);
                }
            }
            else
            {
                ResetSettings();
            }
        }

        public void SaveSettings()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SettingsModal));
            // FileMode.Create truncates an existing file, so a shorter document leaves no old
            // trailing bytes.
            using (var stream = new IsolatedStorageFileStream(SETTINGS_FILENAME, FileMode.Create, file))
            {
                serializer.Serialize(stream, Settings);
            }
        }

        public void ResetSettings()
        {
            Settings = new SettingsModal()
            {
                ConnectAutomatically = false,
                FileOutputLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FS-Duenna"),
                VerboseLogging = false,
                EnableFlightTracking = false,
                PrivateTracking = false,
                TrackingEventHash = string.Empty,
                TrackingEventName = string.Empty,
                TrackingPassword = string.Empty,
                TrackingTeam = string.Empty,
                TrackingUsername = string.Empty,
            };
        }
    }
}
