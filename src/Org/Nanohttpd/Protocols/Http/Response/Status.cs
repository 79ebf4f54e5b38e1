/*
 * Exposes a Java enum of HTTP response statuses to managed code through JNI and lets it be used
 * where the IStatus interface is expected. Static properties read the Java static fields one by
 * one, each access doing a fresh lookup and wrapping the local reference in a managed peer. The
 * two instance properties call the Java getters on the wrapped object, so their values come from
 * the Java side and are not stored here. Lookup, ValueOf and Values call static Java methods keyed
 * by name and JNI signature through the shared _members table, which must bind to the exact Java
 * class path for any member to resolve.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Org.Nanohttpd.Protocols.Http.Response {

	/// <summary>
	/// The class derives from Java.Lang.Enum and implements IStatus, so any constant can be passed
	/// to code typed against the interface; DoNotGenerateAcw keeps the build from emitting a second
	/// Java class for a type Java already defines.
	/// </summary>
	[global::Android.Runtime.Register ("org/nanohttpd/protocols/http/response/Status", DoNotGenerateAcw=true)]
	public sealed class Status : global::Java.Lang.Enum, global::Org.Nanohttpd.Protocols.Http.Response.IStatus {


		/// <summary>
		/// Each constant property follows one pattern: the Register attribute carries the Java
		/// field name, and the getter's key is that name plus a dot plus the JNI descriptor of the
		/// field's type. A mismatch in either part is not caught at build time and only fails when
		/// the property is first read.
		/// </summary>
		[global::Android.Runtime.Register ("ACCEPTED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Accepted {
			get {
				// GetObjectValue returns a local reference; passing TransferLocalRef makes the
				// peer responsible for releasing it, so nothing else in the getter frees it.
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("ACCEPTED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Java names in upper snake case map to Pascal case here, so BAD_REQUEST becomes
		/// BadRequest; anything that names the Java side, such as ValueOf, must use the Java
		/// spelling.
		/// </summary>
		[global::Android.Runtime.Register ("BAD_REQUEST")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status BadRequest {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("BAD_REQUEST.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("CONFLICT")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Conflict {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("CONFLICT.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("CREATED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Created {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("CREATED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("EXPECTATION_FAILED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status ExpectationFailed {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("EXPECTATION_FAILED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("FORBIDDEN")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Forbidden {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("FORBIDDEN.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("FOUND")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Found {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("FOUND.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("GONE")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Gone {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("GONE.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Reading the same constant twice performs two JNI field reads; Java enum constants are
		/// single objects, so both results wrap the same Java instance.
		/// </summary>
		[global::Android.Runtime.Register ("INTERNAL_ERROR")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status InternalError {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("INTERNAL_ERROR.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("LENGTH_REQUIRED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status LengthRequired {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("LENGTH_REQUIRED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("METHOD_NOT_ALLOWED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status MethodNotAllowed {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("METHOD_NOT_ALLOWED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("MULTI_STATUS")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status MultiStatus {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("MULTI_STATUS.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("NOT_ACCEPTABLE")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status NotAcceptable {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("NOT_ACCEPTABLE.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("NOT_FOUND")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status NotFound {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("NOT_FOUND.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("NOT_IMPLEMENTED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status NotImplemented {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("NOT_IMPLEMENTED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("NOT_MODIFIED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status NotModified {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("NOT_MODIFIED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// NoContent sits after NotModified here; the order of these properties has no effect,
		/// while the order Values returns comes from the Java declaration.
		/// </summary>
		[global::Android.Runtime.Register ("NO_CONTENT")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status NoContent {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("NO_CONTENT.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Ok follows the same pattern as every other constant; its numeric code is not held in
		/// managed code and must be read through RequestStatus.
		/// </summary>
		[global::Android.Runtime.Register ("OK")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Ok {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("OK.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PARTIAL_CONTENT")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status PartialContent {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("PARTIAL_CONTENT.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PAYLOAD_TOO_LARGE")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status PayloadTooLarge {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("PAYLOAD_TOO_LARGE.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("PRECONDITION_FAILED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status PreconditionFailed {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("PRECONDITION_FAILED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("RANGE_NOT_SATISFIABLE")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status RangeNotSatisfiable {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("RANGE_NOT_SATISFIABLE.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("REDIRECT")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Redirect {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("REDIRECT.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("REDIRECT_SEE_OTHER")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status RedirectSeeOther {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("REDIRECT_SEE_OTHER.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("REQUEST_TIMEOUT")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status RequestTimeout {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("REQUEST_TIMEOUT.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("SERVICE_UNAVAILABLE")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status ServiceUnavailable {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("SERVICE_UNAVAILABLE.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("SWITCH_PROTOCOL")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status SwitchProtocol {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("SWITCH_PROTOCOL.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("TEMPORARY_REDIRECT")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status TemporaryRedirect {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("TEMPORARY_REDIRECT.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("TOO_MANY_REQUESTS")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status TooManyRequests {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("TOO_MANY_REQUESTS.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("UNAUTHORIZED")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status Unauthorized {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("UNAUTHORIZED.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("UNSUPPORTED_HTTP_VERSION")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status UnsupportedHttpVersion {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("UNSUPPORTED_HTTP_VERSION.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("UNSUPPORTED_MEDIA_TYPE")]
		public static global::Org.Nanohttpd.Protocols.Http.Response.Status UnsupportedMediaType {
			get {
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (_members.StaticFields.GetObjectValue ("UNSUPPORTED_MEDIA_TYPE.Lorg/nanohttpd/protocols/http/response/Status;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Raw JNI handle of the Status class; new hides the inherited class_ref so code inside
		/// this type gets this class and not the base enum class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the base class the member table of this type, which is what lets the instance
		/// getters below find getDescription and getRequestStatus.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;

		/// <summary>
		/// Static readonly, so it is built once when the type initializes; it caches class, field
		/// and method lookups keyed by the exact strings used throughout this class.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("org/nanohttpd/protocols/http/response/Status", typeof (Status));

		/// <summary>
		/// ThresholdClass and ThresholdType name the Java class and managed type this binding
		/// stands for; the runtime compares them with the actual object to choose between virtual
		/// and non-virtual calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Only the runtime creates instances, wrapping an existing Java reference; being internal,
		/// it keeps managed code from making enum values the Java class never declared.
		/// </summary>
		internal Status (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Calls getDescription on the wrapped Java object each time it is read and converts the
		/// returned Java string into a managed string, releasing the local reference in the
		/// process.
		/// </summary>
		public string Description {
			[global::Android.Runtime.Register ("getDescription", "()Ljava/lang/String;", "GetGetDescriptionHandler")]
			get {
				// InvokeAbstractObjectMethod dispatches virtually, as an interface method
				// requires, rather than binding to one class's implementation.
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceMethods.InvokeAbstractObjectMethod ("getDescription.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Each read crosses into Java and calls getRequestStatus; the int comes back as a
		/// primitive, so there is no reference to release.
		/// </summary>
		public int RequestStatus {
			[global::Android.Runtime.Register ("getRequestStatus", "()I", "GetGetRequestStatusHandler")]
			get {
				return _members.InstanceMethods.InvokeAbstractInt32Method ("getRequestStatus.()I", this, null);
			}
		}

		/// <summary>
		/// Takes an int, not a name: the argument goes to the Java static lookup method as a JNI
		/// primitive and the returned Status object is wrapped.
		/// </summary>
		[global::Android.Runtime.Register ("lookup", "(I)Lorg/nanohttpd/protocols/http/response/Status;", "")]
		public static unsafe global::Org.Nanohttpd.Protocols.Http.Response.Status Lookup (int p0)
		{
			const string __id = "lookup.(I)Lorg/nanohttpd/protocols/http/response/Status;";
			// The finally block is empty because an int argument creates no local reference that
			// needs freeing, unlike the string overloads.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The single argument slot holds the int by value, matching the one (I) parameter
				// in the signature key.
				__args [0] = new JniArgumentValue (p0);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		/// <summary>
		/// Java's Enum.valueOf takes the exact constant name: ValueOf("NOT_FOUND") returns
		/// NotFound, while ValueOf("NotFound") or ValueOf("not_found") makes Java throw
		/// IllegalArgumentException, which surfaces in C# as a managed exception.
		/// </summary>
		[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/response/Status;", "")]
		public static unsafe global::Org.Nanohttpd.Protocols.Http.Response.Status ValueOf (string p0)
		{
			const string __id = "valueOf.(Ljava/lang/String;)Lorg/nanohttpd/protocols/http/response/Status;";
			// The managed string is turned into a Java string local reference that stays alive for
			// the call and is deleted in finally even if Java throws.
			IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// The key pairs the method name with its full JNI signature, so an overload with
				// another parameter type would need its own key.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Nanohttpd.Protocols.Http.Response.Status> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Java's values() returns a fresh array of every declared constant in declaration order;
		/// GetArray takes ownership of that array reference and builds a managed Status[] from its
		/// elements.
		/// </summary>
		[global::Android.Runtime.Register ("values", "()[Lorg/nanohttpd/protocols/http/response/Status;", "")]
		public static unsafe global::Org.Nanohttpd.Protocols.Http.Response.Status[] Values ()
		{
			const string __id = "values.()[Lorg/nanohttpd/protocols/http/response/Status;";
			try {
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return (global::Org.Nanohttpd.Protocols.Http.Response.Status[]) global::Android.Runtime.JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Org.Nanohttpd.Protocols.Http.Response.Status));
			} finally {
			}
		}

	}
}
