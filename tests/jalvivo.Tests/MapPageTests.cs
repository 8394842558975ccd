/*
 * Renders the app's map page in headless Chromium with the server's sample data and checks the
 * colour drawn for each part. It loads the sample file directly, picks a journey with at least one
 * part that is not green, and appends a script that draws the parts. The script then samples one
 * canvas pixel per part and writes the colours into the DOM. The sampled colours, read back from
 * Chromium's dumped DOM, must match each part's colour name in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ApiServer;
using Xunit;

namespace jalvivo.Tests
{
    /// <summary>mapPage.html, the Android head's asset, in headless Chromium.</summary>
    public class MapPageTests
    {
        /// <summary>
        /// Each entry is an RGBA string in the order getImageData returns, joined by commas. Orange
        /// is the CSS named colour.
        /// </summary>
        static readonly (string name, string rgba)[] Colours = { ("green", "0,128,0,255"), ("red", "255,0,0,255"), ("orange", "255,165,0,255") };

        [Fact]
        public void AJourneysPartsAreDrawnInTheirColours()
        {
            var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
            var account = store.FindByToken(AppRun.ReadyToken);
            // Only a journey with a part that is not green can show that more than one colour is
            // drawn.
            var parts = store.Journeys(account, 7).Select(j => store.JourneyParts(account, (string)j["Id"], (string)j["BoxId"]))
                .First(p => p["Pt"].AsArray().Any(part => (string)part["C"] != "green"));

            // The page as the app loads it, then what the app runs in it, and a look at the
            // canvas in the middle of each part's first stretch.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mappage-" + Guid.NewGuid())).FullName;
            var page = Path.Combine(folder, "mapPage.html");
            // The script is inserted just before </body>, so the page's own scripts have run when
            // it calls runMaps, addLines, projection and ctx. The result goes into a data-drawn
            // attribute because --dump-dom prints only the DOM.
            File.WriteAllText(page, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "mapPage.html")).Replace("</body>", @"<script>
runMaps(false, true);
addLines(" + parts.ToJsonString() + @");
var toPixel = projection();
document.body.setAttribute('data-drawn', parts.map(function (part) {
  var a = toPixel(part.P[0]), b = toPixel(part.P[1]);
  return ctx.getImageData(Math.round((a.x + b.x) / 2), Math.round((a.y + b.y) / 2), 1, 1).data.join(',');
}).join(';'));
</script></body>"));

            // Each run gets a fresh profile folder inside its own temp folder.
            var chromium = Process.Start(new ProcessStartInfo("chromium",
                $"--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update --disable-sync --user-data-dir={folder}/profile --dump-dom file://{page}")
                { RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // stall Chromium.
            var dom = chromium.StandardOutput.ReadToEnd();
            chromium.WaitForExit();

            // Takes the text between data-drawn=" and the next quote, then splits it into one RGBA
            // string per part.
            var drawn = dom.Split("data-drawn=\"")[1].Split('"')[0].Split(';');
            var expected = parts["Pt"].AsArray().Select(p => Colours.Single(c => c.name == (string)p["C"]).rgba);
            Assert.Equal(expected, drawn);
        }
    }
}
