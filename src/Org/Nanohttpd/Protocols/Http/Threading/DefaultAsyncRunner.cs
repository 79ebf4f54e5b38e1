/*
 * Binds the Java DefaultAsyncRunner class, an IAsyncRunner that works on ClientHandler objects,
 * for managed code. Exec, Closed, CloseAll, CreateThread and the Running list forward over JNI to
 * the Java implementation, and RequestCount reads and writes the Java requestCount field directly.
 * Each method has an n_ callback and a cached delegate, named in its Register attribute, through
 * which Java calls reach a managed subclass's override. All lookups share the _members table,
 * which caches field and method IDs by name and signature.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http.Threading {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']"
	[Register ("org/nanohttpd/protocols/http/threading/DefaultAsyncRunner", DoNotGenerateAcw=true)]
	public class DefaultAsyncRunner : global::Java.Lang.Object, global::Org.Nanohttpd.Protocols.Http.Threading.IAsyncRunner {

		/// <summary>
		/// Reads and writes go straight to the Java long field requestCount on every access, so no
		/// value is held on the managed side; the J in the id is the JNI type code for long.
		/// </summary>
		[Register ("requestCount")]
		protected long RequestCount {
			get {
				const string __id = "requestCount.J";
				// Get and set use the same id, so one cached field ID serves both.
				return _members.InstanceFields.GetInt64Value (__id, this);
			}
			set {
				const string __id = "requestCount.J";
				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		/// <summary>
		/// Field and method IDs used here are looked up once per id string and then reused by every
		/// instance.
		/// </summary>
		internal static new readonly JniPeerMembers _members = new XAPeerMembers ("org/nanohttpd/protocols/http/threading/DefaultAsyncRunner", typeof (DefaultAsyncRunner));

		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Both thresholds name this binding's Java class and managed type, which the base object
		/// uses to tell a managed subclass apart from this class itself when dispatching.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java reference that already exists instead of creating a new Java object.
		/// </summary>
		protected DefaultAsyncRunner (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']/constructor[@name='DefaultAsyncRunner' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe DefaultAsyncRunner () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when the Java object already exists and this constructor is running
			// for a peer being attached to it.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			// The no-argument constructor passes null arguments; the Java object is made for the
			// runtime type, bound by SetHandle, then initialised by FinishCreateInstance.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, this.GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		static Delegate? cb_getRunning;
#pragma warning disable 0169
		static Delegate GetGetRunningHandler ()
		{
			if (cb_getRunning == null)
				cb_getRunning = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRunning);
			return cb_getRunning;
		}

		static IntPtr n_GetRunning (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Converts the managed list returned by Running into a Java List local reference for
			// the Java caller.
			return global::Android.Runtime.JavaList<global::Org.Nanohttpd.Protocols.Http.ClientHandler>.ToLocalJniHandle (__this.Running);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']/method[@name='getRunning' and count(parameter)=0]"
		public virtual unsafe global::System.Collections.Generic.IList<global::Org.Nanohttpd.Protocols.Http.ClientHandler>? Running {
			[Register ("getRunning", "()Ljava/util/List;", "GetGetRunningHandler")]
			get {
				const string __id = "getRunning.()Ljava/util/List;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// The java.util.List is presented as a JavaList of ClientHandler, which takes
					// over the returned local reference.
					return global::Android.Runtime.JavaList<global::Org.Nanohttpd.Protocols.Http.ClientHandler>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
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
		/// Java calls to closeAll on a managed subclass come here and run the managed CloseAll.
		/// </summary>
		static void n_CloseAll (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.CloseAll ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']/method[@name='closeAll' and count(parameter)=0]"
		[Register ("closeAll", "()V", "GetCloseAllHandler")]
		public virtual unsafe void CloseAll ()
		{
			const string __id = "closeAll.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_;
#pragma warning disable 0169
		static Delegate GetClosed_Lorg_nanohttpd_protocols_http_ClientHandler_Handler ()
		{
			// Built lazily on first request and then reused.
			if (cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_ == null)
				cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Closed_Lorg_nanohttpd_protocols_http_ClientHandler_);
			return cb_closed_Lorg_nanohttpd_protocols_http_ClientHandler_;
		}

		/// <summary>
		/// Callback for Java closed(ClientHandler): the handler reference is resolved to its
		/// managed wrapper without taking ownership, then passed to the managed Closed.
		/// </summary>
		static void n_Closed_Lorg_nanohttpd_protocols_http_ClientHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ClientHandler> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Closed (p0!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']/method[@name='closed' and count(parameter)=1 and parameter[1][@type='org.nanohttpd.protocols.http.ClientHandler']]"
		[Register ("closed", "(Lorg/nanohttpd/protocols/http/ClientHandler;)V", "GetClosed_Lorg_nanohttpd_protocols_http_ClientHandler_Handler")]
		public virtual unsafe void Closed (global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0)
		{
			const string __id = "closed.(Lorg/nanohttpd/protocols/http/ClientHandler;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null handler is sent to Java as a null reference.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_createThread_Lorg_nanohttpd_protocols_http_ClientHandler_;
#pragma warning disable 0169
		static Delegate GetCreateThread_Lorg_nanohttpd_protocols_http_ClientHandler_Handler ()
		{
			if (cb_createThread_Lorg_nanohttpd_protocols_http_ClientHandler_ == null)
				cb_createThread_Lorg_nanohttpd_protocols_http_ClientHandler_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CreateThread_Lorg_nanohttpd_protocols_http_ClientHandler_);
			return cb_createThread_Lorg_nanohttpd_protocols_http_ClientHandler_;
		}

		/// <summary>
		/// Java calls createThread on a managed subclass here; the Thread returned by the managed
		/// override goes back to Java as a new local reference.
		/// </summary>
		static IntPtr n_CreateThread_Lorg_nanohttpd_protocols_http_ClientHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ClientHandler> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Thread __ret = __this.CreateThread (p0!);
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']/method[@name='createThread' and count(parameter)=1 and parameter[1][@type='org.nanohttpd.protocols.http.ClientHandler']]"
		[Register ("createThread", "(Lorg/nanohttpd/protocols/http/ClientHandler;)Ljava/lang/Thread;", "GetCreateThread_Lorg_nanohttpd_protocols_http_ClientHandler_Handler")]
		protected virtual unsafe global::Java.Lang.Thread CreateThread (global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0)
		{
			// Protected, so a managed subclass can supply the thread for a handler by overriding;
			// the base call reaches the Java createThread.
			const string __id = "createThread.(Lorg/nanohttpd/protocols/http/ClientHandler;)Ljava/lang/Thread;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// GetObject takes ownership of the returned local reference, giving a Thread
				// created in Java a managed wrapper.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Thread> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
			}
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
		/// Callback for Java exec(ClientHandler); the managed override of Exec receives the
		/// resolved handler.
		/// </summary>
		static void n_Exec_Lorg_nanohttpd_protocols_http_ClientHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Threading.DefaultAsyncRunner> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.ClientHandler> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Exec (p0!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.threading']/class[@name='DefaultAsyncRunner']/method[@name='exec' and count(parameter)=1 and parameter[1][@type='org.nanohttpd.protocols.http.ClientHandler']]"
		[Register ("exec", "(Lorg/nanohttpd/protocols/http/ClientHandler;)V", "GetExec_Lorg_nanohttpd_protocols_http_ClientHandler_Handler")]
		public virtual unsafe void Exec (global::Org.Nanohttpd.Protocols.Http.ClientHandler? p0)
		{
			const string __id = "exec.(Lorg/nanohttpd/protocols/http/ClientHandler;)V";
			try {
				// The single argument is laid out on the stack for this call only and holds the
				// handler's JNI handle, or zero for null.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// The call is virtual when this object is exactly DefaultAsyncRunner and
				// non-virtual against the Java class for a managed subclass, so a base call from
				// an override does not loop back into itself.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}
	}
}
