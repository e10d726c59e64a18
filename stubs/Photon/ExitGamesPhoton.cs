// Stand-in for the Photon client library (namespace ExitGames.Client.Photon) as PUN classic uses it:
// Hashtable (the property tables of rooms and players) and PhotonPeer with its round-trip time,
// traffic statistics and network simulation settings. No socket is ever opened here: offline, nothing
// crosses the wire, so the packet and byte counters stay at zero and the round-trip time is only what
// the lag simulation adds when it is switched on.
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        /// <summary>Sets every string key of source here; a null value removes the key, as Photon's property update does.</summary>
        internal void MergeStringKeys(Hashtable source)
        {
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(source))
            {
                if (!(pair.Key is string))
                {
                    continue;
                }

                if (pair.Value == null)
                {
                    Remove(pair.Key);
                }
                else
                {
                    base[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>True when every key of expected holds an equal value here (Photon's check-and-swap condition).</summary>
        internal bool Matches(Hashtable expected)
        {
            if (expected == null)
            {
                return true;
            }

            foreach (KeyValuePair<object, object> pair in expected)
            {
                if (!Equals(this[pair.Key], pair.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder("{");
            foreach (KeyValuePair<object, object> pair in this)
            {
                text.Append(text.Length > 1 ? ", " : string.Empty).Append(pair.Key).Append('=').Append(pair.Value);
            }

            return text.Append('}').ToString();
        }
    }

    /// <summary>Lag, jitter and loss the peer simulates on its traffic (in ms and percent).</summary>
    public class NetworkSimulationSet
    {
        public int IncomingLag { get; set; }
        public int OutgoingLag { get; set; }
        public int IncomingJitter { get; set; }
        public int OutgoingJitter { get; set; }
        public int IncomingLossPercentage { get; set; }
        public int OutgoingLossPercentage { get; set; }
    }

    /// <summary>Low-level traffic counters of one direction.</summary>
    public class TrafficStats
    {
        public int TotalPacketCount { get; internal set; }
        public int TotalPacketBytes { get; internal set; }
    }

    /// <summary>Message counters on the level of operations and events.</summary>
    public class TrafficStatsGameLevel
    {
        public int TotalOutgoingMessageCount { get; internal set; }
        public int TotalIncomingMessageCount { get; internal set; }

        public int TotalMessageCount
        {
            get { return TotalOutgoingMessageCount + TotalIncomingMessageCount; }
        }
    }

    public class PhotonPeer
    {
        private bool trafficStatsEnabled;
        private float trafficStatsStart;

        public bool IsSimulationEnabled { get; set; }

        public NetworkSimulationSet NetworkSimulationSettings { get; } = new NetworkSimulationSet();

        /// <summary>No server answers offline: the round trip is what the simulation adds (in ms).</summary>
        public int RoundTripTime
        {
            get { return IsSimulationEnabled ? NetworkSimulationSettings.IncomingLag + NetworkSimulationSettings.OutgoingLag : 0; }
        }

        public int RoundTripTimeVariance
        {
            get { return IsSimulationEnabled ? NetworkSimulationSettings.IncomingJitter + NetworkSimulationSettings.OutgoingJitter : 0; }
        }

        /// <summary>Switching the statistics on resets them and starts their clock.</summary>
        public bool TrafficStatsEnabled
        {
            get { return trafficStatsEnabled; }
            set
            {
                if (value && !trafficStatsEnabled)
                {
                    TrafficStatsIncoming = new TrafficStats();
                    TrafficStatsOutgoing = new TrafficStats();
                    TrafficStatsGameLevel = new TrafficStatsGameLevel();
                    trafficStatsStart = UnityEngine.Time.realtimeSinceStartup;
                }

                trafficStatsEnabled = value;
            }
        }

        public long TrafficStatsElapsedMs
        {
            get { return trafficStatsEnabled ? (long)((UnityEngine.Time.realtimeSinceStartup - trafficStatsStart) * 1000f) : 0; }
        }

        public TrafficStats TrafficStatsIncoming { get; private set; } = new TrafficStats();
        public TrafficStats TrafficStatsOutgoing { get; private set; } = new TrafficStats();
        public TrafficStatsGameLevel TrafficStatsGameLevel { get; private set; } = new TrafficStatsGameLevel();
    }
}
