using System.Collections.Generic;
using System.Linq;

namespace NetworkMonitor.Classes.DLNetworkInterfaces
{
    /// <summary>
    /// Decides when to warn that a connected Wi-Fi adapter receives under the threshold.
    /// </summary>
    public class LowWifiSpeedWarning
    {
        /// <summary>
        /// The slow adapter while the speed is low, null once it is back.
        /// </summary>
        public NicUsage SlowAdapter { get; private set; }

        /// <summary>
        /// Returns the slow adapter only on the reading where the speed falls under the threshold,
        /// so each fall is warned of once; null otherwise.
        /// </summary>
        public NicUsage Check(IEnumerable<NicUsage> adapters, int thresholdMbps)
        {
            var wasSlow = SlowAdapter != null;
            SlowAdapter = adapters.FirstOrDefault(a => a.IsWifiConnected && a.NetworkSpeedRxMbps < thresholdMbps);
            return wasSlow ? null : SlowAdapter;
        }
    }
}
