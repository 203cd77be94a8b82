/*
 * Drives the running site over HTTP to check the indicator page and its map image. The page tests
 * read the HTML with regular expressions. PostBack replays a WebForms postback by copying the
 * hidden view-state fields from a fresh GET into a form POST. The image tests decode the returned
 * JPEG and sample pixels with a tolerance. The base address and shared client come from SiteTests,
 * so the site must already be listening there.
 */
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace SampleWebApp.Tests
{
    /// <summary>The indicator page and its map image, through the site and the SQL Server stand-in.</summary>
    public class IndicatorTests
    {
        /// <summary>
        /// The factor, location and year values match those RuleTests' Handler uses, MPSZ matches
        /// its MapSize of 400, and the last three values are the lower band bounds the page shows
        /// (10, 6, 2).
        /// </summary>
        private const string MapUrl = "CurrMapImg.aspx?MFID=1&SFID=3&MLID=32&REPY=2006&MPSZ=400&MXVL=10&MDVL=6&MNVL=2";

        [Fact]
        public void IndicatorPageShowsTheBandsTheSubLocationsInTheirColoursAndTheImageLimits()
        {
            string html = SiteTests.Get("web/sample.aspx");
            string[] labels = { "lblRg11", "lblRg12", "lblRg21", "lblRg22", "lblRg31", "lblRg32" };
            // Each label's text is taken from id="…">text<, and the pairs read as bands 10–14,
            // 6–9.99 and 2–5.99; these split 2 to 14, the overall minimum and maximum asserted in
            // RuleTests, into three steps of 4.
            Assert.Equal(new[] { "10", "14", "6", "9.99", "2", "5.99" },
                labels.Select(id => Regex.Match(html, "id=\"" + id + "\">([^<]*)<").Groups[1].Value));

            // Only cells whose text is letters alone are matched, so each sub-location row becomes
            // "name style" in page order.
            string[] rows = Regex.Matches(html, "<td style=\"([^\"]*)\">([A-Za-z]+)</td>").Cast<Match>()
                .Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
            Assert.Equal(new[]
            {
                "Westmoor background-color:#828C8C;color:White;",
                "Southgate background-color:#A5BDA5;color:Black;",
                "Eastbrook background-color:#BDF7A5;color:Black;",
                "Northfield background-color:#BDF7A5;color:Red;",
            }, rows);
            Assert.Contains("MXVL=10&amp;MDVL=6&amp;MNVL=2", html);
        }

        [Fact]
        public void IndicatorPagePostedBackWithTheThirdSubIndicatorShowsItsDataAndMarksItsMaximum()
        {
            // Year 2006 with sub-indicator 5 is posted as a change of the listbox.
            HttpResponseMessage response = PostBack("2006", "5");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            string html = response.Content.ReadAsStringAsync().Result;
            Assert.Contains("SFID=5&amp;", html);
            // The legend shows the maximum, 7.125, as 7.12; its row is still marked as the maximum.
            Assert.Contains("id=\"lblRg12\">7.12<", html);
            // Westmoor's text colour is now #FFFF00, where the plain GET showed White.
            Assert.Contains("<td style=\"background-color:#828C8C;color:#FFFF00;\">Westmoor</td>", html);
        }

        [Fact]
        public void IndicatorPagePostedBackWithNoRowsSendsTheUserToTheErrorPage()
        {
            // No data for 2007 makes SelectOverallMax fail, and the page answers with a redirect
            // rather than an error status; redirects are off, so the 302 itself is checked.
            HttpResponseMessage response = PostBack("2007", "4");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // The Location header is URL-encoded, so it is decoded before it is compared with the
            // plain text.
            Assert.Equal("/errorpg.aspx?ErrorText=DataHandler::SelectOverallMax::Error occured.",
                WebUtility.UrlDecode(response.Headers.Location.OriginalString));
        }

        private static HttpResponseMessage PostBack(string year, string subFactor)
        {
            string html = SiteTests.Get("web/sample.aspx");
            // WebForms refuses a postback whose view state or event validation does not match, so
            // both are copied from a fresh GET; their attribute values are HTML-encoded and must
            // be decoded before being form-encoded again.
            var form = new[] { "__VIEWSTATE", "__EVENTVALIDATION" }
                .ToDictionary(name => name, name => WebUtility.HtmlDecode(Regex.Match(html, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value));
            // Naming the listbox as event target makes the page treat the post as that control's
            // change.
            form["__EVENTTARGET"] = "SubIndicLbx";
            form["IndicatorYearDDL"] = year;
            form["MainIndicDDL"] = "1";
            form["SubIndicLbx"] = subFactor;
            // A separate client is used because the shared one follows redirects by default;
            // PostAsync buffers the body, so it can still be read after this client is disposed.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = SiteTests.Client.BaseAddress })
            {
                return client.PostAsync("web/sample.aspx", new FormUrlEncodedContent(form)).Result;
            }
        }

        [Fact]
        public void MapImageColoursEachSubLocationByItsBand()
        {
            using (Bitmap map = GetImage(MapUrl))
            {
                // The RGB values 130,140,140 and 165,189,165 and 189,247,165 equal the table's
                // #828C8C, #A5BDA5 and #BDF7A5, so the image uses the page's band colours; the
                // four points fall in the four quadrants of the 400-pixel map.
                AssertColour(Color.FromArgb(189, 247, 165), map.GetPixel(100, 100));
                AssertColour(Color.FromArgb(189, 247, 165), map.GetPixel(300, 100));
                AssertColour(Color.FromArgb(165, 189, 165), map.GetPixel(100, 300));
                AssertColour(Color.FromArgb(130, 140, 140), map.GetPixel(300, 300));
            }
        }

        [Fact]
        public void MapImageWithoutTheMainFactorIsTheNotAvailableImage()
        {
            using (Bitmap map = GetImage(MapUrl.Replace("MFID=1&", "")))
            {
                // A flat light grey appears where the full URL draws a coloured band.
                AssertColour(Color.FromArgb(235, 235, 235), map.GetPixel(300, 300));
            }
        }

        private static Bitmap GetImage(string url)
        {
            HttpResponseMessage response = SiteTests.Client.GetAsync(url).Result;
            // The media type is checked first, so an HTML error page fails here rather than inside
            // the Bitmap constructor.
            Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
            return new Bitmap(response.Content.ReadAsStreamAsync().Result);
        }

        // JPEG shifts colours a little.
        private static void AssertColour(Color expected, Color actual)
        {
            // Each channel may differ by 12 either way; for an expected 130 that accepts 118 to
            // 142.
            Assert.InRange(actual.R, expected.R - 12, expected.R + 12);
            Assert.InRange(actual.G, expected.G - 12, expected.G + 12);
            Assert.InRange(actual.B, expected.B - 12, expected.B + 12);
        }
    }
}
