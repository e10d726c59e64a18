// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): there is no Facebook here.
// Signing in reads the local profile file named by SPFacebook.ProfilePath (see
// profile.sample.json); with no readable file the sign-in is cancelled. A sign-in is remembered in
// PlayerPrefs like the SDK's cached token, and answers arrive on the next frame.
using System.Collections.Generic;
using Services;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions ?? new List<string>();
        }
    }

    internal class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        private const string TokenKey = "FacebookStandIn.UserId";

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Any non-null token counts as logged in here, because these tokens carry no expiry time;
        /// the SDK also requires the current token not to have expired.
        /// </summary>
        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            // A sign-in of an earlier run stays valid while the profile file still holds that user.
            string savedUser = PlayerPrefs.GetString(TokenKey, string.Empty);
            FB_UserInfo user;
            List<FB_UserInfo> friends;
            if (savedUser.Length > 0 && FacebookProfile.TryLoad(out user, out friends) && user.Id == savedUser)
            {
                AccessToken.CurrentAccessToken = NewToken(user.Id, null);
            }
            Debug.Log("[Facebook] Init (logged in: " + IsLoggedIn + ")");
            if (onInitComplete != null)
            {
                ServiceQueue.Post(() => onInitComplete());
            }
        }

        /// <summary>
        /// This only logs; the SDK also sends an app activation event to Facebook's analytics.
        /// </summary>
        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            SPFacebook.RaiseLoginStarted();
            ServiceQueue.Post(() =>
            {
                LoginResult result = new LoginResult();
                FB_UserInfo user;
                List<FB_UserInfo> friends;
                if (FacebookProfile.TryLoad(out user, out friends))
                {
                    AccessToken.CurrentAccessToken = NewToken(user.Id, permissions);
                    PlayerPrefs.SetString(TokenKey, user.Id);
                    PlayerPrefs.Save();
                    result.AccessToken = AccessToken.CurrentAccessToken;
                    result.RawResult = "{\"user_id\":\"" + user.Id + "\"}";
                    Debug.Log("[Facebook] Logged in as " + user.Name + " (" + user.Id + ")");
                }
                else
                {
                    result.Cancelled = true;
                    result.RawResult = "{\"cancelled\":true}";
                    Debug.Log("[Facebook] Login cancelled: no profile file (SPFacebook.ProfilePath)");
                }
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            PlayerPrefs.DeleteKey(TokenKey);
            PlayerPrefs.Save();
            Debug.Log("[Facebook] Logged out");
        }

        private static AccessToken NewToken(string userId, IEnumerable<string> permissions)
        {
            // The token string is random and local, so it grants no Graph API access, unlike one
            // that Facebook issues.
            string token = "local-" + System.Guid.NewGuid().ToString("N");
            return new AccessToken(token, userId, permissions != null ? new List<string>(permissions) : null);
        }
    }
}
