using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>
/// Runs the host as a user does, with a script of commands, and gives back what it printed.
/// Each run is its own process with its own PlayerPrefs file, so runs don't share the engine.
/// </summary>
public static class HostRun
{
    /// <summary>
    /// A fresh PlayerPrefs file path (the file does not exist yet: a first launch).
    /// </summary>
    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N") + ".json");
    }

    /// <summary>
    /// Taps battlefield point (x, y) once a second for that many seconds: the army heads there
    /// and, once it stands on it, the tap lands on the army and stops it.
    /// </summary>
    public static string Go(int x, int y, int seconds)
    {
        return string.Concat(Enumerable.Repeat("tap " + x + " " + y + "\nwait 1\n", seconds));
    }

    public static string Run(string script, string prefs = null, string profile = null, bool debug = false, bool realtime = false)
    {
        string args = "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" - --prefs \"" + (prefs ?? NewPrefs()) + "\"";
        if (profile != null)
        {
            args += " --profile \"" + profile + "\"";
        }
        if (debug)
        {
            args += " --debug";
        }
        if (realtime)
        {
            args += " --realtime";
        }
        ProcessStartInfo start = new ProcessStartInfo("dotnet", args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        using (Process process = Process.Start(start))
        {
            process.StandardInput.Write(script.Replace("\r", string.Empty).Trim() + "\nquit\n");
            process.StandardInput.Close();
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(300000))
            {
                process.Kill();
                throw new TimeoutException("the host did not finish:\n" + output);
            }
            return output + error.Result;
        }
    }
}
