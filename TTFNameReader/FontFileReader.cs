/*
 * Exposes a Java font-file reader to C# by forwarding each constructor, property and method over
 * JNI to the Java class net/ixsalio/ttf/FontFileReader, using the shared _members table. Each C#
 * member looks up its Java method by a "name.signature" id, converts its arguments to JNI values,
 * and converts the result back. The cb_ fields and n_ methods carry calls the other way: when Java
 * invokes a method that a managed subclass overrides, the n_ stub finds the managed peer and calls
 * its virtual member. The wrapper has no instance fields of its own, so any reader state, such as
 * what CurrentPos reports, is held by the Java object.
 */
using System;
using Android.Runtime;
using Java.Interop;


namespace Net.Ixsalio.Ttf {
	/// <summary>
	///   <para>Font File Reader Class for reading .ttf Files.</para>
	/// </summary>
	// Metadata.xml XPath class reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']"
	[Register ("net/ixsalio/ttf/FontFileReader", DoNotGenerateAcw=true)]
	public class FontFileReader : global::Java.Lang.Object {
		/// <summary>
		/// Binds this type to the Java class by its JNI name and caches the method lookups that
		/// every member below makes with its "name.signature" id; all instance, static and
		/// constructor calls go through this one table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("net/ixsalio/ttf/FontFileReader", typeof (FontFileReader));

		/// <summary>
		/// Hides the base member so other binding code in the assembly can get the JNI class handle
		/// of this specific Java class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType mark this class as the binding boundary; the runtime
		/// compares an instance's type with them when choosing how to dispatch a call, which is how
		/// a managed subclass is told apart from this class itself.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object instead of creating one. The runtime uses it when
		/// GetObject&lt;FontFileReader&gt; meets a Java reference that has no managed peer yet, and
		/// transfer says whether this wrapper takes over that reference.
		/// </summary>
		protected FontFileReader (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/constructor[@name='FontFileReader' and count(parameter)=1 and parameter[1][@type='java.io.InputStream']]"
		[Register (".ctor", "(Ljava/io/InputStream;)V", "")]
		public unsafe FontFileReader (global::System.IO.Stream? @in)
			: base (
				IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle here means the Java object already exists, as when Java created
			// this managed peer, so a second Java instance must not be made.
			if (Handle != IntPtr.Zero)
				return;

			// Wraps the .NET stream as a java.io.InputStream local reference so the Java
			// constructor can read from it.
			IntPtr native_in = global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (@in);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_in);
				// Creation happens in two steps. StartCreateInstance allocates the Java object,
				// using GetType() so a managed subclass gets its own Java type. SetHandle then
				// adopts the local reference, and only after that does FinishCreateInstance run
				// the Java constructor with the argument.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/io/InputStream;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/io/InputStream;)V", this, __args);
			} finally {
				// Releases the adapter's local reference whether or not construction throws.
				// KeepAlive stops the managed stream from being collected before the Java side is
				// done with it.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_in);
				GC.KeepAlive (@in);
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/constructor[@name='FontFileReader' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe FontFileReader (string? fileName) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// NewString gives Java its own copy of the text, so only the Java string's local
			// reference has to be released afterwards and no KeepAlive is needed.
			IntPtr native_fileName = JNIEnv.NewString (fileName);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_fileName);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_fileName);
			}
		}

		/// <summary>
		/// Cached delegate for Java-to-managed calls of getCurrentPos. It is created on first
		/// request and reused after that.
		/// </summary>
		static Delegate? cb_getCurrentPos;
