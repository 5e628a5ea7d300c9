/*
 * Static helpers that move stream data through the Java class net/ixsalio/ttf/IOUtils. Each method
 * adapts its .NET streams to java.io.InputStream or OutputStream local references, calls the Java
 * static method by its "name.signature" id, and releases those references in a finally block.
 * GC.KeepAlive on every stream argument keeps it reachable until the Java call returns, because
 * Java reads or writes it through the adapter. Copy returns a Java int, CopyLarge returns a Java
 * long, and ToByteArray copies a Java byte[] back into a managed array.
 */
using System;
using Android.Runtime;
using Java.Interop;


namespace Net.Ixsalio.Ttf {
	// Metadata.xml XPath class reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='IOUtils']"
	[Register ("net/ixsalio/ttf/IOUtils", DoNotGenerateAcw=true)]
	public class IOUtils : global::Java.Lang.Object {
		/// <summary>
		/// Binds this type to the Java IOUtils class and caches the static method lookups used
		/// below.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("net/ixsalio/ttf/IOUtils", typeof (IOUtils));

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
		/// Wraps an existing Java object. No public constructor is bound, so callers use the static
		/// members.
		/// </summary>
		protected IOUtils (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='IOUtils']/method[@name='copy' and count(parameter)=2 and parameter[1][@type='java.io.InputStream'] and parameter[2][@type='java.io.OutputStream']]"
		[Register ("copy", "(Ljava/io/InputStream;Ljava/io/OutputStream;)I", "")]
		public static unsafe int Copy (global::System.IO.Stream? input, global::System.IO.Stream? output)
		{
			// Both streams are adapted before the try block, and both local references are freed
			// in finally, input first and then output.
			IntPtr native_input = global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (input);
			IntPtr native_output = global::Android.Runtime.OutputStreamAdapter.ToLocalJniHandle (output);
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_input);
				__args [1] = new JniArgumentValue (native_output);
				// The Java int result is passed straight through, so this overload cannot report a
				// value above 2147483647; CopyLarge returns a long instead.
				var __rm = _members.StaticMethods.InvokeInt32Method ("copy.(Ljava/io/InputStream;Ljava/io/OutputStream;)I", __args);
				return __rm;
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_input);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_output);
				GC.KeepAlive (input);
				GC.KeepAlive (output);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='IOUtils']/method[@name='copyLarge' and count(parameter)=2 and parameter[1][@type='java.io.InputStream'] and parameter[2][@type='java.io.OutputStream']]"
		[Register ("copyLarge", "(Ljava/io/InputStream;Ljava/io/OutputStream;)J", "")]
		public static unsafe long CopyLarge (global::System.IO.Stream? input, global::System.IO.Stream? output)
		{
			IntPtr native_input = global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (input);
			IntPtr native_output = global::Android.Runtime.OutputStreamAdapter.ToLocalJniHandle (output);
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_input);
				__args [1] = new JniArgumentValue (native_output);
				// Same steps as Copy, but the "J" signature makes the result a 64-bit long.
				var __rm = _members.StaticMethods.InvokeInt64Method ("copyLarge.(Ljava/io/InputStream;Ljava/io/OutputStream;)J", __args);
				return __rm;
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_input);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_output);
				GC.KeepAlive (input);
				GC.KeepAlive (output);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='IOUtils']/method[@name='copyLarge' and count(parameter)=3 and parameter[1][@type='java.io.InputStream'] and parameter[2][@type='java.io.OutputStream'] and parameter[3][@type='byte[]']]"
		[Register ("copyLarge", "(Ljava/io/InputStream;Ljava/io/OutputStream;[B)J", "")]
		public static unsafe long CopyLarge (global::System.IO.Stream? input, global::System.IO.Stream? output, byte[]? buffer)
		{
			IntPtr native_input = global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (input);
			IntPtr native_output = global::Android.Runtime.OutputStreamAdapter.ToLocalJniHandle (output);
			// Copies the caller's buffer into a new Java byte[]; Java works on that copy, not on
			// the managed array.
			IntPtr native_buffer = JNIEnv.NewArray (buffer);
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_input);
				__args [1] = new JniArgumentValue (native_output);
				__args [2] = new JniArgumentValue (native_buffer);
				var __rm = _members.StaticMethods.InvokeInt64Method ("copyLarge.(Ljava/io/InputStream;Ljava/io/OutputStream;[B)J", __args);
				return __rm;
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_input);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_output);
				// After the call, the Java array is copied back into buffer so any bytes Java
				// wrote show up in the caller's array. With a null buffer there is no Java array
				// to copy or free.
				if (buffer != null) {
					JNIEnv.CopyArray (native_buffer, buffer);
					JNIEnv.DeleteLocalRef (native_buffer);
				}
				GC.KeepAlive (input);
				GC.KeepAlive (output);
				GC.KeepAlive (buffer);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='net.ixsalio.ttf']/class[@name='IOUtils']/method[@name='toByteArray' and count(parameter)=1 and parameter[1][@type='java.io.InputStream']]"
		[Register ("toByteArray", "(Ljava/io/InputStream;)[B", "")]
		public static unsafe byte[]? ToByteArray (global::System.IO.Stream? input)
		{
			// Adapts the stream to an InputStream for the Java toByteArray call.
			IntPtr native_input = global::Android.Runtime.InputStreamAdapter.ToLocalJniHandle (input);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_input);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("toByteArray.(Ljava/io/InputStream;)[B", __args);
				// GetArray copies the returned Java byte[] into a new managed array and frees the
				// local reference; a null Java result gives null.
				return (byte[]?) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_input);
				GC.KeepAlive (input);
			}
		}
	}
}
