/*
 * Serves a map as a JPEG. Page_Load reads filters and thresholds from the query string.
 * DrawCurrentMap loads the main location's base bitmap and gets each region's seed point and value
 * from DataHandler. It then flood-fills each region with a colour chosen by comparing the value
 * with the min, medium and high thresholds. Any failure inside DrawCurrentMap serves a fixed
 * fallback image instead, and the response is ended either way.
 */
using System;
using System.Data.SqlTypes;
using System.Web;
using System.Web.UI;
using SampleWebApp.Common;
using System.Drawing;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web.Configuration;

namespace SampleWebApp
{
    public partial class CurrMapImg : Page
    {
        private int _iMainFactor;
        private int _iSubFactor;
        private int _iMainLocation;
        private int _iReportYear;
        private int _iMapSize;
        private int _iCurrDataLevelId;

        private double _dMax;
        private double _dMed;
        private double _dMin;

        private void DrawCurrentMap(int iMainFactor, int iSubFactor, int iMainLocation, int iReportYear, int iMapSize, double dHigh, double dMed, double dMin)
        {
            string mainLocationFileName;
            
            try
            {
                // The folder is fixed; iMapSize only filters the geometry rows through
                // DataHandler, not which base file is loaded.
                mainLocationFileName = @"MapImgs\Maps400\" + iMainLocation + ".bmp";
                Bitmap bmp = (Bitmap)System.Drawing.Image.FromFile(Server.MapPath(mainLocationFileName));
                Bitmap loadedBmp = bmp;
                
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    // A fixed data level is sent as DataLevelId for every request.
                    _iCurrDataLevelId = 2;
                    
                    DataHandler dataHandler = new DataHandler();
                    dataHandler.MainFactor = iMainFactor;
                    dataHandler.SubFactor = iSubFactor;
                    dataHandler.MainLocation = iMainLocation;
                    dataHandler.ReportYear = iReportYear;
                    dataHandler.MapSize = iMapSize;
                    dataHandler.DataLevelId = _iCurrDataLevelId;
                    // Rows come back highest value first, each giving a seed point inside one
                    // region of the base map.
                    DataTable geomsFactorsDataTable = dataHandler.SelectGeomsFactors();

                    int geomsCount = geomsFactorsDataTable.Rows.Count;
                    if (geomsCount > 0)
                    {
                            for (int i = 0; i < geomsCount; i++)
                            {
                                // Rounding to three decimals happens before the band tests, so
                                // 4.9996 becomes 5 and lands in the medium band when dMed is 5.
                                double factorValue = System.Math.Round(Convert.ToDouble(geomsFactorsDataTable.Rows[i]["FactorValue"]), 3);
                                Color ratioColor = Color.FromArgb(235, 235, 235);
                                
                                // With dMin 1, dMed 5 and dHigh 10, a value of 0.5 keeps the
                                // default colour, 3 gets the first band, 7.2 the second and 12 the
                                // third. This branch catches value 0 with dHigh 0, which the last
                                // test would otherwise take, since 0 >= 0.
                                if ((factorValue == 0) && (dHigh == 0))
                                {
                                    ratioColor = Color.FromArgb(235, 235, 235);
                                }
                                else if ((factorValue >= dMin) && (factorValue < dMed))
                                {
                                    ratioColor = Color.FromArgb(189, 247, 165);
                                }
                                else if ((factorValue >= dMed) && (factorValue < dHigh))
                                {
                                    ratioColor = Color.FromArgb(165, 189, 165);
                                }
                                else if (factorValue >= dHigh)
                                {
                                    ratioColor = Color.FromArgb(130, 140, 140);
                                }

                                // The unboxing casts need the columns to come back as int; any
                                // other type throws and the fallback image is served.
                                int pntX = (int)geomsFactorsDataTable.Rows[i]["GeomX"];
                                int pntY = (int)geomsFactorsDataTable.Rows[i]["GeomY"];
                                // Each fill returns a new bitmap, so the copy it was made from is
                                // disposed; the loaded bitmap waits until g is done with it.
                                Bitmap filledBmp = GraphicsHandler.FloodFill(bmp, ratioColor, new System.Drawing.Point(pntX, pntY));
                                if (bmp != loadedBmp)
                                {
                                    bmp.Dispose();
                                }
                                bmp = filledBmp;
                            }
                    }
                }
                // When no rows came back, bmp is still the loaded bitmap and is served unchanged.
                if (bmp != loadedBmp)
                {
                    loadedBmp.Dispose();
                }
                Response.ContentType = "image/jpeg";
                bmp.Save(Response.OutputStream, ImageFormat.Jpeg);
                bmp.Dispose();
            }
            catch (Exception)
            {
                // Reached on any failure, such as a rejected zero filter, a database error or a
                // missing base file.
                mainLocationFileName = @"MapImgs\Maps400\na.bmp";
                Bitmap bmp = (Bitmap)System.Drawing.Image.FromFile(Server.MapPath(mainLocationFileName));
                Response.ContentType = "image/jpeg";
                bmp.Save(Response.OutputStream, ImageFormat.Jpeg);
                bmp.Dispose();
            }
            // Ends the response after whichever image was written, so no page markup follows the
            // image bytes.
            Response.End();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing key gives Convert.ToInt32(null), which is 0, and the DataHandler setter
            // rejects it, so the fallback image is served. Non-numeric text throws FormatException
            // here, outside DrawCurrentMap's catch.
            _iMainFactor = Convert.ToInt32(Request.QueryString.Get("MFID"));
            _iSubFactor = Convert.ToInt32(Request.QueryString.Get("SFID"));
            _iMainLocation = Convert.ToInt32(Request.QueryString.Get("MLID"));
            _iReportYear = Convert.ToInt32(Request.QueryString.Get("REPY"));
            _iMapSize = Convert.ToInt32(Request.QueryString.Get("MPSZ"));
            _dMax = Convert.ToDouble(Request.QueryString.Get("MXVL"));
            _dMed = Convert.ToDouble(Request.QueryString.Get("MDVL"));
            _dMin = Convert.ToDouble(Request.QueryString.Get("MNVL"));
            // Draw the Map
            DrawCurrentMap(_iMainFactor, _iSubFactor, _iMainLocation, _iReportYear, _iMapSize, _dMax, _dMed, _dMin);
        }



    }
}
