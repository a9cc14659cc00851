/*
 * Wraps Debug.Log; LogRed puts the message inside a rich-text red colour tag.
 */
using UnityEngine;

public static class MyDebug
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogRed(string message)
    {
        Debug.Log("<color=red>" + message + "</color>");
    }
}
