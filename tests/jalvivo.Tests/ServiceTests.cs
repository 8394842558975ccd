/*
 * Calls BatteryService directly and reads the response codes that the app logs in
 * App.AppViewModel.APIResponses. The cases are a normal reply, an account the server does not
 * know, an unreachable server, and a server reporting a newer API version.
 */
using System.Linq;
using jalvivo.Services;
using Xunit;

namespace jalvivo.Tests
{
    /// <summary>APIConnector, under a service the app uses, against the stand-in server.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Returns the code of the most recently logged response.
        /// </summary>
        static string LastCode() => App.AppViewModel.APIResponses.Last().ResponseCode;

        [Fact]
        public void AnAnswerAGoneAccountAndNoConnection()
        {
            using var run = new AppRun();
            run.SignIn();

            Assert.Equal("72", run.Host.Wait(new BatteryService().GetBatteryLevel(true)).batteryLevel);
            Assert.Equal("200", LastCode());

            App.User.Token = "no-such-account";
            Assert.Null(run.Host.Wait(new BatteryService().GetBatteryLevel(true)).batteryLevel);
            // An unknown token gets 410. The app then shows Inactive Account and clears the stored
            // token.
            Assert.Equal("410", App.AppViewModel.APIResponses.Single(r => r.ApiName == "battery" && r.Uri.Contains("no-such-account")).ResponseCode);
            Assert.Contains("Inactive Account", run.Do("show"));
            Assert.Null(App.User.Token);

            App.User.Token = AppRun.ReadyToken;
            // Port 1 on the local machine is used as an address with no server, so the call fails
            // and is logged with code 1.
            AppConstants.baseURI = "http://127.0.0.1:1/";
            Assert.Null(run.Host.Wait(new BatteryService().GetBatteryLevel(true)).batteryLevel);
            Assert.Equal("1", LastCode());
        }

        [Fact]
        public void AnOlderAppIsToldOnceThatAnUpgradeIsAvailableAndGoesOn()
        {
            // With the server's API version at 2.1, the app logs a 302 and shows the upgrade toast
            // once, and the home page still loads.
            using var run = new AppRun(beforeStart: server => server.Store.CurrentApiVersion = "2.1");

            var home = run.SignIn();

            Assert.Contains("£2.35", home);
            Assert.Contains(App.AppViewModel.APIResponses, r => r.ResponseCode == "302");
            Assert.Single(run.Host.Reports, r => r == "[Toast] A new version of the app is available. Please upgrade.");
        }
    }
}
