// Stand-in for the host program's prescriptions and GIS helpers (ProgIDs FODM.foRxSurface, FODM.foWKT,
// FODM.foFactory), written from the callers in src/. A surface is a grid of cells, origin at its top-left corner
// (longitude, latitude), cells in metres, row by row from the north; each value of the surface keeps one number per
// cell. Metres and degrees are related by one flat projection (Gis) about the grid's middle latitude, the same one
// ProjectLLtoXY uses. Geometry and shapefiles through NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using NetTopologySuite.Operation.Distance;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    internal static class Gis
    {
        internal const double MetresPerDegree = 6378137 * Math.PI / 180;
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal static double LonMetres(double lat) { return MetresPerDegree * Math.Cos(lat * Math.PI / 180); }

        // An empty text is an empty geometry.
        internal static Geometry Read(string wkt)
        {
            return string.IsNullOrWhiteSpace(wkt) ? Factory.CreateGeometryCollection() : new WKTReader().Read(wkt);
        }
    }

    public class foRxs : foList<IfoRx>, IfoRxs
    {
        // cellWidth and cellHeight in metres; originX, originY: the top-left corner's longitude and latitude.
        public IfoRxSurface CreateRxSurface(string key, string name, string domainKey, string description, int numXCells, int numYCells,
            double cellWidth, double cellHeight, double originX, double originY)
        {
            foRxSurface s = new foRxSurface();
            s.Define(key, name, domainKey, numXCells, numYCells, cellWidth, cellHeight, originX, originY);
            return (IfoRxSurface)Add(key, s);
        }
    }

    [ComVisible(true)]
    [ProgId("FODM.foRxSurface")]
    public class foRxSurface : IfoRxSurface
    {
        readonly foList<IfoRxValue> _values = new foList<IfoRxValue>();
        foExtent _extent = new foExtent();
        bool[] _outOfField = new bool[0];
        int _cell;
        double _originX, _originY, _degX, _degY;

        public string Key { get; private set; }
        public string Name { get; private set; }
        public string DomainKey { get; private set; }
        public int NumXCells { get; private set; }
        public int NumYCells { get; private set; }
        public IfoExtent Extent { get { return _extent; } }
        public IfoList<IfoRxValue> Values { get { return _values; } }
        public int XIdx { get { return NumXCells == 0 ? 0 : _cell % NumXCells; } }
        public int YIdx { get { return NumXCells == 0 ? 0 : _cell / NumXCells; } }
        public bool EOF { get { return _cell >= NumXCells * NumYCells; } }
        internal int Cell { get { return _cell; } }

        internal void Define(string key, string name, string domainKey, int numX, int numY, double cellWidth, double cellHeight, double originX, double originY)
        {
            Key = key; Name = name; DomainKey = domainKey; NumXCells = numX; NumYCells = numY;
            _originX = originX; _originY = originY;
            _degY = cellHeight / Gis.MetresPerDegree;
            double south = originY - numY * _degY;
            _degX = cellWidth / Gis.LonMetres((originY + south) / 2);
            _extent = new foExtent();
            _extent.AddLonLat(originX, originY);
            _extent.AddLonLat(originX + numX * _degX, south);
            Initialize();
        }

        // The current cell's outline in degrees.
        internal Polygon CellPolygon()
        {
            double w = _originX + XIdx * _degX, n = _originY - YIdx * _degY, e = w + _degX, s = n - _degY;
            return Gis.Factory.CreatePolygon(new[] { new Coordinate(w, n), new Coordinate(e, n), new Coordinate(e, s), new Coordinate(w, s), new Coordinate(w, n) });
        }

        public IfoRxValue CreateValue(string key, string name, FODM_RxTypes rxType, string resourceKey, int decimals, MPS_UOM_Units unit,
            double defaultValue, double outOfFieldValue, FODM_CellValueMethods method, bool flag)
        {
            return _values.Add(key, new foRxValue(this, key, name, rxType, resourceKey, unit, defaultValue, outOfFieldValue));
        }

        // (Re)allocates the cells: every cell in field, every value at its default.
        public void Initialize()
        {
            _outOfField = new bool[NumXCells * NumYCells];
            foreach (foRxValue v in _values) v.Allocate(_outOfField.Length);
            _cell = 0;
        }

        public bool IsOutOfField
        {
            get { return !EOF && _outOfField[_cell]; }
            set { _outOfField[_cell] = value; }
        }

        public void MoveFirst() { _cell = 0; }
        public void MoveNext() { _cell++; }
        public void MoveToCell(int x, int y)
        {
            if (x < 0 || y < 0 || x >= NumXCells || y >= NumYCells) throw new ArgumentOutOfRangeException("x, y");
            _cell = y * NumXCells + x;
        }
        // Cells are written as they are set; Edit and Update only bracket the change.
        public void Edit() { }
        public void Update() { }

        // Makes this surface a grid of square cells gridSize wide over the polygon prescription: a cell whose centre
        // lies in a record's polygon takes that record's values, any other cell is out of field.
        public void Rasterize2(IfoRx source, ImpsUOMValue gridSize, IfoCallBack callback, int option)
        {
            foRxPoly poly = (foRxPoly)source;
            double size = gridSize.Convert(MPS_UOM_Units.MPS_UOM_m, 1, 0, 0);
            Envelope env = new Envelope();
            foreach (KeyValuePair<Geometry, double[]> r in poly.Records) env.ExpandToInclude(r.Key.EnvelopeInternal);
            double width = 0, height = 0;
            new foFactory().ProjectLLtoXY(env.MinX, env.MaxY, env.MaxX, env.MinY, ref width, ref height);
            List<IfoRxValue> values = poly.Values.Cast<foRxValue>().Select(v => CreateValue(v.Key, v.Name, v.RxType, v.ResourceKey, 2, v.Unit,
                v.DefaultValue, v.OutOfFieldValue, FODM_CellValueMethods.CVM_Nearest, true)).ToList();
            Define(poly.Key, poly.Name, poly.DomainKey, Math.Max(1, (int)Math.Ceiling(width / size)), Math.Max(1, (int)Math.Ceiling(height / size)),
                size, size, env.MinX, env.MaxY);
            for (; !EOF; MoveNext())
            {
                if (callback != null && XIdx == 0) callback.Progress(YIdx * 100.0 / NumYCells);
                Point centre = CellPolygon().Centroid;
                double[] rates = poly.Records.Where(r => r.Key.Covers(centre)).Select(r => r.Value).FirstOrDefault();
                IsOutOfField = rates == null;
                if (rates != null)
                    for (int i = 0; i < rates.Length && i < values.Count; i++) values[i].Value = rates[i];
            }
            MoveFirst();
        }
    }

    [ComVisible(true)]
    public class foRxValue : IfoRxValue
    {
        readonly foRxSurface _surface;
        readonly foList<IfoValue> _indices = new foList<IfoValue>();
        double[] _cells = new double[0];

        internal foRxValue(foRxSurface surface, string key, string name, FODM_RxTypes rxType, string resourceKey, MPS_UOM_Units unit,
            double defaultValue, double outOfFieldValue)
        {
            _surface = surface; Key = key; Name = name; RxType = rxType; ResourceKey = resourceKey; Unit = unit;
            DefaultValue = defaultValue; OutOfFieldValue = outOfFieldValue;
            Allocate(surface.NumXCells * surface.NumYCells);
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public FODM_RxTypes RxType { get; private set; }
        public string ResourceKey { get; private set; }
        public MPS_UOM_Units Unit { get; private set; }
        public double DefaultValue { get; private set; }
        public double OutOfFieldValue { get; private set; }
        public IfoList<IfoValue> Indices { get { return _indices; } }

        // A nominal value's lookup, as the host hands it in: the cell number index stands for value (e.g. a product key).
        public IfoValue AddIndex(int index, string value) { return _indices.Add(index.ToString(), new foValue(index, value)); }

        // The value at the surface's current cell.
        public double Value
        {
            get { return _cells[_surface.Cell]; }
            set { _cells[_surface.Cell] = value; }
        }

        internal void Allocate(int count)
        {
            _cells = new double[count];
            for (int i = 0; i < count; i++) _cells[i] = DefaultValue;
        }
    }

    public class foValue : IfoValue
    {
        internal foValue(int index, string value) { Index = index; Value = value; }
        public int Index { get; private set; }
        public string Value { get; private set; }
    }

    // A polygon prescription: records of a polygon (WKT, degrees) with one number per value, in the order the
    // values were created. Add it to the summary's Rxs by its key.
    [ComVisible(true)]
    public class foRxPoly : IfoRxPoly
    {
        readonly foRxSurface _definitions = new foRxSurface();
        internal readonly List<KeyValuePair<Geometry, double[]>> Records = new List<KeyValuePair<Geometry, double[]>>();

        public foRxPoly(string key, string name, string domainKey) { Key = key; Name = name; DomainKey = domainKey; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string DomainKey { get; private set; }
        public int RecordCount { get { return Records.Count; } }
        public IfoList<IfoRxValue> Values { get { return _definitions.Values; } }

        public IfoRxValue CreateValue(string key, string name, FODM_RxTypes rxType, string resourceKey, MPS_UOM_Units unit, double defaultValue, double outOfFieldValue)
        {
            return _definitions.CreateValue(key, name, rxType, resourceKey, 2, unit, defaultValue, outOfFieldValue, FODM_CellValueMethods.CVM_Nearest, true);
        }

        public void AddRecord(string wkt, params double[] values) { Records.Add(new KeyValuePair<Geometry, double[]>(Gis.Read(wkt), values)); }

        // A copy with the same values and records (nothing is simplified).
        public IfoRxPoly Clone(bool flag1, double tolerance1, double tolerance2, short option, bool flag2)
        {
            foRxPoly copy = new foRxPoly(Key, Name, DomainKey);
            foreach (foRxValue v in Values) copy.CreateValue(v.Key, v.Name, v.RxType, v.ResourceKey, v.Unit, v.DefaultValue, v.OutOfFieldValue);
            copy.Records.AddRange(Records);
            return copy;
        }
    }

    // Decodes polygon WKT: the extent, each polygon's exterior ring and its holes as flat X,Y arrays.
    [ComVisible(true)]
    [ProgId("FODM.foWKT")]
    public class foWKT : IfoWKTDecoder
    {
        string _wkt;
        Geometry _geometry = Gis.Read("");
        List<Polygon> _polygons = new List<Polygon>();

        public string WKT
        {
            get { return _wkt; }
            set
            {
                _wkt = value;
                _geometry = Gis.Read(value);
                _polygons = Enumerable.Range(0, _geometry.NumGeometries).Select(_geometry.GetGeometryN).OfType<Polygon>().Where(p => !p.IsEmpty).ToList();
            }
        }

        public IfoExtent Extent()
        {
            foExtent e = new foExtent();
            if (!_geometry.IsEmpty)
            {
                e.AddLonLat(_geometry.EnvelopeInternal.MinX, _geometry.EnvelopeInternal.MinY);
                e.AddLonLat(_geometry.EnvelopeInternal.MaxX, _geometry.EnvelopeInternal.MaxY);
            }
            return e;
        }

        public int ExteriorRingCount { get { return _polygons.Count; } }
        public Array ExteriorRingVertices(int ring) { return Flat(_polygons[ring].ExteriorRing); }
        public int[] InteriorRingCount { get { return _polygons.Select(p => p.NumInteriorRings).ToArray(); } }
        public Array InteriorRingVertices(int ring, int hole) { return Flat(_polygons[ring].GetInteriorRingN(hole)); }

        static double[] Flat(LineString ring) { return ring.Coordinates.SelectMany(c => new[] { c.X, c.Y }).ToArray(); }
    }

    [ComVisible(true)]
    [ProgId("FODM.foFactory")]
    public class foFactory : IfoFactory
    {
        // Joins the polygons of a multipolygon into one by a narrow bridge from each to the nearest point of those
        // before it, so that its first polygon covers them all; any other WKT comes back as it is.
        public string AddLandBridges(string wkt)
        {
            Geometry g = Gis.Read(wkt);
            if (!(g is MultiPolygon) || g.NumGeometries < 2) return wkt;
            Geometry joined = g.GetGeometryN(0);
            for (int i = 1; i < g.NumGeometries; i++)
            {
                Geometry next = g.GetGeometryN(i);
                LineString bridge = Gis.Factory.CreateLineString(DistanceOp.NearestPoints(joined, next));
                joined = joined.Union(next).Union(bridge.Buffer(1e-6));
            }
            return joined.AsText();
        }

        // The east-west (x) and north-south (y) distances in metres between the points (lon1, lat1) and (lon2, lat2).
        public void ProjectLLtoXY(double lon1, double lat1, double lon2, double lat2, ref double x, ref double y)
        {
            x = Math.Abs(lon2 - lon1) * Gis.LonMetres((lat1 + lat2) / 2);
            y = Math.Abs(lat1 - lat2) * Gis.MetresPerDegree;
        }

        // A polygon shapefile (<filename>.shp, .shx, .dbf) of a surface's in-field cells, row by row, with one
        // number field per value (named by the value's key, cut to 10 characters).
        public void ConvertRxToShapefile(string filename, IfoRx rx)
        {
            foRxSurface s = (foRxSurface)rx;
            ShapefileWriterOptions options = new ShapefileWriterOptions(ShapeType.Polygon);
            List<foRxValue> values = s.Values.Cast<foRxValue>().ToList();
            List<string> fields = values.Select(v => v.Key.Length > 10 ? v.Key.Substring(0, 10) : v.Key).ToList();
            foreach (string f in fields) options.AddNumericDoubleField(f);
            if (!filename.EndsWith(".shp", StringComparison.OrdinalIgnoreCase)) filename += ".shp";
            using (ShapefileWriter w = Shapefile.OpenWrite(filename, options))
                for (s.MoveFirst(); !s.EOF; s.MoveNext())
                {
                    if (s.IsOutOfField) continue;
                    w.Geometry = s.CellPolygon();
                    for (int i = 0; i < values.Count; i++) w.Fields[fields[i]].Value = values[i].Value;
                    w.Write();
                }
            s.MoveFirst();
        }
    }
}
