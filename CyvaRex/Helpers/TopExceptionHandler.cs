/*
 * Handles uncaught Java exceptions by building a text report of the throwable and its stack trace,
 * followed by its direct cause and that cause's trace. The report is written to crash.txt in the
 * external data directory, replacing any earlier one. The exception is then passed on to the
 * handler that was the default when this one was built.
 */
using System;
using System.IO;
using AndroidX.AppCompat.App;
using Java.IO;
using Java.Lang;
using Thread = Java.Lang.Thread;

namespace CyvaRex.Helpers
{
    public class TopExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        private readonly Thread.IUncaughtExceptionHandler defaultUEH;

        private AppCompatActivity app;
        
        public TopExceptionHandler(AndroidX.AppCompat.App.AppCompatActivity app)
        {
            // Captured at construction, so this object must be created before it is installed as
            // the default; otherwise it would forward to itself.
            defaultUEH = Thread.DefaultUncaughtExceptionHandler;
            this.app = app;
        }

        public void UncaughtException(Thread t, Throwable e)
        {
            StackTraceElement[] arr = e.GetStackTrace();
            string report = e.ToString() + "\n\n";
            report += "--------- Stack trace ---------\n\n";
            for (int i = 0; i < arr.Length; i++)
            {
                report = report + "    " + arr[i].ToString() + "\n";
            }

            report += "-------------------------------\n\n";

            // If the exception was thrown in a background thread inside
            // AsyncTask, then the actual exception can be found with getCause
            report += "--------- Cause ---------\n\n";
            // Only one level of cause is included; deeper causes are left out.
            Throwable cause = e.Cause;
            if (cause != null)
            {
                report = report + cause.ToString() + "\n\n";
                arr = cause.GetStackTrace();
                for (int i = 0; i < arr.Length; i++)
                {
                    report = report + "    " + arr[i].ToString() + "\n";
                }
            }

            report += "-------------------------------\n\n";
            
            // A failed write is ignored, so the exception still reaches the previous handler.
            try
            {
                string fileName = "crash.txt";
                string filePath = System.IO.Path.Combine(AndroidHelper.ExtDataDir, fileName);
                System.IO.File.WriteAllText(filePath, report);
            }
            catch
            {
                
            }
            
            if (defaultUEH != null)
                defaultUEH.UncaughtException(t, e);
        }
    }
}
