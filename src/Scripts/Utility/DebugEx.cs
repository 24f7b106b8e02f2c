/*
 * Passes the message unchanged to Unity's Debug.Log and adds nothing.
 */
using UnityEngine;

public static class DebugEx
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
