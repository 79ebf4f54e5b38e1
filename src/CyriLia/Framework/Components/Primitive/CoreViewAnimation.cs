/*
 * Holds an animation type and its float target value; ApplyAnimations reads both to pick and drive
 * one animated property.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC]
    public class CoreViewAnimation : ICoreViewAnimation
    {
        public CoreViewAnimationType Type { get; set; }
        public float FloatValue { get; set; }
    }
}
