namespace EvteLin.Models
{
    /// <summary>
    /// Kind of user interaction a UserInteraction row records.
    /// </summary>
    public enum InteractionType
    {
        PageView
    }
}
