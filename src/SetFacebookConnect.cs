/*
 * Switches the friends screen between its Facebook states whenever the friend list updates and
 * when the screen is enabled. When logged in, it shows either the friend list or the no-friends
 * panel and picks a share button. When logged out, it hides both, shows one of two connect prompts
 * and shows the connect button. The two invite actions pass a fixed link to the Facebook
 * controller's invite call or native share call.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetFacebookConnect : MonoBehaviour {

    [SerializeField]
    private GameObject panelFriendList;
    [SerializeField]
    private GameObject panelNotConnected;
    [SerializeField]
    private GameObject panelConnectAgain;
    [SerializeField]
    private GameObject panelNoFriends;
    [SerializeField]
    private GameObject buttonConnect;
    [SerializeField]
    private GameObject buttonFacebookShare;
    [SerializeField]
    private GameObject buttonNativeShare;

    public void ActionFacebookInvite()
    {
        // The invite actions do nothing when no FacebookController instance exists; RefreshList
        // does not make this check.
        if (FacebookController.Instance != null)
        {
            FacebookController.Instance.FacebookInvite("https://app.adjust.com/50cecu");
        }
    }

    public void ActionNativeInvite()
    {
        if (FacebookController.Instance != null)
        {
            FacebookController.Instance.NativeInvite("https://app.adjust.com/dp66n5");
        }
    }

    private void OnEnable()
    {
        NetworkController.OnFriendListUpdate += RefreshList;
        RefreshList();
    }

    private void OnDisable()
    {
        NetworkController.OnFriendListUpdate -= RefreshList;
    }

    void RefreshList()
    {
        if (FacebookController.Instance.IsLoggedInFacebook())
        {
            // The offline, online and playing friend counts are summed, and a total of zero shows
            // the no-friends panel.
            if (NetworkController.Instance.GetOfflineFriends(true).Count + NetworkController.Instance.GetOnlineFriends(true).Count + NetworkController.Instance.GetPlayingFriends(true).Count <= 0)
            {
                panelNoFriends.SetActive(true);
                panelFriendList.SetActive(false);
            }
            else
            {
                panelNoFriends.SetActive(false);
                panelFriendList.SetActive(true);
            }

            panelConnectAgain.SetActive(false);
            panelNotConnected.SetActive(false);

            buttonConnect.SetActive(false);

            // The Facebook share button appears only when Messenger is installed; otherwise the
            // native share button takes its place.
            if (AppPackageController.Instance.IsFacebookMessengerInstalled)
            {
                buttonFacebookShare.SetActive(true);
                buttonNativeShare.SetActive(false);
            }
            else
            {
                buttonFacebookShare.SetActive(false);
                buttonNativeShare.SetActive(true);
            }
        }
        else
        {
            panelNoFriends.SetActive(false);
            panelFriendList.SetActive(false);

            // A player who has already received the login reward gets the connect-again panel
            // instead of the first-time not-connected one.
            if (FacebookController.Instance.HasReceiveLoginReward())
            {
                panelConnectAgain.SetActive(true);
                panelNotConnected.SetActive(false);
            }
            else
            {
                panelConnectAgain.SetActive(false);
                panelNotConnected.SetActive(true);
            }

            buttonConnect.SetActive(true);
            buttonFacebookShare.SetActive(false);
            buttonNativeShare.SetActive(false);
        }
    }
}
