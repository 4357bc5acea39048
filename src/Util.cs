using System;

/// <summary>
/// Small helpers shared by the scenes.
/// </summary>
public class Util {

    /// <summary>
    /// The clock in whole seconds (Unix time).
    /// </summary>
    public static int GetSecondNow()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
