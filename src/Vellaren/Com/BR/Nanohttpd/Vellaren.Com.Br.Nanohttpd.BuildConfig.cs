using System;
using Android.Runtime;
using Java.Interop;

namespace Vellaren.Com.BR.Nanohttpd {

	// Metadata.xml XPath class reference: path="/api/package[@name='vellaren.com.br.nanohttpd']/class[@name='BuildConfig']"
	[global::Android.Runtime.Register("vellaren/com/br/nanohttpd/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {
		/// <summary>
		/// Binds to the Java BuildConfig class. The values below are C# consts, so they are copied
		/// into calling assemblies at compile time; callers must be rebuilt to see a change.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("vellaren/com/br/nanohttpd/BuildConfig", typeof (BuildConfig));

		/// <summary>
		/// <para>Value is "vellaren.com.br.nanohttpd"</para>
		/// </summary>
		/// <java-name>
		/// APPLICATION_ID
		/// </java-name>
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		public const string ApplicationId = (string) "vellaren.com.br.nanohttpd";

		/// <summary>
		/// <para>Value is "release"</para>
		/// </summary>
		/// <java-name>
		/// BUILD_TYPE
		/// </java-name>
		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = (string) "release";

		/// <summary>
		/// <para>Value is false</para>
		/// </summary>
		/// <java-name>
		/// DEBUG
		/// </java-name>
		[global::Android.Runtime.Register ("DEBUG")]
		public const bool Debug = (bool) false;

		/// <summary>
		/// <para>Value is ""</para>
		/// </summary>
		/// <java-name>
		/// FLAVOR
		/// </java-name>
		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = (string) "";

		/// <summary>
		/// <para>Value is 1</para>
		/// </summary>
		/// <java-name>
		/// VERSION_CODE
		/// </java-name>
		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = (int) 1;

		/// <summary>
		/// <para>Value is "1.0"</para>
		/// </summary>
		/// <java-name>
		/// VERSION_NAME
		/// </java-name>
		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = (string) "1.0";

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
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
		/// Wraps an existing Java BuildConfig. The transfer value decides who owns the reference.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='vellaren.com.br.nanohttpd']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists, so none is created here.
			if (Handle != IntPtr.Zero)
				return;
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// The handle is set before FinishCreateInstance so the Java constructor can reach this
			// peer. The no-argument constructor passes null for the arguments.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}
	}
}
