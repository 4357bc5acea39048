/// <summary>
/// One goal of a level: its key, icon, how many to collect and how many are collected.
/// </summary>
public class TargetInfo {
    public string key;
    public string targetImagePath;
    public int targetCount;
    public int collectCount;
}
