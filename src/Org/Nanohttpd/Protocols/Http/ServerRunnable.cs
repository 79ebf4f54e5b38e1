/*
 * Exposes the Java ServerRunnable class to managed code as a Java.Lang.IRunnable. Managed callers
 * use the virtual members, which forward to Java over JNI using method IDs cached in the shared
 * _members table. Java callers reach managed overrides through the static n_ callbacks, whose
 * delegates come from the Get...Handler methods named in each Register attribute. The public
 * constructor creates a new Java instance, while the protected one adopts a handle that already
 * exists.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.nanohttpd.protocols.http']/class[@name='ServerRunnable']"
	[Register ("org/nanohttpd/protocols/http/ServerRunnable", DoNotGenerateAcw=true)]
	public class ServerRunnable : global::Java.Lang.Object, global::Java.Lang.IRunnable {
		/// <summary>
		/// Shared by every member below: each __id string, a member name followed by its JNI
		/// signature, is looked up here once and the resulting method ID is reused.
		/// </summary>
		internal static new readonly JniPeerMembers _members = new XAPeerMembers ("org/nanohttpd/protocols/http/ServerRunnable", typeof (ServerRunnable));

		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the base object which Java class and managed type
		/// these bindings belong to, so a managed subclass calling a base member reaches this
		/// class's Java implementation instead of dispatching back into its own override.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected ServerRunnable (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.nanohttpd.protocols.http']/class[@name='ServerRunnable']/constructor[@name='ServerRunnable' and count(parameter)=2 and parameter[1][@type='org.nanohttpd.protocols.http.NanoHTTPD'] and parameter[2][@type='int']]"
		[Register (".ctor", "(Lorg/nanohttpd/protocols/http/NanoHTTPD;I)V", "")]
		public unsafe ServerRunnable (global::Org.Nanohttpd.Protocols.Http.NanoHTTPD? p0, int p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means the Java object already exists, as when Java constructed it
			// and this managed peer is being attached, so no second instance is made.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Lorg/nanohttpd/protocols/http/NanoHTTPD;I)V";
			var __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JniArgumentValue (p1);
			// Creation is split so that the new Java object of the runtime type is tied to this
			// wrapper by SetHandle before FinishCreateInstance runs its constructor, which may
			// already call back into managed overrides.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, this.GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
		}

		static Delegate? cb_getBindException;
#pragma warning disable 0169
		static Delegate GetGetBindExceptionHandler ()
		{
			// The delegate is created on first request and cached, so later requests get the same
			// instance.
			if (cb_getBindException == null)
				cb_getBindException = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBindException);
			return cb_getBindException;
		}

		/// <summary>
		/// Entry point when Java calls getBindException on a managed subclass: it finds the managed
		/// peer without taking ownership of the JNI reference and returns a new local reference to
		/// the result.
		/// </summary>
		static IntPtr n_GetBindException (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.ServerRunnable __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ServerRunnable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.BindException);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http']/class[@name='ServerRunnable']/method[@name='getBindException' and count(parameter)=0]"
		public virtual unsafe global::Java.IO.IOException? BindException {
			[Register ("getBindException", "()Ljava/io/IOException;", "GetGetBindExceptionHandler")]
			get {
				const string __id = "getBindException.()Ljava/io/IOException;";
				try {
					// The local reference Java returns is handed to GetObject, which takes
					// ownership of it.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Java.IO.IOException> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate? cb_hasBinded;
#pragma warning disable 0169
		static Delegate GetHasBindedHandler ()
		{
			if (cb_hasBinded == null)
				cb_hasBinded = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_HasBinded);
			return cb_hasBinded;
		}

		static bool n_HasBinded (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.ServerRunnable __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ServerRunnable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.HasBinded;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http']/class[@name='ServerRunnable']/method[@name='hasBinded' and count(parameter)=0]"
		public virtual unsafe bool HasBinded {
			[Register ("hasBinded", "()Z", "GetHasBindedHandler")]
			get {
				const string __id = "hasBinded.()Z";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate? cb_run;
#pragma warning disable 0169
		static Delegate GetRunHandler ()
		{
			if (cb_run == null)
				cb_run = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Run);
			return cb_run;
		}

		/// <summary>
		/// Called from Java when run() is invoked on a managed subclass; it dispatches to the
		/// virtual Run so the override executes.
		/// </summary>
		static void n_Run (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.ServerRunnable __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ServerRunnable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Run ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http']/class[@name='ServerRunnable']/method[@name='run' and count(parameter)=0]"
		[Register ("run", "()V", "GetRunHandler")]
		public virtual unsafe void Run ()
		{
			const string __id = "run.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}
	}
}
