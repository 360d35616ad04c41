/// <summary>
/// Where an ad is in its cycle, from loading to closed.
/// </summary>
public enum AdState
{
    NOT_READY,
    LOADING,
    READY,
    SHOWING,
    FAILED_TO_LOAD,
    SKIPPED,
    WATCHED_ENTIRELY
}
