/*
 * The window reads the adapters on a background task, shows them in a list and keeps one chosen
 * adapter, which the info panel shows and whose traffic the live chart plots. Choosing an adapter
 * clears the chart and opens its panel; only one of the list, info and settings panels is visible
 * at a time. Each tick of the refresh timer samples the chosen adapter's traffic and, depending on
 * the settings, rereads all adapters to update link speeds and to raise the low Wi-Fi speed
 * warning. Settings come from the shared AppSettings instance, and changing FilterHyperV triggers
 * a full rescan.
 */
using Common;
using Microsoft.Toolkit.Uwp.Notifications;
using NetworkMonitor.Classes;
using NetworkMonitor.Classes.DLNetworkInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using W10NativeWifi;

namespace NetworkMonitor.UI
{
    /// <summary>
    /// Interaction logic for MainWindowV2.xaml: the adapter list, its panels and the live chart.
    /// </summary>
    public partial class MainWindowV2 : Window
    {
        /// <summary>
        /// The same logger goes to NativeWifi, the info panel and the About window.
        /// </summary>
        internal DlTraceLogger Log { get; } = new();
        private readonly AppSettings AppSettings = new PropertyWrapper().AppSettings;
        private readonly NativeWifi nativeWifi;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so its handler may touch controls directly;
        /// SaveSliderValue sets its interval and starts it.
        /// </summary>
        private readonly DispatcherTimer refreshTimer = new();
        /// <summary>
        /// Runs since the Wi-Fi scan was read, so the info panel adds it to the scanned uptime.
        /// </summary>
        private readonly Stopwatch stopwatchScan = new();
        /// <summary>
        /// Kept across ticks, because it must remember whether the speed was already low.
        /// </summary>
        private readonly LowWifiSpeedWarning lowWifiSpeedWarning = new();
        /// <summary>
        /// Bytes per second, oldest first; both lists always grow and shrink together.
        /// </summary>
        private readonly List<double> receivedSamples = new();
        private readonly List<double> sentSamples = new();
        /// <summary>
        /// The adapter last chosen in the list, whose traffic the chart shows.
        /// </summary>
        private NicUsage chosenAdapter;
        /// <summary>
        /// Set during a tick's awaits, so a tick arriving before the read finishes returns at once.
        /// </summary>
        private bool isRefreshing;

        public MainWindowV2()
        {
            // Named controls exist only after InitializeComponent, so the info panel is wired up
            // after it.
            InitializeComponent();
            nativeWifi = new NativeWifi(Log);
            AdapterInfo.Log = Log;
            AdapterInfo.StopwatchUptime = stopwatchScan;
            refreshTimer.Tick += RefreshTimer_Tick;
            // Subscribed on the shared settings, so a change made in the settings panel reaches
            // this window.
            AppSettings.PropertyChanged += AppSettings_PropertyChanged;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsPanel.InitSettings();
            // true forces a fresh Wi-Fi scan and restarts the uptime stopwatch.
            await LoadAdaptersAsync(true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stopped first so no tick runs while the window closes.
            refreshTimer.Stop();
            AppSettings.Save();
            if (AppSettings.LowWifiSpeedWarningNotificationClearOnExit)
                ToastNotificationManagerCompat.History.Clear();
        }

        private async void AppSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only FilterHyperV changes which adapters are listed, so only it reloads them.
            if (e.PropertyName == nameof(AppSettings.FilterHyperV))
                await LoadAdaptersAsync(true);
        }

        #region Adapters

        private Task<List<NicUsage>> ReadAdaptersAsync(bool rescan)
        {
            // The setting is read on the UI thread before the work moves to the thread pool;
            // rescan is passed on as forceRefresh.
            var filterHyperV = AppSettings.FilterHyperV;
            // Off the UI thread: netsh and the Wi-Fi scan take a while.
            return Task.Run(() => NetworkAdapters.ReadAdaptersAsync(filterHyperV, nativeWifi, rescan));
        }

        private async Task LoadAdaptersAsync(bool rescan)
        {
            var adapters = await ReadAdaptersAsync(rescan);
            // Restarted only after a forced scan, so its time counts from the moment the scanned
            // data was read.
            if (rescan) stopwatchScan.Restart();
            ShowAdapters(adapters);
        }

