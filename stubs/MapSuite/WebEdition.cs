// Stand-in for ThinkGeo MapSuite WebEdition, written from what WebForm1.aspx and its code call. It draws
// no tiles and loads no Google map or script: the Map control renders a plain element that shows its
// current extent and, for each overlay and layer, the features it would draw.
using System;
using System.Web;
using System.Web.UI;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.WebEdition
{
    public enum GoogleMapType { RoadMap }

    public enum TileType { MultipleTile, SingleTile }

    public abstract class Overlay
    {
        protected Overlay(string id) { Id = id; }

        public string Id { get; private set; }

        public bool IsBaseOverlay { get; set; }
    }

    public class GoogleOverlay : Overlay
    {
        public GoogleOverlay(string id) : base(id) { IsBaseOverlay = true; }

        public Uri JavaScriptLibraryUri { get; set; }

        public GoogleMapType GoogleMapType { get; set; }
    }

    public class LayerOverlay : Overlay
    {
        public LayerOverlay(string id) : base(id) { Layers = new GeoCollection<Layer>(); }

        public GeoCollection<Layer> Layers { get; private set; }

        public TileType TileType { get; set; }
    }

    public class OverlayCollection : GeoCollection<Overlay>
    {
        public void Add(Overlay overlay) { Add(overlay.Id, overlay); }
    }

    public class BackgroundLayer
    {
        public GeoSolidBrush BackgroundBrush { get; set; }
    }

    public class MouseCoordinateMapTool
    {
        public bool Enabled { get; set; }
    }

    public class MapTools
    {
        public MapTools() { MouseCoordinate = new MouseCoordinateMapTool(); }

        public MouseCoordinateMapTool MouseCoordinate { get; private set; }
    }

    public class Map : Control
    {
        public Map()
        {
            MapBackground = new BackgroundLayer();
            MapTools = new MapTools();
            CustomOverlays = new OverlayCollection();
        }

        public GeographyUnit MapUnit { get; set; }

        public BackgroundLayer MapBackground { get; private set; }

        public MapTools MapTools { get; private set; }

        public OverlayCollection CustomOverlays { get; private set; }

        public RectangleShape CurrentExtent { get; set; }

        /// <summary>
        /// Features come from GetFeaturesToDraw, so every render runs the DrawingFeatures handlers
        /// and shows each feature only as its value in the text style's column, empty without one.
        /// CurrentExtent is printed as set. MapTools, TileType and the Google settings are only
        /// stored, where the real control draws tiles and sends client script.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"map\">", ClientID);
            writer.Write("<p>Extent: <span class=\"extent\">{0}</span></p>", CurrentExtent);
            foreach (Overlay overlay in CustomOverlays)
            {
                LayerOverlay layerOverlay = overlay as LayerOverlay;
                if (layerOverlay == null)
                {
                    writer.Write("<div class=\"overlay\" data-overlay=\"{0}\">not drawn</div>", HttpUtility.HtmlAttributeEncode(overlay.Id));
                    continue;
                }
                foreach (var pair in layerOverlay.Layers.Pairs)
                {
                    writer.Write("<div class=\"layer\" data-overlay=\"{0}\" data-layer=\"{1}\">",
                        HttpUtility.HtmlAttributeEncode(overlay.Id), HttpUtility.HtmlAttributeEncode(pair.Key));
                    FeatureLayer featureLayer = pair.Value as FeatureLayer;
                    if (featureLayer != null)
                    {
                        string textColumnName = pair.Value.ZoomLevelSet.ZoomLevel01.TextColumnName;
                        foreach (Feature feature in featureLayer.GetFeaturesToDraw())
                        {
                            string text;
                            feature.ColumnValues.TryGetValue(textColumnName ?? "", out text);
                            writer.Write("<span class=\"feature\" data-id=\"{0}\">{1}</span> ",
                                HttpUtility.HtmlAttributeEncode(feature.Id), HttpUtility.HtmlEncode(text));
                        }
                    }
                    writer.Write("</div>");
                }
            }
            writer.Write("</div>");
        }
    }
}
