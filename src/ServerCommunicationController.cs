/*
 * Talks to the game backend over HTTP. The public methods such as Login, Register, UpdateUser and
 * the push calls each build a form and start a coroutine. PostRequest adds device headers and
 * polls until the reply arrives, and DoResponseActions switches on each POST reply or POST
 * transport error once it has become a ServerResponseData. Replies can start further calls: a
 * UserNotFound status leads to Register, and a successful update or a UserChanged status leads to
 * SendFriends and a push request. The instance is published in Instance on Awake and survives
 * scene loads, and ServerUrl is set only there, so requests made before Awake have no base
 * address.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class ServerCommunicationController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the instance that woke last; other classes reach the controller through it.
    /// </summary>
    public static ServerCommunicationController Instance;

    /// <summary>
    /// When false, the two push send methods add dev=1 to the query string; it starts false, so
    /// pushes carry that flag unless it is set true in the inspector or in code.
    /// </summary>
    public bool IsLive = false;

    /// <summary>
    /// Base address that relative request paths are appended to; it ends with a slash, so paths
    /// such as user/login are joined without one.
    /// </summary>
    private string ServerUrl;

    /// <summary>
    /// File name without extension, used by the parameterless GetBalancingData to build the
    /// download address.
    /// </summary>
    public string BalancingFileName = "balancing";

    private string formFactor = string.Empty;

    public delegate void OnPlayerRegisteredHandler(string playerId);
    /// <summary>
    /// Raised with the id read from a UserRegistered reply; the id is empty when the reply's data
    /// has no player_id field.
    /// </summary>
    public static event OnPlayerRegisteredHandler OnPlayerRegistered;

    public delegate void OnPlayerRegisteredFailedHandler();
    /// <summary>
    /// Raised when registration fails in transport, or when the UserRegistered reply carries no
    /// data.
    /// </summary>
    public static event OnPlayerRegisteredFailedHandler OnPlayerRegisteredFailed;

    #region LANBETOR SERVER INTERACTION
    /// <summary>
    /// Returns null until Awake has run.
    /// </summary>
    public string GetServerURL()
    {
        return ServerUrl;
    }

    void Awake()
    {
        // Keeps the controller alive across scene loads, so coroutines it has started are not
        // stopped by a scene change.
        DontDestroyOnLoad(gameObject);
        Instance = this;

        ServerUrl = "https://api.gameserver.example/";
    }

    /// <summary>
    /// Login on Server, request sends important information about User
    /// </summary>
    public void Login()
    {
        // Posts the stored player id, the optional Facebook id and the name; a transport error is
        // reported as UserLoginFailed, and a UserNotFound reply makes DoResponseActions call
        // Register.
        string urlpart = "user/login";
        WWWForm data = new WWWForm();
        data.AddField("player_id", GameState.Instance.MHeroId);

        // The Facebook id is sent only when the plugin instance, its user info and a non-empty id
        // all exist; the same guard is repeated in UpdateUser and the push methods.
        if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null && !string.IsNullOrEmpty(SPFacebook.Instance.userInfo.Id))
        {
            data.AddField("facebook_id", SPFacebook.Instance.userInfo.Id);
        }

        data.AddField("username", Player.Instance.PlayerName);

        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.UserLoginFailed));


    }

    /// <summary>
    /// Register on Server, request sends important information about User
    /// </summary>
    public void Register()
    {
        // Sends device and locale details instead of a player id; the new id comes back in a
        // UserRegistered reply and is passed on through OnPlayerRegistered.
        string urlpart = "user/register";
        WWWForm data = new WWWForm();

        data.AddField("device_type", Application.platform.ToString());
        data.AddField("device_id", GameState.Instance.DeviceId);
        data.AddField("os", SystemInfo.operatingSystem);

        // Trims a region suffix from the language name: "English (United States)" is cut at the
        // last "(" to "English ", and Remove then drops that final space, giving "English". Names
        // without "(" are sent unchanged.
        string languageSelected = LocalizationManager.CurrentLanguage;
        if (languageSelected.Contains("("))
        {
            languageSelected = LocalizationManager.CurrentLanguage.Substring(0, LocalizationManager.CurrentLanguage.LastIndexOf("("));
            languageSelected = languageSelected.Remove(languageSelected.Length - 1);
        }
        data.AddField("language", languageSelected);

        // Unlike Login and UpdateUser, an empty name is left out here rather than sent as an empty
        // field.
        if (!string.IsNullOrEmpty(Player.Instance.PlayerName))
        {
            data.AddField("username", Player.Instance.PlayerName);
        }
        // A transport error is dispatched as UserRegisterFailed, which raises
        // OnPlayerRegisteredFailed.
        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.UserRegisterFailed));
    }

    /// <summary>
    /// Takes a complete address rather than one relative to ServerUrl; it is used for the balancing
    /// file, whose address is built outside ServerUrl.
    /// </summary>
    void GetRequestFull(string urlFull)
    {
        StartCoroutine(StartGetRequest(urlFull));
    }

    /// <summary>
    /// Joins the path to ServerUrl and fetches it by GET; errors are only logged and no status is
    /// dispatched.
    /// </summary>
    void GetRequest(string urlpart)
    {
        string url = ServerUrl + urlpart;
        StartCoroutine(StartGetRequest(url));
    }

    public void UpdateUser()
    {
        // Refreshes the server profile with the current language, the name and the optional
        // Facebook id; a UserUpdateSuccessful or UserChanged reply then triggers SendFriends.
        string urlpart = "user/update";
        WWWForm data = new WWWForm();
        data.AddField("player_id", GameState.Instance.MHeroId);

        // Same region trimming as in Register, so "German (Austria)" becomes "German".
        string languageSelected = LocalizationManager.CurrentLanguage;
        if (languageSelected.Contains("("))
        {
            languageSelected = LocalizationManager.CurrentLanguage.Substring(0, LocalizationManager.CurrentLanguage.LastIndexOf("("));
            languageSelected = languageSelected.Remove(languageSelected.Length - 1);
        }
        data.AddField("language", languageSelected);

        if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null && !string.IsNullOrEmpty(SPFacebook.Instance.userInfo.Id))
        {
            data.AddField("facebook_id", SPFacebook.Instance.userInfo.Id);
        }

        data.AddField("username", Player.Instance.PlayerName);

        // If this request fails in transport, DoResponseActions receives WrongMethod and only logs
        // it; the push methods below use the same value.
        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.WrongMethod));
    }

    public void SendFacebookFriendsForPush(JSONObject facebookFriends)
    {
        string urlpart;
        // Both branches use the same path, and the dev flag is carried only in the query string
        // when IsLive is false.
        if (!IsLive)
        {
            urlpart = "tinyarmy/push/send?dev=1";
        }
        else
        {
            urlpart = "tinyarmy/push/send";
        }
        WWWForm data = new WWWForm();
        data.AddField("player_id", GameState.Instance.MHeroId);
        // The friend ids are serialised as one JSON array string inside a single form field.
        data.AddField("friends", facebookFriends.ToString());
        data.AddField("game", "tinyarmy");
        data.AddField("key", "tinyarmy_user_register");

        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Posts a match invite push for one friend id, with the same live or dev path choice as the
    /// friend list push.
    /// </summary>
    public void SendInvitePush(string friendID)
    {
        string urlpart;
        if (!IsLive)
        {
            urlpart = "tinyarmy/push/send?dev=1";
        }
        else
        {
            urlpart = "tinyarmy/push/send";
        }
        WWWForm data = new WWWForm();
        data.AddField("player_id", GameState.Instance.MHeroId);
        data.AddField("friend_id", friendID);
        data.AddField("key", "tinyarmy_match_invite_player");

        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.WrongMethod));
    }

    #region PUSH SERVICES
    public void ActivatePush(string registrationId)
    {
        // Sends the push token together with the player and device ids; the reply statuses
        // UserPushActivated and UserPushNotActivated are only logged.
        string urlpart = "user/activate_push";
        WWWForm data = new WWWForm();
        data.AddField("player_id", GameState.Instance.MHeroId);

        if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null && !string.IsNullOrEmpty(SPFacebook.Instance.userInfo.Id))
        {
            data.AddField("facebook_id", SPFacebook.Instance.userInfo.Id);
        }

        data.AddField("push_token", registrationId);
        data.AddField("device_id", GameState.Instance.DeviceId);
        data.AddField("game", "tinyarmy");
        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.WrongMethod));
    }

    public void DeactivatePush()
    {
        // Sends only the player id and the optional Facebook id; no token or device id is
        // included.
        string urlpart = "user/deactivate_push";
        WWWForm data = new WWWForm();
        data.AddField("player_id", GameState.Instance.MHeroId);

        if (SPFacebook.Instance != null && SPFacebook.Instance.userInfo != null && !string.IsNullOrEmpty(SPFacebook.Instance.userInfo.Id))
        {
            data.AddField("facebook_id", SPFacebook.Instance.userInfo.Id);
        }

        StartCoroutine(PostRequest(urlpart, data.data, ServerResponseStatus.WrongMethod));
    }
    #endregion

    #region SERVER COMMUNICATION INTERFACES

    /// <summary>
    /// Generic Serverrequest with URL
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private IEnumerator StartGetRequest(string url)
    {
        WWW www = new WWW(url);
        // Yielding the WWW resumes the coroutine once the download has finished.
        yield return www;

        // On error the coroutine ends after logging, so nothing is dispatched for a failed GET.
        if (www.error != null)
        {
            Debug.LogError(www.error);
            yield break;
        }

        // For balancing data, the JSON must carry a BalancingValues status and a data field before
        // Balancing receives it.
        DoResponseActions(ServerResponsePaser.ParseServerResponse(www.text));
    }

    /// <summary>
    /// Generic Serverrequest Post URL with Data and Expected Response if Wrong
    /// </summary>
    /// <param name="urlpart"></param>
    /// <param name="data"></param>
    /// <param name="responseOnError"></param>
    /// <returns></returns>
    private IEnumerator PostRequest(string urlpart, byte[] data, ServerResponseStatus responseOnError)
    {
        // Every POST carries the device type, device id and app version as headers, so GameState
        // and the bundle version must be available before any request.
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add ("lanbetor-device-type", Application.platform.ToString());
        header.Add ("lanbetor-device-id", GameState.Instance.DeviceId);
        header.Add ("lanbetor-app-version", Helpers.GetBundleVersion());

        string url = ServerUrl + urlpart;
        // Passing form data together with headers makes this a POST.
        WWW www = new WWW(url, data, header);

        // Polls every 0.1 seconds instead of yielding the WWW itself, so a reply is handled up to
        // one interval after it completes.
        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.1f);
        }


        // On a transport error responseOnError is logged and dispatched. For example, a
        // failed register raises OnPlayerRegisteredFailed through this path.
        if (www.error != null)
        {
            DebugController.LogWarning(www.error + " " + responseOnError);
            ServerResponseData errorData = new ServerResponseData();
            errorData.Status = responseOnError;
            DoResponseActions(errorData);
            yield break;
        }

        // A reply without a status field parses as Failure, which is only logged.
        DoResponseActions(ServerResponsePaser.ParseServerResponse(www.text));
    }
    #endregion

    /// <summary>
    /// Generic Balancing Request
    /// </summary>
    public void GetBalancingData()
    {
        // Builds the address from a fixed storage prefix, BalancingFileName and ".json"; the
        // default name gives a file named balancing.json under that prefix.
        GetBalancingData("https://s3-eu-west-1.amazonaws.com/tinyarmy/cp/" + BalancingFileName + ".json");
    }

    /// <summary>
    /// Generic Balancing Request
    /// </summary>
    /// <param name="urlpart"></param>
    public void GetBalancingData(string urlpart)
    {
        // Despite the parameter name, the value is used as a full address and is not appended to
        // ServerUrl.
        GetRequestFull(urlpart);
    }

    /// <summary>
    /// Execute corresponding action to servers response
    /// </summary>
    /// <param name="responseData"></param>
    private void DoResponseActions(ServerResponseData responseData)
    {
        // Most statuses are only logged; the ones that act are UserRegistered, UserRegisterFailed,
        // UserNotFound, UserUpdateSuccessful, UserChanged and BalancingValues.
        switch (responseData.Status)
        {
            case ServerResponseStatus.Failure:
                DebugController.Log("Internal Error");
                break;
            case ServerResponseStatus.UserRegistered:
                string playerID = string.Empty;
                // A registered reply without data counts as a failure and raises
                // OnPlayerRegisteredFailed instead; in both cases the success log below still
                // runs.
                if (responseData.JsonData != null)
                {
                    // If player_id is missing, the default empty string is passed to subscribers.
                    responseData.JsonData.GetField(out playerID, "player_id", string.Empty);

                    if (OnPlayerRegistered != null)
                    {
                        OnPlayerRegistered(playerID);
                    }
                }
                else
                {
                    if (OnPlayerRegisteredFailed != null)
                    {
                        OnPlayerRegisteredFailed();
                    }
                }

                DebugController.Log("User registered on Server");
                break;
            case ServerResponseStatus.UserRegisterFailed:
                DebugController.Log("User registration failed");
                if (OnPlayerRegisteredFailed != null)
                {
                    OnPlayerRegisteredFailed();
                }
                break;
            case ServerResponseStatus.UserRegisterGuestFailed:
                DebugController.Log("User registration as guest failed");
                break;
            case ServerResponseStatus.UserExistEmail:
                DebugController.Log("Email exist");
                break;
            case ServerResponseStatus.UserExistUsername:
                DebugController.Log("Username exist");
                break;
            case ServerResponseStatus.UserExistPlatform:
                DebugController.Log("Platform exist");
                break;
            case ServerResponseStatus.UserLoggedIn:
                DebugController.Log("Login success");
                break;
            case ServerResponseStatus.UserLoginFailed:
                DebugController.Log("Login failed");
                break;
            case ServerResponseStatus.UserNotFound:
                DebugController.Log("User not found, register on server");
                // Chains a registration after a login that found no user, so the first login
                // creates the account.
                Register();
                break;
            case ServerResponseStatus.UserPushActivated:
                DebugController.Log("UserPushActivated");
                break;
            case ServerResponseStatus.UserPushNotActivated:
                DebugController.Log("UserPushNotActivated");
                break;
            case ServerResponseStatus.UserPushDeactivated:
                DebugController.Log("UserPushDeactivated");
                break;
            case ServerResponseStatus.UserPushNotDeactivated:
                DebugController.Log("UserPushNotDeactivated");
                break;
            case ServerResponseStatus.UserProfileUpdated:
                DebugController.Log("User profile updated");
                break;
            case ServerResponseStatus.UserProfileNotUpdated:
                DebugController.Log("User profile not updated");
                break;
            case ServerResponseStatus.WrongMethod:
                DebugController.Log("Wrong Method");
                break;
            case ServerResponseStatus.ErrorOccurred:
                DebugController.Log("Server Error occurred");
                break;

            case ServerResponseStatus.DeviceRegistered:
                DebugController.Log("ServerResponseStatus.DeviceRegistered");
                break;
            case ServerResponseStatus.DeviceRegisterFailed:
                DebugController.Log("ServerResponseStatus.DeviceRegisterFailed");
                break;
            case ServerResponseStatus.DeviceUpdated:
                DebugController.Log("ServerResponseStatus.DeviceUpdated");
                break;
            case ServerResponseStatus.DeviceUpdateFailed:
                DebugController.Log("ServerResponseStatus.DeviceUpdateFailed");
                break;
            case ServerResponseStatus.DeviceUnregistered:
                DebugController.Log("ServerResponseStatus.DeviceUnregistered");
                break;
            case ServerResponseStatus.DeviceUnregisterFailed:
                DebugController.Log("ServerResponseStatus.DeviceUnregisterFailed");
                break;
            case ServerResponseStatus.PushSent:
                DebugController.Log("ServerResponseStatus.PushSent");
                break;
            case ServerResponseStatus.PushFailed:
                DebugController.Log("ServerResponseStatus.PushFailed");
                break;
            case ServerResponseStatus.PushFacebookSent:
                DebugController.Log("ServerResponseStatus.PushFacebookSent");
                break;
            case ServerResponseStatus.PushFacebookFailed:
                DebugController.Log("ServerResponseStatus.PushFacebookFailed");
                break;
            case ServerResponseStatus.UserUpdateSuccessful:
                // Sends the friend list for push after a successful update; SendFriends does
                // nothing when there are no friends to send.
                SendFriends();
                DebugController.Log("UserUpdateSuccessful");
                break;
            case ServerResponseStatus.UserChanged:
                DebugController.Log("UserChanged");
                if (responseData.JsonData != null)
                {
                    string playerId = string.Empty;
                    responseData.JsonData.GetField(out playerId, "player_id", string.Empty);

                    if (!string.IsNullOrEmpty(playerId))
                    {
                        DebugController.Log("PlayerId updated to " + playerId);
                        // The id is replaced before SendFriends, so the friend push goes out under
                        // the new id; an empty id keeps the old one.
                        GameState.Instance.MHeroId = playerId;
                    }
                }

                SendFriends();

                break;
            case ServerResponseStatus.UserUpdateFailed:
                DebugController.Log("UserUpdateFailed");
                break;
            case ServerResponseStatus.BalancingValues:
                if (responseData.JsonData != null)
                {
                    DebugController.Log(responseData.JsonData.Print(true));
                    // Balancing values are applied only when the reply has data; a BalancingValues
                    // status with no data is ignored.
                    Balancing.Instance.ParseJSON(responseData.JsonData);
                }
                break;
            default:
                // Reached by numeric statuses that match no case, since ParseServerResponse casts
                // any number to the enum.
                DebugController.Log("ArgumentOutOfRangeException " + responseData.Status);
                break;
        }
    }

    void SendFriends()
    {
        // Collects the Facebook ids of the player's friends into a JSON array and sends it for a
        // push only if at least one id remains.
        JSONObject facebookFriends = new JSONObject(JSONObject.Type.ARRAY);

        if (SPFacebook.Instance != null && SPFacebook.Instance.friendsList != null && SPFacebook.Instance.friendsList.Count > 0 && SPFacebook.Instance.userInfo != null)
        {
            FB_UserInfo playerInfo = SPFacebook.Instance.userInfo;

            List <FB_UserInfo> friendsList = SPFacebook.Instance.friendsList;

            foreach (FB_UserInfo userInfo in friendsList)
            {
                // Null entries and the player's own id are skipped, so the player never appears in
                // the friend list sent to the server.
                if (userInfo != null && playerInfo.Id != userInfo.Id)
                {
                    facebookFriends.Add(userInfo.Id);
                }
            }

            if (facebookFriends.Count > 0)
            {
                SendFacebookFriendsForPush(facebookFriends);
            }
        }
    }

    #endregion
}

/// <summary>
/// Parses responses from the server
/// </summary>
public class ServerResponsePaser
{
    /// <summary>
    /// Parse the response of the server in a generic ServerResponseData object
    /// </summary>
    /// <param name="responseText"></param>
    /// <returns></returns>
    public static ServerResponseData ParseServerResponse(string responseText)
    {
        // Status defaults to Failure and is overwritten only when a status field exists; its
        // number is truncated to int and cast without a range check, so 7.0 becomes status value
        // 7.
        JSONObject resp = new JSONObject(responseText);
        ServerResponseData responseData = new ServerResponseData();

        responseData.Status = ServerResponseStatus.Failure;

        JSONObject statusField = resp.GetField("status");
        if (statusField != null)
        {
            int statusValue = (int)statusField.n;
            responseData.Status = (ServerResponseStatus)statusValue;
        }

        // The user field is only logged and is not stored on the result.
        JSONObject userField = resp.GetField("user");
        if (userField != null)
        {
            string userID = userField.str;
            DebugController.Log("userID: " + userID);
        }

        JSONObject tokenField = resp.GetField("token");
        if (tokenField != null)
        {
            string token = tokenField.str;
            DebugController.Log("token received");
            responseData.Token = token;
        }
        JSONObject dataField = resp.GetField("data");
        if (dataField != null)
        {
            responseData.JsonData = dataField;
        }
        // Checked after data, so when both fields are present, savetime replaces data in JsonData.
        JSONObject savetimeField = resp.GetField("savetime");
        if (savetimeField != null)
        {
            responseData.JsonData = savetimeField;
        }

        return responseData;
    }
}
