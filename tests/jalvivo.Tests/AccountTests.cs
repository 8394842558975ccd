using Xunit;

namespace jalvivo.Tests
{
    public class AccountTests
    {
        [Fact]
        public void RegisteringWithTheEmailedCodeAndAcceptingTheTermsOpensTheFullMenu()
        {
            using var run = new AppRun();

            // These details belong to another account than the ready one, so the figures and menu
            // below are that account's.
            var home = run.SignIn("Okafor", "MA20 LXT", "jordan.okafor@example.com");

            Assert.Contains("11.4 miles", home);
            Assert.Contains("7 journeys", home);
            Assert.Contains("£1.20", home);
            var menu = run.Do("menu");
            Assert.StartsWith("Home (welcome)\nYour Score (score)\nMileage (mileage)\nSmartbox Battery (battery)\nJourneys (journeys)", menu);
            Assert.Contains("Communications (notifications)", menu);
            // This account's menu has no Refer a Friend entry and names its own insurer.
            Assert.DoesNotContain("Refer a Friend", menu);
            Assert.Contains("Contact Westbrook Insurance (contact)", menu);
        }

        [Fact]
        public void LoggingOutReturnsToTheSignedOutMenu()
        {
            using var run = new AppRun();
            run.SignIn();

            run.Do("open account");
            Assert.Contains("[Register]", run.Do("tap Logout"));

            // After logout only the two signed-out entries remain, and the server must have
            // recorded the logout under the ready token.
            Assert.Equal("Welcome (welcome)\nAccount (account)", run.Do("menu"));
            Assert.Contains(run.Server.Store.Logouts, l => l.Token == AppRun.ReadyToken);
        }

        [Fact]
        public void RegistrationRefusesMissingOrWrongDetailsAndAWrongCode()
        {
            using var run = new AppRun();
            run.Do("open account");

            run.Do("tap Register");
            Assert.True(run.Reported("[Toast] Surname is required."));

            run.Do("type txtSurname Okafor");
            run.Do("type txtReg MA20 LXT");
            run.Do("type txtEmail jordan.okafor");
            run.Do("tap Register");
            Assert.True(run.Reported("[Toast] Email address not valid."));

            run.Do("type txtEmail someone.else@example.com");
            // An email that does not match the surname and registration is refused before any code
            // is asked for.
            Assert.Contains("can't be found on our system", run.Do("tap Register"));

            run.Do("type txtEmail jordan.okafor@example.com");
            run.Do("tap Register");
            // A wrong code keeps the user on the Confirm page rather than signing in.
            run.Do("type txtVerificationCode wrong1");
            var page = run.Do("tap Confirm");
            Assert.Contains("can't be found on our system", page);
            Assert.Contains("[Confirm]", page);
        }
    }
}