        private void ShowAdapters(List<NicUsage> adapters)
        {
            ListViewAdapters.ItemsSource = adapters;
            // Reloads create new objects, so the choice is carried over by name, falling back to
            // the first adapter, or null when the list is empty.
            chosenAdapter = adapters.FirstOrDefault(a => a.NicName == chosenAdapter?.NicName) ?? adapters.FirstOrDefault();
            // The info panel is refreshed only while it is on screen.
            if (AdapterInfo.IsVisible) AdapterInfo.SelectedAdapter = chosenAdapter;
        }

        private void ListViewAdapters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with no item; the type check
            // ends that call.
            if (ListViewAdapters.SelectedItem is not NicUsage adapter) return;
            // Unselected, so that choosing the same adapter again shows it too.
            ListViewAdapters.SelectedItem = null;
            chosenAdapter = adapter;
            // Samples of a different adapter must not mix with the new one's.
            receivedSamples.Clear();
            sentSamples.Clear();
            AdapterInfo.NetworkAdapterDescription = adapter.NicDescription;
            AdapterInfo.SelectedAdapter = adapter;
            ShowPanel(AdapterInfo);
        }

        #endregion

        #region Panels and windows

        private void ShowPanel(UIElement panel)
        {
            // Exactly the given panel becomes visible and the other two collapse.
            foreach (var element in new UIElement[] { ListViewAdapters, AdapterInfo, SettingsPanel })
                element.Visibility = element == panel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Panel_BackButtonClicked(object sender, EventArgs e)
        {
            ShowPanel(ListViewAdapters);
        }

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel(SettingsPanel);
        }

        private void ButtonAbout_Click(object sender, RoutedEventArgs e)
        {
            // The About window starts from the logger's current debug mode, and its event writes
            // any change back; the direct call applies that first state.
            var about = new About { Owner = this, Log = Log, IsDebugMode = Log.DebugMode };
            about.DebugStateChangedEvent += debugState => Log.DebugMode = debugState;
            about.OnDebugStateChanged(about.IsDebugMode);
            about.Show();
        }

        #endregion

        #region Settings

        /// <summary>
        /// With atStart true only the colours change; the setting is neither written nor saved.
        /// </summary>
        public void TurnDarkMode(bool darkMode, bool atStart)
        {
            Brush background = darkMode ? new SolidColorBrush(Color.FromRgb(32, 32, 32)) : Brushes.White;
            Brush foreground = darkMode ? Brushes.WhiteSmoke : Brushes.Black;
            foreach (var control in new Control[] { this, ListViewAdapters, AdapterInfo, AdapterInfo.lvKeyValueItems, SettingsPanel })
            {
                control.Background = background;
                control.Foreground = foreground;
            }
            if (atStart) return;
            AppSettings.DarkMode = darkMode;
            AppSettings.Save();
        }

        public void SetChartVisibility()
        {
            var visibility = AppSettings.LiveChart ? Visibility.Visible : Visibility.Collapsed;
            PanelChart.Visibility = visibility;
            SettingsPanel.StackPanelGraphOptions.Visibility = visibility;
            // Passing null removes any running slide, so the chart stands still at once.
            if (AppSettings.DisableGraphAnimation) ChartShift.BeginAnimation(TranslateTransform.XProperty, null);
            AppSettings.Save();
        }

        public void SaveSliderValue(bool save, bool restartTimer)
        {
            // The cast drops the fraction, so a slider value of 2.7 gives 2 seconds.
            AppSettings.TimerInterval = (int)SettingsPanel.SliderTimerInterval.Value;
            SettingsPanel.TextRefreshIntervalSeconds.Text = $"{AppSettings.TimerInterval} s";
            if (save) AppSettings.Save();
            if (!restartTimer) return;
            // Stopping before setting the interval makes the timer count the new interval from
            // now.
            refreshTimer.Stop();
            refreshTimer.Interval = TimeSpan.FromSeconds(AppSettings.TimerInterval);
            refreshTimer.Start();
        }

        /// <summary>
        /// While auto update is on, each tick reads the adapters' link speeds again.
        /// </summary>
        public void AutoUpdateAdapterSpeedSet()
        {
            // Ticks read the setting each time, so saving is all that is needed here.
            AppSettings.Save();
        }

        #endregion

        #region Refresh

