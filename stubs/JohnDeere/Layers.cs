// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Spatial layers: shapes walked with a cursor plus value columns kept per record
// (a shape, a raster cell or a logged point); polygon and raster layers; the log's point layer.
using System;
using System.Collections.Generic;
using JohnDeere.GISGeneral;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.SpatialCatalog;
using JohnDeere.SpatialCatalog.Interfaces;
using JohnDeere.UnitSystem;

namespace JohnDeere.SpatialCatalog.Interfaces
{
    public interface ISpatialLayer
    {
        int ShapeCount { get; }
        IShape CurrentShape { get; }
        void ResetShapeCursor();
        bool MoveToNextShape();
        IShape NewShape();
    }
}

namespace JohnDeere.SpatialCatalog
{
    public class SpatialLayer : ISpatialLayer
    {
        public SpatialLayer(UnitOfMeasure xUnit, UnitOfMeasure yUnit)
        {
            XUnit = xUnit;
            YUnit = yUnit;
        }

        public UnitOfMeasure XUnit { get; private set; }
        public UnitOfMeasure YUnit { get; private set; }
        public ItemCursor<IShape> Shapes { get; } = new ItemCursor<IShape>();

        public int ShapeCount { get { return Shapes.Items.Count; } }
        public IShape CurrentShape { get { return Shapes.Current; } }
        public void ResetShapeCursor() { Shapes.Reset(); }
        public virtual bool MoveToNextShape() { return Shapes.MoveNext(); }
        public virtual IShape NewShape() { return Shapes.Add(new Shape(XUnit, YUnit)); }

        // The record the value columns read and write: the current shape by default.
        public virtual int Position { get { return Shapes.Index; } }

        public ISpatialValueInt32 AddSpatialValueInt32()
        {
            return new LayerValueInt32(this);
        }
    }

    // An Int32 column of a layer; Value is the value at the layer's current record (0 when unset).
    public class LayerValueInt32 : ISpatialValueInt32
    {
        readonly SpatialLayer _layer;

        readonly Dictionary<int, int> _records = new Dictionary<int, int>();

        public LayerValueInt32(SpatialLayer layer)
        {
            _layer = layer;
        }

        public int Value
        {
            get { int v; return _records.TryGetValue(_layer.Position, out v) ? v : 0; }
            set { _records[_layer.Position] = value; }
        }
    }
}

namespace JohnDeere.SpatialII.DefaultImplementation
{
    public class DefPolygonShapeLayer : SpatialLayer
    {
        public DefPolygonShapeLayer(UnitOfMeasure xUnit, UnitOfMeasure yUnit) : base(xUnit, yUnit)
        {
        }

        public ISpatialValueInt32 AddSpatialICValueInt32()
        {
            return AddSpatialValueInt32();
        }
    }

    public class DefSpatialExtent
    {
        public BaseNumber North { get; set; }
        public BaseNumber South { get; set; }
        public BaseNumber East { get; set; }
        public BaseNumber West { get; set; }
    }

    // A grid of Width x Height cells over Extent; records are cells, row by row.
    public class DefRasterGridLayer : SpatialLayer
    {
        int _x, _y;

        public DefRasterGridLayer(DefSpatialExtent extent, int width, int height)
            : base(extent.West == null ? null : extent.West.SourceUnitOfMeasure, extent.South == null ? null : extent.South.SourceUnitOfMeasure)
        {
            Extent = extent;
            Width = width;
            Height = height;
        }

        public DefSpatialExtent Extent { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetCurrentCell(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) throw new ArgumentOutOfRangeException("x, y");
            _x = x;
            _y = y;
        }

        public override int Position { get { return _y * Width + _x; } }
    }
}

namespace JohnDeere.EquipmentInterface.SpatialLibrary
{
    // A log's points. The per-point values (time, distance, elevation, heading) belong to the current shape.
    public class LogSpatialLayer : SpatialLayer
    {
        public LogSpatialLayer() : base(UnitSystemManager.Instance.UnitOfMeasures["arcdeg"], UnitSystemManager.Instance.UnitOfMeasures["arcdeg"])
        {
        }

        public DateTime Time { get; set; }
        public BaseNumber Distance { get; set; }
        public BaseNumber Elevation { get; set; }
        public ISpatialValueUomNumber SpatialValueHeading { get; set; }
    }
}
