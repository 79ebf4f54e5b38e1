namespace NorvaNex
{
    /// <summary>
    /// Kind of user interaction an interaction row records.
    /// </summary>
    public enum InteractionType
    {
        PageView
    }
}
