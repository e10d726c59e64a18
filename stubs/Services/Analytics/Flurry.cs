// Stand-in for the Flurry Analytics plug-in for Unity (namespace Analytics: Flurry, FlurryAndroid,
// FlurryIOS): nothing is sent anywhere; the session start and each event, timed event, error and
// user id are written as one log line with their parameters.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics
{
    public class Flurry
    {
        private static Flurry current;
        private string sessionKey;

        public static Flurry Instance
        {
            get
            {
                if (current == null)
                {
                    current = new Flurry();
                }
                return current;
            }
        }

        public void StartSession(string apiKeyIOS, string apiKeyAndroid)
        {
            // The Android key is kept whatever the platform, while the plug-in uses the key for
            // the platform the game runs on.
            sessionKey = apiKeyAndroid;
            Debug.Log("[Flurry] session started (key " + apiKeyAndroid + ", version " + FlurryAndroid.VersionName + ")");
        }

        public void LogEvent(string eventName)
        {
            Write("event", eventName, null);
        }

        public void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Write("event", eventName, parameters);
        }

        public void BeginLogEvent(string eventName)
        {
            Write("timed event begin", eventName, null);
        }

        public void BeginLogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Write("timed event begin", eventName, parameters);
        }

        public void EndLogEvent(string eventName)
        {
            Write("timed event end", eventName, null);
        }

        public void EndLogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Write("timed event end", eventName, parameters);
        }

        public void LogError(string errorID, string message, object target)
        {
            Debug.Log("[Flurry] error " + errorID + ": " + message);
        }

        public void LogUserID(string userID)
        {
            Debug.Log("[Flurry] user id " + userID);
        }

        private void Write(string kind, string eventName, Dictionary<string, string> parameters)
        {
            string line = "[Flurry] " + kind + " " + eventName;
            if (sessionKey == null)
            {
                line += " (no session)";
            }
            if (parameters != null && parameters.Count > 0)
            {
                line += " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            Debug.Log(line);
        }
    }

    public static class FlurryAndroid
    {
        internal static string VersionName = string.Empty;
        /// <summary>
        /// LogEnabled, like the FlurryIOS settings, is only stored and never read in this stub,
        /// while the plug-in passes these settings to the native SDK.
        /// </summary>
        internal static bool LogEnabled;

        public static void SetLogEnabled(bool enabled)
        {
            LogEnabled = enabled;
        }

        public static void SetVersionName(string versionName)
        {
            VersionName = versionName;
        }
    }

    public static class FlurryIOS
    {
        internal static string AppVersion = string.Empty;
        internal static bool DebugLogEnabled;

        public static void SetDebugLogEnabled(bool enabled)
        {
            DebugLogEnabled = enabled;
        }

        public static void SetAppVersion(string appVersion)
        {
            AppVersion = appVersion;
        }
    }
}
