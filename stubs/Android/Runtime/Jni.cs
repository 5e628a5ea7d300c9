// Stand-in for Xamarin's JNI layer (Android.Runtime, Java.Interop): a table of handles, and peer members that carry the binding's calls to the C# replacement of the Java classes (namespace JavaSide).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Java.Interop;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    // The JNI reference table: every Java-side value the binding holds is a handle here
    internal static class Handles
    {
        private static readonly ConcurrentDictionary<IntPtr, object> table = new ConcurrentDictionary<IntPtr, object>();
        private static long next = 0x1000;

        public static IntPtr New(object value)
        {
            if (value == null) return IntPtr.Zero;
            var handle = new IntPtr(Interlocked.Increment(ref next));
            table[handle] = value;
            return handle;
        }

        public static object Get(IntPtr handle) => handle == IntPtr.Zero ? null : table.TryGetValue(handle, out object value) ? value : throw new ArgumentException("JNI DETECTED ERROR: use of deleted or invalid reference " + handle);

        public static void Delete(IntPtr handle) => table.TryRemove(handle, out _);

        public static T Take<T>(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = (T)Get(handle);
            // Only a local reference is freed on transfer, so a TransferGlobalRef handle stays in
            // the table, whereas Xamarin also deletes a transferred global reference.
            if (transfer == JniHandleOwnership.TransferLocalRef) Delete(handle);
            return value;
        }
    }

    public static class JNIEnv
    {
        public static IntPtr NewString(string text) => Handles.New(text);

        public static string GetString(IntPtr handle, JniHandleOwnership transfer) => Handles.Take<string>(handle, transfer);

        public static IntPtr NewArray(byte[] array) => Handles.New(array?.Clone());

        /// <summary>
        /// elementType is not used, and the stored array is cloned as it is, whereas Xamarin builds
        /// a managed array of that element type.
        /// </summary>
        public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType) => (Array)Handles.Take<Array>(handle, transfer)?.Clone();

        public static void CopyArray(IntPtr src, byte[] dest) => Array.Copy((byte[])Handles.Get(src), dest, dest.Length);

        public static void DeleteLocalRef(IntPtr handle) => Handles.Delete(handle);
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged, whereas Xamarin wraps it so that managed exceptions are
        /// caught before they cross into Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class InputStreamAdapter
    {
        /// <summary>
        /// The stream itself goes into the table, whereas Xamarin makes a Java InputStream that
        /// reads from it.
        /// </summary>
        public static IntPtr ToLocalJniHandle(Stream value) => Handles.New(value);
    }

    public static class OutputStreamAdapter
    {
        public static IntPtr ToLocalJniHandle(Stream value) => Handles.New(value);
    }

    public class JavaSet<T>
    {
        public static ICollection<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => Handles.Take<ICollection<T>>(handle, transfer)?.ToList();

        public static IntPtr ToLocalJniHandle(ICollection<T> items) => Handles.New(items == null ? null : new HashSet<T>(items));
    }

    public static class TypeManager
    {
        private static readonly List<(string[] packages, Converter<string, Type>[] lookups)> registered = new List<(string[], Converter<string, Type>[])>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups) => registered.Add((packages, lookups));

        // mappings: "java/name:Managed.Type, Assembly" entries
        public static string LookupTypeMapping(string[] mappings, string javaType) =>
            mappings.Select(m => m.Split(new[] { ':' }, 2)).Where(p => p.Length == 2 && p[0] == javaType).Select(p => p[1]).FirstOrDefault();
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }
}

