/*
 * Takes the ready account's latest journey of the last seven days straight from the server's
 * store. It checks that the journeys page list, the line count, the flagged list and the map taps
 * all match that journey. It then leaves the page and comes back to confirm that the map is
 * rebuilt and still responds.
 */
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
            // Start is a string, so it is parsed as a DateTimeOffset to find the latest journey.
            var journey = run.Server.Store.Journeys(account, 7).OrderByDescending(j => DateTimeOffset.Parse((string)j["Start"])).First();
            var parts = run.Server.Store.JourneyParts(account, (string)journey["Id"], (string)journey["BoxId"])["Pt"].AsArray();
            // A part is flagged when its colour C is anything but green. Its message M must then
            // appear in the flagged list.
            var flagged = parts.Where(p => (string)p["C"] != "green").Select(p => (string)p["M"]).ToList();

            var journeys = run.Do("open journeys");
            Assert.Contains("Number of Journeys for last 7 Days", journeys);
            foreach (var listed in run.Server.Store.Journeys(account, 7))
            {
                // Seconds of 30 or more round the minutes up.
                var duration = TimeSpan.Parse((string)listed["Duration"]);
                // The shown end time is the local start time plus the duration. For example, 12
                // min 30 s must read 13 mins, and 12 min 29 s must read 12 mins.
                Assert.Contains($" to {DateTimeOffset.Parse((string)listed["Start"]).LocalDateTime + duration:HH:mm:ss}\n{duration.Minutes + (duration.Seconds > 29 ? 1 : 0)} mins", journeys);
            }
            // A journey is opened by tapping its local start time followed by " to".
            var page = run.Do($"tap {DateTimeOffset.Parse((string)journey["Start"]).LocalDateTime:HH:mm:ss} to");

            // The page must show one "Line #" row per part.
            Assert.Equal(parts.Count, page.Split('\n').Count(l => l.Trim().StartsWith("Line #")));
            Assert.NotEmpty(flagged);
            var list = run.Do("tap btnInfraction");
            Assert.All(flagged, message => Assert.Contains(message, list));

            // The point at index 1 of the first flagged part is the one tapped on the map. The
            // reply must show that part's message twice in a row.
            var first = parts.First(p => (string)p["C"] != "green")["P"][1];
            Assert.Contains($"{flagged[0]}\n{flagged[0]}", run.Do($"maptap {first["La"]} {first["Lo"]}"));

            // Away to another page and back: the map is drawn again and still answers taps.
            run.Do("open notifications");
            page = run.Do("open journeys");
            Assert.Equal(parts.Count, page.Split('\n').Count(l => l.Trim().StartsWith("Line #")));
            run.Do("tap btnMap");
            Assert.Contains(flagged[0], run.Do($"maptap {first["La"]} {first["Lo"]}"));
            list = run.Do("tap btnInfraction");
            Assert.All(flagged, message => Assert.Contains(message, list));
        }
    }
}
