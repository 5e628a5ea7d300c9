/*
 * Wraps a Java font-information object so that managed code can read its family names, full name,
 * notice, PostScript name and subfamily name. Each property getter calls the matching Java getter
 * through the shared `_members` table, then turns the returned local reference into a managed
 * string or string collection and takes ownership of that reference. Calls can also run from Java
 * into managed code: each Get...Handler builds and caches a delegate over a static n_ callback,
 * which finds the managed peer for the Java `this` and returns that property's value as a new JNI
 * handle. The Register attribute on each getter pairs the Java method name and signature with the
 * name of its handler.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Net.Ixsalio.Ttf
{
	/// <summary>TTFFile contains the font information. for details, see package net.ixsalio.ttf.TTFFile</summary>
	[global::Android.Runtime.Register ("net/ixsalio/ttf/TTFFile", DoNotGenerateAcw=true)]
	public class TTFFile : global::Java.Lang.Object {

		/// <summary>
		/// Holds the cached delegate; it stays null until the handler is first requested, and later
		/// requests return that same instance.
		/// </summary>
		static Delegate? cb_getFamilyNames;
#pragma warning disable 0169
		static Delegate GetGetFamilyNamesHandler ()
		{
			if (cb_getFamilyNames == null)
				cb_getFamilyNames = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFamilyNames);
			return cb_getFamilyNames;
		}

		static global::System.IntPtr n_GetFamilyNames (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer leaves ownership of native__this with the Java caller, so the peer
			// lookup must not delete that reference; the `!` assumes a managed peer exists.
			global::Net.Ixsalio.Ttf.TTFFile __this = global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Converts the managed collection into a Java Set and returns it to Java as a local
			// reference.
			return global::Android.Runtime.JavaSet<string>.ToLocalJniHandle (__this.FamilyNames);
		}
#pragma warning restore 0169

		static Delegate? cb_getFullName;
#pragma warning disable 0169
		static Delegate GetGetFullNameHandler ()
		{
			if (cb_getFullName == null)
				cb_getFullName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFullName);
			return cb_getFullName;
		}

		static global::System.IntPtr n_GetFullName (IntPtr jnienv, IntPtr native__this)
		{
			global::Net.Ixsalio.Ttf.TTFFile __this = global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// NewString creates a Java string from the managed value, and the local reference is
			// handed back to the Java caller.
			return global::Android.Runtime.JNIEnv.NewString (__this.FullName);
		}
#pragma warning restore 0169

		static Delegate? cb_getNotice;
#pragma warning disable 0169
		static Delegate GetGetNoticeHandler ()
		{
			if (cb_getNotice == null)
				cb_getNotice = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetNotice);
			return cb_getNotice;
		}

		static global::System.IntPtr n_GetNotice (IntPtr jnienv, IntPtr native__this)
		{
			global::Net.Ixsalio.Ttf.TTFFile __this = global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return global::Android.Runtime.JNIEnv.NewString (__this.Notice);
		}
#pragma warning restore 0169

		static Delegate? cb_getPostScriptName;
#pragma warning disable 0169
		static Delegate GetGetPostScriptNameHandler ()
		{
			if (cb_getPostScriptName == null)
				cb_getPostScriptName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetPostScriptName);
			return cb_getPostScriptName;
		}

		static global::System.IntPtr n_GetPostScriptName (IntPtr jnienv, IntPtr native__this)
		{
			global::Net.Ixsalio.Ttf.TTFFile __this = global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return global::Android.Runtime.JNIEnv.NewString (__this.PostScriptName);
		}
#pragma warning restore 0169

		static Delegate? cb_getSubFamilyName;
#pragma warning disable 0169
		static Delegate GetGetSubFamilyNameHandler ()
		{
			if (cb_getSubFamilyName == null)
				cb_getSubFamilyName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSubFamilyName);
			return cb_getSubFamilyName;
		}

		static global::System.IntPtr n_GetSubFamilyName (IntPtr jnienv, IntPtr native__this)
		{
			global::Net.Ixsalio.Ttf.TTFFile __this = global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFFile> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return global::Android.Runtime.JNIEnv.NewString (__this.SubFamilyName);
		}
#pragma warning restore 0169

		/// <summary>
		/// Binds this type to its Java class name; every instance shares it for field and method
		/// lookups and for the class handle.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("net/ixsalio/ttf/TTFFile", typeof (TTFFile));
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Tells the base class which Java class and managed type this binding covers, so it can
		/// tell when a call came through a subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference; transfer decides whether this object takes over the
		/// handle or only borrows it.
		/// </summary>
		protected TTFFile (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}


		public virtual unsafe global::System.Collections.Generic.ICollection<string> FamilyNames {
			[Register ("getFamilyNames", "()Ljava/util/Set;", "GetGetFamilyNamesHandler")]
			get {
				// The key is "name.signature" and must match the Java method exactly, because
				// `_members` resolves the method ID through it.
				const string __id = "getFamilyNames.()Ljava/util/Set;";

				try {
					// Uses virtual dispatch, so an override in a Java subclass runs; a null
					// argument pointer means the method takes no parameters.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// TransferLocalRef hands the returned local reference to the wrapper, so the
					// caller must not release it again.
					return global::Android.Runtime.JavaSet<string>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public virtual unsafe string FullName {
			[Register ("getFullName", "()Ljava/lang/String;", "GetGetFullNameHandler")]
			get {
				const string __id = "getFullName.()Ljava/lang/String;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// GetString copies the Java string into a managed string and releases the
					// local reference, because ownership is transferred.
					return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public virtual unsafe string Notice {
			[Register ("getNotice", "()Ljava/lang/String;", "GetGetNoticeHandler")]
			get {
				const string __id = "getNotice.()Ljava/lang/String;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public virtual unsafe string PostScriptName {
			[Register ("getPostScriptName", "()Ljava/lang/String;", "GetGetPostScriptNameHandler")]
			get {
				const string __id = "getPostScriptName.()Ljava/lang/String;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public virtual unsafe string SubFamilyName {
			[Register ("getSubFamilyName", "()Ljava/lang/String;", "GetGetSubFamilyNameHandler")]
			get {
				const string __id = "getSubFamilyName.()Ljava/lang/String;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

	}
}
