// Stand-in for the Android host's Android.Animation and Android.Views.Animations: animators and view animations that run on the
// main looper — they start on its next turn, set their end values after their duration and then call their listeners.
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
        private readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();
        private bool running;

        public virtual long Duration { get; set; } = 300;
        public virtual long StartDelay { get; set; }
        public bool IsRunning => running;
        public bool IsStarted => running;
        protected ITimeInterpolator Interpolator { get; private set; }

        public event EventHandler AnimationStart;
        public event EventHandler AnimationEnd;
        public event EventHandler AnimationCancel;

        public virtual Animator SetDuration(long duration) { Duration = duration; return this; }
        public virtual void SetInterpolator(ITimeInterpolator value) => Interpolator = value;
        public void AddListener(IAnimatorListener listener) => listeners.Add(listener);
        public void RemoveListener(IAnimatorListener listener) => listeners.Remove(listener);
        public void RemoveAllListeners() => listeners.Clear();

        public virtual void Start()
        {
            if (running) return;
            running = true;
            Looper.MainLooper.Post(() =>
            {
                if (!running) return;
                foreach (var l in listeners.ToList()) l.OnAnimationStart(this);
                AnimationStart?.Invoke(this, EventArgs.Empty);
                Looper.MainLooper.Post(() =>
                {
                    if (!running) return;
                    Frame(1f);
                    End();
                }, Duration);
            }, StartDelay);
        }

        internal virtual void Frame(float fraction) { }

        public virtual void Cancel()
        {
            if (!running) return;
            foreach (var l in listeners.ToList()) l.OnAnimationCancel(this);
            AnimationCancel?.Invoke(this, EventArgs.Empty);
            End();
        }

        public virtual void End()
        {
            if (!running) return;
            Frame(1f);
            running = false;
            foreach (var l in listeners.ToList()) l.OnAnimationEnd(this);
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        public interface IAnimatorListener : IJavaObject
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationCancel(Animator animation) { }
        public virtual void OnAnimationEnd(Animator animation) { }
        public virtual void OnAnimationRepeat(Animator animation) { }
        public virtual void OnAnimationStart(Animator animation) { }
    }

    public class ValueAnimator : Animator
    {
        private readonly List<IAnimatorUpdateListener> updateListeners = new List<IAnimatorUpdateListener>();
        private float[] floats;
        private int[] ints;
        private Java.Lang.Object[] objects;
        private ITypeEvaluator evaluator;

        public ValueAnimator() { }

        public float AnimatedFraction { get; private set; }
        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { floats = values };
        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { ints = values };
        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params Java.Lang.Object[] values) => new ValueAnimator { evaluator = evaluator, objects = values };

        public void SetFloatValues(params float[] values) { floats = values; ints = null; objects = null; }
        public void SetIntValues(params int[] values) { ints = values; floats = null; objects = null; }
        public void SetEvaluator(ITypeEvaluator value) => evaluator = value;
        public override Animator SetDuration(long duration) { Duration = duration; return this; }
        public void AddUpdateListener(IAnimatorUpdateListener listener) => updateListeners.Add(listener);
        public void RemoveAllUpdateListeners() => updateListeners.Clear();

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        internal override void Frame(float fraction)
        {
            AnimatedFraction = fraction;
            var f = Interpolator?.GetInterpolation(fraction) ?? fraction;
            AnimatedValue = ValueAt(f);
            Apply(AnimatedValue);
            foreach (var l in updateListeners.ToList()) l.OnAnimationUpdate(this);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        internal virtual void Apply(Java.Lang.Object value) { }

        private Java.Lang.Object ValueAt(float f)
        {
            if (floats != null && floats.Length > 0)
                return new Java.Lang.Float(floats.Length == 1 ? floats[0] : floats[floats.Length - 2] + (floats[floats.Length - 1] - floats[floats.Length - 2]) * f);
            if (ints != null && ints.Length > 0)
                return new Java.Lang.Integer(ints.Length == 1 ? ints[0] : (int)Math.Round(ints[ints.Length - 2] + (ints[ints.Length - 1] - ints[ints.Length - 2]) * f));
            if (objects != null && objects.Length > 0)
                return objects.Length == 1 || evaluator == null ? objects[objects.Length - 1] : evaluator.Evaluate(f, objects[objects.Length - 2], objects[objects.Length - 1]);
            return null;
        }

        public interface IAnimatorUpdateListener : IJavaObject
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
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

        public Java.Lang.Object Target { get => target; set => target = value; }
        public string PropertyName { get => propertyName; set => propertyName = value; }

        public override Animator SetDuration(long duration) { Duration = duration; return this; }

        internal override void Apply(Java.Lang.Object value)
        {
            if (target == null || propertyName == null || value == null) return;
            var name = char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1);
            object boxed = value is Java.Lang.Float f ? f.FloatValue() : value is Java.Lang.Integer i ? i.IntValue() : (object)value;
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

        public void PlayTogether(params Animator[] items) => children.AddRange(items);
        public void PlayTogether(ICollection<Animator> items) => children.AddRange(items);
        public void PlaySequentially(params Animator[] items) => children.AddRange(items);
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
        private IAnimationListener listener;

        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
        public bool HasEnded { get; private set; }
        public bool HasStarted { get; private set; }
        public bool FillBefore { get; set; } = true;
        public bool FillEnabled { get; set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        public void SetInterpolator(IInterpolator i) => Interpolator = i;
        public void SetAnimationListener(IAnimationListener listener) => this.listener = listener;

        internal void Run(View target)
        {
            view = target;
            running = true;
            HasEnded = false;
            HasStarted = false;
            Looper.MainLooper.Post(() =>
            {
                if (!running) return;
                HasStarted = true;
                listener?.OnAnimationStart(this);
                AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
                Looper.MainLooper.Post(() => { if (running) Finish(); }, Duration);
            }, StartOffset);
        }

        public void Cancel() { if (running) Finish(); }

        private void Finish()
        {
            running = false;
            HasEnded = true;
            if (FillAfter) ApplyEnd(view);
            listener?.OnAnimationEnd(this);
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }

        internal virtual void ApplyEnd(View target) { }

        public interface IAnimationListener : IJavaObject
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        private readonly float to;
        public AlphaAnimation(float fromAlpha, float toAlpha) { to = toAlpha; }
        internal override void ApplyEnd(View target) { if (target != null) target.Alpha = to; }
    }

    public class TranslateAnimation : Animation
    {
        private readonly float toX, toY;
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { toX = toXDelta; toY = toYDelta; }
        internal override void ApplyEnd(View target) { if (target != null) { target.TranslationX = toX; target.TranslationY = toY; } }
    }

    public class ScaleAnimation : Animation
    {
        private readonly float toX, toY;
        public ScaleAnimation(float fromX, float toX, float fromY, float toY) { this.toX = toX; this.toY = toY; }
        internal override void ApplyEnd(View target) { if (target != null) { target.ScaleX = toX; target.ScaleY = toY; } }
    }
}
