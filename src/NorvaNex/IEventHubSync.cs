namespace NorvaNex
{
    /// <summary>
    /// Holds the analytics settings read from the module config; null until a valid one is read.
    /// </summary>
    public interface IEventHubSync
    {
        EventHubConf EventHubConf { get; }
    }
}
