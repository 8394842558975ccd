// Stand-in for Xamarin.Essentials (not served here): the settings of this stand-in device and the
// record of what the app asked it to open or send. The name is not one of Essentials' own.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    public static class DeviceStandIn
    {
        static string dataFolder;

        /// <summary>
        /// Where preferences and the cache folder are kept; the host sets it. Until then it is
        /// "jalvivo-device" in the temporary folder.
        /// </summary>
        public static string DataFolder
        {
            get => dataFolder ?? Path.Combine(Path.GetTempPath(), "jalvivo-device");
            set => dataFolder = value;
        }

        /// <summary>
        /// Every request in order, e.g. "PhoneDialer 0800 123 456". Lock it while reading it on
        /// another thread.
        /// </summary>
        public static List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// Raised with each request as it is made.
        /// </summary>
        public static event Action<string> Requested;

        internal static void Report(string request)
        {
            request = request.Replace("\r", " ").Replace("\n", " ");
            lock (Requests)
            {
                Requests.Add(request);
            }
            Console.Out.WriteLine("[Device] " + request);
            Requested?.Invoke(request);
        }
    }
}
