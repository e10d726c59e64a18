/*
 * Static wrappers around Unity logging that print messages, warnings and errors only in
 * development builds or the editor, and drop them elsewhere.
 */
using UnityEngine;

public class DebugController
{
    public static void Log(string log)
    {
        if (Debug.isDebugBuild || Application.isEditor)
        {
            Debug.Log(log);
        }
    }

    public static void LogWarning(string warning)
    {
        if (Debug.isDebugBuild || Application.isEditor)
        {
            Debug.LogWarning(warning);
        }
    }

    public static void LogError(string errorText)
    {
        if (Debug.isDebugBuild || Application.isEditor)
        {
            Debug.LogError(errorText);
        }
    }
}
