namespace NorvaNex
{
    /// <summary>
    /// Key under which the analytics tracker (EventHubInteractions) is registered as a module
    /// singleton, so it is built at start-up and listens for the whole run.
    /// </summary>
    public interface IEventHubInteractions
    {
    }
}
