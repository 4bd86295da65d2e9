/*
 * A WPF user control that shows the details of one network adapter as a list of key/value rows.
 * Setting SelectedAdapter formats the adapter's MAC text, raises a change notification and
 * rebuilds the rows through PopulateValuesInCollection. The Refresh button rebuilds the rows from
 * the same adapter object. The row collection is created once and cleared on later rebuilds, and
 * its change events raise a KeyValueItems property notification. The Copy command puts the focused
 * row on the clipboard, and the Back button raises BackButtonClicked for the hosting view.
 */
using NetworkMonitor.Classes.DLNetworkInterfaces;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NetworkMonitor.UI.UC {
    /// <summary>
    /// Interaction logic for UCAdapterInfo.xaml
    /// </summary>
    public partial class UCAdapterInfo : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {

        /// <summary>
        /// Optional; when it is null, errors caught while the rows are built are dropped without
        /// any trace.
        /// </summary>
        internal Common.DlTraceLogger Log { get; set; }
        /// <summary>
        /// Its elapsed time is added to the scanned uptime; when it is null, the Uptime row is left
        /// out.
        /// </summary>
        internal Stopwatch StopwatchUptime { get; set; }
        private string networkAdapterDescription = "Interface";
        private ObservableCollection<KeyValue> keyValueItems;
        private NicUsage selectedAdapter;
        public UCAdapterInfo() {
            InitializeComponent();
            // Make this UC the DataContext (so it can use properties defined in this class)
            DataContext = this;
            // This goes through the setter, so the empty adapter is kept only if its NicName is
            // not null.
            SelectedAdapter = new NicUsage();
            // add copy using Ctrl+C to items select in listview
            // https://stackoverflow.com/questions/160053/copying-wpf-listview-items-content
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyExecuted, CanCopy));
        }

        private void CanCopy(object sender, CanExecuteRoutedEventArgs e) {
            // This always allows the command, even with no row selected; CopyExecuted then copies
            // nothing.
            e.CanExecute = true;
        }

        private void CopyExecuted(object sender, ExecutedRoutedEventArgs e) {
            
            // Only a ContentControl source whose Content is a KeyValue, such as a list item, gives
            // a row; any other source yields null and the clipboard is left as it was.
            var keyValue = (e.OriginalSource as System.Windows.Controls.ContentControl)?.Content as KeyValue;
            if (keyValue != null) {
                Clipboard.SetText(keyValue.Key + "\t" + keyValue.Value);
            }
        }

        public event EventHandler BackButtonClicked;
        public event PropertyChangedEventHandler PropertyChanged;
        public class KeyValue {
            public string Key { get; set; }
            public string Value { get; set; }
        }

        public ObservableCollection<KeyValue> KeyValueItems {
            get { return keyValueItems; }
            set {
                // Assigning the same collection again raises no notification.
                if (!ReferenceEquals(value, keyValueItems)) {
                    keyValueItems = value; NotifyPropertyChanged();
                }
            }
        }
        public string NetworkAdapterDescription {
            get { return networkAdapterDescription; }
            set { networkAdapterDescription = value; NotifyPropertyChanged(); }
        }

        internal NicUsage SelectedAdapter {
            get { return selectedAdapter; }
            set {
                // A null adapter, or one without a NicName, is ignored, and the previous adapter
                // and rows stay shown.
                if (value == null) return;
                if (value.NicName == null) return;
                selectedAdapter = value;
                if (selectedAdapter.MacAddress != null) {
                    // The hex digits are joined in pairs by '-', so "001122AABBCC" gives
                    // "00-11-22-AA-BB-CC". The instance is changed in place; assigning the same
                    // object again gives the same text.
                    selectedAdapter.MacAddress = string.Join("-",
                        selectedAdapter.MacAddress.Replace("-", "").Chunk(2).Select(x => new string(x)));
                }
                // The notification is raised before the rows are rebuilt for the new adapter.
                NotifyPropertyChanged();
                PopulateValuesInCollection();
            }
        }
       

        protected void NotifyPropertyChanged([CallerMemberName] string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        private void BackButtonEvent() {
            BackButtonClicked?.Invoke(this, new EventArgs());
        }
        #region EventHandlers

        private void ButtonBack_Click(object sender, RoutedEventArgs e) {
            BackButtonEvent();
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e) {
            PopulateValuesInCollection();
        }
        /// <summary>
        /// Each Add or Clear on the row collection re-raises a notification for the whole
        /// KeyValueItems property.
        /// </summary>
        private void KeyValueItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            NotifyPropertyChanged(nameof(KeyValueItems));
        }
        #endregion
        private void PopulateValuesInCollection() {
            // Without a NicName, nothing is rebuilt and the current rows stay.
            if (selectedAdapter.NicName == null) return;
            // Only the first call creates the collection and hooks its change event; later calls
            // reuse it, so the same instance stays bound to the list.
            if (KeyValueItems == null) {
                KeyValueItems = new ObservableCollection<KeyValue>();
                KeyValueItems.CollectionChanged += KeyValueItems_CollectionChanged;
            } else KeyValueItems.Clear();
            // Rows are added in a fixed order, and optional rows are skipped when their text is
            // blank or their number is zero. An exception stops at the failing row, keeps the rows
            // added so far, and goes to ReportError.
            try {
                KeyValueItems.Add(new KeyValue() { Key = "Name", Value = selectedAdapter.NicName });
                if (!string.IsNullOrWhiteSpace(selectedAdapter.MacAddress)) {
                    KeyValueItems.Add(new KeyValue() { Key = "Mac Address", Value = selectedAdapter.MacAddress });
                }
                KeyValueItems.Add(new KeyValue() { Key = "IP Address", Value = selectedAdapter.IpAddress });
                if (!string.IsNullOrWhiteSpace(selectedAdapter.PhyAdapterType)) {
                    KeyValueItems.Add(new KeyValue() { Key = "Connection Protocol", Value = selectedAdapter.PhyAdapterType });
                }
                if (!string.IsNullOrWhiteSpace(selectedAdapter.RouterCapabilityType)) {
                    KeyValueItems.Add(new KeyValue() { Key = "Router Capability", Value = selectedAdapter.RouterCapabilityType });
                }
                if (!string.IsNullOrWhiteSpace(selectedAdapter.WifiProfileName)) {
                    KeyValueItems.Add(new KeyValue() { Key = "Profile Name", Value = selectedAdapter.WifiProfileName });
                }
                if (!string.IsNullOrWhiteSpace(selectedAdapter.ChannelBandGhz)) {
                    KeyValueItems.Add(new KeyValue() { Key = "Network band", Value = selectedAdapter.ChannelBandGhz });
                }
                // The row needs only the receive speed to be positive; for example 866 and 433
                // give "866/433 (Mbps)".
                if (selectedAdapter.NetworkSpeedRxMbps > 0) {
                    KeyValueItems.Add(new KeyValue() {
                        Key = "Link Speed (Recieve/Transmit) ",
                        Value = string.Format("{0}/{1} (Mbps)", selectedAdapter.NetworkSpeedRxMbps, selectedAdapter.NetworkSpeedTxMbps)
                    });
                }
                if (selectedAdapter.Channel > 0) {
                    KeyValueItems.Add(new KeyValue() { Key = "Channel", Value = selectedAdapter.Channel.ToString() });
                }
                // read this from newly added fields in NativeScannedFilteredWifiDetails
                if (!string.IsNullOrWhiteSpace(selectedAdapter.NativeScannedFilteredWifiDetails.Authentication)) {
                    KeyValueItems.Add(new KeyValue() { Key = "Auth Type", Value = selectedAdapter.NativeScannedFilteredWifiDetails.Authentication });
                }
                if (!string.IsNullOrWhiteSpace(selectedAdapter.NativeScannedFilteredWifiDetails.Bssid)) {
                    KeyValueItems.Add(new KeyValue() { Key = "BSSID", Value = selectedAdapter.NativeScannedFilteredWifiDetails.Bssid });
                }
                // For example, a scanned uptime of 1 day 2 hours plus 30 minutes on the stopwatch
                // gives 1.02:30:00. The "%d" part prints the days without padding, so the row
                // shows "1:02:30:00".
                if (selectedAdapter.NativeScannedFilteredWifiDetails.Uptime.TotalSeconds > 0 && StopwatchUptime != null) {
                    TimeSpan upTime = selectedAdapter.NativeScannedFilteredWifiDetails.Uptime.Add(StopwatchUptime.Elapsed);
                    KeyValueItems.Add(new KeyValue() { Key = "Uptime (days:hh:mm:ss)", Value = upTime.ToString(@"%d\:hh\:mm\:ss") });
                }
            } catch (Exception ex) { ReportError(ex); }
            // The list is bound on the first rebuild only; later rebuilds change the same
            // collection in place.
            if(!ReferenceEquals(lvKeyValueItems.ItemsSource , KeyValueItems)) lvKeyValueItems.ItemsSource = KeyValueItems;
        }
        private void ReportError(Exception ex) {

            // The exception is written as an Error trace event.
            if (Log != null) Log.TraceWrite(ex, TraceEventType.Error);
        }

    }
}
