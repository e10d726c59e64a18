/*
 * Shows Photon traffic statistics once per second of game time. It displays message and packet
 * totals, cumulative and per-interval byte counts, host or client status, player count and time
 * spent in the current room. On enable it turns on traffic stats for the networking peer. It keeps
 * the byte totals from the previous refresh so it can compute the difference. SwitchToHost makes
 * the local player master client and then raises OnSwitchToHost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NetworkStats : MonoBehaviour
{
    public static NetworkStats Instance;

    public delegate void OnSwitchToHostHandler();
    public static event OnSwitchToHostHandler OnSwitchToHost;

    public Text Total;
    public Text Time;
    public Text Messages;
    public Text Incoming;
    public Text Outcoming;
    public Text MasterClientText;
    public Text ClientAmountText;
    public Text TimeText;

    private float lastTime;
    private int lastBytesIn;
    private int lastBytesOut;

    private bool isConnected;

    private DateTime startTime;

    private void OnEnable()
    {
        Instance = this;
        PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;

        lastTime = UnityEngine.Time.time;
    }

    public void Update()
    {
        // Outside a room the start time keeps resetting, so the displayed time counts from the
        // moment the player is in a room.
        if (!PhotonNetwork.inRoom)
        {
            startTime = DateTime.Now;
        }

        // Limits the rest of the method to at most one run per second of Time.time. lastTime is
        // only advanced after a full refresh, so an early return on missing stats retries on the
        // next frame.
        if (UnityEngine.Time.time < lastTime + 1.0f)
        {
            return;
        }

        var tsgl = PhotonNetwork.networkingPeer.TrafficStatsGameLevel;
        if (tsgl == null)
        {
            return;
        }
        var timePassed = PhotonNetwork.networkingPeer.TrafficStatsElapsedMs / 1000;
        if (timePassed == 0)
        {
            timePassed = 1;
        }

        Total.text = "Out " + tsgl.TotalOutgoingMessageCount + " In: " + tsgl.TotalIncomingMessageCount
                     + " Sum:" + tsgl.TotalMessageCount;

        int countIn = PhotonNetwork.networkingPeer.TrafficStatsIncoming.TotalPacketCount;
        int countOut = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.TotalPacketCount;

        // This is the difference from the total stored at the previous refresh, shown as bytes per
        // second because refreshes are about one second apart. For example, totals of 5000 then
        // 7048 give 2048. lastBytesIn starts at 0, so the first refresh shows the whole total.
        float incomingDataPerSec = PhotonNetwork.networkingPeer.TrafficStatsIncoming.TotalPacketBytes - lastBytesIn;
        lastBytesIn = PhotonNetwork.networkingPeer.TrafficStatsIncoming.TotalPacketBytes;

        float outgoingDataPerSec = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.TotalPacketBytes - lastBytesOut;
        lastBytesOut = PhotonNetwork.networkingPeer.TrafficStatsOutgoing.TotalPacketBytes;

        Messages.text = "Packages Out:" + countOut + " In :" + countIn;
        // Integer division gives whole kilobytes, so 5000 bytes shows as 4kB.
        Incoming.text = "Bytes In: " + lastBytesIn / 1024 + "kB ->  " + incomingDataPerSec.ToString("F1") + "Bytes/s";
        Outcoming.text = "Bytes Out: " + lastBytesOut / 1024 + "kB -> " +
                         outgoingDataPerSec.ToString("F1") + "Bytes/s";

        MasterClientText.text = (PhotonNetwork.isMasterClient ? "Status: Host" : "Status: Client");
        ClientAmountText.text = "Clients: " + PhotonNetwork.playerList.Length;

        TimeSpan difference = DateTime.Now.Subtract(startTime);
        TimeText.text = "Time: " + difference.Hours + "h : " + difference.Minutes + "m : " + difference.Seconds + "s";

        lastTime = UnityEngine.Time.time;

        if (SwarmsController.Instance)
        {
            Time.text = " Collisions: ";
        }
    }

    public void SwitchToHost()
    {
        // A client that is already host does nothing, and no event is raised.
        if (PhotonNetwork.isMasterClient)
        {
            return;
        }

        PhotonNetwork.SetMasterClient(PhotonNetwork.player);

        if (OnSwitchToHost != null)
        {
            OnSwitchToHost.Invoke();
        }
    }
}
