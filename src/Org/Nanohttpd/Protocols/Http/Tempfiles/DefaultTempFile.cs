/*
 * Binds the Java DefaultTempFile class, an ITempFile built around a java.io.File, for managed use.
 * Name, Delete and Open forward over JNI to the Java implementation, turning a Java String into a
 * managed string and a Java OutputStream into a System.IO.Stream. The matching n_ callbacks carry
 * Java calls into managed overrides and convert the results back. The public constructor creates
 * the Java object, and the protected one adopts an existing handle.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http.Tempfiles {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/class[@name='DefaultTempFile']"
	[Register ("org/nanohttpd/protocols/http/tempfiles/DefaultTempFile", DoNotGenerateAcw=true)]
	public class DefaultTempFile : global::Java.Lang.Object, global::Org.Nanohttpd.Protocols.Http.Tempfiles.ITempFile {
		/// <summary>
		/// Holds the cached class reference plus the method IDs for getName, delete and open, keyed
		/// by each __id name-and-signature string.
		/// </summary>
		internal static new readonly JniPeerMembers _members = new XAPeerMembers ("org/nanohttpd/protocols/http/tempfiles/DefaultTempFile", typeof (DefaultTempFile));

		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when a Java reference already exists; the transfer value decides whether this
		/// wrapper takes over that reference.
		/// </summary>
		protected DefaultTempFile (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/class[@name='DefaultTempFile']/constructor[@name='DefaultTempFile' and count(parameter)=1 and parameter[1][@type='java.io.File']]"
		[Register (".ctor", "(Ljava/io/File;)V", "")]
		public unsafe DefaultTempFile (global::Java.IO.File? p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Ljava/io/File;)V";
			var __args = stackalloc JniArgumentValue [1];
			// A null file is passed to the Java constructor as a null reference.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// StartCreateInstance makes the Java object for this.GetType(), so a managed subclass
			// gets its Java counterpart; SetHandle binds it before FinishCreateInstance runs the
			// constructor.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, this.GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
		}

		static Delegate? cb_getName;
#pragma warning disable 0169
		static Delegate GetGetNameHandler ()
		{
			if (cb_getName == null)
				cb_getName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetName);
			return cb_getName;
		}

		/// <summary>
		/// Runs when Java calls getName on a managed subclass; the managed string is returned as a
		/// new Java string local reference.
		/// </summary>
		static IntPtr n_GetName (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Tempfiles.DefaultTempFile __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Tempfiles.DefaultTempFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.Name);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/class[@name='DefaultTempFile']/method[@name='getName' and count(parameter)=0]"
		public virtual unsafe string Name {
			[Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler")]
			get {
				const string __id = "getName.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// GetString converts the Java string to a managed one and, because of
					// TransferLocalRef, releases the local reference.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		static Delegate? cb_delete;
#pragma warning disable 0169
		static Delegate GetDeleteHandler ()
		{
			if (cb_delete == null)
				cb_delete = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Delete);
			return cb_delete;
		}

		/// <summary>
		/// Java calls to delete on a managed subclass land here and run the managed Delete
		/// override.
		/// </summary>
		static void n_Delete (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Tempfiles.DefaultTempFile __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Tempfiles.DefaultTempFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Delete ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/class[@name='DefaultTempFile']/method[@name='delete' and count(parameter)=0]"
		[Register ("delete", "()V", "GetDeleteHandler")]
		public virtual unsafe void Delete ()
		{
			const string __id = "delete.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_open;
#pragma warning disable 0169
		static Delegate GetOpenHandler ()
		{
			if (cb_open == null)
				cb_open = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Open);
			return cb_open;
		}

		static IntPtr n_Open (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Nanohttpd.Protocols.Http.Tempfiles.DefaultTempFile __this = global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Tempfiles.DefaultTempFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The managed Stream from Open is wrapped by OutputStreamAdapter so that Java receives
			// a java.io.OutputStream.
			return global::Android.Runtime.OutputStreamAdapter.ToLocalJniHandle (__this.Open ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='org.nanohttpd.protocols.http.tempfiles']/class[@name='DefaultTempFile']/method[@name='open' and count(parameter)=0]"
		[Register ("open", "()Ljava/io/OutputStream;", "GetOpenHandler")]
		public virtual unsafe global::System.IO.Stream Open ()
		{
			const string __id = "open.()Ljava/io/OutputStream;";
			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// The returned Java OutputStream is exposed through OutputStreamInvoker as a
				// System.IO.Stream, and the wrapper takes over the local reference.
				return global::Android.Runtime.OutputStreamInvoker.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
			}
		}
	}
}