#pragma warning disable 0169
		/// <summary>
		/// Reached only by name, through the third argument of the Register attribute on the
		/// getter, which is why the unused-member warning is switched off around these members.
		/// </summary>
		static Delegate GetGetCurrentPosHandler ()
		{
			if (cb_getCurrentPos is null)
				cb_getCurrentPos = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetCurrentPos);
			return cb_getCurrentPos;
		}

		/// <summary>
		/// Runs when Java calls getCurrentPos on an object whose managed type overrides CurrentPos.
		/// The raw this reference is mapped to its managed peer without taking ownership, and the
		/// virtual property is read so the override runs.
		/// </summary>
		static int n_GetCurrentPos (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.CurrentPos;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='getCurrentPos' and count(parameter)=0]"
		public virtual unsafe int CurrentPos {
			[Register ("getCurrentPos", "()I", "GetGetCurrentPosHandler")]
			get {
				const string __id = "getCurrentPos.()I";

				try {
					// Calls the Java getter by its id; a Java int maps straight to a C# int, so no
					// conversion is needed.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached callback delegate for getFileSize, built the same way as the one for
		/// getCurrentPos.
		/// </summary>
		static Delegate? cb_getFileSize;
#pragma warning disable 0169
		static Delegate GetGetFileSizeHandler ()
		{
			if (cb_getFileSize is null)
				cb_getFileSize = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetFileSize);
			return cb_getFileSize;
		}

		static int n_GetFileSize (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.FileSize;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='getFileSize' and count(parameter)=0]"
		public virtual unsafe int FileSize {
			[Register ("getFileSize", "()I", "GetGetFileSizeHandler")]
			get {
				const string __id = "getFileSize.()I";

				try {
					// The size comes back as a Java int ("()I"), so the largest value this
					// property can report is 2147483647.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getAllBytes;
#pragma warning disable 0169
		static Delegate GetGetAllBytesHandler ()
		{
			if (cb_getAllBytes is null)
				cb_getAllBytes = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAllBytes);
			return cb_getAllBytes;
		}

		static IntPtr n_GetAllBytes (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Copies the managed array into a new Java byte[] and hands its local reference back
			// to the Java caller.
			return JNIEnv.NewArray (__this.GetAllBytes ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='getAllBytes' and count(parameter)=0]"
		[Register ("getAllBytes", "()[B", "GetGetAllBytesHandler")]
		public virtual unsafe byte[] GetAllBytes ()
		{
			const string __id = "getAllBytes.()[B";

			try {
				// GetArray copies the Java byte[] into a new managed array, and with
				// TransferLocalRef it frees the Java local reference. Later changes to the
				// returned array therefore do not reach Java.
				return (byte[]) JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTF' and count(parameter)=1 and parameter[1][@type='java.io.InputStream']]"
		[Register ("readTTF", "(Ljava/io/InputStream;)Lnet/ixsalio/ttf/TTFFile;", "")]
		public static unsafe global::Net.Ixsalio.Ttf.TTFFile? ReadTTF (global::System.IO.Stream? inputStream)
		{
			// Static entry point: the stream is adapted to an InputStream and passed to Java
			// readTTF, and the result is wrapped as a managed TTFFile.
			IntPtr native_inputStream = global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (inputStream);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_inputStream);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("readTTF.(Ljava/io/InputStream;)Lnet/ixsalio/ttf/TTFFile;", __args);
				// The wrapper takes over the returned local reference. A zero handle from Java
				// gives null, which is why the return type is nullable.
				return global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFFile> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_inputStream);
				GC.KeepAlive (inputStream);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTF' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("readTTF", "(Ljava/lang/String;)Lnet/ixsalio/ttf/TTFFile;", "")]
		public static unsafe global::Net.Ixsalio.Ttf.TTFFile? ReadTTF (string? path)
		{
			// The path overload passes the path to Java as its own string copy, so only that local
			// reference is released and the managed string needs no KeepAlive.
			IntPtr native_path = JNIEnv.NewString (path);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_path);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("readTTF.(Ljava/lang/String;)Lnet/ixsalio/ttf/TTFFile;", __args);
				return global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.TTFFile> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_path);
			}
		}

		static Delegate? cb_readTTFByte;
#pragma warning disable 0169
		static Delegate GetReadTTFByteHandler ()
		{
			if (cb_readTTFByte is null)
				cb_readTTFByte = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_B) n_ReadTTFByte);
			return cb_readTTFByte;
		}

		/// <summary>
		/// Java byte is signed, so this callback and ReadTTFByte use sbyte; a stored byte of 0xFF
		/// arrives as -1.
		/// </summary>
		static sbyte n_ReadTTFByte (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ReadTTFByte ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFByte' and count(parameter)=0]"
		[Register ("readTTFByte", "()B", "GetReadTTFByteHandler")]
		public virtual unsafe sbyte ReadTTFByte ()
		{
			const string __id = "readTTFByte.()B";

			try {
				// Reads the Java byte result through the sbyte-typed invoke, matching the "()B"
				// signature.
				return _members.InstanceMethods.InvokeVirtualSByteMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_readTTFLong;
#pragma warning disable 0169
		static Delegate GetReadTTFLongHandler ()
		{
			if (cb_readTTFLong is null)
				cb_readTTFLong = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_ReadTTFLong);
			return cb_readTTFLong;
		}

		/// <summary>
		/// Callback for a managed override of ReadTTFLong. It returns a Java int, because the
		/// registered signature is "()I".
		/// </summary>
		static int n_ReadTTFLong (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ReadTTFLong ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFLong' and count(parameter)=0]"
		[Register ("readTTFLong", "()I", "GetReadTTFLongHandler")]
		public virtual unsafe int ReadTTFLong ()
		{
			const string __id = "readTTFLong.()I";

			try {
				// The signature "()I" makes this a 32-bit Java int, so the C# method returns int,
				// not long.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_readTTFString_I;
#pragma warning disable 0169
		static Delegate GetReadTTFString_IHandler ()
		{
			if (cb_readTTFString_I is null)
				cb_readTTFString_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_ReadTTFString_I);
			return cb_readTTFString_I;
		}

		/// <summary>
		/// Callback for the one-argument overload. It forwards len unchanged and turns the managed
		/// result into a new Java string.
		/// </summary>
		static IntPtr n_ReadTTFString_I (IntPtr jnienv, IntPtr native__this, int len)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.ReadTTFString (len));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFString' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("readTTFString", "(I)Ljava/lang/String;", "GetReadTTFString_IHandler")]
		public virtual unsafe string? ReadTTFString (int len)
		{
			const string __id = "readTTFString.(I)Ljava/lang/String;";

			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (len);
			try {
				// len goes to Java as a JNI int. GetString converts the returned Java string and
				// frees its local reference, and a null reference gives null.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate? cb_readTTFString_II;
#pragma warning disable 0169
		static Delegate GetReadTTFString_IIHandler ()
		{
			if (cb_readTTFString_II is null)
				cb_readTTFString_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_L) n_ReadTTFString_II);
			return cb_readTTFString_II;
		}

		/// <summary>
		/// Callback for the two-argument overload. It passes len and encodingID through in the same
		/// order.
		/// </summary>
		static IntPtr n_ReadTTFString_II (IntPtr jnienv, IntPtr native__this, int len, int encodingID)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.ReadTTFString (len, encodingID));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFString' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("readTTFString", "(II)Ljava/lang/String;", "GetReadTTFString_IIHandler")]
		public virtual unsafe string? ReadTTFString (int len, int encodingID)
		{
			const string __id = "readTTFString.(II)Ljava/lang/String;";

			var __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (len);
			__args [1] = new JniArgumentValue (encodingID);
			try {
				// The arguments must stay in the order of "(II)": len first, then encodingID.
				// Swapping them would call Java with the values reversed, and nothing would flag
				// it.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate? cb_readTTFUByte;
#pragma warning disable 0169
		static Delegate GetReadTTFUByteHandler ()
		{
			if (cb_readTTFUByte is null)
				cb_readTTFUByte = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_ReadTTFUByte);
			return cb_readTTFUByte;
		}

		/// <summary>
		/// Java has no unsigned types, so readTTFUByte returns a Java int ("()I"), which is wide
		/// enough for every value from 0 to 255.
		/// </summary>
		static int n_ReadTTFUByte (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ReadTTFUByte ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFUByte' and count(parameter)=0]"
		[Register ("readTTFUByte", "()I", "GetReadTTFUByteHandler")]
		public virtual unsafe int ReadTTFUByte ()
		{
			const string __id = "readTTFUByte.()I";

			try {
				// Returns the Java int as is; no narrowing to a C# byte takes place.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_readTTFULong;
#pragma warning disable 0169
		static Delegate GetReadTTFULongHandler ()
		{
			if (cb_readTTFULong is null)
				cb_readTTFULong = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_ReadTTFULong);
			return cb_readTTFULong;
		}

		/// <summary>
		/// readTTFULong returns a Java long ("()J"), and the C# side keeps it as long, which is
		/// wide enough for any unsigned 32-bit value up to 4294967295.
		/// </summary>
		static long n_ReadTTFULong (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ReadTTFULong ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFULong' and count(parameter)=0]"
		[Register ("readTTFULong", "()J", "GetReadTTFULongHandler")]
		public virtual unsafe long ReadTTFULong ()
		{
			const string __id = "readTTFULong.()J";

			try {
				// Uses the Int64 invoke because the JNI signature ends in J.
				return _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_readTTFUShort;
#pragma warning disable 0169
		static Delegate GetReadTTFUShortHandler ()
		{
			if (cb_readTTFUShort is null)
				cb_readTTFUShort = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_ReadTTFUShort);
			return cb_readTTFUShort;
		}

		/// <summary>
		/// Like the unsigned byte read, readTTFUShort uses a Java int ("()I"), so values from 0 to
		/// 65535 fit without turning negative.
		/// </summary>
		static int n_ReadTTFUShort (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ReadTTFUShort ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='readTTFUShort' and count(parameter)=0]"
		[Register ("readTTFUShort", "()I", "GetReadTTFUShortHandler")]
		public virtual unsafe int ReadTTFUShort ()
		{
			const string __id = "readTTFUShort.()I";

			try {
				// Returns the Java int unchanged.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			} finally {
			}
		}

		static Delegate? cb_seekSet_J;
#pragma warning disable 0169
		static Delegate GetSeekSet_JHandler ()
		{
			if (cb_seekSet_J is null)
				cb_seekSet_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_SeekSet_J);
			return cb_seekSet_J;
		}

		/// <summary>
		/// Callback for a managed override of SeekSet. It forwards the Java long offset.
		/// </summary>
		static void n_SeekSet_J (IntPtr jnienv, IntPtr native__this, long offset)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SeekSet (offset);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='seekSet' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register ("seekSet", "(J)V", "GetSeekSet_JHandler")]
		public virtual unsafe void SeekSet (long offset)
		{
			const string __id = "seekSet.(J)V";

			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (offset);
			try {
				// The offset goes to Java as a long ("(J)V"). The call returns nothing, so any
				// failure shows up only as a Java exception raised into C#.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_skip_J;
#pragma warning disable 0169
		static Delegate GetSkip_JHandler ()
		{
			if (cb_skip_J is null)
				cb_skip_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_Skip_J);
			return cb_skip_J;
		}

		/// <summary>
		/// Callback for a managed override of Skip. It forwards the add amount.
		/// </summary>
		static void n_Skip_J (IntPtr jnienv, IntPtr native__this, long add)
		{
			var __this = global::Java.Lang.Object.GetObject<Net.Ixsalio.Ttf.FontFileReader> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Skip (add);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='FontFileReader']/method[@name='skip' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register ("skip", "(J)V", "GetSkip_JHandler")]
		public virtual unsafe void Skip (long add)
		{
			const string __id = "skip.(J)V";

			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (add);
			try {
				// add goes to Java as a long; nothing is returned.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}
	}
}
