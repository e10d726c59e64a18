/*
 * Shows a pending room invitation when enabled and lets the player accept or decline it through
 * the network controller. With no invitation, it declines and hides itself at once.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GuiInvitation : MonoBehaviour
{
    [SerializeField]
    private Text textPlayer;

    [SerializeField]
    private Text textRoom;

    private RoomInfo roomInfo;

    private void OnEnable()
    {
        RoomInfo roomInvite = NetworkController.Instance.GetCurrentRoomInvitation();
        if (roomInvite == null)
        {
            this.ActionClose();
        }
        else
        {
            this.InitInvitation(roomInvite);
        }
    }

    private void InitInvitation(RoomInfo roomInvite)
    {
        this.roomInfo = roomInvite;
        // The room's Host property is used as a Facebook id. The friend's first name is shown when
        // found, otherwise the raw id.
        string invitee = roomInfo.customProperties["Host"] as string;
        FB_UserInfo inviteeFriend = SA_Singleton<SPFacebook>.Instance.GetFriendById(invitee);

        if (inviteeFriend != null)
        {
            textPlayer.text = inviteeFriend.FirstName;
        }
        else
        {
            textPlayer.text = invitee;
        }

        // The room text is the name plus occupancy, so a room named Arena with 2 of 4 players
        // shows Arena 2/4.
        textRoom.text = roomInfo.name + " " + roomInfo.playerCount + "/" + roomInfo.maxPlayers;
    }

    public void ActionClose()
    {
        NetworkController.Instance.DeclineInvitation();
        this.gameObject.SetActive(false);
    }

    public void ActionAccept()
    {
        NetworkController.Instance.AcceptInvitation();
        this.gameObject.SetActive(false);
    }
}
