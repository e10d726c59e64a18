// Stand-in for the game's own REST backend (user/login, user/register, user/update,
// user/activate_push, user/deactivate_push, the push sender), its balancing download and the
// internet time server. A plain in-process server: the host registers Handle as a WWW handler
// (WWW.RegisterHandler(backend.Handle)); it matches requests by path only, keeps its users in a
// JSON file (FilePath, beside the PlayerPrefs file) so the next start finds them, and answers in
// the JSON form ServerCommunicationController parses ({"status": n, "user", "token", "data"}) and
// the time form TimeController parses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Services.Backend
{
    public class GameBackend
    {
        public class User
        {
            public string PlayerId;
            public string Username;
            public string FacebookId;
            public string DeviceId;
            public string Language;
            public bool PushEnabled;
            public string PushToken;
        }

        /// <summary>A push the server would have sent: to whom, with which message key.</summary>
        public class Push
        {
            public string FromPlayerId;
            public string ToPlayerId;
            public string Key;
        }

        /// <summary>
        /// The status names in the order of the game's ServerResponseStatus; used as the numbers
        /// when no enum of that name is loaded (then its own values are used, found by name).
        /// </summary>
        private static readonly string[] StatusOrder =
        {
            "Failure", "UserRegistered", "UserRegisterFailed", "UserRegisterGuestFailed", "UserExistEmail",
            "UserExistUsername", "UserExistPlatform", "UserLoggedIn", "UserLoginFailed", "UserNotFound",
            "UserPushActivated", "UserPushNotActivated", "UserPushDeactivated", "UserPushNotDeactivated",
            "UserProfileUpdated", "UserProfileNotUpdated", "WrongMethod", "ErrorOccurred", "DeviceRegistered",
            "DeviceRegisterFailed", "DeviceUpdated", "DeviceUpdateFailed", "DeviceUnregistered",
            "DeviceUnregisterFailed", "PushSent", "PushFailed", "PushFacebookSent", "PushFacebookFailed",
            "UserUpdateSuccessful", "UserChanged", "UserUpdateFailed", "BalancingValues"
        };

        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly List<Push> SentPushes = new List<Push>();

        /// <summary>The JSON file the users are kept in between starts; null keeps them in memory only.</summary>
        public readonly string FilePath;

        /// <summary>The clock the time server answers from (UTC).</summary>
        public Func<DateTime> UtcNow = () => DateTime.UtcNow;

        /// <summary>The resource (TextAsset) the balancing download is served from.</summary>
        public string BalancingResource = "Balancing";

        private Type statusEnum;
        private bool statusEnumSearched;

        public GameBackend(string filePath = null)
        {
            FilePath = filePath;
            if (FilePath != null && File.Exists(FilePath))
            {
                Users = JsonConvert.DeserializeObject<Dictionary<string, User>>(File.ReadAllText(FilePath));
            }
        }

        /// <summary>WWW handler: answers the game's server, balancing and time requests, else null.</summary>
        public WWW.Response Handle(WWW.Request request)
        {
            string path = request.path.TrimEnd('/');
            if (path.EndsWith("actualtime.cgi", StringComparison.OrdinalIgnoreCase))
            {
                long micros = (UtcNow() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10;
                return WWW.Response.Text("<timestamp time=\"" + micros + "\" delay=\"0\"/>");
            }
            if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                return Balancing(path);
            }
            int user = path.IndexOf("/user/", StringComparison.Ordinal);
            if (user >= 0)
            {
                JObject answer = UserRequest(path.Substring(user + 6), request);
                if (FilePath != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(Users, Formatting.Indented));
                }
                return Reply(answer);
            }
            if (path.EndsWith("/push/send", StringComparison.Ordinal))
            {
                return Reply(SendPush(request.Form));
            }
            return null;
        }

        private JObject UserRequest(string action, WWW.Request request)
        {
            if (request.method != "POST")
            {
                return Answer("WrongMethod");
            }
            Dictionary<string, string> form = request.Form;
            User user = Find(Field(form, "player_id"));
            switch (action)
            {
                case "register":
                    return Register(form);
                case "login":
                    if (user == null)
                    {
                        return Answer("UserNotFound");
                    }
                    Apply(user, form);
                    return Answer("UserLoggedIn", user, null);
                case "update":
                    if (user == null)
                    {
                        return Answer("UserUpdateFailed");
                    }
                    string facebookId = Field(form, "facebook_id");
                    User owner = Users.Values.FirstOrDefault(u => facebookId != null && u.FacebookId == facebookId && u != user);
                    if (owner != null)
                    {
                        // The Facebook account already belongs to another player: that player continues.
                        Apply(owner, form);
                        return Answer("UserChanged", owner, new JObject { ["player_id"] = owner.PlayerId });
                    }
                    Apply(user, form);
                    return Answer("UserUpdateSuccessful", user, null);
                case "activate_push":
                    if (user == null)
                    {
                        return Answer("UserPushNotActivated");
                    }
                    user.PushEnabled = true;
                    user.PushToken = Field(form, "push_token");
                    return Answer("UserPushActivated", user, null);
                case "deactivate_push":
                    if (user == null)
                    {
                        return Answer("UserPushNotDeactivated");
                    }
                    user.PushEnabled = false;
                    return Answer("UserPushDeactivated", user, null);
                default:
                    return Answer("WrongMethod");
            }
        }

        private JObject Register(Dictionary<string, string> form)
        {
            string deviceId = Field(form, "device_id");
            if (string.IsNullOrEmpty(deviceId))
            {
                return Answer("UserRegisterFailed");
            }
            // A device that registered before gets its player back.
            User user = Users.Values.FirstOrDefault(u => u.DeviceId == deviceId);
            if (user == null)
            {
                user = new User { PlayerId = Guid.NewGuid().ToString("N").Substring(0, 16), DeviceId = deviceId };
                Users[user.PlayerId] = user;
            }
            Apply(user, form);
            return Answer("UserRegistered", user, new JObject { ["player_id"] = user.PlayerId });
        }

        private JObject SendPush(Dictionary<string, string> form)
        {
            User sender = Find(Field(form, "player_id"));
            string key = Field(form, "key");
            if (form.ContainsKey("friends"))
            {
                if (sender == null)
                {
                    return Answer("PushFacebookFailed");
                }
                JArray friends;
                try
                {
                    friends = JArray.Parse(form["friends"]);
                }
                catch (JsonException)
                {
                    return Answer("PushFacebookFailed");
                }
                foreach (JToken friend in friends)
                {
                    Deliver(sender, (string)friend, key);
                }
                return Answer("PushFacebookSent");
            }
            return sender != null && Deliver(sender, Field(form, "friend_id"), key) ? Answer("PushSent") : Answer("PushFailed");
        }

        private bool Deliver(User sender, string facebookId, string key)
        {
            User target = Users.Values.FirstOrDefault(u => facebookId != null && u.FacebookId == facebookId);
            if (target == null || !target.PushEnabled)
            {
                return false;
            }
            SentPushes.Add(new Push { FromPlayerId = sender.PlayerId, ToPlayerId = target.PlayerId, Key = key });
            Debug.Log("[Backend] push " + key + " from " + sender.PlayerId + " to " + target.PlayerId);
            return true;
        }

        private WWW.Response Balancing(string path)
        {
            TextAsset asset = Resources.Load<TextAsset>(BalancingResource);
            if (asset == null)
            {
                // Also try the file name the url asks for, e.g. ".../cp/balancing.json".
                string name = path.Substring(path.LastIndexOf('/') + 1);
                asset = Resources.Load<TextAsset>(name.Substring(0, name.Length - ".json".Length));
            }
            if (asset == null)
            {
                return WWW.Response.Error("404 Not Found");
            }
            JToken data = JToken.Parse(asset.text);
            if (data is JObject && data["data"] is JObject && data["status"] != null)
            {
                data = data["data"];
            }
            return Reply(Answer("BalancingValues", null, QuoteStrings(data)));
        }

        /// <summary>
        /// The game strips every double quote from the printed data and turns single quotes into
        /// double quotes, so the served keys and strings carry single quotes inside ("'key'").
        /// </summary>
        private static JToken QuoteStrings(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                JObject quoted = new JObject();
                foreach (JProperty property in obj.Properties())
                {
                    quoted[Quote(property.Name)] = QuoteStrings(property.Value);
                }
                return quoted;
            }
            JArray array = token as JArray;
            if (array != null)
            {
                return new JArray(array.Select(QuoteStrings));
            }
            return token.Type == JTokenType.String ? new JValue(Quote((string)token)) : token.DeepClone();
        }

        private static string Quote(string s)
        {
            return s.Length > 1 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s : "'" + s + "'";
        }

        private static void Apply(User user, Dictionary<string, string> form)
        {
            user.Username = Field(form, "username") ?? user.Username;
            user.FacebookId = Field(form, "facebook_id") ?? user.FacebookId;
            user.Language = Field(form, "language") ?? user.Language;
        }

        private User Find(string playerId)
        {
            User user;
            return playerId != null && Users.TryGetValue(playerId, out user) ? user : null;
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) && value.Length > 0 ? value : null;
        }

        private JObject Answer(string status)
        {
            return Answer(status, null, null);
        }

        private JObject Answer(string status, User user, JToken data)
        {
            JObject answer = new JObject { ["status"] = StatusCode(status) };
            if (user != null)
            {
                answer["user"] = user.PlayerId;
                answer["token"] = Guid.NewGuid().ToString("N");
            }
            if (data != null)
            {
                answer["data"] = data;
            }
            Debug.Log("[Backend] " + status + (user != null ? " player " + user.PlayerId : string.Empty));
            return answer;
        }

        private static WWW.Response Reply(JObject answer)
        {
            return WWW.Response.Text(answer.ToString(Formatting.None));
        }

        private int StatusCode(string name)
        {
            if (!statusEnumSearched)
            {
                statusEnumSearched = true;
                statusEnum = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType("ServerResponseStatus", false))
                    .FirstOrDefault(t => t != null && t.IsEnum);
            }
            if (statusEnum != null && Enum.IsDefined(statusEnum, name))
            {
                return Convert.ToInt32(Enum.Parse(statusEnum, name));
            }
            return Array.IndexOf(StatusOrder, name);
        }
    }
}
