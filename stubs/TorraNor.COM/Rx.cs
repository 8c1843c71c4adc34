// Stand-in for the host program's prescriptions and GIS helpers (ProgIDs FODM.foRxSurface, FODM.foWKT,
// FODM.foFactory), written from the callers in src/. A surface is a grid of cells, origin at the top-left corner,
// row by row; each value of the surface keeps one number per cell.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    public class foRxs : foList<IfoRx>, IfoRxs
    {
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
        readonly foExtent _extent = new foExtent();
        bool[] _outOfField = new bool[0];
        int _cell;

        public string Key { get; private set; }
        public string Name { get; private set; }
        public string DomainKey { get; private set; }
        public int NumXCells { get; private set; }
        public int NumYCells { get; private set; }
        public double CellWidth { get; private set; }
        public double CellHeight { get; private set; }
        public IfoExtent Extent { get { return _extent; } }
        public IfoList<IfoRxValue> Values { get { return _values; } }
        public int XIdx { get { return NumXCells == 0 ? 0 : _cell % NumXCells; } }
        public int YIdx { get { return NumXCells == 0 ? 0 : _cell / NumXCells; } }
        public bool EOF { get { return _cell >= NumXCells * NumYCells; } }
        internal int Cell { get { return _cell; } }

        internal void Define(string key, string name, string domainKey, int numX, int numY, double cellWidth, double cellHeight, double originX, double originY)
        {
            Key = key; Name = name; DomainKey = domainKey; NumXCells = numX; NumYCells = numY; CellWidth = cellWidth; CellHeight = cellHeight;
            _extent.AddLonLat(originX, originY);
            _extent.AddLonLat(originX + numX * cellWidth, originY - numY * cellHeight);
            Initialize();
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

        public void Rasterize2(IfoRx source, ImpsUOMValue gridSize, IfoCallBack callback, int option)
        {
            throw new NotImplementedException("foRxSurface.Rasterize2");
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

    [ComVisible(true)]
    [ProgId("FODM.foWKT")]
    public class foWKT : IfoWKTDecoder
    {
        public string WKT { get; set; }
        public IfoExtent Extent() { throw new NotImplementedException("foWKT.Extent"); }
        public int ExteriorRingCount { get { throw new NotImplementedException("foWKT.ExteriorRingCount"); } }
        public Array ExteriorRingVertices(int ring) { throw new NotImplementedException("foWKT.ExteriorRingVertices"); }
        public int[] InteriorRingCount { get { throw new NotImplementedException("foWKT.InteriorRingCount"); } }
        public Array InteriorRingVertices(int ring, int hole) { throw new NotImplementedException("foWKT.InteriorRingVertices"); }
    }

    [ComVisible(true)]
    [ProgId("FODM.foFactory")]
    public class foFactory : IfoFactory
    {
        public string AddLandBridges(string wkt) { throw new NotImplementedException("foFactory.AddLandBridges"); }
        public void ProjectLLtoXY(double lon, double lonDelta, double lat, double latDelta, ref double x, ref double y)
        {
            throw new NotImplementedException("foFactory.ProjectLLtoXY");
        }
        public void ConvertRxToShapefile(string filename, IfoRx rx) { throw new NotImplementedException("foFactory.ConvertRxToShapefile"); }
    }
}
