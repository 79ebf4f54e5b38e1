/*
 * Four event kinds a sync can signal: Fail, Ready, Completed and Start.
 */
namespace IxriTia
{
    public enum SyncEvents
    {
        Fail,
        Ready,
        Completed,
        Start
    }
}
