/*
 * Wraps an existing Java NanoHTTPD object for managed code: it is built only from a JNI handle,
 * and its own peer-member table and ThresholdType make inherited calls resolve against the Java
 * class named here.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.nanohttpd.protocols.http']/class[@name='NanoHTTPD']"
	[Register ("org/nanohttpd/protocols/http/NanoHTTPD", DoNotGenerateAcw=true)]
	internal class NanoHTTPDInvoker : global::Org.Nanohttpd.Protocols.Http.NanoHTTPD {
		public NanoHTTPDInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{}

		internal static new readonly JniPeerMembers _members = new JniPeerMembers ("org/nanohttpd/protocols/http/NanoHTTPD", typeof (NanoHTTPDInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}
	}
}
