/*
 * Exposes a Java enum of HTTP request methods to managed code through JNI, so C# callers can read
 * its constants and call its static lookup helpers. Each constant property reads the matching
 * static field of the Java class on every access and wraps the returned local reference in a
 * managed peer. Lookup, ValueOf and Values turn their arguments into JNI values, invoke the Java
 * static method named by a name-plus-signature key, and wrap the result. Every JNI call here
 * resolves through the shared _members table, which binds this type to its Java class path.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http.Request {

	/// <summary>
	/// DoNotGenerateAcw tells the Android build not to emit a Java wrapper class, because the Java
	/// type already exists; the registered name must match that class's JNI path exactly.
	/// </summary>
	[global::Android.Runtime.Register ("org/nanohttpd/protocols/http/request/Method", DoNotGenerateAcw=true)]
	public sealed class Method : global::Java.Lang.Enum {


		/// <summary>
		/// The Register name is the Java field name, and the getter's key appends the JNI type
		/// descriptor, so "CONNECT.Lorg/.../Method;" reads the static field CONNECT of type Method.
		/// Renaming the managed property is harmless, but a wrong field string is not caught at
		/// build time and fails only when the property is read.
		/// </summary>
		[global::Android.Runtime.Register ("CONNECT")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Connect {
			get {
				// TransferLocalRef hands the local reference returned by GetObjectValue to the
				// peer, which then releases it, so the handle must not be deleted again here.
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("CONNECT.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("COPY")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Copy {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("COPY.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("DELETE")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Delete {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("DELETE.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("GET")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Get {
			get {
				// Each access performs a fresh JNI field read and peer lookup, so code that
				// compares against Get in a loop pays that cost on every pass.
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("GET.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("HEAD")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Head {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("HEAD.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("LOCK")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Lock {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("LOCK.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("MKCOL")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Mkcol {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("MKCOL.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("MOVE")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Move {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("MOVE.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("OPTIONS")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Options {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("OPTIONS.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PATCH")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Patch {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("PATCH.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("POST")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Post {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("POST.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PROPFIND")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Propfind {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("PROPFIND.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PROPPATCH")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Proppatch {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("PROPPATCH.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PUT")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Put {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("PUT.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("TRACE")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Trace {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("TRACE.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("UNLOCK")]
		public static global::Org.Nanohttpd.Protocols.Http.Request.Method Unlock {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (_members.StaticFields.GetObjectValue ("UNLOCK.Lorg/nanohttpd/protocols/http/request/Method;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Raw handle of the Java class; new hides the inherited class_ref so code in this type
		/// resolves against the Method class and not the base enum class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns the shared table so the base class resolves members against this Java class
		/// rather than its own.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;

		/// <summary>
		/// Static readonly, so it is built once when the type initializes; it caches class and
		/// member lookups keyed by the exact strings passed to it, and every property and method
		/// here depends on it.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("org/nanohttpd/protocols/http/request/Method", typeof (Method));

		/// <summary>
		/// Together with ThresholdType this names the Java class and managed type this binding
		/// stands for, which the runtime uses to choose between virtual and non-virtual dispatch.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The runtime uses this to wrap an existing Java object; being internal, it keeps managed
		/// code from creating new enum values, so instances come only from the properties or static
		/// methods.
		/// </summary>
		internal Method (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Forwards a string to the Java static lookup method and wraps the Method object it
		/// returns.
		/// </summary>
		[global::Android.Runtime.Register ("lookup", "(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/request/Method;", "")]
		public static unsafe global::Org.Nanohttpd.Protocols.Http.Request.Method Lookup (string p0)
		{
			const string __id = "lookup.(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/request/Method;";
			// The managed string becomes a Java string local reference that must stay alive for
			// the call, which is why it is freed only in the finally block, even when the Java
			// call throws.
			IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
			try {
				// One JNI argument slot on the stack, filled with the string handle; the slot
				// count must match the single parameter in the signature key.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Releases the argument's local reference whether the call returned or threw; the
				// result reference is left alone because the peer now owns it.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Java's Enum.valueOf matches the exact constant name, so ValueOf("GET") returns Get,
		/// while ValueOf("get") or an unknown name makes Java throw IllegalArgumentException, which
		/// reaches C# as a managed exception.
		/// </summary>
		[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/request/Method;", "")]
		public static unsafe global::Org.Nanohttpd.Protocols.Http.Request.Method ValueOf (string p0)
		{
			const string __id = "valueOf.(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/request/Method;";
			IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Java's values() returns a new array of all constants in declaration order; GetArray
		/// takes ownership of that array reference and converts its elements into a managed
		/// Method[].
		/// </summary>
		[global::Android.Runtime.Register ("values", "()[Lorg/nanohttpd/protocols/http/request/Method;", "")]
		public static unsafe global::Org.Nanohttpd.Protocols.Http.Request.Method[] Values ()
		{
			const string __id = "values.()[Lorg/nanohttpd/protocols/http/request/Method;";
			try {
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return (global::Org.Nanohttpd.Protocols.Http.Request.Method[]) global::Android.Runtime.JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Org.Nanohttpd.Protocols.Http.Request.Method));
			} finally {
			}
		}

	}
}