        private async void RefreshTimer_Tick(object sender, EventArgs e)
        {
            if (isRefreshing) return;
            isRefreshing = true;
            try
            {
                if (AppSettings.LiveChart && chosenAdapter != null)
                {
                    // Reading the same NicUsage again gives the rates since the previous tick.
                    NetworkAdapters.ReadTraffic(chosenAdapter);
                    AddChartSample(chosenAdapter.BytesReceivedPerSecond, chosenAdapter.BytesSentPerSecond);
                }
                // With the warning off, a warning still shown is cleared.
                if (!AppSettings.LowSpeedWarning) WarnOnLowWifiSpeed(new List<NicUsage>());
                // With both options off no adapter read is needed; the finally block still resets
                // the flag.
                if (!AppSettings.AutoUpdateAdapterSpeed && !AppSettings.LowSpeedWarning) return;
                // false reuses the cached Wi-Fi scan instead of scanning on every tick.
                var adapters = await ReadAdaptersAsync(false);
                if (AppSettings.AutoUpdateAdapterSpeed) ShowAdapters(adapters);
                if (AppSettings.LowSpeedWarning) WarnOnLowWifiSpeed(adapters);
            }
            catch (Exception ex)
            {
                // A failure is logged without stopping the timer, and the next tick tries again.
                Log.ReportError(ex, false);
            }
            finally
            {
                isRefreshing = false;
            }
        }

        private void AddChartSample(double received, double sent)
        {
            receivedSamples.Add(received);
            sentSamples.Add(sent);
            // With 30 points, the 31st sample drops the oldest of both lists.
            while (receivedSamples.Count > AppSettings.GraphSamplingPoints)
            {
                receivedSamples.RemoveAt(0);
                sentSamples.RemoveAt(0);
            }
            // Example: a 580 px canvas with 30 points gives a 20 px step; Max with 1 keeps the
            // divisor positive for one point.
            var step = CanvasChart.ActualWidth / Math.Max(1, AppSettings.GraphSamplingPoints - 1);
            // At least 1, so all-zero traffic does not divide by zero and draws at the bottom.
            var max = Math.Max(1, receivedSamples.Concat(sentSamples).Max());
            LineReceived.Points = ChartPoints(receivedSamples, step, max);
            LineSent.Points = ChartPoints(sentSamples, step, max);
            // Bytes per second divided by 1024, so 2048 shows as 2.0 KB/s.
            TextChartRates.Text = $"{chosenAdapter.NicName}: received {received / 1024:F1} KB/s, sent {sent / 1024:F1} KB/s";
            // With animation the new sample slides in from the right; without, it is drawn at once.
            ChartShift.BeginAnimation(TranslateTransform.XProperty, AppSettings.DisableGraphAnimation ? null
                : new DoubleAnimation(step, 0, TimeSpan.FromMilliseconds(300)));
        }

        /// <summary>
        /// The newest sample stands at the right edge, each older one a step to the left.
        /// </summary>
        private PointCollection ChartPoints(List<double> samples, double step, double max) =>
            new(samples.Select((sample, i) => new Point(CanvasChart.ActualWidth - (samples.Count - 1 - i) * step,
                CanvasChart.ActualHeight * (1 - sample / max))));

        /// <summary>
        /// Check returns an adapter only on the reading where the speed first falls, so the log
        /// line, toast and sound come once per fall, while the taskbar shows the error state for as
        /// long as SlowAdapter stays set and the taskbar option is on.
        /// </summary>
        private void WarnOnLowWifiSpeed(List<NicUsage> adapters)
        {
            var slowAdapter = lowWifiSpeedWarning.Check(adapters, AppSettings.LowWifiSpeedWarningMbps);
            TaskbarItemInfo.ProgressState = lowWifiSpeedWarning.SlowAdapter != null && AppSettings.LowWifiSpeedWarningNotificationTaskbar
                ? TaskbarItemProgressState.Error : TaskbarItemProgressState.None;
            if (slowAdapter == null) return;
            var message = $"{slowAdapter.NicName} receives at {slowAdapter.NetworkSpeedRxMbps} Mbps, under {AppSettings.LowWifiSpeedWarningMbps} Mbps.";
            Log.TraceWrite(message, TraceEventType.Warning);
            if (AppSettings.LowWifiSpeedWarningNotificationCenter)
                new ToastContentBuilder().AddText("Low Wi-Fi speed").AddText(message).Show();
            if (AppSettings.LowWifiSpeedWarningNotificationSound)
                SystemSounds.Exclamation.Play();
        }

        #endregion
    }
}
