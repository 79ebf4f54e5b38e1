// Stand-in for the Android host's Java.Lang: the base of every Java-side object and the few java.lang classes the app calls. No Java runs behind them.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable, IJavaObject, Java.Interop.IJavaPeerable
    {
        private static readonly Java.Interop.JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
        private static long nextHandle;

        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }

        public IntPtr Handle { get; protected set; }

        public virtual Java.Interop.JniPeerMembers JniPeerMembers => _members;

        public Java.Interop.JniObjectReference PeerReference => new Java.Interop.JniObjectReference(Handle);

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { Handle = value; }

        // A made-up, never-zero handle for objects "created on the Java side" by bindings.
        internal static IntPtr NewHandle() => new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));

        public Class Class => new Class(GetType());

        // Handles from Java: only the null one can come here, and it stands for null.
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class => Find<T>(handle);

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => Find<T>(handle);

        private static T Find<T>(IntPtr handle) where T : class =>
            handle == IntPtr.Zero ? null : throw new NotSupportedException("No Java object stands behind handle " + handle + ".");

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here, so nothing is released, whereas Xamarin.Android's Java.Lang.Object frees its
        /// Java reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>The class of a Java object: here its managed type (Name is the type's full name).</summary>
    public sealed class Class : Object
    {
        internal Class(Type type) { Type = type; }
        internal Type Type { get; }
        public string Name => Type.FullName;
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public interface IIterable : IJavaObject
    {
        Java.Util.IIterator Iterator();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action action;
        public Runnable(Action handler) { action = handler; }
        public void Run() => action?.Invoke();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value; }
        public int Length() => value.Length;
        public override string ToString() => value;
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public override string ToString() => value ? "true" : "false";
        public static explicit operator bool(Boolean value) => value.value;
        public static explicit operator Boolean(bool value) => new Boolean(value);
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Thread : Object
    {
        protected Thread(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        /// <summary>
        /// Always zero here, whereas Xamarin.Android's Throwable carries the Java exception's
        /// handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public sealed class Runtime : Object
    {
        private static readonly Runtime runtime = new Runtime();
        public static Runtime GetRuntime() => runtime;
        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        /// <summary>
        /// Managed heap bytes plus a fixed 16 MiB, whereas Java's totalMemory reports the VM's heap
        /// size.
        /// </summary>
        public long TotalMemory() => GC.GetTotalMemory(false) + 16 * 1024 * 1024;
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// Does nothing and never fails, whereas Java's System.loadLibrary loads the native library
        /// or throws UnsatisfiedLinkError.
        /// </summary>
        public static void LoadLibrary(string libname) { }
    }

    public static class Math
    {
        public static double Abs(double a) => System.Math.Abs(a);
        public static float Abs(float a) => System.Math.Abs(a);
        /// <summary>
        /// int.MinValue throws OverflowException here, while Java's Math.abs returns
        /// Integer.MIN_VALUE unchanged.
        /// </summary>
        public static int Abs(int a) => System.Math.Abs(a);
        public static double Sqrt(double a) => System.Math.Sqrt(a);
    }
}
