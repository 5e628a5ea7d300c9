// Stand-in for java.lang as Xamarin binds it: Object, Throwable, Thread, JavaSystem, String.
using System;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; protected set; }

        // A disposed peer: the bound calls made on it throw, as they do in Xamarin
        internal bool Disposed;

        public virtual void Dispose() { Disposed = true; }
    }

    public class Throwable : System.Exception
    {
        public Throwable(System.Exception inner) : base(inner.Message, inner) { }

        public Throwable(string message) : base(message) { }

        public Throwable(string message, System.Exception inner) : base(message, inner) { }

        public Throwable Cause => InnerException?.InnerException is System.Exception e ? new Throwable(e) : null;

        public StackTraceElement[] GetStackTrace()
        {
            var trace = new System.Diagnostics.StackTrace(InnerException ?? this, true);
            return trace.GetFrames().Select(frame => new StackTraceElement(frame.ToString().Trim())).ToArray();
        }

        /// <summary>
        /// With no inner exception the name part is empty here, giving ": message"; Java's
        /// Throwable.toString starts with the class name of the throwable itself.
        /// </summary>
        public override string ToString() => InnerException?.GetType().FullName + ": " + Message;
    }

    public class Error : Throwable
    {
        public Error(string message) : base(message) { }
    }

    public class OutOfMemoryError : Error
    {
        public OutOfMemoryError(string message) : base(message) { }
    }

    public class StackTraceElement
    {
        private readonly string text;

        public StackTraceElement(string text) { this.text = text; }

        public override string ToString() => text;
    }

    public class Thread : Object
    {
        private static readonly Thread current = new Thread();

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

        public static Thread CurrentThread() => current;

        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread t, Throwable e);
        }
    }

    public static class JavaSystem
    {
        public static string Getenv(string name) => System.Environment.GetEnvironmentVariable(name);
    }

    public sealed partial class String : Object
    {
        private readonly string value;

        public String(string value) { this.value = value; }

        public override string ToString() => value;
    }
}
