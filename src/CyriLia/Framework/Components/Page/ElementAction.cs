/*
 * Named, typed action bound to a page element. InvokeAction raises the touch event with an
 * optional location, then the plain action event, and Enabled asks the receive handler whether the
 * action may run.
 */
using System;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Page
{
    [InstanceIoC]
    public class ElementAction : IElementAction
    {

        public event ActionFromTouchHandler ActionTouchListen;
        public event ActionHandler ActionListen;
        public event ReceiveHandler ReceiveListen;

        public string Name { get; set; }
        public ActionType Type { get; set; }
        public IElementBase Element { get; set; }

        public void InvokeAction(ICorePoint location = null)
        {
            ActionTouchListen?.Invoke(this, location);
            ActionListen?.Invoke(this);
        }

        public void Dispose()
        {
            // Clearing the events drops every subscriber, so no handler stays referenced after
            // disposal.
            ActionListen = null;
            ReceiveListen = null;
            ActionTouchListen = null;
            Element = null ;
        }

        public bool Enabled()
        {
            if (ReceiveListen == null) return true;
            // With no subscriber the action counts as enabled; with several, only the last
            // handler's return value decides.
            return ReceiveListen(this);
        }
    }
}
