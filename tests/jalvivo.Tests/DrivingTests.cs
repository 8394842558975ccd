/*
 * Signs in with the ready account and checks the score, history, mileage, battery and statistics
 * pages against the server's sample figures. Some tests edit the stored account in beforeStart to
 * reach states the sample lacks, such as a suspension or a low battery. Others read figures from
 * run.Server.Store so that the expected text follows the data.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace jalvivo.Tests
{
    /// <summary>Score, mileage, battery and statistics of the ready account, from the server's data.</summary>
    public class DrivingTests
    {
        [Fact]
        public void ScoreShowsYesterdaysRatingAndPremiumsAndCallsSupportOnce()
        {
            using var run = new AppRun();
            run.SignIn();

            var page = run.Do("open score");

            Assert.Contains("Your driving yesterday was Good", page);
            Assert.Contains("Change to your renewal premium: -£2.35", page);
            Assert.Contains("£1,466.03", page);
            Assert.Contains("£1,354.63", page);
            Assert.Contains("Well done. Keep driving like this", page);

            run.Do("tap Call Support");
            // Single proves that the support number is reported exactly once for one tap.
            Assert.Single(run.Host.Reports, r => r.Contains("0113 496 0000"));
        }

        [Fact]
        public void AScoreFiveUpOnASuspendedAccountShowsTheSuspension()
        {
            using var run = new AppRun(beforeStart: server =>
            {
                // Every score is set to AppType 1.
                var scores = server.Store.FindByToken(AppRun.ReadyToken).Scores;
                foreach (var score in scores)
                    score["AppType"] = 1;
                // The last score gets alert level 3 and five more points than the score before it.
                // For example, 100 becomes 105. With these values the page must show the
                // suspension and no Fair rating.
                scores[^1]["AlertLevel"] = 3;
                scores[^1]["TotalScorePoints"] = (long)scores[^2]["TotalScorePoints"] + 5;
            });
            run.SignIn();

            var page = run.Do("open score");

            Assert.Contains("Your account has been suspended.", page);
            Assert.DoesNotContain("Fair", page);
        }

        [Fact]
        public void ScoreHistoryShowsAWeekOfPremiums()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Do("open score");

            var history = run.Do("tap History");

            // The history has one CurrentPremium line holding seven date=£amount pairs. Splitting
            // it on =£ gives one more piece than there are pairs, hence the minus one.
            var week = history.Split('\n').Single(l => l.Contains("CurrentPremium:"));
            Assert.Equal(7, week.Split("=£").Length - 1);
            // The last pair is yesterday's date with the current premium.
            Assert.EndsWith($"{DateTime.Today.AddDays(-1):dd/MM/yyyy}=£1,466.03", week.Trim());
            run.Do("tap Month");
            var month = DateTime.Today.AddDays(-1);
            // Picking yesterday's month must start that month's list on its 1st.
            Assert.Contains($"CurrentPremium: 01/{month:MM/yyyy}=£", run.Do($"pick pckMonths {month:MMMM yyyy}"));
        }

        [Fact]
        public void MileageShowsTheLatestTotalAgainstTheQuotaAndItsState()
        {
            using var run = new AppRun();
            // This account holds the mileage figures that the assertions below expect.
            run.SignIn("Okafor", "MA20 LXT", "jordan.okafor@example.com");

            var page = run.Do("open mileage");

            // The gauge keeps one decimal, while the text shows whole miles: 913.2 appears as 913.
            Assert.Contains("Gauge: value 913.2", page);
            Assert.Contains("913 miles", page);
            Assert.Contains("6000 miles", page);
            Assert.Contains("317 days", page);
            Assert.Contains("267 days", page);
            // This mileage must produce the warning to raise the limit and not the Good News line.
            Assert.Contains("may need to increase your limit", page);
            Assert.DoesNotContain("Good News.", page);
        }

        [Fact]
        public void BatteryShowsTheStageForTheServersLevel()
        {
            // At a level of 8 the page must show the urgent-charging stage.
            using var run = new AppRun(beforeStart: server => server.Store.FindByToken(AppRun.ReadyToken).Battery.Level = 8);
            run.SignIn();

            var page = run.Do("open battery");

            Assert.Contains("8%", page);
            Assert.Contains("urgently needs charging", page);
            Assert.Contains("Level History", run.Do("tap History"));
        }

        [Fact]
        public void StatisticsShowTheServersFiguresAndTheVehiclesDueDates()
        {
            using var run = new AppRun();
            run.SignIn();
            // The journey count is read from the store, so its check follows the data. The other
            // figures are fixed sample values.
            var statistics = run.Server.Store.FindByToken(AppRun.ReadyToken).Statistics;

            var page = run.Do("open statistics");

            Assert.Contains($"Total Number of Journeys\n{statistics["NumberOfJourneys"]}", page);
            Assert.Contains("Current Battery Level\n72%", page);
            // The forecast is written without a thousands separator here, unlike the score page's
            // £1,354.63.
            Assert.Contains("Forecasted Premium\n£1354.63", page);
            Assert.Contains("MOT Due Date", page);
            Assert.Contains("Road Tax Due Date", page);
            Assert.Contains("Miles By Day Of Week", page);
        }
    }
}