namespace Java.Interop
{
    using Android.Runtime;

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }

        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        internal readonly long Value;

        public JniArgumentValue(IntPtr value) { Value = (long)value; }
        public JniArgumentValue(int value) { Value = value; }
        public JniArgumentValue(long value) { Value = value; }
    }

    public class JniType
    {
        internal JniType(Type javaSide) { PeerReference = new JniObjectReference(Handles.New(javaSide)); }

        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        internal readonly Type JavaSide;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JavaSide = JavaClass(jniPeerTypeName);
            JniPeerType = new JniType(JavaSide);
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
            StaticFields = new JniStaticFields(this);
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniStaticFields StaticFields { get; }

        // "net/ixsalio/ttf/TTFFile" is the C# class JavaSide.net.ixsalio.ttf.TTFFile
        internal static Type JavaClass(string jniName) => typeof(JniPeerMembers).Assembly.GetType("JavaSide." + jniName.Replace('/', '.'));

        // "name.(args)ret" to the Java-side method, called with the arguments that the handles stand for
        internal unsafe object Invoke(object self, string id, JniArgumentValue* args)
        {
            int dot = id.IndexOf('.');
            string name = id.Substring(0, dot);
            string[] parameters = Parameters(id.Substring(dot + 1));
            // The method is found by name and parameter types alone. The return type in the
            // signature is never checked, while JNI matches the full signature.
            var method = JavaSide.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && Matches(m.GetParameters(), parameters))
                ?? throw new MissingMethodException(JniPeerTypeName, id);
            return Call(() => method.Invoke(method.IsStatic ? null : self, Arguments(parameters, args)));
        }

        internal unsafe object Create(string signature, JniArgumentValue* args)
        {
            string[] parameters = Parameters(signature);
            var constructor = JavaSide.GetConstructors().FirstOrDefault(c => Matches(c.GetParameters(), parameters))
                ?? throw new MissingMethodException(JniPeerTypeName, "<init>" + signature);
            return Call(() => constructor.Invoke(Arguments(parameters, args)));
        }

        private static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                // Any other exception from the Java-side code reaches the binding as
                // Java.IO.IOException. Through real JNI, the binding sees the Java exception's own
                // class.
                throw e.InnerException is Java.Lang.Throwable ? e.InnerException : new Java.IO.IOException(e.InnerException.Message, e.InnerException);
            }
        }

        private static string[] Parameters(string signature)
        {
            var list = new List<string>();
            string inside = signature.Substring(1, signature.IndexOf(')') - 1);
            for (int i = 0; i < inside.Length;)
            {
                int start = i;
                while (inside[i] == '[') i++;
                i = inside[i] == 'L' ? inside.IndexOf(';', i) + 1 : i + 1;
                list.Add(inside.Substring(start, i - start));
            }
            return list.ToArray();
        }

        private static Type TypeOf(string jni)
        {
            switch (jni)
            {
                case "I": return typeof(int);
                case "J": return typeof(long);
                case "B": return typeof(sbyte);
                case "Z": return typeof(bool);
                case "[B": return typeof(byte[]);
                case "Ljava/lang/String;": return typeof(string);
                case "Ljava/io/InputStream;":
                case "Ljava/io/OutputStream;": return typeof(Stream);
                default: return JavaClass(jni.Substring(1, jni.Length - 2));
            }
        }

        private static bool Matches(ParameterInfo[] actual, string[] parameters) =>
            actual.Length == parameters.Length && actual.Select(p => p.ParameterType).SequenceEqual(parameters.Select(TypeOf));

        private static unsafe object[] Arguments(string[] parameters, JniArgumentValue* args)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i])
                {
                    case "I": values[i] = (int)args[i].Value; break;
                    case "J": values[i] = args[i].Value; break;
                    case "B": values[i] = (sbyte)args[i].Value; break;
                    case "Z": values[i] = args[i].Value != 0; break;
                    default: values[i] = Handles.Get(new IntPtr(args[i].Value)); break;
                }
            }
            return values;
        }

        internal static JniObjectReference Reference(object value) => new JniObjectReference(Handles.New(value));
    }

    public class JniInstanceMethods
    {
        private readonly JniPeerMembers members;

        internal JniInstanceMethods(JniPeerMembers members) { this.members = members; }

        private unsafe object Invoke(string id, Java.Lang.Object self, JniArgumentValue* args) => members.Invoke(Handles.Get(self.Handle), id, args);

        public unsafe JniObjectReference InvokeVirtualObjectMethod(string id, Java.Lang.Object self, JniArgumentValue* args) => JniPeerMembers.Reference(Invoke(id, self, args));
        public unsafe JniObjectReference InvokeAbstractObjectMethod(string id, Java.Lang.Object self, JniArgumentValue* args) => JniPeerMembers.Reference(Invoke(id, self, args));
        public unsafe int InvokeVirtualInt32Method(string id, Java.Lang.Object self, JniArgumentValue* args) => (int)Invoke(id, self, args);
        public unsafe long InvokeVirtualInt64Method(string id, Java.Lang.Object self, JniArgumentValue* args) => (long)Invoke(id, self, args);
        public unsafe sbyte InvokeVirtualSByteMethod(string id, Java.Lang.Object self, JniArgumentValue* args) => (sbyte)Invoke(id, self, args);
        public unsafe void InvokeVirtualVoidMethod(string id, Java.Lang.Object self, JniArgumentValue* args) => Invoke(id, self, args);

        public unsafe JniObjectReference StartCreateInstance(string signature, Type declaringType, JniArgumentValue* args) => JniPeerMembers.Reference(members.Create(signature, args));

        /// <summary>
        /// This is empty because StartCreateInstance has already run the Java-side constructor,
        /// whereas Java.Interop runs the constructor in this step.
        /// </summary>
        public unsafe void FinishCreateInstance(string signature, Java.Lang.Object self, JniArgumentValue* args) { }
    }

    public class JniStaticMethods
    {
        private readonly JniPeerMembers members;

        internal JniStaticMethods(JniPeerMembers members) { this.members = members; }

        public unsafe JniObjectReference InvokeObjectMethod(string id, JniArgumentValue* args) => JniPeerMembers.Reference(members.Invoke(null, id, args));
        public unsafe int InvokeInt32Method(string id, JniArgumentValue* args) => (int)members.Invoke(null, id, args);
        public unsafe long InvokeInt64Method(string id, JniArgumentValue* args) => (long)members.Invoke(null, id, args);
    }

    public class JniStaticFields
    {
        private readonly JniPeerMembers members;

        internal JniStaticFields(JniPeerMembers members) { this.members = members; }

        public JniObjectReference GetObjectValue(string id) =>
            JniPeerMembers.Reference(members.JavaSide.GetField(id.Substring(0, id.IndexOf('.')), BindingFlags.Public | BindingFlags.Static).GetValue(null));
    }
}

namespace Java.Lang
{
    using Android.Runtime;
    using Java.Interop;

    public partial class Object
    {
        public virtual JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();

        /// <summary>
        /// transfer is ignored and the handle is kept as given, whereas Xamarin takes its own
        /// reference and frees a transferred local one.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { Handle = value; }

        // The binding class for a Java-side value, made through its (IntPtr, JniHandleOwnership) constructor
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : Object
        {
            if (handle == IntPtr.Zero) return null;
            // A new binding object is made on every call and transfer is ignored, whereas Xamarin
            // reuses the existing peer for a handle when it has one.
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : Object => GetObject<T>(handle, transfer);
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }
}
