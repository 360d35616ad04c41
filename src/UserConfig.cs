/// <summary>
/// The player's settings and purchases.
/// </summary>
public static class UserConfig
{
    /// <summary>
    /// True only once the player has bought no ads.
    /// </summary>
    public static bool NoAds;
}
