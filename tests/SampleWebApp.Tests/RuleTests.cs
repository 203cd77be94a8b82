/*
 * Calls DataHandler directly against the database, and GraphicsHandler.FloodFill on an in-memory
 * bitmap, without going through the web site. Handler gives each test a fresh handler set to the
 * factor, location and year values the indicator map URL uses. These results are therefore the
 * numbers the page tests rely on: an overall range of 2 to 14 and four geometries at size 400.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using SampleWebApp.Common;
using Xunit;

namespace SampleWebApp.Tests
{
    /// <summary>The rules the pages rest on: DataHandler against the SQL Server stand-in, and the flood fill.</summary>
    public class RuleTests
    {
        private static DataHandler Handler()
        {
            return new DataHandler { MainFactor = 1, SubFactor = 3, MainLocation = 32, ReportYear = 2006, DataLevelId = 2 };
        }

        [Fact]
        public void DataHandlerSettersRefuseValuesOfZeroAndBelow()
        {
            DataHandler handler = Handler();
            Assert.Throws<ArgumentOutOfRangeException>(() => handler.MainFactor = 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => handler.SubFactor = 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => handler.MainLocation = 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => handler.ReportYear = 0);
            // DataLevelId and MapSize are tested only at -1, so whether they accept 0 is not
            // pinned down here.
            Assert.Throws<ArgumentOutOfRangeException>(() => handler.DataLevelId = -1);
            Assert.Throws<ArgumentOutOfRangeException>(() => handler.MapSize = -1);
        }

        [Fact]
        public void OverallMaximumSpansEveryMainLocationAndMinimumSkipsZero()
        {
            // Location 33 holds 14 and 0; location 32's values run from 2 to 11.
            Assert.Equal(14.0, Handler().SelectOverallMax());
            // If it were counted, the 0 on location 33 would be the minimum, so 2.0 shows that
            // zeros are left out.
            Assert.Equal(2.0, Handler().SelectOverallMin());
        }

        [Fact]
        public void GeometriesAreOnlyThoseOfTheMapSizeAsked()
        {
            DataHandler handler = Handler();
            handler.MapSize = 400;
            // The four rows at size 400 match the four coloured sub-locations on the map; the
            // first row carries 11, location 32's highest value.
            DataTable geometries = handler.SelectGeomsFactors();
            Assert.Equal(4, geometries.Rows.Count);
            Assert.Equal(11.0, geometries.Rows[0]["FactorValue"]);
            handler.MapSize = 200;
            // Assert.Single fails unless exactly one row exists at size 200, and it returns that
            // row for the GeomX check.
            Assert.Equal(40, Assert.Single(handler.SelectGeomsFactors().Rows.Cast<DataRow>())["GeomX"]);
        }

        [Fact]
        public void FloodFillPaintsOnlyTheFourConnectedRegionOfACopy()
        {
            // White 3x3 with black at (1,0) and (0,1): (0,0) touches the rest only diagonally.
            using (Bitmap bitmap = new Bitmap(3, 3))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                }
                // These two black pixels cut (0,0) off, because a four-way fill cannot step
                // diagonally into it.
                bitmap.SetPixel(1, 0, Color.Black);
                bitmap.SetPixel(0, 1, Color.Black);
                // Seeded at (2,2), the fill must reach the other white pixels through up, down,
                // left and right steps only.
                using (Bitmap filled = GraphicsHandler.FloodFill(bitmap, Color.Red, new Point(2, 2)))
                {
                    Assert.Equal(Color.Red.ToArgb(), filled.GetPixel(1, 1).ToArgb());
                    Assert.Equal(Color.Red.ToArgb(), filled.GetPixel(2, 0).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), filled.GetPixel(0, 0).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), filled.GetPixel(1, 0).ToArgb());
                }
                // The source pixel is still white, so FloodFill paints a copy, which the caller
                // owns and disposes.
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());

                // Without its early return, a fill with the seed's own colour would never end.
                Assert.True(Task.Run(() => GraphicsHandler.FloodFill(bitmap, Color.White, new Point(2, 2)).Dispose()).Wait(10000));
            }
        }
    }
}
