/*
 * Two section layouts; Stacked is 0 and so the default.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum PublicationSectionDistribution
    {
        Stacked,
        Sequential
    }
}
