/*
 * A highlight position: X and Y with the same Percentage flag as ICorePoint, plus a character
 * index.
 */
namespace CyriLia.Framework.Components.Primitive
{
    public interface IHighlightPosition
    {
        int X { get; set; }

        int Y { get; set; }

        bool Percentage { get; set; }

        int CharIndex { get; set; }
    }
}
