/*
 * Wraps a Java directory-table entry built from an offset and a length, both Java longs, with a
 * tag that can be read either as bytes or as a string. Every property and method forwards over JNI
 * through _members to net/ixsalio/ttf/TTFDirTabEntry, and the wrapper keeps no managed state of
 * its own. Read passes a FontFileReader to the Java side and returns a string, so it needs an
 * entry and a reader together. As in FontFileReader, each cb_ delegate and n_ stub lets Java reach
 * a managed override of the matching member.
 */
using System;
using Android.Runtime;
using Java.Interop;


namespace Net.Ixsalio.Ttf {
	/// <summary>
	///   <para>Class for TrueType File's Directory Table Entry records.</para>
	/// </summary>
	// Metadata.xml XPath class reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']"
	[Register ("net/ixsalio/ttf/TTFDirTabEntry", DoNotGenerateAcw=true)]
	public class TTFDirTabEntry : global::Java.Lang.Object {
		/// <summary>
		/// Binds this type to the Java class and caches the lookups that every member uses.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("net/ixsalio/ttf/TTFDirTabEntry", typeof (TTFDirTabEntry));

		internal static new IntPtr class_ref {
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
		/// Wraps an existing Java entry, for example when Java passes one into a managed override.
		/// </summary>
		protected TTFDirTabEntry (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']/constructor[@name='TTFDirTabEntry' and count(parameter)=2 and parameter[1][@type='long'] and parameter[2][@type='long']]"
		[Register (".ctor", "(JJ)V", "")]
		public unsafe TTFDirTabEntry (long offset, long length)
			: base (
				IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means the Java object already exists, so no second one is created.
			if (Handle != IntPtr.Zero)
				return;

			// The arguments follow the constructor signature "(JJ)V": offset first, then length,
			// both as Java longs. Swapping them would store the values reversed.
			var __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (offset);
			__args [1] = new JniArgumentValue (length);
			// StartCreateInstance allocates the Java object for this runtime type, SetHandle
			// adopts its reference, and FinishCreateInstance then runs the Java constructor.
			var __r = _members.InstanceMethods.StartCreateInstance ("(JJ)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(JJ)V", this, __args);
		}

		static Delegate? cb_getLength;
#pragma warning disable 0169
		static Delegate GetGetLengthHandler ()
		{
			if (cb_getLength is null)
				cb_getLength = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetLength);
			return cb_getLength;
		}

		/// <summary>
		/// Callback for a managed override of Length. It maps this to its peer without taking
		/// ownership.
		/// </summary>
		static long n_GetLength (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFDirTabEntry> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Length;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']/method[@name='getLength' and count(parameter)=0]"
		public virtual unsafe long Length {
			[Register ("getLength", "()J", "GetGetLengthHandler")]
			get {
				const string __id = "getLength.()J";

				try {
					// Reads the length as a 64-bit Java long ("()J").
					return _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getOffset;
#pragma warning disable 0169
		static Delegate GetGetOffsetHandler ()
		{
			if (cb_getOffset is null)
				cb_getOffset = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetOffset);
			return cb_getOffset;
		}

		/// <summary>
		/// Callback for a managed override of Offset.
		/// </summary>
		static long n_GetOffset (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFDirTabEntry> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Offset;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']/method[@name='getOffset' and count(parameter)=0]"
		public virtual unsafe long Offset {
			[Register ("getOffset", "()J", "GetGetOffsetHandler")]
			get {
				const string __id = "getOffset.()J";

				try {
					// Reads the offset as a 64-bit Java long.
					return _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getTagString;
#pragma warning disable 0169
		static Delegate GetGetTagStringHandler ()
		{
			if (cb_getTagString is null)
				cb_getTagString = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetTagString);
			return cb_getTagString;
		}

		static IntPtr n_GetTagString (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFDirTabEntry> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Turns the managed override's string into a new Java string for the caller.
			return JNIEnv.NewString (__this.TagString);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']/method[@name='getTagString' and count(parameter)=0]"
		public virtual unsafe string? TagString {
			[Register ("getTagString", "()Ljava/lang/String;", "GetGetTagStringHandler")]
			get {
				const string __id = "getTagString.()Ljava/lang/String;";

				try {
					// Converts the Java string and frees its local reference; a null Java string
					// gives null.
					return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate? cb_getTag;
#pragma warning disable 0169
		static Delegate GetGetTagHandler ()
		{
			if (cb_getTag is null)
				cb_getTag = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetTag);
			return cb_getTag;
		}

		static IntPtr n_GetTag (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFDirTabEntry> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Copies the managed tag bytes into a new Java byte[] for the Java caller.
			return JNIEnv.NewArray (__this.GetTag ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']/method[@name='getTag' and count(parameter)=0]"
		[Register ("getTag", "()[B", "GetGetTagHandler")]
		public virtual unsafe byte[] GetTag ()
		{
			const string __id = "getTag.()[B";

			try {
				// Copies the Java tag bytes into a new managed array, so changing the result does
				// not change the Java entry.
				return (byte[]) JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
			}
		}

		static Delegate? cb_read_Lnet_ixsalio_ttf_FontFileReader_;
#pragma warning disable 0169
		static Delegate GetRead_Lnet_ixsalio_ttf_FontFileReader_Handler ()
		{
			if (cb_read_Lnet_ixsalio_ttf_FontFileReader_ is null)
				cb_read_Lnet_ixsalio_ttf_FontFileReader_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Read_Lnet_ixsalio_ttf_FontFileReader_);
			return cb_read_Lnet_ixsalio_ttf_FontFileReader_;
		}

		static IntPtr n_Read_Lnet_ixsalio_ttf_FontFileReader_ (IntPtr jnienv, IntPtr native__this, IntPtr native__in)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFDirTabEntry> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The reader argument is mapped to its managed peer without taking ownership, because
			// the reference still belongs to the Java caller.
			var  in_ = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (native__in, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.Read (in_));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='TTFDirTabEntry']/method[@name='read' and count(parameter)=1 and parameter[1][@type='net.ixsalio.ttf.FontFileReader']]"
		[Register ("read", "(Lnet/ixsalio/ttf/FontFileReader;)Ljava/lang/String;", "GetRead_Lnet_ixsalio_ttf_FontFileReader_Handler")]
		public virtual unsafe string? Read (global::Net.Ixsalio.Ttf.FontFileReader? @in)
		{
			const string __id = "read.(Lnet/ixsalio/ttf/FontFileReader;)Ljava/lang/String;";

			var __args = stackalloc JniArgumentValue [1];
			// A null reader goes to Java as a zero handle; otherwise the reader's existing Java
			// handle is passed, so Java reads through the same reader object the caller holds.
			__args [0] = new JniArgumentValue ((@in == null) ? IntPtr.Zero : ((global::Java.Lang.Object) @in).Handle);
			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// Converts the returned Java string and frees its local reference; a null result
				// gives null.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// KeepAlive keeps the reader's managed peer, and so its Java handle, valid until
				// the Java read returns.
				global::System.GC.KeepAlive (@in);
			}
		}
	}
}
