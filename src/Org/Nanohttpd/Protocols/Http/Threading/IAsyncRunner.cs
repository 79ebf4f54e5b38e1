/*
 * Wraps any Java object implementing IAsyncRunner so that managed code can call it through the
 * IAsyncRunner interface. Construction checks that the object is an instance of the interface,
 * then keeps a global reference to the object's own runtime class. CloseAll, Closed and Exec each
 * look up their method ID against that class on first call, cache it in a per-instance field and
 * call through JNIEnv. The static n_ callbacks route Java calls into a managed implementation, and
 * Dispose releases the class reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http.Threading {
	// Metadata.xml XPath interface reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/interface[@name='IAsyncRunner']"
	[Register ("org/nanohttpd/protocols/http/threading/IAsyncRunner", DoNotGenerateAcw=true)]
	internal class IAsyncRunnerInvoker : global::Java.Lang.Object, global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner {

		/// <summary>
		/// Used for the interface's class reference in Validate and for the peer-member overrides;
		/// the method calls below use the per-instance class_ref instead.
		/// </summary>
		internal static new readonly JniPeerMembers _members = new JniPeerMembers ("org/nanohttpd/protocols/http/threading/IAsyncRunner", typeof (IAsyncRunnerInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Returns the runtime class of the wrapped object, not the interface.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the wrapped object's class, created in the constructor, released in
		/// Dispose and zero after disposal.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Resolves a JNI handle to a managed IAsyncRunner; transfer says whether the reference is
		/// taken over.
		/// </summary>
		public static new global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Runs before the base constructor, so a handle whose object does not implement the
			// interface fails with an InvalidCastException naming its actual class instead of
			// producing a wrapper.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "org.nanohttpd.protocols.http.threading.IAsyncRunner"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The global reference is deleted before base disposal and the field is zeroed, so a
			// second Dispose does not delete it again.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IAsyncRunnerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference that ends with the current JNI frame, so it
			// is promoted to a global reference and the local one is deleted at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate? cb_closeAll;
#pragma warning disable 0169
		static Delegate GetCloseAllHandler ()
		{
			if (cb_closeAll == null)
				cb_closeAll = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_CloseAll);
			return cb_closeAll;
		}

		/// <summary>
		/// Called from Java when closeAll runs on a managed implementation; it resolves the managed
		/// object and calls its CloseAll.
		/// </summary>
		static void n_CloseAll (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.CloseAll ();
		}
#pragma warning restore 0169

		IntPtr id_closeAll;
		public void CloseAll ()
		{
			// Looked up against the object's runtime class on first use; zero means not yet
			// resolved.
			if (id_closeAll == IntPtr.Zero)
				id_closeAll = JNIEnv.GetMethodID (class_ref, "closeAll", "()V");
			// CallVoidMethod dispatches virtually, so the Java class's own implementation runs.
			JNIEnv.CallVoidMethod  (Handle, id_closeAll);
		}

		static Delegate? cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_;
#pragma warning disable 0169
		static Delegate GetClosed_Lorg_nanohttpd_protocols_http_ClientHandler_Handler ()
		{
			if (cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_ == null)
				cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Closed_Lorg_nanohttpd_protocols_http_ClientHandler_);
			return cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_;
		}

		static void n_Closed_Lorg_nanohttpd_protocols_http_ClientHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ClientHandler> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Closed (p0!);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached per instance because class_ref can differ from one wrapped object to another.
		/// </summary>
		IntPtr id_closed_Lorg_nanohttpd_protocols_http_ClientHandler_;
		public unsafe void Closed (global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0)
		{
			if (id_closed_Lorg_nanohttpd_protocols_http_ClientHandler_ == IntPtr.Zero)
				id_closed_Lorg_nanohttpd_protocols_http_ClientHandler_ = JNIEnv.GetMethodID (class_ref, "closed", "(Lorg/nanohttpd/protocols/http/ClientHandler;)V");
			JValue* __args = stackalloc JValue [1];
			// A null handler becomes a Java null; the JValue array lives on the stack only for
			// this call.
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			JNIEnv.CallVoidMethod (Handle, id_closed_Lorg_nanohttpd_protocols_http_ClientHandler_, __args);
		}

		static Delegate? cb_exec_Lorg_nanohttpd_protocols_http_ClientHandler_;
#pragma warning disable 0169
		static Delegate GetExec_Lorg_nanohttpd_protocols_http_ClientHandler_Handler ()
		{
			if (cb_exec_Lorg_nanohttpd_protocols_http_ClientHandler_ == null)
				cb_exec_Lorg_nanohttpd_protocols_http_ClientHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Exec_Lorg_nanohttpd_protocols_http_ClientHandler_);
			return cb_exec_Lorg_nanohttpd_protocols_http_ClientHandler_;
		}

		/// <summary>
		/// Java exec calls on a managed implementation arrive here, with the handler resolved
		/// without taking ownership of its reference.
		/// </summary>
		static void n_Exec_Lorg_nanohttpd_protocols_http_ClientHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ClientHandler> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Exec (p0!);
		}
#pragma warning restore 0169

		IntPtr id_exec_Lorg_nanohttpd_protocols_http_ClientHandler_;
		public unsafe void Exec (global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0)
		{
			if (id_exec_Lorg_nanohttpd_protocols_http_ClientHandler_ == IntPtr.Zero)
				id_exec_Lorg_nanohttpd_protocols_http_ClientHandler_ = JNIEnv.GetMethodID (class_ref, "exec", "(Lorg/nanohttpd/protocols/http/ClientHandler;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			JNIEnv.CallVoidMethod (Handle, id_exec_Lorg_nanohttpd_protocols_http_ClientHandler_, __args);
		}
	}
}
