// Stand-in for Xamarin.Essentials (not served here): what would open another app (mail, messages,
// browser, dialer, share sheet) or touch the clipboard only reports the request through
// DeviceStandIn and opens nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            DeviceStandIn.Report("Email to " + string.Join(", ", message.To ?? new List<string>())
                + " subject \"" + message.Subject + "\" body \"" + message.Body + "\"");
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        internal string Body { get; }

        internal string Recipient { get; }

        public SmsMessage(string body, string recipient)
        {
            Body = body;
            Recipient = recipient;
        }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            DeviceStandIn.Report("Sms to " + message.Recipient + " \"" + message.Body + "\"");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            DeviceStandIn.Report("Browser " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            DeviceStandIn.Report("Browser " + uri + " (" + launchMode + ")");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri)
        {
            return OpenAsync(uri.ToString());
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            DeviceStandIn.Report("Launcher " + uri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// Throws ArgumentNullException for an empty number, as a phone would.
        /// </summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            DeviceStandIn.Report("PhoneDialer " + number);
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            DeviceStandIn.Report("Clipboard \"" + text + "\"");
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        internal string FullPath { get; }

        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            DeviceStandIn.Report("Share " + request.File?.FullPath + " \"" + request.Title + "\"");
            return Task.CompletedTask;
        }
    }
}
