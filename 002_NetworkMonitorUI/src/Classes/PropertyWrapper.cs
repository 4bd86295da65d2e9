/*
 * AppSettings stores every option of the program as a user-scoped setting under its own property
 * name, read through the base class indexer and starting from the string in its
 * DefaultSettingValue attribute until a saved value exists. Every PropertyWrapper hands out one
 * static instance, so a value set in one part of the program, and its PropertyChanged event, is
 * seen by all others; Save writes the current values for the user.
 */
using System.Configuration;

namespace NetworkMonitor.Classes
{
    /// <summary>
    /// Gives every part of the program the one shared settings object.
    /// </summary>
    public class PropertyWrapper
    {
        /// <summary>
        /// Created once for the process by the static initializer, before any PropertyWrapper first
        /// reads it.
        /// </summary>
        private static readonly AppSettings appSettings = new();

        public AppSettings AppSettings => appSettings;
    }

    /// <summary>
    /// The user's stored settings, one for each control of the settings panel. Save() persists them.
    /// </summary>
    public sealed class AppSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// TurnDarkMode writes and saves this when the mode changes after start-up.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DarkMode { get => (bool)this[nameof(DarkMode)]; set => this[nameof(DarkMode)] = value; }

        /// <summary>
        /// When false, the chart panel and its options are hidden and ticks take no traffic
        /// samples.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LiveChart { get => (bool)this[nameof(LiveChart)]; set => this[nameof(LiveChart)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DisableGraphAnimation { get => (bool)this[nameof(DisableGraphAnimation)]; set => this[nameof(DisableGraphAnimation)] = value; }

        /// <summary>
        /// The chart keeps at most this many samples; with 30, the x step is the canvas width
        /// divided by 29.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")]
        public int GraphSamplingPoints { get => (int)this[nameof(GraphSamplingPoints)]; set => this[nameof(GraphSamplingPoints)] = value; }

        /// <summary>
        /// When true, each tick reloads the adapter list with fresh link speeds.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoUpdateAdapterSpeed { get => (bool)this[nameof(AutoUpdateAdapterSpeed)]; set => this[nameof(AutoUpdateAdapterSpeed)] = value; }

        /// <summary>
        /// When false, ticks clear any shown warning and read no adapters for it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LowSpeedWarning { get => (bool)this[nameof(LowSpeedWarning)]; set => this[nameof(LowSpeedWarning)] = value; }

        /// <summary>
        /// Compared with a strict less-than, so an adapter receiving exactly 20 Mbps is not slow.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("20")]
        public int LowWifiSpeedWarningMbps { get => (int)this[nameof(LowWifiSpeedWarningMbps)]; set => this[nameof(LowWifiSpeedWarningMbps)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LowWifiSpeedWarningNotificationTaskbar { get => (bool)this[nameof(LowWifiSpeedWarningNotificationTaskbar)]; set => this[nameof(LowWifiSpeedWarningNotificationTaskbar)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LowWifiSpeedWarningNotificationCenter { get => (bool)this[nameof(LowWifiSpeedWarningNotificationCenter)]; set => this[nameof(LowWifiSpeedWarningNotificationCenter)] = value; }

        /// <summary>
        /// When true, closing the window clears the app's toast history.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LowWifiSpeedWarningNotificationClearOnExit { get => (bool)this[nameof(LowWifiSpeedWarningNotificationClearOnExit)]; set => this[nameof(LowWifiSpeedWarningNotificationClearOnExit)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LowWifiSpeedWarningNotificationSound { get => (bool)this[nameof(LowWifiSpeedWarningNotificationSound)]; set => this[nameof(LowWifiSpeedWarningNotificationSound)] = value; }

        /// <summary>
        /// The refresh interval in seconds.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int TimerInterval { get => (int)this[nameof(TimerInterval)]; set => this[nameof(TimerInterval)] = value; }

        /// <summary>
        /// A change to this makes the main window reload the adapters with a fresh scan.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FilterHyperV { get => (bool)this[nameof(FilterHyperV)]; set => this[nameof(FilterHyperV)] = value; }
    }
}
