/*
 * Builds one NicUsage per interface the machine reports, optionally without those whose
 * description contains "Hyper-V", and then lets the output of netsh wlan show interfaces overwrite
 * the Wi-Fi fields and the receive and transmit rates of the interfaces it names. Where netsh
 * shows a BSSID, the scanned network with that BSSID from NativeWifi is attached to the adapter.
 * ReadTraffic keeps the byte counts and reading time on the NicUsage itself, so a rate appears
 * only from the second reading of the same object onward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using W10NativeWifi;

namespace NetworkMonitor.Classes.DLNetworkInterfaces
{
    /// <summary>
    /// Reads the machine's network interfaces into NicUsage, with the Wi-Fi fields of netsh.
    /// </summary>
    public static class NetworkAdapters
    {
        /// <summary>
        /// forceRefresh reaches NativeWifi only when netsh ran and showed at least one BSSID;
        /// otherwise no scan is asked for.
        /// </summary>
        public static async Task<List<NicUsage>> ReadAdaptersAsync(bool filterHyperV, NativeWifi nativeWifi, bool forceRefresh)
        {
            // The list is built before netsh is parsed, so the parser can find and change these
            // same objects by name; each one already holds a first traffic reading.
            var adapters = FilterHyperV(NetworkInterface.GetAllNetworkInterfaces().Select(FromInterface), filterHyperV).ToList();
            var netshOutput = RunNetshWlanShowInterfaces();
            // Where netsh can't be run, the interfaces keep what System.Net gives.
            if (netshOutput != null)
                await ApplyNetshAsync(adapters, netshOutput, nativeWifi, forceRefresh);
            return adapters;
        }

        /// <summary>
        /// With the flag off every adapter passes; an adapter with a null description also passes,
        /// because the null-conditional result is not true.
        /// </summary>
        public static IEnumerable<NicUsage> FilterHyperV(IEnumerable<NicUsage> adapters, bool filterHyperV) =>
            adapters.Where(a => !filterHyperV || a.NicDescription?.Contains("Hyper-V") != true);

        private static NicUsage FromInterface(NetworkInterface networkInterface)
        {
            // Speed is in bits per second, so 1000000000 gives 1000 Mbps; both directions get this
            // link speed until netsh supplies Wi-Fi rates. IpAddress is the first IPv4 unicast
            // address, or null when there is none.
            var nic = new NicUsage
            {
                NicName = networkInterface.Name,
                NicDescription = networkInterface.Description,
                MacAddress = networkInterface.GetPhysicalAddress().ToString(),
                IpAddress = networkInterface.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString(),
                NetworkSpeedRxMbps = networkInterface.Speed / 1000000.0,
                NetworkSpeedTxMbps = networkInterface.Speed / 1000000.0,
                IsWifiConnected = networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    && networkInterface.OperationalStatus == OperationalStatus.Up,
            };
            // On a new NicUsage ReadTime is still default, so this only records the baseline and
            // both rates stay 0.
            ReadTraffic(nic, networkInterface);
            return nic;
        }

        /// <summary>
        /// Reads the interface's byte counts again and sets the bytes per second since the last reading.
        /// </summary>
        public static void ReadTraffic(NicUsage nic)
        {
            // The interface is looked up by name again; if it is gone, the NicUsage is left as it
            // was.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == nic.NicName);
            if (networkInterface != null)
                ReadTraffic(nic, networkInterface);
        }

        private static void ReadTraffic(NicUsage nic, NetworkInterface networkInterface)
        {
            var statistics = networkInterface.GetIPStatistics();
            var now = DateTime.UtcNow;
            // A default ReadTime marks the first reading. Example: 1000000 bytes received, then
            // 1500000 two seconds later, gives 250000 bytes per second.
            if (nic.ReadTime != default)
            {
                var seconds = (now - nic.ReadTime).TotalSeconds;
                nic.BytesReceivedPerSecond = (statistics.BytesReceived - nic.BytesReceived) / seconds;
                nic.BytesSentPerSecond = (statistics.BytesSent - nic.BytesSent) / seconds;
            }
            // The new counts and time are stored after the rates, so the next call measures from
            // this reading.
            nic.BytesReceived = statistics.BytesReceived;
            nic.BytesSent = statistics.BytesSent;
            nic.ReadTime = now;
        }

        /// <summary>
        /// The output of netsh wlan show interfaces, or null where netsh can't be run.
        /// </summary>
        public static string RunNetshWlanShowInterfaces()
        {
            try
            {
                // netsh is started from the system directory with no shell and no window;
                // ReadToEnd returns once netsh closes its output.
                using var process = Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "netsh.exe"), "wlan show interfaces")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                });
                return process.StandardOutput.ReadToEnd();
            }
            catch (Exception)
            {
                // Any failure to start or read netsh gives null, which ReadAdaptersAsync treats as
                // no Wi-Fi data.
                return null;
            }
        }

        /// <summary>
        /// Fills the Wi-Fi fields of each interface that netsh names, and attaches the scanned
        /// network whose BSSID netsh shows.
        /// </summary>
        public static async Task ApplyNetshAsync(List<NicUsage> adapters, string netshOutput, NativeWifi nativeWifi, bool forceRefresh)
        {
            // nic is the adapter of the current block; each "Name" line sets it, and to null when
            // no adapter has that name, so the lines up to the next Name are skipped.
            NicUsage nic = null;
            var bssids = new Dictionary<NicUsage, string>();
            // Splitting on '\n' leaves a trailing '\r', which Trim removes from each value.
            foreach (var line in netshOutput.Split('\n'))
            {
                // "    Receive rate (Mbps)    : 866.7"; a BSSID holds colons itself, so the first one splits.
                var colon = line.IndexOf(':');
                // Headers and blank lines have no colon and are skipped.
                if (colon < 0) continue;
                // Keys are matched exactly against the English labels. Numbers are parsed with the
                // invariant culture, so "866.7" reads as 866.7 whatever the locale; a value that
                // fails to parse keeps the System.Net value.
                var key = line[..colon].Trim();
                var value = line[(colon + 1)..].Trim();
                if (key == "Name") nic = adapters.FirstOrDefault(a => a.NicName == value);
                else if (nic == null) continue;
                else if (key == "Radio type") nic.PhyAdapterType = value;
                else if (key == "Channel" && int.TryParse(value, out var channel)) nic.Channel = channel;
                else if (key == "Receive rate (Mbps)" && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var rx)) nic.NetworkSpeedRxMbps = rx;
                else if (key == "Transmit rate (Mbps)" && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var tx)) nic.NetworkSpeedTxMbps = tx;
                else if (key == "Profile") nic.WifiProfileName = value;
                else if (key == "Network type") nic.RouterCapabilityType = value;
                else if (key == "Band") nic.ChannelBandGhz = value;
                else if (key == "BSSID" || key == "AP BSSID") bssids[nic] = value;
            }
            // Without a BSSID no scan is requested.
            if (bssids.Count == 0) return;

            // One scan result serves every adapter.
            var scannedNetworks = await nativeWifi.GetConnectionStatsAsync(forceRefresh);
            foreach (var (wifiNic, bssid) in bssids)
            {
                // BSSIDs are compared case-insensitively; with no match the adapter keeps the
                // details it already had.
                wifiNic.NativeScannedFilteredWifiDetails = scannedNetworks.FirstOrDefault(s => string.Equals(s.Bssid, bssid, StringComparison.OrdinalIgnoreCase))
                    ?? wifiNic.NativeScannedFilteredWifiDetails;
            }
        }
    }
}
