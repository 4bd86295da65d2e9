/*
 * A settings panel whose controls use the shared application settings object as their data
 * context. Each change is either forwarded to the hosting MainWindowV2 or written to storage with
 * Save. Most handlers first call _attachToHost, because Window.GetWindow can return null while the
 * control is not yet inside a window. The low Wi-Fi speed threshold box blocks non-digit typing
 * and commits a parsed value on Return, on mouse leave, or when its binding target updates.
 * InitSettings replays the stored settings onto the host, so it must run once the panel sits in a
 * window.
 */
using Common;
using NetworkMonitor.Classes;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NetworkMonitor.UI.UC {
    public partial class UCSettings : UserControl {
        public UCSettings() {
            InitializeComponent();
            DataContext = Settings.AppSettings;
            // At construction the control is usually not in a window yet, so this often stores
            // null. A host of another window type would throw InvalidCastException here.
            this.ParentWindow = (MainWindowV2)Window.GetWindow(this);
            _attachToHost();
        }

        public MainWindowV2 ParentWindow { get; set; }

        /// <summary>
        /// An event property that is raised when the back navigation button is clicked.
        /// </summary>
        public event EventHandler BackButtonClicked;

        /// <summary>
        /// Field initializers run before the constructor body, so this wrapper already exists when
        /// the constructor assigns DataContext.
        /// </summary>
        private readonly PropertyWrapper Settings = new();

        /// <summary>
        /// Applies the stored settings to the window that hosts the panel.
        /// </summary>
        public void InitSettings() {
            // ParentWindow is dereferenced below without a null check, so a panel still outside
            // any window throws NullReferenceException here.
            _attachToHost();
            ParentWindow.TurnDarkMode(Settings.AppSettings.DarkMode, true);
            ParentWindow.SetChartVisibility();
            ParentWindow.SaveSliderValue(false, true);
            ParentWindow.AutoUpdateAdapterSpeedSet();
        }

        /// <summary>
        /// Resolves the host lazily and only while unset, so the first non-null window found is
        /// kept.
        /// </summary>
        private void _attachToHost() {
            if (this.ParentWindow == null) {
                this.ParentWindow = (MainWindowV2)Window.GetWindow(this);
            }
        }

        #region EventHandler

        private void ToggleDarkMode_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            ParentWindow.TurnDarkMode(ToggleDarkMode.IsChecked.GetValueOrDefault(), false);
        }

        private void ToggleLiveChart_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            ParentWindow.SetChartVisibility();
        }

        private void SliderTimerInterval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            _attachToHost();

            // Only this host call is guarded, because a slider can raise ValueChanged while its
            // initial value is applied, before any window exists.
            if (ParentWindow != null) {
                ParentWindow.SaveSliderValue(true, true);
            }
        }

        private void ToggleAutoUpdateAdapterSpeed_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            ParentWindow.AutoUpdateAdapterSpeedSet();
        }

        private void ToggleLowSpeedWarning_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            // The handler changes no value itself; it only persists the current AppSettings.
            Settings.AppSettings.Save();
        }

        /* disallow non-numerical input */
        private void TextBoxLowWifiSpeedWarningMbps_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Matches any run of non-digit characters. Setting Handled rejects the typed text, so
            // "7" is accepted while "-" or "." is dropped.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        private void TextBoxLowWifiSpeedWarningMbps_TextChanged(object sender, TextChangedEventArgs e) {
        }
        private void TextBoxLowWifiSpeedWarningMbps_SourceUpdated(object sender, DataTransferEventArgs e) {
        }
        private void TextBoxLowWifiSpeedWarningMbps_TargetUpdated(object sender, DataTransferEventArgs e) {
            // Runs when the binding writes into the box. The text then usually equals the stored
            // value, so the change check below skips saving.
            UpdateTextBoxLowWifiSpeedWarningMbpsConfiguration();
        }

        private void UpdateTextBoxLowWifiSpeedWarningMbpsConfiguration() {
            _attachToHost();
            // try to save threshold setting when mouse leaves or press enter key
            if (int.TryParse(TextBoxLowWifiSpeedWarningMbps.Text, out int parsedThreshold)) {
                // Bounds are exclusive, so only 2 through 1999 are stored. For example, "1" and
                // "2000" are ignored, while "150" is saved if it differs from the current value.
                // Text that fails to parse is ignored silently.
                if (parsedThreshold > 1 && parsedThreshold < 2000  // any value lower than 2 Mbps is meaningless
                && parsedThreshold != Settings.AppSettings.LowWifiSpeedWarningMbps) {
                    Settings.AppSettings.LowWifiSpeedWarningMbps = parsedThreshold;
                    Settings.AppSettings.Save();
                }
            }
        }

        private void TextBoxLowWifiSpeedWarningMbps_MouseLeave(object sender, MouseEventArgs e) {
            UpdateTextBoxLowWifiSpeedWarningMbpsConfiguration();
        }

        private void TextBoxLowWifiSpeedWarningMbps_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                UpdateTextBoxLowWifiSpeedWarningMbpsConfiguration();
            }
        }


        private void CheckBoxLowWifiSpeedWarningNotificationTaskbar_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            Settings.AppSettings.Save();
        }

        private void CheckBoxLowWifiSpeedWarningNotificationCenter_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            Settings.AppSettings.Save();
        }

        private void CheckBoxLowWifiSpeedWarningNotificationClearOnExit_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            Settings.AppSettings.Save();
        }

        private void CheckboxDisableGraphAnimation_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            Settings.AppSettings.Save();
        }

        private void SliderGraphSamplingPoints_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            _attachToHost();
            Settings.AppSettings.Save();
        }

        private void CheckBoxLowWifiSpeedWarningNotificationSound_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            Settings.AppSettings.Save();
        }

        private void BackButtonEvent() {
            // With no subscribers the null-conditional makes this a no-op.
            this.BackButtonClicked?.Invoke(this, new EventArgs());
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e) {
            this.BackButtonEvent();
        }

        #endregion

        private void ToggleFilterHyperV_Click(object sender, RoutedEventArgs e) {
            _attachToHost();
            // As with the other checkbox handlers, only a save is triggered here.
            Settings.AppSettings.Save();
        }

    }
}
