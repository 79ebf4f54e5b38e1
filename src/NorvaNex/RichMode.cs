/*
 * Lists four annotation modes, where Mark is the default value zero.
 */
namespace NorvaNex
{
    public enum RichMode
    {
        Mark,
        Pen,
        Erase,
        Disabled
    }
}
