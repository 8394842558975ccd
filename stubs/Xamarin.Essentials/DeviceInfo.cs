// Stand-in for Xamarin.Essentials (not served here): this stand-in device is an Android 11 phone
// that is online, running the version of the app assembly that is loaded.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => "11";
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? "";
    }

    public static class AppInfo
    {
        /// <summary>
        /// The app assembly's version as major.minor.build, e.g. "1.4.0".
        /// </summary>
        public static string VersionString => Version.ToString(3);

        /// <summary>
        /// The revision number of the app assembly's version, e.g. "12".
        /// </summary>
        public static string BuildString => Version.Revision.ToString();

        /// <summary>
        /// The version of the loaded assembly named "jalvivo", else of the entry assembly.
        /// </summary>
        static Version Version
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "jalvivo")
                    ?? Assembly.GetEntryAssembly();
                var version = app?.GetName().Version ?? new Version(0, 0, 0, 0);
                return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            }
        }
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
