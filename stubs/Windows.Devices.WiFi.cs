// Stand-in for the Windows Wi-Fi API (Windows.Devices.WiFi and the security settings of
// Windows.Networking.Connectivity), which exists only on Windows. It has what NativeWifi calls, plus
// Installed and NetworksInRange, with which a test puts adapters and their networks in place.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;

namespace Windows.Devices.WiFi
{
	public class WiFiAdapter
	{
		/// <summary>
		/// The machine's Wi-Fi adapters with their device id and name.
		/// </summary>
		public static List<(string Id, string Name, WiFiAdapter Adapter)> Installed { get; } = new();

		/// <summary>
		/// What the radio would find now. Only a finished scan puts it into NetworkReport.
		/// </summary>
		public List<WiFiAvailableNetwork> NetworksInRange { get; } = new();

		public WiFiNetworkReport NetworkReport { get; private set; } = new(new List<WiFiAvailableNetwork>());

		public static string GetDeviceSelector() => "System.Devices.InterfaceClassGuid:=\"WiFiAdapter\"";

		public static Task<WiFiAdapter> FromIdAsync(string deviceId) =>
			Task.FromResult(Installed.FirstOrDefault(a => a.Id == deviceId).Adapter);

		public async Task ScanAsync()
		{
			// A scan takes a while and finishes asynchronously, as on Windows.
			await Task.Delay(50);
			NetworkReport = new WiFiNetworkReport(NetworksInRange.ToList());
		}
	}

	public class WiFiNetworkReport
	{
		internal WiFiNetworkReport(IReadOnlyList<WiFiAvailableNetwork> availableNetworks)
		{
			AvailableNetworks = availableNetworks;
		}

		public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; }
	}

	public class WiFiAvailableNetwork
	{
		public string Bssid { get; init; }
		public int ChannelCenterFrequencyInKilohertz { get; init; }
		public double NetworkRssiInDecibelMilliwatts { get; init; }
		public WiFiPhyKind PhyKind { get; init; }
		public NetworkSecuritySettings SecuritySettings { get; init; } = new();
		public byte SignalBars { get; init; }
		public string Ssid { get; init; }
		public TimeSpan Uptime { get; init; }
	}

	public enum WiFiPhyKind
	{
		Unknown, Fhss, Dsss, IRBaseband, Ofdm, Hrdsss, Erp, HT, Vht, Dmg, HE, Eht
	}
}

namespace Windows.Networking.Connectivity
{
	public class NetworkSecuritySettings
	{
		public NetworkAuthenticationType NetworkAuthenticationType { get; init; }
	}

	public enum NetworkAuthenticationType
	{
		None, Unknown, Open80211, SharedKey80211, Wpa, WpaPsk, WpaNone, Rsna, RsnaPsk
	}
}
