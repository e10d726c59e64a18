/*
 * Drives a debug panel for network simulation. Each frame it shows the peer's round-trip time and
 * variance, and it reads a slider count that other code fetches through GetDummyPackageCount.
 * While simulation is on, it copies the lag, jitter and loss sliders into both the incoming and
 * outgoing settings of the Photon peer, so both directions always match.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NetworkSimUI : MonoBehaviour
{
  public static NetworkSimUI Instance;

  public Text TextRtt;
  public Text TextLag;
  public Slider SliderLag;

  public Text TextJit;
  public Slider SliderJit;
  public Text TextLoss;
  public Slider SliderLoss;

  public Text DummyPackageCountText;
  public Slider DummyPackageCountSlider;

  private int dummyPackageCount;

  public void ActionSimulateToggle(bool toogle)
  {
    // Relies on Peer having been assigned in OnEnable.
    Peer.IsSimulationEnabled = toogle;
  }

  public ExitGames.Client.Photon.PhotonPeer Peer { get; set; }

  private void Awake()
  {
    Instance = this;
  }

  private void OnEnable()
  {
    Peer = PhotonNetwork.networkingPeer;
  }

  private void Update()
  {
    TextRtt.text = String.Format("Rtt:{0,4} +/-{1,3}", Peer.RoundTripTime, Peer.RoundTripTimeVariance);

    // The slider value is truncated, so 12.7 becomes 12. The count is refreshed even while
    // simulation is off.
    dummyPackageCount = (int)DummyPackageCountSlider.value;
    DummyPackageCountText.text = "Swarm Packages (a 27 Byte): " + dummyPackageCount;

    // While simulation is off the sliders can still move, but their values are neither shown nor
    // applied to the peer.
    if (!Peer.IsSimulationEnabled)
    {
      return;
    }

    var lag = SliderLag.value;
    TextLag.text = "Lag : " + lag;
    Peer.NetworkSimulationSettings.IncomingLag = (int)lag;
    Peer.NetworkSimulationSettings.OutgoingLag = (int)lag;

    var jit = SliderJit.value;
    TextJit.text = "Jit : " + jit;
    Peer.NetworkSimulationSettings.IncomingJitter = (int)jit;
    Peer.NetworkSimulationSettings.OutgoingJitter = (int)jit;

    var loss = SliderLoss.value;
    TextLoss.text = "Loss : " + loss;
    Peer.NetworkSimulationSettings.IncomingLossPercentage = (int)loss;
    Peer.NetworkSimulationSettings.OutgoingLossPercentage = (int)loss;
  }

  public int GetDummyPackageCount()
  {
    return dummyPackageCount;
  }
}
