// Stand-in for Stan's Assets' Facebook wrapper (SPFacebook, FB_UserInfo, FB_Result,
// FB_ProfileImageSize): the user and the friends come from the local profile file at
// SPFacebook.ProfilePath, read when the game asks for them while signed in (see
// Facebook/profile.sample.json for its form).
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using Services;
using UnityEngine;

public enum FB_ProfileImageSize
{
    large,
    normal,
    small,
    square
}

public class FB_UserInfo
{
    public string Id { get; private set; }
    public string FirstName { get; private set; }
    public string Name { get; private set; }
    public string PictureUrl { get; private set; }

    public FB_UserInfo(string id, string firstName, string name, string pictureUrl)
    {
        Id = id;
        FirstName = firstName;
        Name = name;
        PictureUrl = pictureUrl;
    }

    /// <summary>The picture url the profile gives, else the Graph API picture address.</summary>
    public string GetProfileUrl(FB_ProfileImageSize size)
    {
        if (!string.IsNullOrEmpty(PictureUrl))
        {
            return PictureUrl;
        }
        return "https://graph.facebook.com/" + Id + "/picture?type=" + size;
    }
}

public class FB_Result
{
    public string RawData { get; private set; }
    public string Error { get; private set; }

    public bool IsSucceeded
    {
        get { return Error == null; }
    }

    public FB_Result(string rawData, string error)
    {
        RawData = rawData;
        Error = error;
    }
}

public class SPFacebook : SA_Singleton<SPFacebook>
{
    /// <summary>Path of the local profile file the sign-in reads (the host sets it); null: none.</summary>
    public static string ProfilePath;

    public static event Action<FB_Result> OnUserDataRequestCompleteAction;
    public static event Action<FB_Result> OnFriendsDataRequestCompleteAction;
    public static event Action OnLoginStarted;
    public static event Action OnLogOut;

    public FB_UserInfo userInfo;
    public List<FB_UserInfo> friendsList = new List<FB_UserInfo>();

    internal static void RaiseLoginStarted()
    {
        if (OnLoginStarted != null)
        {
            OnLoginStarted();
        }
    }

    public void LoadUserData()
    {
        ServiceQueue.Post(() =>
        {
            FB_UserInfo user;
            List<FB_UserInfo> friends;
            FB_Result result;
            if (!FB.IsLoggedIn)
            {
                result = new FB_Result(string.Empty, "User is not logged in");
            }
            else if (!FacebookProfile.TryLoad(out user, out friends))
            {
                result = new FB_Result(string.Empty, "Profile could not be read");
            }
            else
            {
                userInfo = user;
                // RawData here holds only the id, not a Graph API /me reply; the user's fields go
                // to userInfo.
                result = new FB_Result("{\"id\":\"" + user.Id + "\"}", null);
            }
            if (OnUserDataRequestCompleteAction != null)
            {
                OnUserDataRequestCompleteAction(result);
            }
        });
    }

    public void LoadFrientdsInfo(int limit)
    {
        ServiceQueue.Post(() =>
        {
            FB_UserInfo user;
            List<FB_UserInfo> friends;
            FB_Result result;
            if (FB.IsLoggedIn && FacebookProfile.TryLoad(out user, out friends))
            {
                // RawData here is only the friend count, not the Graph API friend list; the
                // friends go to friendsList, cut to limit.
                friendsList = friends.Count > limit ? friends.GetRange(0, limit) : friends;
                result = new FB_Result("{\"friends\":" + friendsList.Count + "}", null);
            }
            else
            {
                result = new FB_Result(string.Empty, FB.IsLoggedIn ? "Profile could not be read" : "User is not logged in");
            }
            if (OnFriendsDataRequestCompleteAction != null)
            {
                OnFriendsDataRequestCompleteAction(result);
            }
        });
    }

    public FB_UserInfo GetFriendById(string id)
    {
        return friendsList.Find(friend => friend.Id == id);
    }

    public void Logout()
    {
        FB.LogOut();
        userInfo = null;
        friendsList = new List<FB_UserInfo>();
        if (OnLogOut != null)
        {
            OnLogOut();
        }
    }
}

/// <summary>Reads the profile file: { "user": {id, first_name, name, picture}, "friends": [ ... ] }.</summary>
internal static class FacebookProfile
{
    public static bool TryLoad(out FB_UserInfo user, out List<FB_UserInfo> friends)
    {
        user = null;
        friends = new List<FB_UserInfo>();
        string path = SPFacebook.ProfilePath;
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return false;
        }
        try
        {
            JObject root = JObject.Parse(File.ReadAllText(path));
            user = Read(root["user"] as JObject);
            JArray list = root["friends"] as JArray;
            if (list != null)
            {
                foreach (JToken entry in list)
                {
                    FB_UserInfo friend = Read(entry as JObject);
                    if (friend != null)
                    {
                        friends.Add(friend);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Facebook] Profile " + path + " unreadable: " + e.Message);
            user = null;
        }
        return user != null;
    }

    private static FB_UserInfo Read(JObject o)
    {
        string id = o == null ? null : (string)o["id"];
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        string name = (string)o["name"] ?? string.Empty;
        string first = (string)o["first_name"] ?? name.Split(' ')[0];
        return new FB_UserInfo(id, first, name, (string)o["picture"]);
    }
}
