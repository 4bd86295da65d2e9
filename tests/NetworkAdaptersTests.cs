/*
 * Tests NetworkAdapters against the live machine and against canned netsh output, and tests
 * LowWifiSpeedWarning with hand-built NicUsage objects. Wi-Fi lookups go through the static
 * WiFiAdapter.Installed list. NativeWifiTests.InstallAdapter fills that list with fake scanned
 * networks, and the constructor empties it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NetworkMonitor.Classes.DLNetworkInterfaces;
using W10NativeWifi;
using Windows.Devices.WiFi;
using Xunit;

namespace Tests
{
    public class NetworkAdaptersTests
    {
        /// <summary>
        /// This is canned netsh output for two interfaces. Only the Wi-Fi block has radio fields.
        /// The Ethernet block has just a name and state, so it checks that such an interface is
        /// left unchanged.
        /// </summary>
        private const string NetshOutput = @"
There are 2 interfaces on the system:

    Name                   : Ethernet 2
    State                  : disconnected

    Name                   : Wi-Fi
    Description            : Wireless Adapter
    State                  : connected
    SSID                   : Home
    BSSID                  : AA:00:00:00:00:02
    Network type           : Infrastructure
    Radio type             : 802.11ax
    Band                   : 5 GHz
    Channel                : 36
    Receive rate (Mbps)    : 866.7
    Transmit rate (Mbps)   : 573.5
    Profile                : Home Profile
";

        public NetworkAdaptersTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test and stops
            // one test's installed adapters from leaking into the next.
            WiFiAdapter.Installed.Clear();
        }

        [Fact]
        public async Task ReadsThisMachinesAdapters()
        {
            // The assertion expects the machine to report an adapter bound to the loopback
            // address.
            var adapters = await NetworkAdapters.ReadAdaptersAsync(false, new NativeWifi(), false);

            Assert.Contains(adapters, a => a.IpAddress == "127.0.0.1");
        }

        [Fact]
        public async Task NetshFillsTheWifiFieldsAndAttachesTheScannedNetworkOfItsBssid()
        {
            // Both scanned networks share the SSID "Home" but have different BSSIDs. Netsh prints
            // the second BSSID in upper case, yet the test expects that lower-case network to be
            // attached, so the match is by BSSID regardless of letter case.
            NativeWifiTests.InstallAdapter("1", NativeWifiTests.Network("Home", "aa:00:00:00:00:01"),
                NativeWifiTests.Network("Home", "aa:00:00:00:00:02"));
            var wifi = new NicUsage { NicName = "Wi-Fi" };
            var ethernet = new NicUsage { NicName = "Ethernet 2", NetworkSpeedRxMbps = 1000 };

            await NetworkAdapters.ApplyNetshAsync(new List<NicUsage> { ethernet, wifi }, NetshOutput, new NativeWifi(), false);

            Assert.Equal(("802.11ax", 36, "5 GHz", "Home Profile", "Infrastructure"),
                (wifi.PhyAdapterType, wifi.Channel, wifi.ChannelBandGhz, wifi.WifiProfileName, wifi.RouterCapabilityType));
            Assert.Equal((866.7, 573.5), (wifi.NetworkSpeedRxMbps, wifi.NetworkSpeedTxMbps));
            Assert.Equal("aa:00:00:00:00:02", wifi.NativeScannedFilteredWifiDetails.Bssid);
            // Ethernet keeps its preset 1000 Mbps and gets no radio type or channel, because its
            // netsh block has only name and state.
            Assert.Equal((1000.0, null, 0), (ethernet.NetworkSpeedRxMbps, ethernet.PhyAdapterType, ethernet.Channel));
        }

        [Fact]
        public async Task BytesPerSecondRiseWithTrafficOverTheLoopback()
        {
            var adapters = await NetworkAdapters.ReadAdaptersAsync(false, new NativeWifi(), false);
            var loopback = adapters.First(a => a.IpAddress == "127.0.0.1");

            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
            // connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new TcpClient())
            {
                await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using var server = await listener.AcceptTcpClientAsync();
                // This writes 1 MiB (1 << 20 bytes), and the loop drains it in 64 KiB reads. All
                // the traffic has crossed the loopback before the counters are sampled.
                await client.GetStream().WriteAsync(new byte[1 << 20]);
                var buffer = new byte[1 << 16];
                for (var read = 0; read < 1 << 20;)
                    read += await server.GetStream().ReadAsync(buffer);
            }
            listener.Stop();
            // A single ReadTraffic call after the transfer is expected to yield positive receive
            // and send rates.
            NetworkAdapters.ReadTraffic(loopback);

            Assert.True(loopback.BytesReceivedPerSecond > 0);
            Assert.True(loopback.BytesSentPerSecond > 0);
        }

        [Fact]
        public void HyperVAdaptersAreLeftOutOnlyWhenAsked()
        {
            var adapters = new[]
            {
                new NicUsage { NicName = "vEthernet", NicDescription = "Hyper-V Virtual Ethernet Adapter" },
                new NicUsage { NicName = "Ethernet", NicDescription = "Gigabit Network Connection" },
            };

            // With filtering on, only the adapter whose description names Hyper-V is dropped; with
            // it off, both remain.
            Assert.Equal(new[] { "Ethernet" }, NetworkAdapters.FilterHyperV(adapters, true).Select(a => a.NicName));
            Assert.Equal(2, NetworkAdapters.FilterHyperV(adapters, false).Count());
        }

        [Fact]
        public void LowWifiSpeedIsWarnedOfOnceEachTimeAConnectedWifiAdapterFallsUnderTheThreshold()
        {
            var wifi = new NicUsage { NicName = "Wi-Fi", IsWifiConnected = true, NetworkSpeedRxMbps = 100 };
            var slowEthernet = new NicUsage { NicName = "Ethernet", NetworkSpeedRxMbps = 10 };
            var adapters = new[] { slowEthernet, wifi };
            var warning = new LowWifiSpeedWarning();

            // At 100 Mbps there is no warning, and the 10 Mbps Ethernet is ignored because it
            // isn't connected Wi-Fi. At 19, below the threshold of 20, the adapter is returned
            // once. The next check returns null while SlowAdapter still holds it. Reaching 20
            // clears the state, so dropping to 5 warns again.
            Assert.Null(warning.Check(adapters, 20));
            wifi.NetworkSpeedRxMbps = 19;
            Assert.Same(wifi, warning.Check(adapters, 20));
            Assert.Null(warning.Check(adapters, 20));
            Assert.Same(wifi, warning.SlowAdapter);
            wifi.NetworkSpeedRxMbps = 20;
            Assert.Null(warning.Check(adapters, 20));
            Assert.Null(warning.SlowAdapter);
            wifi.NetworkSpeedRxMbps = 5;
            Assert.Same(wifi, warning.Check(adapters, 20));
        }
    }
}
