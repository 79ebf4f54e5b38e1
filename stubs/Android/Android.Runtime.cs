// Stand-in for the Android host's Android.Runtime: binding attributes, handle ownership and the JNI plumbing of bindings. No Java runs behind them.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        /// <summary>
        /// The signature and connector are dropped here; Xamarin.Android's attribute keeps them in
        /// its Signature and Connector properties.
        /// </summary>
        public RegisterAttribute(string name, string signature, string connector) : this(name) { }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class Extensions
    {
        /// <summary>No Java type system here: the cast is the managed one (null when the object is not a T).</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => instance as TResult;
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// This does nothing here; in Xamarin.Android it has the app's resource designer class
        /// update the resource ids of library assemblies.
        /// </summary>
        public static void UpdateIdValues() { }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        // An exception that escaped to the main looper goes to the handlers first; true when one took it.
        internal static bool RaiseThrowable(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    /// <summary>Peer members of a generated binding; there is no Java class to look anything up in.</summary>
    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType, bool isInterface = false) : base(jniPeerTypeName, managedPeerType, isInterface) { }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate comes back unchanged; Xamarin.Android wraps it so that an exception thrown
        /// in managed code goes to AndroidEnvironment instead of crossing into Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    /// <summary>JNI calls. Handles to Java strings are never made, so only the null handle passes.</summary>
    public static class JNIEnv
    {
        private static Exception NoJava() => new NotSupportedException("There is no Java VM behind the Android stand-in.");

        /// <summary>
        /// No method is looked up, so the handle is always zero, where JNI finds the method or
        /// raises NoSuchMethodError.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetObjectClass(IntPtr jobject) => IntPtr.Zero;
        public static IntPtr NewGlobalRef(IntPtr jobject) => jobject;
        public static void DeleteGlobalRef(IntPtr jobject) { }
        public static void DeleteLocalRef(IntPtr jobject) { }
        /// <summary>
        /// Any non-null handle counts as an instance of any class here.
        /// </summary>
        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => obj != IntPtr.Zero;
        public static string GetClassNameFromInstance(IntPtr jobject) => "java/lang/Object";

        public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : throw NoJava();
        public static string GetString(IntPtr value, JniHandleOwnership transfer) => value == IntPtr.Zero ? null : throw NoJava();
        public static IntPtr ToLocalJniHandle(Java.Lang.Object value) => value?.Handle ?? IntPtr.Zero;
        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;

        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type) => array_ptr == IntPtr.Zero ? null : throw NoJava();

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => throw NoJava();
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue[] parms) => throw NoJava();
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) => throw NoJava();
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue[] parms) => throw NoJava();
        // The 009 binding's invokers (IAsyncRunnerInvoker, IHTTPSessionInvoker) pass their arguments as a stack-allocated JValue*.
        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => throw NoJava();
    }

    public struct JValue
    {
        public JValue(IntPtr value) { Value = value; }
        public IntPtr Value { get; }
    }

    public class JavaList<T> : List<T>
    {
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => handle == IntPtr.Zero ? null : throw new NotSupportedException();
        public static IntPtr ToLocalJniHandle(IList<T> items) => items == null ? IntPtr.Zero : throw new NotSupportedException();
    }

    public class JavaDictionary<K, V> : Dictionary<K, V>
    {
        public static IDictionary<K, V> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => handle == IntPtr.Zero ? null : throw new NotSupportedException();
        public static IntPtr ToLocalJniHandle(IDictionary<K, V> dictionary) => dictionary == null ? IntPtr.Zero : throw new NotSupportedException();
    }

    public static class InputStreamInvoker
    {
        public static System.IO.Stream FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => handle == IntPtr.Zero ? null : throw new NotSupportedException();
    }

    public static class InputStreamAdapter
    {
        public static IntPtr ToLocalJniHandle(System.IO.Stream stream) => stream == null ? IntPtr.Zero : throw new NotSupportedException();
    }

    public static class OutputStreamInvoker
    {
        public static System.IO.Stream FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => handle == IntPtr.Zero ? null : throw new NotSupportedException();
    }

    public static class OutputStreamAdapter
    {
        public static IntPtr ToLocalJniHandle(System.IO.Stream stream) => stream == null ? IntPtr.Zero : throw new NotSupportedException();
    }
}
