/*
 * Shows a sliding side panel that lists friends in sections and offers invite and connect actions.
 * Awake caches the RectTransform and then slides the panel in. Each toggle call tweens the panel
 * between two anchored X positions, and the tween's completion callback records the new state and
 * swaps the button sprite. While the panel is enabled, it rebuilds its list one second after
 * enabling and again whenever NetworkController raises a friend-list or room-list update. A
 * rebuild clears FriendContent and appends invitations, playing friends, online friends who are
 * not playing, and offline friends, in that order, each group under its own caption.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GuiFriendPanel : MonoBehaviour
{

    /// <summary>
    /// Anchored X positions for the hidden and shown panel; ActionMoveInOut tweens between these
    /// two values.
    /// </summary>
    private const float OutX = -228F;
    private const float InX = 15;

    [SerializeField]
    private Image InOutImage;
    [SerializeField]
    private Sprite SpriteButtonOut;
    [SerializeField]
    private Sprite SpriteButtonInt;
    [SerializeField]
    private GameObject CaptionPref;
    [SerializeField]
    private GameObject FriendPref;
    [SerializeField]
    private GameObject FriendContent;
    [SerializeField]
    private GameObject ButtonFacebook;
    [SerializeField]
    private GameObject ButtonNativeShare;
    [SerializeField]
    private GameObject ButtonFacebookConnect;

    private RectTransform rectTransform;
    /// <summary>
    /// Starts false, so the ActionMoveInOut call in Awake slides the panel in. It changes only when
    /// a move tween completes.
    /// </summary>
    private bool isVisible;

    /// <summary>
    /// Tweens toward the position opposite to isVisible over 0.85 seconds with pixel snapping.
    /// Because isVisible changes only in the completion callback, a second call during a move picks
    /// its direction from the state before that move.
    /// </summary>
    public void ActionMoveInOut()
    {
        if (isVisible)
        {
            rectTransform.DOAnchorPosX(OutX, 0.85f, true).SetEase(Ease.InOutBack).OnComplete(SetIsOut);
        }
        else {
            rectTransform.DOAnchorPosX(InX, 0.85f, true).SetEase(Ease.InOutBack).OnComplete(SetIsIn);
        }
    }

    /// <summary>
    /// Sends the invite only when a FacebookController instance exists, but logs the analytics
    /// event in either case.
    /// </summary>
    public void ActionFacebookInvite()
    {
        if (FacebookController.Instance != null)
        {
            FacebookController.Instance.FacebookInvite("https://app.adjust.com/YOUR_FACEBOOK_TRACKER_TOKEN");
        }
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "FacebookShare", true);
    }

    public void ActionNativeInvite()
    {
        if (FacebookController.Instance != null)
        {
            FacebookController.Instance.NativeInvite("https://app.adjust.com/YOUR_NATIVE_TRACKER_TOKEN");
        }
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "NativeShare", true);
    }

    public void ActionConnectFacebook()
    {
        FacebookController.Instance.Login();
    }

    /// <summary>
    /// Completion callbacks of the move tweens. They keep isVisible and the toggle sprite in step
    /// with the panel's final position.
    /// </summary>
    private void SetIsOut()
    {
        isVisible = false;
        InOutImage.sprite = SpriteButtonOut;
    }

    private void SetIsIn()
    {
        isVisible = true;
        InOutImage.sprite = SpriteButtonInt;
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        ActionMoveInOut();
    }

    private void OnEnable()
    {
        NetworkController.OnFriendListUpdate += HandleOnFriendsLoaded;
        NetworkController.OnRoomListUpdate += HandleOnRoomListUpdate;
        // The first build is delayed by one second. Updates that arrive earlier rebuild the list
        // as well.
        Invoke("InitList", 1f);
    }

    private void OnDisable()
    {
        // Pairs with the subscriptions in OnEnable, so a disabled panel stops rebuilding on
        // network updates.
        NetworkController.OnFriendListUpdate -= HandleOnFriendsLoaded;
        NetworkController.OnRoomListUpdate -= HandleOnRoomListUpdate;
    }

    #region eventhandler

    private void HandleOnRoomListUpdate()
    {
         InitList();
    }


    private void HandleOnFriendsLoaded()
    {
        InitList();
    }

    #endregion

    /// <summary>
    /// Rebuilds the whole list from NetworkController on every call. Each new entry is appended to
    /// FriendContent, so the section order here is the display order.
    /// </summary>
    private void InitList()
    {
        // The content is cleared before the null check, so without a NetworkController the list is
        // left empty.
        Helpers.ClearSlot(FriendContent);  
       
        if (NetworkController.Instance == null)
        {
            return;
        }

        //Invitations
        List<RoomInfo> invitationList = NetworkController.Instance.GetInvitations();
        // A section gets its caption only when it has at least one entry.
        if (invitationList.Count > 0)
        {
            CreateCaption("Caption.Invitation");
            foreach (RoomInfo invitation in invitationList)
            {
                CreateInvitation(invitation);
            }
        }

        //PlayingFriends
        List<PlayerData> friends = NetworkController.Instance.GetPlayingFriends(false);

        if (friends.Count > 0)
        {
            CreateCaption("Caption.Playing");
            foreach (PlayerData friend in friends)
            {
                CreateFriend(friend);
            }
        }
        //OnlineFriends
        friends = NetworkController.Instance.GetOnlineFriends(false);      
        // The online caption is created on the first online friend who is not also playing, so an
        // online list made up only of playing friends produces no caption.
        bool innitOnline = false;
        if (friends.Count > 0)
        {
            foreach (PlayerData onlineFriend in friends)
            {
                bool isPlaying = false;
                // The playing list is fetched again for each online friend and matched by
                // PlayerID, so a friend shown under Playing is not repeated under Online.
                foreach (PlayerData playingFriends in NetworkController.Instance.GetPlayingFriends(false))
                {
                    if (playingFriends.PlayerID == onlineFriend.PlayerID)
                    {
                        isPlaying = true;
                        break;
                    }
                }
                if (isPlaying)
                {
                    continue;
                }

                if (!innitOnline)
                {
                    CreateCaption("Caption.Online");
                    innitOnline = true;
                }
                CreateFriend(onlineFriend);
            }
        }

        //OfflineFriends
        friends = NetworkController.Instance.GetOfflineFriends(false);
        if (friends.Count > 0)
        {
            CreateCaption("Caption.Offline");
            foreach (PlayerData offlineFriend in friends)
            {
                CreateFriend(offlineFriend);
            }
        }
    }

    /// <summary>
    /// Shows only the connect button when not logged in to Facebook. Once logged in, it shows the
    /// Facebook invite when Messenger is installed and the native share button otherwise.
    /// </summary>
    private void UpdateButtons()
    {
        if (!FacebookController.Instance.IsLoggedInFacebook())
        {
            ButtonFacebookConnect.SetActive(true);
            ButtonFacebook.SetActive(false);
            ButtonNativeShare.SetActive(false);
        }
        else
        {
            if (AppPackageController.Instance.IsFacebookMessengerInstalled)
            {
                ButtonFacebook.SetActive(true);
                ButtonNativeShare.SetActive(false);
            }
            else
            {
                ButtonFacebook.SetActive(false);
                ButtonNativeShare.SetActive(true);
            }
            ButtonFacebookConnect.SetActive(false);
        }
    }

    private void CreateCaption(string title)
    {
        // SetParent keeps the world transform by default, so scale and local position are reset to
        // make the row sit in the content layout.
        GameObject capsObject = Instantiate(CaptionPref, Vector3.zero, gameObject.transform.rotation) as GameObject;
        capsObject.transform.SetParent(FriendContent.transform);
        capsObject.transform.localScale = Vector3.one;
        capsObject.transform.localPosition = Vector3.zero;
        Caption caption = capsObject.GetComponent<Caption>();
        caption.InitCaption(title);
    }

    private void CreateFriend(PlayerData playerData)
    {
        GameObject friendObject = Instantiate(FriendPref, Vector3.zero, gameObject.transform.rotation) as GameObject;
        friendObject.transform.SetParent(FriendContent.transform);
        friendObject.transform.localScale = Vector3.one;
        friendObject.transform.localPosition = Vector3.zero;
        FriendsListItem friend = friendObject.GetComponent<FriendsListItem>();
        friend.InitPlayerItem(playerData, false, true);
    }

    /// <summary>
    /// Invitation rows reuse the friend prefab; only the initialisation call differs from
    /// CreateFriend.
    /// </summary>
    private void CreateInvitation(RoomInfo invite)
    {
        GameObject friendObject = Instantiate(FriendPref, Vector3.zero, gameObject.transform.rotation) as GameObject;
        friendObject.transform.SetParent(FriendContent.transform);
        friendObject.transform.localScale = Vector3.one;
        friendObject.transform.localPosition = Vector3.zero;
        FriendsListItem friend = friendObject.GetComponent<FriendsListItem>();
        friend.InitInvitation(invite);
    }
}
