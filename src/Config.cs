/// <summary>
/// Game-wide constants and switches.
/// </summary>
public partial class Config {

    public static bool EDITOR_FLAG = false;

    public const string APP_NAME = "Match Three";

    // Embedded in app request data as {"<key>": 1} and told apart by substring, so neither key contains the other.
    public const string FB_SENDHEART_KEY = "fb_send_heart";
    public const string FB_ASKHEART_KEY = "fb_ask_heart";
}
