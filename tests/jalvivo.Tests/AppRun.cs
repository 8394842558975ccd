using System;
using System.IO;
using System.Linq;
using ApiServer;
using Host;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalvivo.Tests
{
    /// <summary>
    /// One run of the app as its users run it: the stand-in server with its sample data, and the
    /// app started by the headless host on an empty device.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public const string ReadyToken = "7d3f1e2a-9c44-4b1e-8f0a-2c5d6e7f8a90";
        static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "jalvivo-tests-" + Environment.ProcessId);

        public readonly RunningServer Server;
        public HeadlessHost Host { get; private set; }
        readonly bool testMode;

        static AppRun()
        {
            // The app keeps its database in the platform's application data folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(DataFolder, ".config")).FullName);
        }

        public AppRun(bool testMode = false, Action<RunningServer> beforeStart = null)
        {
            SQLiteAsyncConnection.ResetPool();
            foreach (var file in Directory.GetFiles(DataFolder))
                File.Delete(file);

            Server = StandInServer.StartAsync().GetAwaiter().GetResult();
            beforeStart?.Invoke(Server);
            this.testMode = testMode;
            StartApp();
        }

        void StartApp()
        {
            Host = new HeadlessHost(new HostOptions { DataFolder = DataFolder, Server = Server.BaseAddress, TestMode = testMode });
            Host.Start();
        }

        /// <summary>Closes the app and opens it again on the same device.</summary>
        public void Restart()
        {
            Host.Stop();
            SQLiteAsyncConnection.ResetPool();
            StartApp();
        }

        public string Do(string command) => Host.Execute(command);

        /// <summary>Registers an account from the Account page and accepts the terms, as its user would.</summary>
        public string SignIn(string surname = "Taylor", string registration = "YH19 KXD", string email = "sam.taylor@example.com")
        {
            Do("open account");
            Do($"type txtSurname {surname}");
            Do($"type txtReg {registration}");
            Do($"type txtEmail {email}");
            Do("tap Register");
            Do($"type txtVerificationCode {Server.Store.LastVerificationCode(email)}");
            Do("tap Confirm");
            return Do("tap Accept");
        }

        public bool Reported(string text) => Host.Reports.Any(r => r.Contains(text));

        public void Dispose()
        {
            Host.Stop();
            Server.Dispose();
        }
    }
}
