/*
 * Static logging entry points with a ShouldLog flag; in the shown code the three methods discard
 * their message.
 */
using UnityEngine;

public class DebugController
{
    public static bool ShouldLog = false;

    public static void Log(string message)
    {
    }

    public static void LogError(string message)
    {
    }

    public static void LogWarning(string message)
    {
    }
}
