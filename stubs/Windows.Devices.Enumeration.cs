// Stand-in for the Windows device enumeration API (Windows.Devices.Enumeration), which exists only
// on Windows: it finds the Wi-Fi adapters that a test has put in WiFiAdapter.Installed.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.WiFi;

namespace Windows.Devices.Enumeration
{
	public class DeviceInformation
	{
		private DeviceInformation(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }

		public string Name { get; }

		public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter)
		{
			var devices = aqsFilter == WiFiAdapter.GetDeviceSelector()
				? WiFiAdapter.Installed.Select(a => new DeviceInformation(a.Id, a.Name)).ToList()
				: new List<DeviceInformation>();
			return Task.FromResult(new DeviceInformationCollection(devices));
		}
	}

	public class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
	{
		internal DeviceInformationCollection(IList<DeviceInformation> devices) : base(devices) { }
	}
}
