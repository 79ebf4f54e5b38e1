/*
 * Names three custom fonts as enum values for use elsewhere.
 */
namespace IXVELIOMenuStandard.Droid.Util
{
    public enum CustomFont
    {
        BVIcons,
        DPAnotacoes,
        IXVELIOIcons
    }
}
