// Stand-in for android.os: Build, Environment, Bundle.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Kitkat = 19,
        M = 23,
        Q = 29
    }

    public static class Build
    {
        // The ABI of this machine, as the app names its ffmpeg assets
        public static IList<string> Supported32BitAbis => SupportedAbis;

        public static IList<string> SupportedAbis => new[]
        {
            RuntimeInformation.OSArchitecture switch
            {
                Architecture.Arm64 => "arm64-v8a",
                Architecture.Arm => "armeabi-v7a",
                Architecture.X86 => "x86",
                _ => "x86_64"
            }
        };

        public static class VERSION
        {
            /// <summary>
            /// Always API 29 here, on any machine; Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                StandIn.Host.EnsureDevice();
                Directory.CreateDirectory(Android.Content.Context.ExternalRoot);
                return new Java.IO.File(Android.Content.Context.ExternalRoot);
            }
        }
    }
}
