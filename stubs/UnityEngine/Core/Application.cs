// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability, SystemInfo,
// Debug (log lines on standard output prefixed with the simulated time) and Gizmos (editor drawing:
// does nothing here).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public sealed class Application
    {
        private static string persistentPath;

        /// <summary>The platform the game believes it runs on (settable by the host; default Android,
        /// the game's main platform).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static bool isEditor { get; set; }

        public static bool isPlaying
        {
            // Always true here; Unity gives false in the editor outside Play mode.
            get { return true; }
        }

        /// <summary>
        /// Settable, NotReachable by default; Unity's is read-only and reports the device's
        /// connection.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;

        public static int targetFrameRate { get; set; } = -1;

        public static string version { get; set; } = "1.0";

        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>A writable folder (default: a folder in the temp directory), created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = Path.Combine(Path.GetTempPath(), "engine-standin", "persistent");
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set { persistentPath = value; }
        }

        /// <summary>Set once Quit was called; the host reads it to end the run.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Sends OnApplicationQuit to every running behaviour, writes the PlayerPrefs and marks
        /// the application as quitting.</summary>
        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            EngineLoop.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        internal static void Reset()
        {
            QuitRequested = false;
        }
    }

    public sealed class SystemInfo
    {
        public static string operatingSystem
        {
            get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; }
        }

        public static string deviceModel
        {
            // Fixed text here; Unity reports the device's model.
            get { return "Simulated device"; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>A stable id for this machine and user.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Hashed from machine and user names, unlike Unity's device-based id.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public sealed class Debug
    {
        private static readonly object gate = new object();

        /// <summary>Whether this is a development build (set by the host).</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message)
        {
            Write("", message);
        }

        /// <summary>
        /// The context is ignored here; Unity's editor console uses it to highlight that object.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("WARNING: ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("WARNING: ", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("WARNING: ", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write("ERROR: ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("ERROR: ", message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("ERROR: ", string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            // Keeps only the first stack-trace line unless STACKTRACES is set; Unity logs the full
            // trace.
            string where = exception.StackTrace?.Split('\n')[0].Trim();
            if (Environment.GetEnvironmentVariable("STACKTRACES") != null)
            {
                where = exception.StackTrace;
            }
            Write("ERROR: ", exception.GetType().Name + ": " + exception.Message + (where != null ? " (" + where + ")" : ""));
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        /// <summary>
        /// This and the next three overloads draw nothing here; Unity draws in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Line breaks become ' | ', unlike Unity, which keeps multi-line messages.
            text = text.Replace("\r\n", "\n").Replace("\n", " | ");
            lock (gate)
            {
                Console.Out.WriteLine("[" + Time.realtimeSinceStartup.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "] " + prefix + text);
            }
        }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
