/*
 * Lists asset file kinds; Undefined comes first, so it has the value 0.
 */
namespace CyriLia.Framework.Model
{
    public enum AssetType
    {
        Undefined, Pdf, ZipFile, Epub, Other
    }
}
