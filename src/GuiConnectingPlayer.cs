using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the list of players joining the match during the countdown.
/// </summary>
public class GuiConnectingPlayer : MonoBehaviour
{
    [SerializeField]
    private Text textPlayerName;

    public void Init(string playerName)
    {
        textPlayerName.text = playerName;
    }
}
