/*
 * Wraps a Java table-name object and offers three members: a static TableDirectory instance, the
 * Name of an instance, and a static GetValue lookup from a string. Every access goes through
 * `_members`, which resolves fields and methods by "name.signature" keys. Each returned local
 * reference goes to GetObject or GetString with ownership transferred, so no reference needs
 * releasing by hand.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Net.Ixsalio.Ttf
{
	/// <summary>TTFTableName contains the names of tables. for details, see package net.ixsalio.ttf.TTFTableName</summary>
	[global::Android.Runtime.Register ("net/ixsalio/ttf/TTFTableName", DoNotGenerateAcw=true)]
	public sealed class TTFTableName : global::Java.Lang.Object {
		[global::Android.Runtime.Register ("TABLE_DIRECTORY")]
		public static global::Net.Ixsalio.Ttf.TTFTableName TableDirectory {
			get {
				const string __id = "TABLE_DIRECTORY.Lnet/ixsalio/ttf/TTFTableName;";
				// The static field is read from Java again on every access rather than cached, and
				// the `!` assumes the field is non-null.
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFTableName> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("net/ixsalio/ttf/TTFTableName", typeof (TTFTableName));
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
		/// Wraps an existing Java reference; transfer decides whether this object takes over the
		/// handle.
		/// </summary>
		internal TTFTableName (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public unsafe string Name {
			[Register ("getName", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getName.()Ljava/lang/String;";

				try {
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		[Register ("getValue", "(Ljava/lang/String;)Lnet/ixsalio/ttf/TTFTableName;", "")]
		public static unsafe global::Net.Ixsalio.Ttf.TTFTableName? GetValue (string? tableName)
		{
			const string __id = "getValue.(Ljava/lang/String;)Lnet/ixsalio/ttf/TTFTableName;";
			// The Java copy of the argument is made before the try block so that the finally block
			// deletes it even when the call throws; without that delete, every call would leak a
			// local reference.
			IntPtr native_tableName = global::Android.Runtime.JNIEnv.NewString (tableName);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_tableName);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// The result is declared nullable, so a caller must check for null.
				return global::Java.Lang.Object.GetObject<global::Net.Ixsalio.Ttf.TTFTableName> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_tableName);
			}
		}

	}
}
