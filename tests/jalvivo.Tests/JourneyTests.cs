using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace jalvivo.Tests
{
    public class JourneyTests
    {
        [Fact]
        public void AJourneysPartsBecomeThePagesLinesAndItsFlaggedList()
        {
            using var run = new AppRun();
            run.SignIn();
            var account = run.Server.Store.FindByToken(AppRun.ReadyToken);
            var journey = run.Server.Store.Journeys(account, 7).OrderByDescending(j => DateTimeOffset.Parse((string)j["Start"])).First();
            var parts = run.Server.Store.JourneyParts(account, (string)journey["Id"], (string)journey["BoxId"])["Pt"].AsArray();
            var flagged = parts.Where(p => (string)p["C"] != "green").Select(p => (string)p["M"]).ToList();

            Assert.Contains("Number of Journeys for last 7 Days", run.Do("open journeys"));
            var page = run.Do($"tap {DateTimeOffset.Parse((string)journey["Start"]).LocalDateTime:HH:mm:ss} to");

            Assert.Equal(parts.Count, page.Split('\n').Count(l => l.Trim().StartsWith("Line #")));
            Assert.NotEmpty(flagged);
            var list = run.Do("tap btnInfraction");
            Assert.All(flagged, message => Assert.Contains(message, list));

            var first = parts.First(p => (string)p["C"] != "green")["P"][1];
            Assert.Contains($"{flagged[0]}\n{flagged[0]}", run.Do($"maptap {first["La"]} {first["Lo"]}"));
        }
    }
}
