using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rennonex.Debug;

namespace Rennonex
{
    /// <summary>
    /// User preferences, kept as a JSON file under the roaming application data folder. Every set
    /// writes the file, so nothing is lost when the program ends abruptly.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static Settings _instance;
        /// <summary>
        /// Keys are property names supplied by CallerMemberName. Renaming a property loses its
        /// stored value, and its default applies again.
        /// </summary>
        private readonly Dictionary<string, JToken> _values;

        /// <summary>
        /// Settable, but the constructor reads it only once, so a new path must be set before
        /// Instance is first used.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rennonex", "settings.json");

        public static Settings Instance => _instance ?? (_instance = new Settings());

        public event EventHandler SettingsChanged;

        private Settings()
        {
            try
            {
                // A file that holds only JSON null deserializes to null and is then treated like a
                // missing file.
                _values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) : null;
            }
            catch (Exception e)
            {
                Log.Error("Failed to read the settings: " + e.Message, e);
            }

            // After a failed read every property returns its default. The next Set overwrites the
            // unreadable file with only that value.
            _values = _values ?? new Dictionary<string, JToken>();
        }

        public bool AllowBalloons { get => Get(true); set => Set(value); }
        public bool AllowSimultaneousDownloads { get => Get(true); set => Set(value); }
        public bool AllowSounds { get => Get(true); set => Set(value); }
        public bool CheckForUpdates { get => Get(true); set => Set(value); }
        public CloseAppActions CloseAppAction { get => Get(default(CloseAppActions)); set => Set(value); }
        /// <summary>
        /// Neither folder property stores its fallback path. The fallback folder is created on disk
        /// each time the property is read.
        /// </summary>
        public string DefaultAudiosDownloadFolder { get => Get<string>(null) ?? DefaultFolder(Environment.SpecialFolder.MyMusic, "Music"); set => Set(value); }
        public string DefaultVideosDownloadFolder { get => Get<string>(null) ?? DefaultFolder(Environment.SpecialFolder.MyVideos, "Videos"); set => Set(value); }
        public bool DeleteDownloadToTrash { get => Get(false); set => Set(value); }
        /// <summary>Null means the option is not available (free mode).</summary>
        public bool? EmbedSubtitlesInVideo { get => Get<bool?>(null); set => Set(value); }
        public bool? EnableHardwareAcceleration { get => Get<bool?>(null); set => Set(value); }
        public bool EnumeratePlaylist { get => Get(false); set => Set(value); }
        public string LanguageCode { get => Get("en-US"); set => Set(value); }
        public string LogFileName => Log.FilePath;
        public int MaxSimultaneousDownloads { get => Get(3); set => Set(value); }
        /// <summary>
        /// Null until an option has been picked. The settings combo then leaves its selection
        /// empty.
        /// </summary>
        public PlaylistFolderOptions? PlaylistFolderOption { get => Get<PlaylistFolderOptions?>(null); set => Set(value); }
        public bool RememberLastQualityUsed { get => Get(false); set => Set(value); }
        public bool RemoveAllFinishedFiles { get => Get(false); set => Set(value); }
        public bool RunSearchOnEnterKey { get => Get(true); set => Set(value); }
        public bool ShowVideoOrPlaylistPreferenceTooltip { get => Get(true); set => Set(value); }
        public bool TrialActivated { get => Get(false); set => Set(value); }
        public bool TrialRequested { get => Get(false); set => Set(value); }
        /// <summary>Page shown in the free-mode ad banners; the stand-in ad page on this machine.</summary>
        public string AdsUrl { get => Get("http://127.0.0.1:8765/ads/banner.html"); set => Set(value); }

        /// <summary>
        /// Also registers or removes the program in the current user's Run key.
        /// </summary>
        public bool StartWithWindows
        {
            get => Get(false);
            set
            {
                // Stored before the Run key is touched, so the setting changes even when the
                // registry write fails.
                Set(value);
                try
                {
                    // The path is quoted, so a path containing spaces still starts the right
                    // executable.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                    {
                        if (value)
                            key.SetValue("Rennonex", "\"" + System.Windows.Forms.Application.ExecutablePath + "\"");
                        else
                            key.DeleteValue("Rennonex", false);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed to change the start with Windows entry: " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Set never raises this. Callers raise it once, after a batch of changes.
        /// </summary>
        public void RaiseSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            try
            {
                string json;
                // Only serialization holds the lock. The file is written outside it.
                lock (_values)
                {
                    json = JsonConvert.SerializeObject(_values, Formatting.Indented);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, json);
            }
            catch (Exception e)
            {
                Log.Error("Failed to save the settings: " + e.Message, e);
            }
        }

        private T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            lock (_values)
            {
                // A key stored as JSON null returns null for nullable and reference types, not
                // defaultValue. EnableHardwareAcceleration set to null reads back as null, not as
                // its default.
                return _values.TryGetValue(name, out JToken token) ? token.ToObject<T>() : defaultValue;
            }
        }

        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (_values)
            {
                // Null is written as an explicit JSON null, so the key stays present and the
                // getter does not fall back to its default.
                _values[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }

            Save();
        }

        private static string DefaultFolder(Environment.SpecialFolder folder, string name)
        {
            string path = Environment.GetFolderPath(folder);

            // GetFolderPath returns an empty string when the special folder is not set up. For
            // example, a missing Music folder gives UserProfile\Music.
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), name);

            // Does nothing when the folder already exists.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
