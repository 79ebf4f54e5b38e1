// Stand-in for the Android host's Android.Animation and Android.Views.Animations: animators and view animations that run on the
// main looper — they start on its next turn, set their end values after their duration, then raise AnimationEnd.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject
    {
        float GetInterpolation(float input);
    }

    public interface ITypeEvaluator : IJavaObject
    {
        Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue);
    }

    public abstract class Animator : Java.Lang.Object
    {
        private bool running;

        public virtual long Duration { get; set; } = 300;
        public bool IsRunning => running;
        internal ITimeInterpolator Interpolator { get; private set; }

        public event EventHandler AnimationEnd;

        public virtual Animator SetDuration(long duration) { Duration = duration; return this; }
        public virtual void SetInterpolator(ITimeInterpolator value) => Interpolator = value;

        /// <summary>
        /// No frames run in between here: the value jumps to its end once Duration has passed.
        /// Android updates the value on every frame.
        /// </summary>
        public virtual void Start()
        {
            if (running) return;
            running = true;
            Looper.MainLooper.Post(() =>
            {
                if (!running) return;
                Looper.MainLooper.Post(() =>
                {
                    if (!running) return;
                    Frame(1f);
                    End();
                }, Duration);
            });
        }

        internal virtual void Frame(float fraction) { }

        /// <summary>
        /// Cancel here sets the end value and raises AnimationEnd. Android leaves the value where
        /// it stopped and raises AnimationCancel before AnimationEnd.
        /// </summary>
        public virtual void Cancel()
        {
            End();
        }

        public virtual void End()
        {
            if (!running) return;
            Frame(1f);
            running = false;
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ValueAnimator : Animator
    {
        private float[] floats;
        private int[] ints;

        public float AnimatedFraction { get; private set; }

        internal static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { floats = values };

        internal void SetFloatValues(float[] values) { floats = values; ints = null; }
        internal void SetIntValues(int[] values) { ints = values; floats = null; }

        /// <summary>
        /// Only the last two values are interpolated here, whereas Android runs through every
        /// keyframe. Since Start passes only 1f, the last value is always the one that lands.
        /// </summary>
        internal override void Frame(float fraction)
        {
            AnimatedFraction = fraction;
            var f = Interpolator?.GetInterpolation(fraction) ?? fraction;
            object value = null;
            if (floats != null && floats.Length > 0)
                value = floats.Length == 1 ? floats[0] : floats[floats.Length - 2] + (floats[floats.Length - 1] - floats[floats.Length - 2]) * f;
            else if (ints != null && ints.Length > 0)
                value = ints.Length == 1 ? ints[0] : (int)Math.Round(ints[ints.Length - 2] + (ints[ints.Length - 1] - ints[ints.Length - 2]) * f);
            if (value != null) Apply(value);
        }

        internal virtual void Apply(object value) { }

        public interface IAnimatorUpdateListener : IJavaObject
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }
    }

    /// <summary>Animates a property of a target object; the property is found by name on the managed object (TranslationX, scrollX…).</summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object target;
        private string propertyName;

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            var a = new ObjectAnimator { target = target, propertyName = propertyName };
            a.SetFloatValues(values);
            return a;
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            var a = new ObjectAnimator { target = target, propertyName = propertyName };
            a.SetIntValues(values);
            return a;
        }


        internal override void Apply(object boxed)
        {
            if (target == null || propertyName == null || boxed == null) return;
            var name = char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1);
            var type = target.GetType();
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, Convert.ChangeType(boxed, property.PropertyType));
                return;
            }
            var setter = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 1);
            if (setter != null) { setter.Invoke(target, new[] { Convert.ChangeType(boxed, setter.GetParameters()[0].ParameterType) }); return; }
            if (target is View v && name == "ScrollX") v.ScrollX = Convert.ToInt32(boxed);
            else if (target is View w && name == "ScrollY") w.ScrollY = Convert.ToInt32(boxed);
        }
    }

    public sealed class AnimatorSet : Animator
    {
        private readonly List<Animator> children = new List<Animator>();

        public void PlayTogether(ICollection<Animator> items) => children.AddRange(items);
        public override Animator SetDuration(long duration) { Duration = duration; foreach (var c in children) c.Duration = duration; return this; }
        public override void SetInterpolator(ITimeInterpolator value) { base.SetInterpolator(value); foreach (var c in children) c.SetInterpolator(value); }

        internal override void Frame(float fraction) { foreach (var c in children) c.Frame(fraction); }
    }
}

namespace Android.Views.Animations
{
    using Android.Animation;

    public interface IInterpolator : ITimeInterpolator { }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input * input;
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => 1f - (1f - input) * (1f - input);
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
    }

    /// <summary>A view animation: on the main looper it starts, and after its duration applies its end state (FillAfter) and ends.</summary>
    public abstract class Animation : Java.Lang.Object
    {
        private bool running;
        private View view;

        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
        public bool HasStarted { get; private set; }
        public bool FillBefore { get; set; } = true;
        public bool FillEnabled { get; set; }

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public void SetInterpolator(IInterpolator i) => Interpolator = i;

        internal void Run(View target)
        {
            view = target;
            running = true;
            HasStarted = false;
            Looper.MainLooper.Post(() =>
            {
                if (!running) return;
                HasStarted = true;
                Looper.MainLooper.Post(() => { if (running) Finish(); }, Duration);
            });
        }

        public void Cancel() { if (running) Finish(); }

        private void Finish()
        {
            running = false;
            if (FillAfter) ApplyEnd(view);
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }

        internal virtual void ApplyEnd(View target) { }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        private readonly float to;
        public AlphaAnimation(float fromAlpha, float toAlpha) { to = toAlpha; }
        /// <summary>
        /// Sets the view's Alpha property itself. An Android view animation with FillAfter only
        /// keeps drawing the end alpha and leaves the property unchanged.
        /// </summary>
        internal override void ApplyEnd(View target) { if (target != null) target.Alpha = to; }
    }
}
