using UnityEngine;

/// <summary>
/// The game's debug log.
/// </summary>
public class CookieLog {

    public static void Log(string msg)
    {
        Debug.Log(msg);
    }
}
