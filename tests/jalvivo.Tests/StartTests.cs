/*
 * Checks that a fresh device starts signed out: the menu holds only Welcome and Account, and the
 * page shown offers Register.
 */
using Xunit;

namespace jalvivo.Tests
{
    public class StartTests
    {
        [Fact]
        public void ANewDeviceStartsOnTheWelcomePageOfTheSignedOutMenu()
        {
            using var run = new AppRun();

            Assert.Equal("Welcome (welcome)\nAccount (account)", run.Do("menu"));
            Assert.Contains("[Register]", run.Do("show"));
        }
    }
}
