/*
 * Holds app-wide settings as static members: the local database location and name, API and content
 * endpoint URLs, two HTTP status strings, notification hub names and listen connection strings,
 * and push payload templates. The instance constructor is empty, so every value is reached through
 * the type itself. Fields marked readonly are fixed once the type initialises. The plain static
 * fields and the auto-properties can be reassigned at run time.
 */
using System;

namespace jalvivo
{
    public class AppConstants
    {
        public AppConstants()
        {

        }
        public enum Pages { welcome, score, battery, mileage, journey, notifications, terms, raf, contact, account, statistics, sms, email }; //. page names must be lower case
        /// <summary>
        /// Replace removes every "/.config" in the ApplicationData path, so "/home/u/.config"
        /// becomes "/home/u". A path without that segment is kept as is.
        /// </summary>
        public static readonly string dbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).Replace("/.config", "");
        public static readonly string dbName = "jalvivocipher.db3";
        public static readonly string dbPassword = "<DB_PASSWORD>";
        public static string baseURI = "https://api.telemetry.example/";
        public static readonly string apiVersion = "2.0";
        public static string ContentAPIUrl = "https://content.telemetry.example";
        public static string DVLAUrl = "https://driver-vehicle-licensing.api.gov.uk/vehicle-enquiry/v1/vehicles";
        public static string NewsPageUrl = "https://news-static.example/staticpages/fluxnews.html";
        public static string RSSFeedUrl = "https://www.insurer.example/learner-drivers/feed/";
        public static readonly string androidSenderId = "<ANDROID_SENDER_ID>";
        public static readonly string shouldUpgradeHTTPResponse = "302";
        public static readonly string mustUpgradeHTTPResponse = "303";
        public static string ionspeedometer = "&#xf2b3;";
        public static string NotificationChannelName { get; set; } = "FluxChannel";
        public static string TestNotificationHubName { get; set; } = "telemetry-test-hub";
        public static string NotificationHubName { get; set; } = "TelemetryHub-2";
        public static string TestListenConnectionString { get; set; } = "Endpoint=sb://notifications-test.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public static string ListenConnectionString { get; set; } = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public static string DebugTag { get; set; } = "JalviVo";
        public static string[] SubscriptionTags { get; set; } = { "default" };
        /// <summary>
        /// $(messageParam) is a Notification Hubs template expression filled per send from the
        /// messageParam property. FCM gets it under data.message, and APNs (next line) under
        /// aps.alert.
        /// </summary>
        public static string FCMTemplateBody { get; set; } = "{\"data\":{\"message\":\"$(messageParam)\"}}";
        public static string APNTemplateBody { get; set; } = "{\"aps\":{\"alert\":\"$(messageParam)\"}}";


    }

      
}
