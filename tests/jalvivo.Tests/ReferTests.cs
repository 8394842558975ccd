/*
 * Fills in the Refer a Friend form through typed commands and checks the friends stored on the
 * server and the slots shown on the page. Further tests cover a mobile number the app refuses and
 * a repeat friend that the server rejects. The last test signs in with unsigned referral terms, so
 * that the Go step leads through the terms before the form opens.
 */
using System.Linq;
using Xunit;

namespace jalvivo.Tests
{
    public class ReferTests
    {
        /// <summary>
        /// The field names contain spaces, so they are quoted to keep them apart from the value
        /// typed after them.
        /// </summary>
        const string FirstName = "\"Your friend's first name\"";
        const string Surname = "\"Your friend's surname\"";

        [Fact]
        public void AFriendAddedThroughTheFormReachesTheServerAndTheSlots()
        {
            using var run = new AppRun();
            run.SignIn();
            Assert.Contains("Refer a Friend (refer)", run.Do("menu"));
            Assert.Contains("Priya Shah", run.Do("open refer"));

            run.Do("tap YOU CAN ADD AN EXTRA FRIEND");
            run.Do($"type {FirstName} Alex");
            run.Do($"type {Surname} Green");
            run.Do("type 07XXXXXXXXX 07700900789");
            // Register asks for confirmation (Yes) and then shows a notice (OK). The page returned
            // after OK shows the new friend.
            run.Do("tap Register");
            run.Do("answer Yes");
            var page = run.Do("answer OK");

            Assert.Contains(run.Server.Store.FindByToken(AppRun.ReadyToken).Friends, f => f.Surname == "Green" && f.MobileNumber == "07700900789");
            Assert.Contains("Alex Green", page);
            // The two referred friends are the sample's Priya Shah and the newly added Alex Green.
            Assert.Contains("2\nFriends you have referred", page);
        }

        [Fact]
        public void ABadMobileIsRefusedAndARepeatedFriendGetsTheServersMessage()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Do("open refer");
            run.Do("tap YOU CAN ADD AN EXTRA FRIEND");
            run.Do($"type {FirstName} Priya");
            run.Do($"type {Surname} Shah");

            // A number starting 0161 is not a mobile number, so the app refuses it with a toast.
            run.Do("type 07XXXXXXXXX 0161496000");
            run.Do("tap Register");
            Assert.True(run.Reported("[Toast] Not a UK mobile number."));

            run.Do("type 07XXXXXXXXX 07700900123");
            run.Do("tap Register");
            run.Do("answer Yes");
            Assert.True(run.Reported("[Alert] Invalid Entry:"));
            // Priya Shah is already stored, so the server rejects the repeat and the store still
            // holds exactly one Shah.
            Assert.Single(run.Server.Store.FindByToken(AppRun.ReadyToken).Friends, f => f.Surname == "Shah");
        }

        [Fact]
        public void GoOpensTheReferralTermsAndAcceptOpensTheForm()
        {
            using var run = new AppRun(beforeStart: server =>
            {
                var account = server.Store.FindByToken(AppRun.ReadyToken);
                account.Friends.Clear();
                // Removing every signature except the app terms leaves the referral terms
                // unsigned, so Go leads to the terms page.
                account.Signatures.RemoveAll(s => s.TermsName != "JalviVo App Terms");
            });
            run.SignIn();
            run.Do("open refer");

            Assert.Contains("[Accept]", run.Do("tap Go"));
            var form = run.Do("tap Accept");

            Assert.Contains("Your friend is a", form);
            // Accepting must store a signature for terms other than the app terms.
            Assert.Contains(run.Server.Store.FindByToken(AppRun.ReadyToken).Signatures, s => s.TermsName != "JalviVo App Terms");
        }
    }
}
