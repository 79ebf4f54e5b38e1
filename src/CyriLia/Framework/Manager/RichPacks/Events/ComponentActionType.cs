/*
 * Lists the action kinds a component can trigger; Undefined comes first, so it has the value 0.
 */
namespace CyriLia.Framework.Manager.RichPacks.Events
{
    
public enum ComponentActionType
        {
            Undefined,  OneTap, DoubleTap, SwipeHorizontal, SwipeVertical, DidAppear,
            CoreReset, CoreSetVariable, CoreToogleState, NextState, ToogleAutoSlide,
        }
}
