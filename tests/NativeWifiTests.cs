/*
 * Tests of NativeWifi against the Wi-Fi adapter API types: each test empties the static Installed
 * list, installs adapters with the networks they see, and checks what GetConnectionStatsAsync
 * returns, how its cache behaves under forced and concurrent calls, and how the scanned details
 * show band, signal icon and PHY kind.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using W10NativeWifi;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Xunit;

namespace Tests
{
    public class NativeWifiTests
    {
        public NativeWifiTests()
        {
            // Installed is static, so each test starts with no adapters left over from the one
            // before.
            WiFiAdapter.Installed.Clear();
        }

        /// <summary>
        /// The adapter sees these networks only after a scan copies them into its report.
        /// </summary>
        internal static WiFiAdapter InstallAdapter(string id, params WiFiAvailableNetwork[] networks)
        {
            var adapter = new WiFiAdapter();
            adapter.NetworksInRange.AddRange(networks);
            WiFiAdapter.Installed.Add((id, "Adapter " + id, adapter));
            return adapter;
        }

        /// <summary>
        /// Defaults: 60 s uptime, 3 bars, 5180000 kHz, Vht and RsnaPsk; each test overrides only
        /// what it checks.
        /// </summary>
        internal static WiFiAvailableNetwork Network(string ssid, string bssid, double uptimeSeconds = 60, byte bars = 3) => new()
        {
            Ssid = ssid,
            Bssid = bssid,
            Uptime = TimeSpan.FromSeconds(uptimeSeconds),
            SignalBars = bars,
            ChannelCenterFrequencyInKilohertz = 5180000,
            PhyKind = WiFiPhyKind.Vht,
            SecuritySettings = new NetworkSecuritySettings { NetworkAuthenticationType = NetworkAuthenticationType.RsnaPsk },
        };

        [Fact]
        public async Task ScansEveryAdapterAndReturnsOneNamedNetworkPerBssidSortedByBssid()
        {
            // Adapter 1 holds a network with an empty SSID and one only half a second old; neither
            // is expected in the result, and the cc BSSID, seen by both adapters, is expected
            // once.
            InstallAdapter("1", Network("Office", "cc:00:00:00:00:01"), Network("", "00:00:00:00:00:09"),
                Network("Fresh", "ee:00:00:00:00:01", uptimeSeconds: 0.5));
            InstallAdapter("2", Network("Home", "aa:00:00:00:00:01"), Network("Office again", "cc:00:00:00:00:01"));

            var networks = await new NativeWifi().GetConnectionStatsAsync();

            // aa comes first even though its adapter was installed second, so the result is
            // ordered by BSSID rather than by scan order.
            Assert.Equal(new[] { "aa:00:00:00:00:01", "cc:00:00:00:00:01" }, networks.Select(n => n.Bssid));
            var home = networks[0];
            Assert.Equal("Home", home.Ssid);
            Assert.Equal("RsnaPsk", home.Authentication);
            // A 60 s uptime is expected as "0:00:01:00", and 3 bars as a quality of 75.
            Assert.Equal("0:00:01:00", home.UptimeFriendlyValue);
            Assert.Equal(75u, home.SignalQualityBarConversion);
        }

        [Fact]
        public async Task KeepsTheCacheUntilARefreshIsForced()
        {
            var adapter = InstallAdapter("1", Network("Home", "aa:00:00:00:00:01", bars: 1));
            var nativeWifi = new NativeWifi();
            // This first call fills the cache.
            await nativeWifi.GetConnectionStatsAsync();

            adapter.NetworksInRange[0] = Network("Home", "aa:00:00:00:00:01", bars: 4);
            // The radio now sees 4 bars, but a plain call must still return the cached 1; only
            // forceRefresh scans again.
            Assert.Equal(1, (await nativeWifi.GetConnectionStatsAsync()).Single().SignalBars);
            Assert.Equal(4, (await nativeWifi.GetConnectionStatsAsync(forceRefresh: true)).Single().SignalBars);
        }

        [Fact]
        public async Task ASecondCallWaitsForTheFirstWithoutBlockingItsThread()
        {
            InstallAdapter("1", Network("Home", "aa:00:00:00:00:01"));
            var nativeWifi = new NativeWifi();
            // One task at a time, as on a window's UI thread: the first call resumes on it.
            var uiThread = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;

            var both = await Task.Factory.StartNew(() => Task.WhenAll(nativeWifi.GetConnectionStatsAsync(), nativeWifi.GetConnectionStatsAsync()),
                CancellationToken.None, TaskCreationOptions.None, uiThread).Unwrap().WaitAsync(TimeSpan.FromSeconds(10));

            Assert.All(both, networks => Assert.Equal("Home", networks.Single().Ssid));
        }

        [Theory]
        [InlineData(2432000, "2.4 Ghz")]
        [InlineData(5180000, "5 Ghz")]
        [InlineData(6415000, "6.415 Ghz")]
        public void ShowsTheBandOfTheChannelFrequency(int kilohertz, string band)
        {
            // 2432000 and 5180000 kHz are expected as "2.4 Ghz" and "5 Ghz", and 6415000 kHz in
            // full as "6.415 Ghz".
            Assert.Equal(band, new NativeWifi.ScannedFilteredWifiDetails { ChannelCenterFrequencyInKilohertz = kilohertz }.ChannelBandGhz);
        }

        [Theory]
        [InlineData(0, "WifiStrengthOutline")]
        [InlineData(3, "WifiStrength3")]
        [InlineData(5, "WifiStrength4")]
        public void NamesTheSignalBarIcon(byte bars, string icon)
        {
            // 0 bars gives the outline icon, and 5 bars gives the same icon as 4.
            Assert.Equal(icon, new NativeWifi.ScannedFilteredWifiDetails { SignalBars = bars }.SignalBarsKind);
        }

        [Theory]
        [InlineData(WiFiPhyKind.Vht, "802.11ac")]
        [InlineData(WiFiPhyKind.HT, "802.11n")]
        [InlineData(WiFiPhyKind.HE, "802.11ax (Wi-Fi 6)")]
        [InlineData(WiFiPhyKind.Ofdm, "Ofdm")]
        public void NamesThePhyKind(WiFiPhyKind phyKind, string name)
        {
            // Ofdm has no friendly name here and is expected as the enum name itself.
            Assert.Equal(name, new NativeWifi.ScannedFilteredWifiDetails { PhyKind = phyKind }.WiFiPhyKindFriendly);
        }
    }
}
