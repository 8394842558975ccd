/*
 * Drives the app through AppRun text commands and checks the returned page text and the device
 * reports for the FAQ, welcome, news, contact and review pages. Each test builds its own AppRun in
 * a using, so it is disposed when the test ends. Some tests pass a beforeStart action that edits
 * the server's store, such as removing the AF-CC branch. The Hours helper rewrites that branch's
 * opening times so that the contact page's open and closed wording can be checked against the real
 * clock.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace jalvivo.Tests
{
    public class ContentAndContactTests
    {
        [Fact]
        public void ACategoryListsTheServersQuestionsAndTheirAnswersAndVideos()
        {
            using var run = new AppRun();

            // The bracketed form is how the rendered page shows the Charging entry. The questions
            // listed under it come from the server.
            Assert.Contains("[Charging]", run.Do("open faq"));
            var questions = run.Do("tap Charging");
            Assert.Contains("How do I charge my Smartbox?", questions);
            Assert.Contains("What happens if the battery runs out?", questions);

            Assert.Contains("Plug it into a USB charger", run.Do("tap How do I charge my Smartbox?"));
            // The video is checked by its full media URL, taken from the answer page of the
            // question tapped just before.
            Assert.Contains("Media https://www.insurer.example/media/videos/charging-your-smartbox.mp4", run.Do("tap Watch Video"));
            // The welcome page also lists questions. This one is not in the Charging list above.
            Assert.Contains("When will my Smartbox arrive?", run.Do("open welcome"));
        }

        [Fact]
        public void NewsShowsTheNewsPageAndSendsOutsideLinksToTheBrowser()
        {
            using var run = new AppRun();
            run.SignIn();

            // News loads a web view on the server's own static page. The address is joined
            // directly to BaseAddress, so the check relies on it ending with a slash.
            Assert.Contains($"WebView: {run.Server.BaseAddress}staticpages/fluxnews.html", run.Do("open news"));
            run.Do("navigate https://www.example.org/road-safety");

            // Navigating the web view to an outside address must be passed to the device, which
            // shows up as a Device Open report.
            Assert.True(run.Reported("[Device] Open https://www.example.org/road-safety"));
        }

        /// <summary>Sets the ready account's branch to open only between the given times, on the given days.</summary>
        static Action<ApiServer.RunningServer> Hours(TimeSpan from, TimeSpan to, params DayOfWeek[] days) => server =>
        {
            // Every day of the week gets both keys. A listed day gets the given times. Every other
            // day gets 00:00:00 for both From and To. For example, Hours(9:30, 17:00, Tuesday)
            // sets TuesdayFrom to 09:30:00 and MondayFrom to 00:00:00.
            var branch = server.Store.Branches["AF-CC"];
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                var open = Array.IndexOf(days, day) >= 0;
                branch[day + "From"] = (open ? from : TimeSpan.Zero).ToString(@"hh\:mm\:ss");
                branch[day + "To"] = (open ? to : TimeSpan.Zero).ToString(@"hh\:mm\:ss");
            }
        };

        [Fact]
        public void ContactSaysWhenTheCallCentreClosesAndCallsAndEmailsTheBranch()
        {
            var now = DateTime.Now.TimeOfDay;
            // The window runs from one hour before now to one hour after, clamped to the same day.
            // At 00:20 it runs from 00:00 to 01:20; at 23:30 it runs from 22:30 to 23:59. Only
            // today is open, so the centre is open when the page loads and closes later today.
            using var run = new AppRun(beforeStart: Hours(TimeSpan.FromMinutes(Math.Max(0, now.TotalMinutes - 60)), TimeSpan.FromMinutes(Math.Min(24 * 60 - 1, now.TotalMinutes + 60)), DateTime.Today.DayOfWeek));
            run.SignIn();
            run.Restart();

            var page = run.Do("open contact");

            Assert.Contains("Contact Northfield Insurance", page);
            Assert.Contains("Call Centre closes in", page);
            run.Do("tap btnPhone");
            run.Do("tap btnEmail");
            // The phone number and email address belong to the branch. The email subject carries
            // the signed-in account's registration.
            Assert.True(run.Reported("[Device] PhoneDialer 0113 496 0000"));
            Assert.True(run.Reported("[Device] Email to customerservices@northfield.example subject \"Reg: YH19 KXD\""));
        }

        [Fact]
        public void ContactSaysWhenAClosedCallCentreOpensNext()
        {
            // Only the day after tomorrow is open, so the centre is closed today and opens in two
            // days. On a Monday the page must say "Opens Wednesday at 9:30."
            var opening = DateTime.Today.AddDays(2).DayOfWeek;
            using var run = new AppRun(beforeStart: Hours(new TimeSpan(9, 30, 0), new TimeSpan(17, 0, 0), opening));
            run.SignIn();
            run.Restart();

            var page = run.Do("open contact");

            Assert.Contains($"Call Centre Closed. Opens {opening} at 9:30.", page);
            // While the centre is closed, no phone button is shown.
            Assert.DoesNotContain("[btnPhone]", page);
        }

        [Fact]
        public void TheReviewPopupSendsALikeToTheStoreAndADislikeToCustomerServices()
        {
            using var run = new AppRun();
            run.SignIn();
            // CrossStoreReview.Current is shared across the process, so requests left by earlier
            // tests are cleared before this one counts its own.
            Plugin.StoreReview.CrossStoreReview.Current.Requests.Clear();

            Assert.Contains("Enjoying JalviVo?", run.Do("open review"));
            run.Do("tap 😀");
            run.Do("open review");
            run.Do("tap 🙁");

            // Only the like reaches the store-review plugin, and exactly once. The dislike goes to
            // customer services by email instead.
            Assert.Single(Plugin.StoreReview.CrossStoreReview.Current.Requests, r => r.StartsWith("OpenStoreReviewPage"));
            Assert.True(run.Reported("[Device] Email to customerservices@northfield.example subject \"User Feedback: YH19 KXD\""));
        }

        [Fact]
        public void TheReviewPopupOpensWithoutTheBranchsContacts()
        {
            // With the AF-CC branch removed there are no branch contacts, and the popup must still
            // open.
            using var run = new AppRun(beforeStart: server => server.Store.Branches.Remove("AF-CC"));
            run.SignIn();

            Assert.Contains("Enjoying JalviVo?", run.Do("open review"));
        }
    }
}
