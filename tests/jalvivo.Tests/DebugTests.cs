/*
 * Checks the debug pages that appear only when AppRun is started with testMode: a mocked
 * must-upgrade reply and the API call log. Signing in with testMode adds the Debug Options entry
 * to the menu.
 */
using System.Linq;
using Xunit;

namespace jalvivo.Tests
{
    public class DebugTests
    {
        [Fact]
        public void AMockedMustUpgradeReachesTheUpgradePage()
        {
            using var run = new AppRun(testMode: true);
            run.SignIn();
            Assert.Contains("Debug Options (debug)", run.Do("menu"));

            run.Do("open debug");
            run.Do("tap Mock 'Must Upgrade' on next API request");

            // The mock applies to the next API request, so opening the score page, which requests
            // data, must land on the upgrade page.
            Assert.Contains("Upgrade Required", run.Do("open score"));
        }

        [Fact]
        public void TheDebugApiLogListsTheCallsAndShowsOnesReply()
        {
            using var run = new AppRun(testMode: true);
            run.SignIn();

            var log = run.Do("open debugapi");
            // Each line is trimmed before the lines are joined, so the log's indentation does not
            // stop the check that the terms call is followed directly by its 200 code.
            Assert.Contains("terms\n200", string.Join("\n", log.Split('\n').Select(l => l.Trim())));

            var call = run.Do("tap terms");
            Assert.Contains($"{run.Server.BaseAddress}api/mobileappv2/terms?itxAppId={AppRun.ReadyToken}", call);
            Assert.Contains("\"TermsName\": \"JalviVo App Terms\"", call);
            Assert.Contains("Execution Time:", call);
        }
    }
}
