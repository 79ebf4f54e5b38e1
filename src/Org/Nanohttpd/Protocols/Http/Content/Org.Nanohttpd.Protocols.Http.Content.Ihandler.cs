/*
 * Exposes the Java class org/nanohttpd/protocols/http/content/CookieHandler to .NET through JNI.
 * Every Java method is bound by four pieces: a cached static delegate, a getter that builds that
 * delegate on first use, a static n_ callback that turns JNI handles into managed values and calls
 * the public virtual method, and that public method, which packs its arguments into
 * JniArgumentValue slots and calls the Java method by name and signature. Calls from C# go out
 * through the public methods, while calls made from Java into a managed subclass come back through
 * the n_ callbacks. All lookups share the static _members, and the public constructor builds the
 * Java object from a string dictionary.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http.Content {

	/// <java-name>
	/// org/nanohttpd/protocols/http/content/CookieHandler
	/// </java-name>
	[global::Android.Runtime.Register ("org/nanohttpd/protocols/http/content/CookieHandler", DoNotGenerateAcw=true)]
	public class CookieHandler : global::Java.Lang.Object, global::Java.Lang.IIterable {

		/// <summary>
		/// Binds the JNI class name to this managed type, and every member below resolves class and
		/// method IDs through it, so the name must match the Java class exactly.
		/// </summary>
		internal new static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("org/nanohttpd/protocols/http/content/CookieHandler", typeof (CookieHandler));

		/// <summary>
		/// Raw jclass handle taken from the shared _members, for code that needs the class
		/// reference itself.
		/// </summary>
		internal static new global::System.IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the runtime which Java class and managed type this
		/// binding covers, so it can tell this exact type apart from a managed subclass.
		/// </summary>
		protected override global::System.IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}


		/// <summary>
		/// Used by the runtime to wrap a Java object that already exists, and transfer says whether
		/// the wrapper takes over the given reference.
		/// </summary>
		protected CookieHandler (global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}


		/// <summary>
		/// Cached delegate for the delete callback, filled on the first call to the getter below
		/// and reused afterwards.
		/// </summary>
		static System.Delegate cb_delete_Ljava_lang_String_;
		#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on Delete, and the lazy fill takes no lock.
		/// </summary>
		static System.Delegate GetDelete_Ljava_lang_String_Handler ()
		{
			if (cb_delete_Ljava_lang_String_ == null)
				cb_delete_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Delete_Ljava_lang_String_);
			return cb_delete_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point when Java calls delete on an object backed by a managed subclass. It looks
		/// up the wrapper without taking ownership of the borrowed handles, copies the Java string,
		/// and dispatches virtually so a C# override runs.
		/// </summary>
		static void n_Delete_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Delete (p0);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.content']/class[@name='CookieHandler']/method[@name='delete' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("delete", "(Ljava/lang/String;)V", "GetDelete_Ljava_lang_String_Handler")]
		public virtual unsafe void Delete (string p0)
		{
			// The Java string is created before the try so the finally always frees it, even when
			// the Java call throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// One stack slot per Java parameter, in declaration order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// The key is the Java method name, a dot, then the JNI signature, and it must
				// match the Java declaration or the method lookup fails.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("delete.(Ljava/lang/String;)V", this, __args);
			} finally {
				// Frees the local reference made above, because each JNI local reference stays
				// alive until freed or until the native frame returns.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}


		static System.Delegate cb_iterator;
		#pragma warning disable 0169
		/// <summary>
		/// Same lazy pattern as the delete handler, for iterator.
		/// </summary>
		static System.Delegate GetIteratorHandler ()
		{
			if (cb_iterator == null)
				cb_iterator = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Iterator);
			return cb_iterator;
		}

		static IntPtr n_Iterator (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns a fresh local reference to the Java caller, which becomes the owner of that
			// reference.
			return JNIEnv.ToLocalJniHandle (__this.Iterator ());
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.content']/class[@name='CookieHandler']/method[@name='iterator' and count(parameter)=0]"
		[Register ("iterator", "()Ljava/util/Iterator;", "GetIteratorHandler")]
		public virtual unsafe global::Java.Util.IIterator Iterator ()
		{
			const string __id = "iterator.()Ljava/util/Iterator;";
			try {
				// A zero-length array, because iterator takes no arguments.
				JniArgumentValue* __args = stackalloc JniArgumentValue [0];
				// TransferLocalRef hands the returned local reference to the new wrapper, which is
				// why nothing is freed in the empty finally.
				global::Java.Util.IIterator __rm = global::Java.Lang.Object.GetObject<global::Java.Util.IIterator> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef);
				return __rm;
			} finally {
			}
		}


		static System.Delegate cb_read_Ljava_lang_String_;
		#pragma warning disable 0169
		static System.Delegate GetRead_Ljava_lang_String_Handler ()
		{
			if (cb_read_Ljava_lang_String_ == null)
				cb_read_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Read_Ljava_lang_String_);
			return cb_read_Ljava_lang_String_;
		}

		static IntPtr n_Read_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// The managed result is turned back into a new Java string, and that local reference
			// is returned to the Java caller.
			return JNIEnv.NewString (__this.Read (p0));
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.content']/class[@name='CookieHandler']/method[@name='read' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("read", "(Ljava/lang/String;)Ljava/lang/String;", "GetRead_Ljava_lang_String_Handler")]
		public virtual unsafe string Read (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("read.(Ljava/lang/String;)Ljava/lang/String;", this, __args).Handle;
				// TransferLocalRef makes GetString release the returned reference after copying it
				// into a managed string.
				return JNIEnv.GetString (__rm, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}


		static System.Delegate cb_set_Ljava_lang_String_Ljava_lang_String_I;
		#pragma warning disable 0169
		static System.Delegate GetSet_Ljava_lang_String_Ljava_lang_String_IHandler ()
		{
			if (cb_set_Ljava_lang_String_Ljava_lang_String_I == null)
				cb_set_Ljava_lang_String_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, int>) n_Set_Ljava_lang_String_Ljava_lang_String_I);
			return cb_set_Ljava_lang_String_Ljava_lang_String_I;
		}

		/// <summary>
		/// The int parameter arrives as a plain value and needs no conversion, unlike the two
		/// strings.
		/// </summary>
		static void n_Set_Ljava_lang_String_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, int p2)
		{
			global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = Android.Runtime.JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.Set (p0, p1, p2);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.content']/class[@name='CookieHandler']/method[@name='set' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='int']]"
		[Register ("set", "(Ljava/lang/String;Ljava/lang/String;I)V", "GetSet_Ljava_lang_String_Ljava_lang_String_IHandler")]
		public virtual unsafe void Set (string p0, string p1, int p2)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Three slots matching the signature (String, String, int).
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_p0);
				__args [1] = new JniArgumentValue (native_p1);
				// The primitive int is passed by value, so it has no reference to free in the
				// finally.
				__args [2] = new JniArgumentValue (p2);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("set.(Ljava/lang/String;Ljava/lang/String;I)V", this, __args);
			} finally {
				// Both string references are released in the same finally block.
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}


		static System.Delegate cb_set_Lorg_nanohttpd_protocols_http_content_Cookie_;
		#pragma warning disable 0169
		static System.Delegate GetSet_Lorg_nanohttpd_protocols_http_content_Cookie_Handler ()
		{
			if (cb_set_Lorg_nanohttpd_protocols_http_content_Cookie_ == null)
				cb_set_Lorg_nanohttpd_protocols_http_content_Cookie_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Set_Lorg_nanohttpd_protocols_http_content_Cookie_);
			return cb_set_Lorg_nanohttpd_protocols_http_content_Cookie_;
		}

		static void n_Set_Lorg_nanohttpd_protocols_http_content_Cookie_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the incoming Cookie handle as a managed peer, again without taking ownership.
			global::Org.Nanohttpd.Protocols.Http.Content.Cookie p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.Cookie> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Set (p0);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.content']/class[@name='CookieHandler']/method[@name='set' and count(parameter)=1 and parameter[1][@type='org.nanohttpd.protocols.http.content.Cookie']]"
		[Register ("set", "(Lorg/nanohttpd/protocols/http/content/Cookie;)V", "GetSet_Lorg_nanohttpd_protocols_http_content_Cookie_Handler")]
		public virtual unsafe void Set (global::Org.Nanohttpd.Protocols.Http.Content.Cookie p0)
		{
			// A single stack slot for the Cookie argument.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null cookie becomes a null Java reference. Otherwise the wrapper's own handle is
			// borrowed and no new reference is made, so there is nothing to free and no
			// try/finally is needed.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod ("set.(Lorg/nanohttpd/protocols/http/content/Cookie;)V", this, __args);
		}


		static System.Delegate cb_unloadQueue_Lorg_nanohttpd_protocols_http_response_Response_;
		#pragma warning disable 0169
		static System.Delegate GetUnloadQueue_Lorg_nanohttpd_protocols_http_response_Response_Handler ()
		{
			if (cb_unloadQueue_Lorg_nanohttpd_protocols_http_response_Response_ == null)
				cb_unloadQueue_Lorg_nanohttpd_protocols_http_response_Response_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_UnloadQueue_Lorg_nanohttpd_protocols_http_response_Response_);
			return cb_unloadQueue_Lorg_nanohttpd_protocols_http_response_Response_;
		}

		static void n_UnloadQueue_Lorg_nanohttpd_protocols_http_response_Response_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Response handle is wrapped as a managed peer without taking ownership.
			global::Org.Nanohttpd.Protocols.Http.Response.Response p0 = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Response> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.UnloadQueue (p0);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.content']/class[@name='CookieHandler']/method[@name='unloadQueue' and count(parameter)=1 and parameter[1][@type='org.nanohttpd.protocols.http.response.Response']]"
		[Register ("unloadQueue", "(Lorg/nanohttpd/protocols/http/response/Response;)V", "GetUnloadQueue_Lorg_nanohttpd_protocols_http_response_Response_Handler")]
		public virtual unsafe void UnloadQueue (global::Org.Nanohttpd.Protocols.Http.Response.Response p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// Same null-to-zero handling as Set(Cookie), using the Response's borrowed handle.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod ("unloadQueue.(Lorg/nanohttpd/protocols/http/response/Response;)V", this, __args);
		}

		/// <summary>
		/// Builds a new Java CookieHandler from a string-to-string map.
		/// </summary>
		[Register (".ctor", "(Ljava/util/Map;)V", "")]
		public unsafe CookieHandler (System.Collections.Generic.IDictionary<string, string> p0) : base (global::System.IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already set, for example when the object was created from the Java
			// side, no second Java object is made.
			if (Handle != global::System.IntPtr.Zero)
				return;

			// Converts the dictionary into a local reference to a Java Map, which the finally
			// releases once the constructor has run.
			IntPtr native_p0 = Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// Allocates the Java object for GetType(), so a managed subclass gets its own Java
				// class rather than the base one.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/util/Map;)V", GetType (), __args);
				// The handle is stored before the Java constructor runs, so any callbacks made
				// during construction find this wrapper.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor with the same signature and arguments, and it has to
				// follow SetHandle.
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/util/Map;)V", this, __args);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
			}
		}

	}
}
