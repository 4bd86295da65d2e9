using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFi;

namespace W10NativeWifi
{
	/// <summary>
	/// Scans every wireless adapter, caches the networks it finds and returns them filtered and
	/// sorted by router address.
	/// </summary>
	public class NativeWifi
	{
		public NativeWifi(DlTraceLogger existingLogObject = null)
		{
			if (existingLogObject != null)
				Log = existingLogObject;
		}

		public DlTraceLogger Log { get; set; }

		private List<WiFiAvailableNetwork> CachedWiFiAvailableNetworks { get; set; }

		private readonly SemaphoreSlim _scanningWifiNetworks = new(1, 1);

		public async Task<List<ScannedFilteredWifiDetails>> GetConnectionStatsAsync(bool forceRefresh = false)
		{
			// Waits, without blocking the thread, while another call scans; the finally block
			// always releases it, even after an error.
			await _scanningWifiNetworks.WaitAsync();
			var scannedFilteredWiFiDeets = new List<ScannedFilteredWifiDetails>();
			try
			{
				var deviceInformationCollection = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
				// With no adapters the result is empty and the cache is left as it was.
				if (deviceInformationCollection.Count <= 0) return scannedFilteredWiFiDeets;
				// The cache is reused unless it is still empty or forceRefresh is set; adapters
				// are still looked up on every call. A refresh starts from an empty cache.
				if (CachedWiFiAvailableNetworks is null || forceRefresh)
				{
					CachedWiFiAvailableNetworks = null;
					foreach (var deviceInformation in deviceInformationCollection)
					{
						var wiFiAdapter = await WiFiAdapter.FromIdAsync(deviceInformation.Id);
						Log?.DebugTraceWrite("Scanning Device: " + deviceInformation.Name);
						await wiFiAdapter.ScanAsync();
						if (CachedWiFiAvailableNetworks == null)
							CachedWiFiAvailableNetworks = new List<WiFiAvailableNetwork>(wiFiAdapter.NetworkReport.AvailableNetworks);
						else
							CachedWiFiAvailableNetworks.AddRange(wiFiAdapter.NetworkReport.AvailableNetworks);
					}

					// Sorting by Bssid puts repeated router addresses next to each other, which
					// the loop below relies on to skip them.
					CachedWiFiAvailableNetworks = CachedWiFiAvailableNetworks.Where(a => a.Ssid != "").Distinct()
					                                                         .OrderBy(a => a.Bssid).ToList();
				}

				var lastBssid = "";
				foreach (var availableNetwork in CachedWiFiAvailableNetworks)
				{
					if (string.IsNullOrWhiteSpace(availableNetwork.Ssid)) continue;
					// Only the first entry for each Bssid is kept.
					if (availableNetwork.Bssid == lastBssid) continue;
					var scanData = new ScannedFilteredWifiDetails
					{
						Ssid = availableNetwork.Ssid,
						SignalBars = availableNetwork.SignalBars,
						ChannelCenterFrequencyInKilohertz = availableNetwork.ChannelCenterFrequencyInKilohertz,
						Bssid = availableNetwork.Bssid,
						Uptime = availableNetwork.Uptime,
						PhyKind = availableNetwork.PhyKind,
						Authentication = availableNetwork.SecuritySettings.NetworkAuthenticationType.ToString(),
						DecibelMilliwatts = availableNetwork.NetworkRssiInDecibelMilliwatts,
					};
					// This is set before the uptime check, so an entry dropped for low uptime
					// still hides later entries with the same Bssid.
					lastBssid = availableNetwork.Bssid;
					// Entries that have been up for less than a second are dropped.
					if (scanData.Uptime.TotalSeconds < 1) continue;
					scannedFilteredWiFiDeets.Add(scanData);
				}
			}
			catch (SystemException exception)
			{
				// Only SystemException is caught; whatever was collected before the error is still
				// returned.
				this.Log?.ReportError(exception, true);
			}
			finally
			{
				_scanningWifiNetworks.Release();
			}

			return scannedFilteredWiFiDeets;
		}

		#region Public structures

		public class ScannedFilteredWifiDetails
		{
			/// <summary>
			/// MAC address of WiFi Router 
			/// </summary>
			public string Bssid { get; set; }

			/// <summary>
			/// ie: 2.4G or 5
			/// </summary>
			public string ChannelBandGhz
			{
				get
				{
					// Integer division first, then floating division. 2432000 gives 2432, then
					// 2.432, which reports "2.4 Ghz"; 5180000 gives 5180, then 5.18, which reports
					// "5 Ghz".
					var calculatedChannel = ChannelCenterFrequencyInKilohertz / 1000 / 1000.0;
					if (calculatedChannel >= 2 && calculatedChannel < 3)
						return "2.4 Ghz";
					if (calculatedChannel >= 4 && calculatedChannel < 6)
						return "5 Ghz";
					return $"{calculatedChannel} Ghz";
				}
			}

			/// <summary>
			/// ie: 2432000
			/// </summary>
			public int ChannelCenterFrequencyInKilohertz { get; set; }

			/// <summary>
			/// A value of 0 would indicate that no signal is present.
			/// A value of 1 would indicate a very poor quality signal.
			/// A value of 2 would indicate a low quality signal.
			/// A value of 3 would indicate a good quality signal.
			/// A value of 4 would indicate an excellent quality signal.
			/// A value of 5 would indicate the maximum quality signal.
			/// </summary>
			public byte SignalBars { get; set; }

			public string SignalBarsKind
			{
				get
				{
					if (SignalBars == 0)
						return "WifiStrengthOutline";
					// Bars 1 to 4 map to WifiStrength1 to WifiStrength4, and the maximum of 5 to
					// WifiStrength4 too. Above 5 maps to the "off" outline.
					if (SignalBars > 0 && SignalBars <= 5)
						return $"WifiStrength{Math.Min((int)SignalBars, 4)}";
					return "WifiStrengthOffOutline";



				}
			}

			private WiFiPhyKind phyKind;
			public WiFiPhyKind PhyKind
			{
				get => phyKind;
				set
				{
					phyKind = value;
					switch (phyKind)
					{
						case WiFiPhyKind.Vht:
							WiFiPhyKindFriendly = "802.11ac";
							break;
						case WiFiPhyKind.HT:
							WiFiPhyKindFriendly = "802.11n";
							break;
						case WiFiPhyKind.HE:
							WiFiPhyKindFriendly = "802.11ax (Wi-Fi 6)";
							break;
						default:
							WiFiPhyKindFriendly = value.ToString();
							break;
					}
				}
			}

			public string WiFiPhyKindFriendly { get; set; }

			/// <summary>
			/// Each bar counts as 25, so 3 bars gives 75.
			/// </summary>
			public uint SignalQualityBarConversion => SignalBars * 25u;

			public string Ssid { get; set; }

			public TimeSpan Uptime { get; set; }

			/// <summary>
			/// Shows days:hours:minutes:seconds, for example 1:02:03:04.
			/// </summary>
			public string UptimeFriendlyValue => Uptime.ToString("d\\:hh\\:mm\\:ss");
			public string Authentication { get; set; }

			public double DecibelMilliwatts { get; set; }
		}


		#endregion
	}
}
