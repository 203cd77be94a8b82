/*
 * Exercises the home, error and land-map pages over HTTP and reads their HTML with regular
 * expressions. Client and Get are shared with IndicatorTests, so every page test blocks on its
 * request and depends on the site listening at the loopback address.
 */
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace SampleWebApp.Tests
{
    /// <summary>The pages, through the site that run.sh serves.</summary>
    public class SiteTests
    {
        /// <summary>
        /// This one static client is reused by every test in both classes, and it follows redirects
        /// by default.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient { BaseAddress = new System.Uri("http://127.0.0.1:8080/") };

        internal static string Get(string url)
        {
            // Result blocks until the body arrives; a non-success status throws and fails the
            // calling test.
            return Client.GetStringAsync(url).Result;
        }

        [Fact]
        public void HomePageAnswersInsideTheMasterWithItsMenu()
        {
            // An empty path resolves to the base address itself.
            string html = Get("");
            Assert.Contains("Indicators by sub-location", html);
            // The ctl00_ prefix comes from the master page's naming container, so finding it shows
            // the page is rendered inside the master.
            Assert.Contains("ctl00_NavigationMenu", html);
            foreach (string link in new[] { "Default.aspx\">Home", "web/sample.aspx\">Indicators", "WebForm1.aspx\">Land map" })
            {
                Assert.Contains(link, html);
            }
        }

        [Fact]
        public void ErrorPageShowsTheTextEncodedThenTheNotAvailableMessage()
        {
            string html = Get("errorpg.aspx?ErrorText=%3Cb%3Ex%3C%2Fb%3E");
            // The query decodes to <b>x</b>; finding it HTML-encoded, then a newline and the
            // message, shows the page escapes the text instead of rendering it.
            Assert.Contains("&lt;b&gt;x&lt;/b&gt;\nRequested data are either N/A or Connection not available.", html);
        }

        [Fact]
        public void LandMapDrawsGurholiGutsHighlightsItsForestAndGovernmentGutsAndFitsTheirExtent()
        {
            string html = Get("WebForm1.aspx");
            // Saswad has a gut 101 too, as record 1; Gurholi's guts are records 3 to 5.
            Assert.Equal(new[] { "3:101", "4:102", "5:103" }, Features(html, "ShapeLayer"));
            // The highlight layer holds only records 3 and 4, Gurholi's guts 101 and 102.
            Assert.Equal(new[] { "3:101", "4:102" }, Features(html, "HighlightLayer"));

            // Guts 101 and 102 span eastings 400000 to 404000 and northings 2020000 to 2022000 in UTM 43N.
            double[] extent = Regex.Match(html, "class=\"extent\">([^<]*)<").Groups[1].Value.Split(',')
                .Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
            double[] expected = { 8243640.39, 2068840.56, 8247863.32, 2070980.99 };
            for (int i = 0; i < 4; i++)
            {
                // Each of the four bounds must lie within 1 unit of its expected value.
                Assert.InRange(extent[i], expected[i] - 1, expected[i] + 1);
            }
        }

        private static string[] Features(string html, string layer)
        {
            // The lazy match takes the layer's div up to its first closing div tag, then turns
            // each feature inside it into "id:text", where id is the data-id record number.
            string drawn = Regex.Match(html, "data-layer=\"" + layer + "\">(.*?)</div>").Groups[1].Value;
            return Regex.Matches(drawn, "class=\"feature\" data-id=\"(\\d+)\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value).ToArray();
        }
    }
}
