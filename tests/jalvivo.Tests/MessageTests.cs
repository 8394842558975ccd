/*
 * Checks the notifications page against the messages the server holds, deleting one message, a
 * pushed message that routes to the page, and registering a push token. The push test adds its
 * message to the stored account before pushing, so the page reload can find it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace jalvivo.Tests
{
    public class MessageTests
    {
        [Fact]
        public void CommunicationsListsTheServersMessagesAndDeletesOne()
        {
            using var run = new AppRun();
            run.SignIn();

            var page = run.Do("open notifications");

            Assert.Contains("Well done! Your driving yesterday reduced your renewal premium by £2.35.", page);
            Assert.Contains("Your monthly driving summary", page);
            Assert.Contains("Northfield: your MOT is due soon.", page);
            // The sections must appear in the order Notifications, Emails, SMS.
            Assert.True(page.IndexOf("Notifications") < page.IndexOf("Emails") && page.IndexOf("Emails") < page.IndexOf("SMS"));

            page = run.Do("tap Delete");
            // After Delete the first message is gone and the other messages remain.
            Assert.DoesNotContain("Well done! Your driving yesterday", page);
            Assert.Contains("You have driven 500 miles", page);

            Assert.Contains("== EmailViewer ==", run.Do("tap Open"));
        }

        [Fact]
        public void APushedMessageShowsItsToastAndRouteAndAppearsAfterTheReload()
        {
            using var run = new AppRun(testMode: true);
            run.SignIn();
            run.Do("open debug");
            run.Do("tap Clear API Checks");
            var account = run.Server.Store.FindByToken(AppRun.ReadyToken);
            // The message is added to the store before the push, so the reload that follows can
            // show it. MinutesAgo 1 dates it one minute back.
            var message = JsonNode.Parse("{\"Sent\":{\"MinutesAgo\":1},\"Message\":\"Your score for yesterday is ready.\",\"IsDismissed\":false}");
            account.Notifications.Add(message);

            var page = run.Do("push notifications Your score for yesterday is ready.");

            Assert.True(run.Reported("[Toast] Your score for yesterday is ready."));
            // The push must route the app to the notifications page.
            Assert.StartsWith("== NotificationsPage", page);
            Assert.Contains("Your score for yesterday is ready.", page);
        }

        [Fact]
        public void ANewPushTokenIsRegisteredForTheUser()
        {
            using var run = new AppRun();
            run.SignIn();

            run.Do("token first-token");
            run.Do("token second-token");

            // Only the second token is checked: the newest token must be registered for the ready
            // account.
            Assert.True(run.Reported($"[Push] registered second-token for {AppRun.ReadyToken}"));
        }
    }
}
