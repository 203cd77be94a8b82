/*
 * Sets up a map page that shows land parcels over a Google base map and highlights the forest and
 * government parcels of one village. On the first request, GetMapDetails builds the overlays and
 * calls ApplyValueStyle last. ApplyValueStyle and the drawing handler fetch layers back by the
 * string keys given to the overlays and layers, so those names must match. ApplyValueStyle fills
 * the static dtSQL table, and shapeFileLayer_DrawingFeatures reads it each time the parcel layer
 * draws, so that handler relies on the query having run first.
 */
using System;
using System.Linq;
using System.Data;
using System.Web.UI;
using System.Configuration;
using ThinkGeo.MapSuite.Core;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.WebEdition;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;

namespace SampleWebApp
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the query text that ApplyValueStyle runs against the parcel shapefile.
        /// </summary>
        String SQLstr = string.Empty;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip GetMapDetails, so the overlays and the handler subscription are set
            // up only on the first request.
            if (!IsPostBack)
            {
                GetMapDetails();
            }
        }

        private void GetMapDetails()
        {
            Map1.Visible = true;//Make the Map Visible
            Map1.MapUnit = GeographyUnit.Meter;
            Map1.MapBackground.BackgroundBrush = new GeoSolidBrush(GeoColor.FromHtml("#E5E3DF"));
            Map1.MapTools.MouseCoordinate.Enabled = true;
            //Remove All existing layers if anything exists
            if (Map1.CustomOverlays.Count > 0)
                Map1.CustomOverlays.Clear();
            //Create a Google Overlay and add it to the Map
           GoogleOverlay googleOverlay = new GoogleOverlay("Google Map");//Name must be unique
           // The script address comes from the AppSettings key "GoogleUri". If that key is absent,
           // the Uri constructor gets null and throws.
           googleOverlay.JavaScriptLibraryUri = new Uri(ConfigurationManager.AppSettings["GoogleUri"]);
           googleOverlay.GoogleMapType = GoogleMapType.RoadMap;
           Map1.CustomOverlays.Add(googleOverlay);


            //Level Of Detail is Village
            ShapeFileFeatureLayer villageLayer = new ShapeFileFeatureLayer(Server.MapPath("~/App_Data/PURANDAR.shp"));
            // Village boundaries get a transparent fill and a width-2 OrangeRed outline, and are
            // labelled from the Village_Na column.
            villageLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = ThinkGeo.MapSuite.Core.AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.Transparent, GeoColor.StandardColors.OrangeRed, 2);
            villageLayer.ZoomLevelSet.ZoomLevel01.DefaultTextStyle = ThinkGeo.MapSuite.Core.TextStyles.CreateSimpleTextStyle("Village_Na", "Arial", 8, DrawingFontStyles.Italic, GeoColor.StandardColors.Magenta, 0, 0);
            // Extends the zoom level 1 styles to every level up to 20, so one style set covers all
            // zooms.
            villageLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            if (!villageLayer.RequireIndex)
                ShapeFileFeatureSource.BuildIndexFile(villageLayer.ShapePathFileName);



            //Mid Level of Detail is Gut Numbers
            ShapeFileFeatureLayer gutLayer = new ShapeFileFeatureLayer(Server.MapPath("~/App_Data/ALL.shp"));
            // The parcel layer uses CustomStyles rather than default styles so that several styles
            // can stack: this outline, the label and the value style below.
            AreaStyle areaStyleOutline1 = ThinkGeo.MapSuite.Core.AreaStyles.CreateSimpleAreaStyle(GeoColor.SimpleColors.Transparent, GeoColor.StandardColors.DarkGray);
            gutLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(areaStyleOutline1);
            TextStyle textStyle = TextStyles.CreateSimpleTextStyle("Gut_Number", "Arial", 8, DrawingFontStyles.Bold, GeoColor.StandardColors.Black, 0, 0);
            gutLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(textStyle);
            gutLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            if (!gutLayer.RequireIndex)
                ShapeFileFeatureSource.BuildIndexFile(gutLayer.ShapePathFileName);

            //Set the project to match to google map format
            Proj4Projection proj4 = new Proj4Projection();
            // Layer data is read in EPSG 32643 coordinates and converted to Google's projection so
            // it lines up with the base map. Both layers share this one projection object.
            proj4.InternalProjectionParametersString = Proj4Projection.GetEpsgParametersString(32643);
            proj4.ExternalProjectionParametersString = Proj4Projection.GetGoogleMapParametersString();
            gutLayer.FeatureSource.Projection = proj4;
            villageLayer.FeatureSource.Projection = proj4;

            ValueStyle landUseStyle = new ValueStyle();
            landUseStyle.ColumnName = "Gut_Number";
            // Fills parcels by their Gut_Number value. The river item uses blue with alpha 110 out
            // of 255, so it is partly see-through, and Nala uses LightSteelBlue.
            landUseStyle.ValueItems.Add(new ValueItem(".* River", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(110, 127, 223, 255)))));
            landUseStyle.ValueItems.Add(new ValueItem("Nala", new AreaStyle(new GeoSolidBrush(GeoColor.StandardColors.LightSteelBlue))));
            gutLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(landUseStyle);

            //Create a LayerOverlay for the static highlighting.
            LayerOverlay StaticOverlay = new LayerOverlay("StaticOverLay");
            // ApplyValueStyle and the drawing handler cast the lookups by these keys back to
            // ShapeFileFeatureLayer, so renaming a key or changing a layer type breaks them.
            StaticOverlay.Layers.Add("ShapeLayer", gutLayer);
            StaticOverlay.Layers.Add("VillageLayer", villageLayer);
            StaticOverlay.IsBaseOverlay = false;
            Map1.CustomOverlays.Add(StaticOverlay);

            // The layer must be open to read its bounding box, which is already in Google
            // coordinates because the projection was assigned first. ApplyValueStyle may later
            // narrow this extent.
            gutLayer.Open();
            Map1.CurrentExtent = gutLayer.GetBoundingBox();
            gutLayer.Close();


            // Starts empty. ApplyValueStyle copies the highlighted parcels into it and they are
            // drawn with a LightYellow fill and Gut_Number labels.
            InMemoryFeatureLayer queryResultLayer = new InMemoryFeatureLayer();
            AreaStyle outlineStyle = ThinkGeo.MapSuite.Core.AreaStyles.CreateSimpleAreaStyle(GeoColor.SimpleColors.LightYellow, GeoColor.StandardColors.LightGray);
            queryResultLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(outlineStyle);
            TextStyle newTextStyle = TextStyles.CreateSimpleTextStyle("Gut_Number", "Arial", 7, DrawingFontStyles.Bold, GeoColor.StandardColors.Black, 0, 0);
            queryResultLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(newTextStyle);
            queryResultLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            //Dynamic overlay is used for straight render from server side.
            LayerOverlay CustomOverLay = new LayerOverlay("DynamicOverlay");
            CustomOverLay.IsBaseOverlay = false;
            // Renders this overlay as a single image per view instead of a grid of tiles.
            CustomOverLay.TileType = TileType.SingleTile;
            CustomOverLay.Layers.Add("HighlightLayer", queryResultLayer);
            Map1.CustomOverlays.Add(CustomOverLay);
            // Must come after both overlays are added, because it looks them up by name.
            ApplyValueStyle();
        }

        private void ApplyValueStyle()
        {

            try
            {
                //Apply different color on top of government and forest class.
                ShapeFileFeatureLayer gutLayer = (ShapeFileFeatureLayer)((LayerOverlay)Map1.CustomOverlays["StaticOverLay"]).Layers["ShapeLayer"];
                // From now on every draw of the parcel layer goes through the handler, which swaps
                // in the parcels listed in dtSQL.
                gutLayer.DrawingFeatures += new EventHandler<DrawingFeaturesEventArgs>(shapeFileLayer_DrawingFeatures);
                AreaStyle areaStyleOutline1 = ThinkGeo.MapSuite.Core.AreaStyles.CreateSimpleAreaStyle(GeoColor.SimpleColors.Transparent, GeoColor.StandardColors.DarkGray);
                // Repeats the outline and label styles from GetMapDetails, now placed after the
                // Gut_Number value style in the list.
                gutLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(areaStyleOutline1);
                TextStyle textStyle = TextStyles.CreateSimpleTextStyle("Gut_Number", "Arial", 8, DrawingFontStyles.Bold, GeoColor.StandardColors.Black, 0, 0);
                gutLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(textStyle);
                gutLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;


                InMemoryFeatureLayer queryResultLayer = (InMemoryFeatureLayer)((LayerOverlay)Map1.CustomOverlays["DynamicOverlay"]).Layers["HighlightLayer"];
                queryResultLayer.Open();
                // Gives the in-memory layer the GovtLand_G column so that the value style below
                // can read that value from the copied features.
                queryResultLayer.Columns.Add(new FeatureSourceColumn("GovtLand_G"));

                gutLayer.Open();
                // Selects the Gut_Number of every parcel in one village. The result goes into the
                // static dtSQL table for the drawing handler.
                SQLstr = "Select Gut_Number from ALL where Village_Na='Gurholi'";
                dtSQL = gutLayer.QueryTools.ExecuteQuery(SQLstr);

                gutLayer.FeatureSource.Open();

                // Reads every parcel with all columns and keeps only those in the village whose
                // GovtLand_G is Forest or Government. For example, a Gurholi parcel marked Forest
                // is copied, and a Gurholi parcel with any other value is skipped.
                Collection<Feature> features = gutLayer.QueryTools.GetAllFeatures(ReturningColumnsType.AllColumns);
                // Empties the layer first so that features from an earlier run do not pile up.
                queryResultLayer.InternalFeatures.Clear();
                for (int i = 0; i < features.Count; i++)
                    {  
                        if (features[i].ColumnValues["Village_Na"] == "Gurholi" && (features[i].ColumnValues["GovtLand_G"] == "Forest" || features[i].ColumnValues["GovtLand_G"] == "Government"))
                        {
                            queryResultLayer.InternalFeatures.Add(features[i].Id, features[i]);
                        }
                    }
                gutLayer.Close();
                queryResultLayer.Close();

                ValueStyle landUseStyle = new ValueStyle();
                landUseStyle.ColumnName = "GovtLand_G";
                // Forest gets a green fill with alpha 130 and Government a yellow fill with alpha
                // 110, drawn over the layer's LightYellow style.
                landUseStyle.ValueItems.Add(new ValueItem("Forest", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(130, 38, 153, 0)))));
                landUseStyle.ValueItems.Add(new ValueItem("Government", new AreaStyle(new GeoSolidBrush(GeoColor.FromArgb(110, 245, 245, 122)))));
                queryResultLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(landUseStyle);
                queryResultLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

                // With matches, the view zooms to their bounds. With none, a client-side alert is
                // registered through ScriptManager, which also works inside the UpdatePanel.
                if (queryResultLayer.InternalFeatures.Count > 0)
                {
                    queryResultLayer.Open();
                    Map1.CurrentExtent = queryResultLayer.GetBoundingBox();
                    queryResultLayer.Close();
                }
                else
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "alert", " alert('No Data Found...');", true);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Throws away the features the engine picked for the current view and draws one parcel per
        /// dtSQL row instead. For each Gut_Number it keeps the first match in the queried village,
        /// so three rows give three features. If none of the matches lie in that village, First
        /// throws InvalidOperationException.
        /// </summary>
        private void shapeFileLayer_DrawingFeatures(object sender, DrawingFeaturesEventArgs e)
        {
            Collection<Feature> features = new Collection<Feature>();
            ShapeFileFeatureLayer shapeFileLayer = (ShapeFileFeatureLayer)((LayerOverlay)Map1.CustomOverlays["StaticOverLay"]).Layers["ShapeLayer"];
            for (int i = 0; i < dtSQL.Rows.Count; i++)
            {
                shapeFileLayer.Open();
                Collection<Feature> results = shapeFileLayer.QueryTools.GetFeaturesByColumnValue("Gut_Number", dtSQL.Rows[i]["Gut_Number"].ToString());

                if (results != null)
                {
                    features.Add(results.First(result => result.ColumnValues["Village_Na"] == "Gurholi"));
                }
            }
            e.FeaturesToDraw.Clear();
            foreach (Feature feature in features)
            {
                e.FeaturesToDraw.Add(feature);
            }
        }


        /// <summary>
        /// Returns the last run of digits as an int, or 0 if there is none. For example, "12A/3"
        /// splits into "12" and "3" and returns 3, while "A" returns 0. A digit run too large for
        /// an int makes int.Parse throw.
        /// </summary>
        private int GetNumberOnly(string GutNo)
        {
            int num = 0;
           string[] Str = Regex.Split(GutNo, @"\D+");
           foreach (string value in Str)
           {
               if(!string.IsNullOrEmpty(value))
                   num = int.Parse(value);
           }           
           return num;
        }

        /// <summary>
        /// Because the field is static, every instance of the page shares it. ApplyValueStyle fills
        /// it and the drawing handler reads it.
        /// </summary>
        private static DataTable dtSQL = new DataTable();
    }
}
