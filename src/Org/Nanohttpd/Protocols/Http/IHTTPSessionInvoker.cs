/*
 * Wraps a Java object that implements the Java interface org/nanohttpd/protocols/http/IHTTPSession
 * so that managed code can use it as an IHTTPSession. Each property getter or method looks up a
 * JNI method ID on first use and caches it in an instance field. It then calls the Java method
 * through Handle and turns the returned local reference into a managed value that takes ownership
 * of that reference. The static n_ methods run the other way: they resolve the Java-side this to
 * its managed IHTTPSession and turn the managed result into a new local JNI handle. The
 * constructor must validate the handle and store the object's class as a global reference before
 * any member runs, because every method ID lookup uses class_ref, and Dispose releases that
 * reference.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Org.Nanohttpd.Protocols.Http
{
	/// <summary>
	/// Ties this type to the Java interface name; DoNotGenerateAcw marks that no Java-side callable
	/// wrapper class is produced for it.
	/// </summary>
	[Register ("org/nanohttpd/protocols/http/IHTTPSession", DoNotGenerateAcw = true)]
	internal class IHTTPSessionInvoker : global::Java.Lang.Object, global::Org.Nanohttpd.Protocols.Http.IHTTPSession
	{
		/// <summary>
		/// Global reference to the runtime class of the wrapped instance, not the interface class.
		/// Method IDs are resolved against it, so calls bind to that class's implementations. This
		/// instance owns it, and Dispose deletes it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Handle of the interface class as held by _members; Validate uses it for the instance-of
		/// check. It is not owned here and is not released by this class.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Returns the concrete runtime class held in class_ref rather than the interface class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Returns a managed IHTTPSession peer for the handle; transfer tells whether the caller's
		/// JNI reference is consumed.
		/// </summary>
		public static new IHTTPSession GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IHTTPSession> (handle, transfer);
		}

		/// <summary>
		/// Called inside the base constructor argument, so it runs before the peer is set up. A
		/// handle whose object does not implement the interface throws InvalidCastException, naming
		/// the actual Java class and the expected interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "org.nanohttpd.protocols.http.IHTTPSession"));
			return handle;
		}
	
		/// <summary>
		/// Deletes the global class reference at most once, because zeroing it afterwards makes
		/// later calls skip DeleteGlobalRef. The base Dispose runs after the reference is gone.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Validate has already run by the time this body executes, so Handle is known to implement
		/// the interface.
		/// </summary>
		public IHTTPSessionInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is valid only in the current JNI
			// frame. It is promoted to a global reference so it stays valid across later calls,
			// and the local one is freed right away so it does not fill the local reference table.
			IntPtr local_ref = global::Android.Runtime.JNIEnv.GetObjectClass (Handle);
			this.class_ref = global::Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
			global::Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Delegate cache shared by all instances; it stays null until GetGetCookiesHandler first
		/// runs.
		/// </summary>
		static Delegate cb_getCookies;
		#pragma warning disable 0169
		/// <summary>
		/// Builds the JNI-callable delegate for n_GetCookies once and returns the same instance on
		/// later requests. The other Get...Handler methods follow the same pattern for their n_
		/// methods.
		/// </summary>
		static Delegate GetGetCookiesHandler ()
		{
			if (cb_getCookies == null)
				cb_getCookies = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCookies);
			return cb_getCookies;
		}
		#pragma warning restore 0169


		/// <summary>
		/// native__this belongs to the Java caller, so it is wrapped with DoNotTransfer and not
		/// released here. The returned Cookies value becomes a new local reference that is handed
		/// back to Java.
		/// </summary>
		static IntPtr n_GetCookies (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Cookies);
		}

		/// <summary>
		/// Zero until the first Cookies read, then reused for the life of this instance.
		/// </summary>
		IntPtr id_getCookies;
		public unsafe global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler Cookies {
			get {
				if (id_getCookies == IntPtr.Zero)
					id_getCookies = JNIEnv.GetMethodID (class_ref, "getCookies", "()Lorg/nanohttpd/protocols/http/content/CookieHandler;");
				// TransferLocalRef gives the local reference returned by CallObjectMethod to the
				// managed wrapper, so no DeleteLocalRef is needed here. Each read calls getCookies
				// again; only the method ID is cached.
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Content.CookieHandler> (JNIEnv.CallObjectMethod  (Handle, id_getCookies), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getHeaders;
		#pragma warning disable 0169
		static Delegate GetGetHeadersHandler ()
		{
			if (cb_getHeaders == null)
				cb_getHeaders = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetHeaders);
			return cb_getHeaders;
		}
		#pragma warning restore 0169


		static IntPtr n_GetHeaders (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed header dictionary into a Java Map local reference for the Java
			// caller.
			return JavaDictionary<string, string>.ToLocalJniHandle (__this.Headers);
		}

		IntPtr id_getHeaders;
		public unsafe global::System.Collections.Generic.IDictionary<string, string> Headers {
			get {
				if (id_getHeaders == IntPtr.Zero)
					id_getHeaders = JNIEnv.GetMethodID (class_ref, "getHeaders", "()Ljava/util/Map;");
				// Wraps the returned java.util.Map as a string-to-string dictionary, which takes
				// ownership of the local reference.
				return JavaDictionary<string, string>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getHeaders), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getInputStream;
		#pragma warning disable 0169
		static Delegate GetGetInputStreamHandler ()
		{
			if (cb_getInputStream == null)
				cb_getInputStream = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetInputStream);
			return cb_getInputStream;
		}
		#pragma warning restore 0169


		static IntPtr n_GetInputStream (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// InputStreamAdapter exposes the managed Stream to Java as a java.io.InputStream
			// handle.
			return global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (__this.InputStream);
		}

		IntPtr id_getInputStream;
		public unsafe global::System.IO.Stream InputStream {
			get {
				if (id_getInputStream == IntPtr.Zero)
					id_getInputStream = JNIEnv.GetMethodID (class_ref, "getInputStream", "()Ljava/io/InputStream;");
				// InputStreamInvoker wraps the returned java.io.InputStream so that it can be read
				// as a managed Stream.
				return global::Android.Runtime.InputStreamInvoker.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getInputStream), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getMethod;
		#pragma warning disable 0169
		static Delegate GetGetMethodHandler ()
		{
			if (cb_getMethod == null)
				cb_getMethod = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMethod);
			return cb_getMethod;
		}
		#pragma warning restore 0169


		static IntPtr n_GetMethod (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Method is a Java object wrapper, so its handle is passed back as a new local
			// reference rather than as a string or enum value.
			return JNIEnv.ToLocalJniHandle (__this.Method);
		}

		IntPtr id_getMethod;
		public unsafe global::Org.Nanohttpd.Protocols.Http.Request.Method Method {
			get {
				if (id_getMethod == IntPtr.Zero)
					id_getMethod = JNIEnv.GetMethodID (class_ref, "getMethod", "()Lorg/nanohttpd/protocols/http/request/Method;");
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Request.Method> (JNIEnv.CallObjectMethod  (Handle, id_getMethod), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getParameters;
		#pragma warning disable 0169
		static Delegate GetGetParametersHandler ()
		{
			if (cb_getParameters == null)
				cb_getParameters = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetParameters);
			return cb_getParameters;
		}
		#pragma warning restore 0169


		static IntPtr n_GetParameters (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Each parameter name maps to a list of values here, while Parms maps each name to a
			// single string.
			return JavaDictionary<string, global::System.Collections.Generic.IList<string>>.ToLocalJniHandle (__this.Parameters);
		}

		IntPtr id_getParameters;
		public unsafe global::System.Collections.Generic.IDictionary<string, global::System.Collections.Generic.IList<string>> Parameters {
			get {
				if (id_getParameters == IntPtr.Zero)
					id_getParameters = JNIEnv.GetMethodID (class_ref, "getParameters", "()Ljava/util/Map;");
				// The JNI signature is just ()Ljava/util/Map; because Java generics are erased.
				// The list-valued element type comes only from the JavaDictionary type arguments,
				// so a mismatch with the Java side would only show up when the values are read.
				return JavaDictionary<string, global::System.Collections.Generic.IList<string>>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getParameters), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getParms;
		#pragma warning disable 0169
		static Delegate GetGetParmsHandler ()
		{
			if (cb_getParms == null)
				cb_getParms = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetParms);
			return cb_getParms;
		}
		#pragma warning restore 0169


		static IntPtr n_GetParms (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JavaDictionary<string, string>.ToLocalJniHandle (__this.Parms);
		}

		IntPtr id_getParms;
		public unsafe global::System.Collections.Generic.IDictionary<string, string> Parms {
			get {
				if (id_getParms == IntPtr.Zero)
					id_getParms = JNIEnv.GetMethodID (class_ref, "getParms", "()Ljava/util/Map;");
				// Same Java signature as getParameters, but the result is read as a flat
				// string-to-string map.
				return JavaDictionary<string, string>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getParms), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getQueryParameterString;
		#pragma warning disable 0169
		static Delegate GetGetQueryParameterStringHandler ()
		{
			if (cb_getQueryParameterString == null)
				cb_getQueryParameterString = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetQueryParameterString);
			return cb_getQueryParameterString;
		}
		#pragma warning restore 0169


		static IntPtr n_GetQueryParameterString (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString creates a Java String local reference from the managed string for the
			// caller to own.
			return JNIEnv.NewString (__this.QueryParameterString);
		}

		IntPtr id_getQueryParameterString;
		public unsafe string QueryParameterString {
			get {
				if (id_getQueryParameterString == IntPtr.Zero)
					id_getQueryParameterString = JNIEnv.GetMethodID (class_ref, "getQueryParameterString", "()Ljava/lang/String;");
				// GetString copies the Java string into a managed string and, because of
				// TransferLocalRef, frees the local reference.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getQueryParameterString), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getRemoteHostName;
		#pragma warning disable 0169
		static Delegate GetGetRemoteHostNameHandler ()
		{
			if (cb_getRemoteHostName == null)
				cb_getRemoteHostName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRemoteHostName);
			return cb_getRemoteHostName;
		}
		#pragma warning restore 0169


		static IntPtr n_GetRemoteHostName (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.RemoteHostName);
		}

		IntPtr id_getRemoteHostName;
		public unsafe string RemoteHostName {
			get {
				if (id_getRemoteHostName == IntPtr.Zero)
					id_getRemoteHostName = JNIEnv.GetMethodID (class_ref, "getRemoteHostName", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getRemoteHostName), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getRemoteIpAddress;
		#pragma warning disable 0169
		static Delegate GetGetRemoteIpAddressHandler ()
		{
			if (cb_getRemoteIpAddress == null)
				cb_getRemoteIpAddress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRemoteIpAddress);
			return cb_getRemoteIpAddress;
		}
		#pragma warning restore 0169


		static IntPtr n_GetRemoteIpAddress (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.RemoteIpAddress);
		}

		IntPtr id_getRemoteIpAddress;
		public unsafe string RemoteIpAddress {
			get {
				if (id_getRemoteIpAddress == IntPtr.Zero)
					id_getRemoteIpAddress = JNIEnv.GetMethodID (class_ref, "getRemoteIpAddress", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getRemoteIpAddress), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getUri;
		#pragma warning disable 0169
		static Delegate GetGetUriHandler ()
		{
			if (cb_getUri == null)
				cb_getUri = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetUri);
			return cb_getUri;
		}
		#pragma warning restore 0169


		static IntPtr n_GetUri (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.Uri);
		}

		IntPtr id_getUri;
		public unsafe string Uri {
			get {
				if (id_getUri == IntPtr.Zero)
					id_getUri = JNIEnv.GetMethodID (class_ref, "getUri", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getUri), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_execute;
		#pragma warning disable 0169
		static Delegate GetExecuteHandler ()
		{
			if (cb_execute == null)
				cb_execute = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Execute);
			return cb_execute;
		}
		#pragma warning restore 0169


		static void n_Execute (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Execute ();
		}

		IntPtr id_execute;
		public unsafe void Execute ()
		{
			if (id_execute == IntPtr.Zero)
				id_execute = JNIEnv.GetMethodID (class_ref, "execute", "()V");
			// Void call with no arguments, matching the ()V signature.
			JNIEnv.CallVoidMethod  (Handle, id_execute);
		}

		static Delegate cb_parseBody_Ljava_util_Map_;
		#pragma warning disable 0169
		static Delegate GetParseBody_Ljava_util_Map_Handler ()
		{
			if (cb_parseBody_Ljava_util_Map_ == null)
				cb_parseBody_Ljava_util_Map_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ParseBody_Ljava_util_Map_);
			return cb_parseBody_Ljava_util_Map_;
		}
		#pragma warning restore 0169


		/// <summary>
		/// Both native__this and native_p0 belong to the Java caller's frame, so both are wrapped
		/// with DoNotTransfer and left for Java to release.
		/// </summary>
		static void n_ParseBody_Ljava_util_Map_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Org.Nanohttpd.Protocols.Http.IHTTPSession __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.IHTTPSession> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.Generic.IDictionary<string, string> p0 = JavaDictionary<string, string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ParseBody (p0);
		}

		IntPtr id_parseBody_Ljava_util_Map_;
		/// <summary>
		/// Converts the dictionary into a Java Map local reference, passes it as the single jvalue
		/// argument to parseBody, then frees that reference.
		/// </summary>
		public unsafe void ParseBody (global::System.Collections.Generic.IDictionary<string, string> p0)
		{
			if (id_parseBody_Ljava_util_Map_ == IntPtr.Zero)
				id_parseBody_Ljava_util_Map_ = JNIEnv.GetMethodID (class_ref, "parseBody", "(Ljava/util/Map;)V");
			IntPtr native_p0 = JavaDictionary<string, string>.ToLocalJniHandle (p0);
			// One stack-allocated JValue is enough because parseBody takes exactly one argument.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (Handle, id_parseBody_Ljava_util_Map_, __args);
			// Must run after the call, because the Map reference has to stay valid while parseBody
			// executes. Deleting it keeps local references from piling up when ParseBody is called
			// many times on one thread.
			JNIEnv.DeleteLocalRef (native_p0);
		}

		/// <summary>
		/// Built once for the type from the Java interface name. It supplies the JniPeerType used
		/// by java_class_ref and the ManagedPeerType returned as ThresholdType.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Java.Interop.JniPeerMembers ("org/nanohttpd/protocols/http/IHTTPSession", typeof (IHTTPSessionInvoker));
	}

}
