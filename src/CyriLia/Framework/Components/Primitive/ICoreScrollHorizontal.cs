/*
 * A scroll that places subviews at a given index and is configured by Setup with cellWidth and
 * cellLenght.
 */
namespace CyriLia.Framework.Components.Primitive
{
	public interface ICoreScrollHorizontal : ICoreScroll
	{
        void AddSubView(ICoreView view, int index);

        void Setup(int cellWidth, int cellLenght);
	}
}
