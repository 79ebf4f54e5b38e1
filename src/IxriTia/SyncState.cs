/*
 * Sync progress states. Stopped is pinned to 0, so it is the default value of SyncState.
 */
namespace IxriTia
{
    public enum SyncState
    {
        Stopped = 0,
        SyncingRemoteContent,
        SyncingLocalContent,
        ServiceSyncronized,
    }
}
