using System;
using W10NativeWifi;

namespace NetworkMonitor.Classes.DLNetworkInterfaces
{
    /// <summary>
    /// One network interface of the machine, as NetworkAdapters reads it.
    /// </summary>
    public class NicUsage
    {
        public string NicName { get; set; }
        public string NicDescription { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public bool IsWifiConnected { get; set; }

        /// <summary>
        /// Wi-Fi fields, from netsh wlan show interfaces.
        /// </summary>
        public string PhyAdapterType { get; set; }
        public string RouterCapabilityType { get; set; }
        public string WifiProfileName { get; set; }
        public string ChannelBandGhz { get; set; }
        public int Channel { get; set; }

        /// <summary>
        /// The link speed, or for a Wi-Fi interface its receive and transmit rate.
        /// </summary>
        public double NetworkSpeedRxMbps { get; set; }
        public double NetworkSpeedTxMbps { get; set; }

        public NativeWifi.ScannedFilteredWifiDetails NativeScannedFilteredWifiDetails { get; set; } = new();

        /// <summary>
        /// Byte counts of the last reading, and the bytes per second since the one before.
        /// </summary>
        public long BytesReceived { get; set; }
        public long BytesSent { get; set; }
        public DateTime ReadTime { get; set; }
        public double BytesReceivedPerSecond { get; set; }
        public double BytesSentPerSecond { get; set; }
    }
}
