/*
 * One animation step: a CoreViewAnimationType with a single float value, passed to
 * ICoreView.ApplyAnimation or ApplyAnimations.
 */
namespace CyriLia.Framework.Components.Primitive
{
    public interface ICoreViewAnimation
    {
        CoreViewAnimationType Type { get; set; }

        float FloatValue { get; set; }
    }

}
