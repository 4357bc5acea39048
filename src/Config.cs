using System.Collections.Generic;

/// <summary>
/// Game-wide constants and switches.
/// </summary>
public class Config {

    public static bool EDITOR_FLAG = false;

    // false keeps locked map levels clickable, for testing.
    public const bool RELEASE_VERSION = true;
    // Loads level N as climb level 900 + N when not a release version.
    public const bool EMILYFLAG = false;

    public const int MAX_LEVEL_COUNT = 15;

    public const int MAX_LIFE_COUNT = 5;
    // One life comes back every LIFE_INCREASE_SEC seconds up to MAX_LIFE_COUNT.
    public const int LIFE_INCREASE_SEC = 1800;

    public const int REFILL_HEART_GEM = 30;
    public const int RATE_BONUS_GEM = 20;
    // Seconds the rate prompt waits after it last opened before it opens again.
    public const int RATE_POP_INTERVAL_SEC = 86400;

    public const string APP_NAME = "Match Three";

    // Embedded in app request data as {"<key>": 1} and told apart by substring, so neither key contains the other.
    public const string FB_SENDHEART_KEY = "fb_send_heart";
    public const string FB_ASKHEART_KEY = "fb_ask_heart";

    // Booster keys, in the order of the game scene's booster buttons.
    public static readonly string[] GAMEITEM_KEY = { "booster1", "booster2", "booster3" };
    // A booster bought in game: GAMEITEM_BUY_COUNT of it for GAMEITEM_PRICE gems.
    public const int GAMEITEM_BUY_COUNT = 3;
    public const int GAMEITEM_PRICE = 40;

    // Seconds the loading overlay stays up when a level opens.
    public const float LOADINGTIME = 1.0f;

    // Sorting layer of the tile layers whose name is not a sorting layer.
    public static readonly Dictionary<string, string> SORTINGLAYERS = new Dictionary<string, string>() {
        { "dir", "meta" },
        { "noInit", "meta" },
        { "boardNum", "meta" },
        { "portal", "meta" },
        { "wheel", "meta" },
        { "probability", "elem" },
        { "nutInfo", "elem" },
        { "elemBear", "elem" },
    };

    // Seconds of a swap's move.
    public const float SWAPTIME = 0.2f;
    // Seconds of a bee's flight.
    public const float FISHFLYTIME = 0.8f;
    // A bee leaving the board also hits every neighbour of its own cell.
    public const bool SUPERFISHFLAG = false;
    // Size of a coloured piece in its cell.
    public const float ELEMSCALE = 0.9f;
}
