/*
 * Writes a given player name into the swarm's name label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSwarmPlayerName : MonoBehaviour {

    [SerializeField]
    private Text TextPlayerName;

    public void SetPlayerName(string playername)
    {
        TextPlayerName.text = playername;
    }
}
