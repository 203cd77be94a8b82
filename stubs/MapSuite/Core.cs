// Stand-in for ThinkGeo MapSuite Core, written from what WebForm1.aspx.cs calls. Shapefiles are read
// with NetTopologySuite.IO.Esri.Shapefile and reprojected with ProjNET; styles are only kept, not drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace ThinkGeo.MapSuite.Core
{
    public enum GeographyUnit { Meter }

    public enum DrawingFontStyles { Regular, Bold, Italic }

    public enum ApplyUntilZoomLevel { Level20 }

    public enum ReturningColumnsType { AllColumns }

    public class GeoColor
    {
        public GeoColor(Color color) { Color = color; }

        public Color Color { get; private set; }

        public static GeoColor FromArgb(int alpha, int red, int green, int blue)
        {
            return new GeoColor(Color.FromArgb(alpha, red, green, blue));
        }

        public static GeoColor FromHtml(string htmlColor)
        {
            return new GeoColor(ColorTranslator.FromHtml(htmlColor));
        }

        public static class StandardColors
        {
            public static readonly GeoColor Transparent = new GeoColor(Color.Transparent);
            public static readonly GeoColor OrangeRed = new GeoColor(Color.OrangeRed);
            public static readonly GeoColor Magenta = new GeoColor(Color.Magenta);
            public static readonly GeoColor DarkGray = new GeoColor(Color.DarkGray);
            public static readonly GeoColor Black = new GeoColor(Color.Black);
            public static readonly GeoColor LightSteelBlue = new GeoColor(Color.LightSteelBlue);
            public static readonly GeoColor LightGray = new GeoColor(Color.LightGray);
        }

        public static class SimpleColors
        {
            public static readonly GeoColor Transparent = new GeoColor(Color.Transparent);
            public static readonly GeoColor LightYellow = new GeoColor(Color.LightYellow);
        }
    }

    public class GeoSolidBrush
    {
        public GeoSolidBrush(GeoColor color) { Color = color; }

        public GeoColor Color { get; private set; }
    }

    public abstract class Style { }

    public class AreaStyle : Style
    {
        public AreaStyle(GeoSolidBrush fillSolidBrush) { FillSolidBrush = fillSolidBrush; }

        public GeoSolidBrush FillSolidBrush { get; private set; }

        public GeoColor OutlineColor { get; set; }

        public float OutlineWidth { get; set; }
    }

    public static class AreaStyles
    {
        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor)
        {
            return CreateSimpleAreaStyle(fillColor, outlineColor, 1);
        }

        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor, int outlineWidth)
        {
            return new AreaStyle(new GeoSolidBrush(fillColor)) { OutlineColor = outlineColor, OutlineWidth = outlineWidth };
        }
    }

    public class TextStyle : Style
    {
        public string TextColumnName { get; set; }
    }

    public static class TextStyles
    {
        // The font, colour and offsets matter only to drawing, which this stand-in does not do.
        public static TextStyle CreateSimpleTextStyle(string textColumnName, string fontFamilyName, float fontSize,
            DrawingFontStyles drawingFontStyle, GeoColor fontColor, float xOffsetInPixel, float yOffsetInPixel)
        {
            return new TextStyle { TextColumnName = textColumnName };
        }
    }

    public class ValueItem
    {
        public ValueItem(string value, AreaStyle defaultAreaStyle)
        {
            Value = value;
            DefaultAreaStyle = defaultAreaStyle;
        }

        public string Value { get; private set; }

        public AreaStyle DefaultAreaStyle { get; private set; }
    }

    public class ValueStyle : Style
    {
        public ValueStyle() { ValueItems = new Collection<ValueItem>(); }

        public string ColumnName { get; set; }

        public Collection<ValueItem> ValueItems { get; private set; }
    }

    public class ZoomLevel
    {
        public ZoomLevel() { CustomStyles = new Collection<Style>(); }

        public AreaStyle DefaultAreaStyle { get; set; }

        public TextStyle DefaultTextStyle { get; set; }

        public Collection<Style> CustomStyles { get; private set; }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }

        /// <summary>The column the text style labels features with, or null without a text style.</summary>
        public string TextColumnName
        {
            get
            {
                TextStyle textStyle = CustomStyles.OfType<TextStyle>().FirstOrDefault() ?? DefaultTextStyle;
                return textStyle == null ? null : textStyle.TextColumnName;
            }
        }
    }

    public class ZoomLevelSet
    {
        public ZoomLevelSet() { ZoomLevel01 = new ZoomLevel(); }

        public ZoomLevel ZoomLevel01 { get; private set; }
    }

    /// <summary>A list whose items can also be found by the key they were added with.</summary>
    public class GeoCollection<T> : IEnumerable<T>
    {
        private readonly List<KeyValuePair<string, T>> _items = new List<KeyValuePair<string, T>>();

        public int Count { get { return _items.Count; } }

        public T this[string key] { get { return _items.First(item => item.Key == key).Value; } }

        public void Add(string key, T item) { _items.Add(new KeyValuePair<string, T>(key, item)); }

        public void Clear() { _items.Clear(); }

        public IEnumerable<KeyValuePair<string, T>> Pairs { get { return _items; } }

        public IEnumerator<T> GetEnumerator() { return _items.Select(item => item.Value).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Feature
    {
        public Feature(string id, Geometry geometry, Dictionary<string, string> columnValues)
        {
            Id = id;
            Geometry = geometry;
            ColumnValues = columnValues;
        }

        public string Id { get; private set; }

        public Geometry Geometry { get; private set; }

        public Dictionary<string, string> ColumnValues { get; private set; }
    }

    public class FeatureSourceColumn
    {
        public FeatureSourceColumn(string columnName) { ColumnName = columnName; }

        public string ColumnName { get; private set; }
    }

    public class RectangleShape
    {
        public RectangleShape(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; private set; }

        public double MinY { get; private set; }

        public double MaxX { get; private set; }

        public double MaxY { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:F2},{1:F2},{2:F2},{3:F2}", MinX, MinY, MaxX, MaxY);
        }
    }

    public class DrawingFeaturesEventArgs : EventArgs
    {
        public DrawingFeaturesEventArgs(IEnumerable<Feature> featuresToDraw)
        {
            FeaturesToDraw = new Collection<Feature>(featuresToDraw.ToList());
        }

        public Collection<Feature> FeaturesToDraw { get; private set; }
    }

    public abstract class Layer
    {
        protected Layer() { ZoomLevelSet = new ZoomLevelSet(); }

        public ZoomLevelSet ZoomLevelSet { get; private set; }

        public abstract void Open();

        public abstract void Close();
    }

    public abstract class FeatureLayer : Layer
    {
        public event EventHandler<DrawingFeaturesEventArgs> DrawingFeatures;

        protected abstract IEnumerable<Feature> AllFeatures { get; }

        public RectangleShape GetBoundingBox()
        {
            Envelope envelope = new Envelope();
            foreach (Feature feature in AllFeatures)
            {
                envelope.ExpandToInclude(feature.Geometry.EnvelopeInternal);
            }
            return new RectangleShape(envelope.MinX, envelope.MinY, envelope.MaxX, envelope.MaxY);
        }

        /// <summary>The features that drawing would paint, after the DrawingFeatures handlers have had their say.</summary>
        public Collection<Feature> GetFeaturesToDraw()
        {
            Open();
            DrawingFeaturesEventArgs e = new DrawingFeaturesEventArgs(AllFeatures);
            if (DrawingFeatures != null)
            {
                DrawingFeatures(this, e);
            }
            Close();
            return e.FeaturesToDraw;
        }
    }

    public class InMemoryFeatureLayer : FeatureLayer
    {
        public InMemoryFeatureLayer()
        {
            InternalFeatures = new GeoCollection<Feature>();
            Columns = new Collection<FeatureSourceColumn>();
        }

        public GeoCollection<Feature> InternalFeatures { get; private set; }

        public Collection<FeatureSourceColumn> Columns { get; private set; }

        protected override IEnumerable<Feature> AllFeatures { get { return InternalFeatures; } }

        public override void Open() { }

        public override void Close() { }
    }

    public class ShapeFileFeatureLayer : FeatureLayer
    {
        public ShapeFileFeatureLayer(string shapePathFileName)
        {
            FeatureSource = new ShapeFileFeatureSource(shapePathFileName);
            QueryTools = new QueryTools(FeatureSource);
            // RequireIndex is only stored. The shapefile opens here with or without an index file,
            // whereas MapSuite throws on opening a layer that requires an index and has none.
            RequireIndex = true;
        }

        public ShapeFileFeatureSource FeatureSource { get; private set; }

        public QueryTools QueryTools { get; private set; }

        public string ShapePathFileName { get { return FeatureSource.ShapePathFileName; } }

        public bool RequireIndex { get; set; }

        protected override IEnumerable<Feature> AllFeatures { get { return FeatureSource.Features; } }

        public override void Open() { FeatureSource.Open(); }

        public override void Close() { FeatureSource.Close(); }
    }

    public class ShapeFileFeatureSource
    {
        private Collection<Feature> _features;

        public ShapeFileFeatureSource(string shapePathFileName) { ShapePathFileName = shapePathFileName; }

        public string ShapePathFileName { get; private set; }

        public Proj4Projection Projection { get; set; }

        /// <summary>Reads every record of the .shp and .dbf, in the external projection when one is set.</summary>
        public void Open()
        {
            if (_features != null)
            {
                return;
            }
            _features = new Collection<Feature>();
            ICoordinateSequenceFilter toExternalProjection = Projection == null ? null : Projection.CreateToExternalFilter();
            int recordNumber = 0;
            foreach (NetTopologySuite.Features.Feature record in Shapefile.ReadAllFeatures(ShapePathFileName))
            {
                recordNumber++;
                Dictionary<string, string> columnValues = record.Attributes.GetNames().ToDictionary(
                    name => name, name => Convert.ToString(record.Attributes[name], CultureInfo.InvariantCulture).Trim());
                if (toExternalProjection != null)
                {
                    record.Geometry.Apply(toExternalProjection);
                }
                _features.Add(new Feature(recordNumber.ToString(CultureInfo.InvariantCulture), record.Geometry, columnValues));
            }
        }

        public void Close() { _features = null; }

        public Collection<Feature> Features
        {
            get
            {
                if (_features == null)
                {
                    throw new InvalidOperationException("The feature source is not open.");
                }
                return _features;
            }
        }

        /// <summary>This stand-in reads the records in order and needs no spatial index, so none is built.</summary>
        public static void BuildIndexFile(string shapePathFileName) { }
    }

    public class QueryTools
    {
        private static readonly Regex SelectPattern = new Regex(
            @"^\s*select\s+(?<columns>.+?)\s+from\s+(?<table>\w+)(\s+where\s+(?<where>.+?))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly ShapeFileFeatureSource _featureSource;

        public QueryTools(ShapeFileFeatureSource featureSource) { _featureSource = featureSource; }

        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnType)
        {
            return new Collection<Feature>(_featureSource.Features.ToList());
        }

        public Collection<Feature> GetFeaturesByColumnValue(string columnName, string columnValue)
        {
            return new Collection<Feature>(_featureSource.Features.Where(feature => feature.ColumnValues[columnName] == columnValue).ToList());
        }

        /// <summary>
        /// Runs "SELECT columns FROM table [WHERE condition]" over the .dbf records; the table is the
        /// shapefile's own name and the condition is evaluated as a DataView row filter.
        /// </summary>
        public DataTable ExecuteQuery(string sqlStatement)
        {
            Match match = SelectPattern.Match(sqlStatement);
            if (!match.Success)
            {
                throw new ArgumentException("Only SELECT ... FROM ... [WHERE ...] is supported.", "sqlStatement");
            }
            string tableName = Path.GetFileNameWithoutExtension(_featureSource.ShapePathFileName);
            if (!string.Equals(match.Groups["table"].Value, tableName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown table " + match.Groups["table"].Value + ".", "sqlStatement");
            }

            DataTable records = new DataTable(tableName);
            foreach (Feature feature in _featureSource.Features)
            {
                if (records.Columns.Count == 0)
                {
                    foreach (string columnName in feature.ColumnValues.Keys)
                    {
                        records.Columns.Add(columnName);
                    }
                }
                records.Rows.Add(feature.ColumnValues.Values.ToArray());
            }

            string columns = match.Groups["columns"].Value.Trim();
            string[] selected = columns == "*"
                ? records.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray()
                : columns.Split(',').Select(column => column.Trim()).ToArray();
            DataView view = new DataView(records, match.Groups["where"].Value, "", DataViewRowState.CurrentRows);
            return view.ToTable(false, selected);
        }
    }

    /// <summary>Converts between two coordinate systems given as proj4 parameter strings.</summary>
    public class Proj4Projection
    {
        public string InternalProjectionParametersString { get; set; }

        public string ExternalProjectionParametersString { get; set; }

        /// <summary>WGS 84 / UTM codes only: 326zz is zone zz north, 327zz zone zz south.</summary>
        public static string GetEpsgParametersString(int srid)
        {
            int zone = srid % 100;
            if ((srid / 100 != 326 && srid / 100 != 327) || zone < 1 || zone > 60)
            {
                throw new NotSupportedException("EPSG " + srid + " is not a WGS 84 / UTM code.");
            }
            return "+proj=utm +zone=" + zone + (srid / 100 == 327 ? " +south" : "") + " +datum=WGS84 +units=m +no_defs";
        }

        public static string GetGoogleMapParametersString()
        {
            return "+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +nadgrids=@null +no_defs";
        }

        /// <summary>A filter that moves a geometry's coordinates from the internal to the external projection.</summary>
        internal ICoordinateSequenceFilter CreateToExternalFilter()
        {
            ICoordinateTransformation transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                ToCoordinateSystem(InternalProjectionParametersString), ToCoordinateSystem(ExternalProjectionParametersString));
            return new TransformFilter(transformation.MathTransform);
        }

        /// <summary>
        /// Only +proj=utm and +proj=merc with a equal to b are understood, and their other
        /// parameters are not read. Any utm string becomes WGS 84 UTM of its zone, and any such
        /// merc string becomes Web Mercator, whereas MapSuite's Proj4Projection takes any proj4
        /// string.
        /// </summary>
        private static CoordinateSystem ToCoordinateSystem(string parameters)
        {
            Dictionary<string, string> values = parameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.TrimStart('+').Split('='))
                .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");
            string projection;
            values.TryGetValue("proj", out projection);
            if (projection == "utm")
            {
                return ProjectedCoordinateSystem.WGS84_UTM(int.Parse(values["zone"], CultureInfo.InvariantCulture), !values.ContainsKey("south"));
            }
            if (projection == "merc" && values.ContainsKey("a") && values["a"] == values["b"])
            {
                return ProjectedCoordinateSystem.WebMercator;
            }
            throw new NotSupportedException("Unsupported projection: " + parameters);
        }

        private class TransformFilter : ICoordinateSequenceFilter
        {
            private readonly MathTransform _transform;

            public TransformFilter(MathTransform transform) { _transform = transform; }

            public bool Done { get { return false; } }

            public bool GeometryChanged { get { return true; } }

            public void Filter(CoordinateSequence seq, int i)
            {
                var point = _transform.Transform(seq.GetX(i), seq.GetY(i));
                seq.SetX(i, point.x);
                seq.SetY(i, point.y);
            }
        }
    }
}
