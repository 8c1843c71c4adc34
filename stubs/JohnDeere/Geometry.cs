// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Shapes, parts, points (walked with cursors) and the spatial values attached to layers.
using System.Collections.Generic;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.RepresentationSystem;
using JohnDeere.UnitSystem;

namespace JohnDeere.GISGeneral.Interfaces
{
    public interface IPoint
    {
        BaseNumber X { get; }
        BaseNumber Y { get; }
        void SetXY(double x, double y);
    }

    public interface IPart
    {
        IPoint CurrentPoint { get; }
        void ResetPointCursor();
        bool MoveToNextPoint();
        IPoint NewPoint();
    }

    public interface IShape
    {
        IPart CurrentPart { get; }
        void ResetPartCursor();
        bool MoveToNextPart();
        IPart NewPart();
    }

    public interface IPointShape : IShape
    {
        BaseNumber X { get; }
        BaseNumber Y { get; }
    }

    public interface ISpatialValue
    {
    }

    public interface ISpatialValueInt32 : ISpatialValue
    {
        int Value { get; set; }
    }

    public interface ISpatialValueType : ISpatialValue
    {
        DefinedTypeValue ValueType { get; }
    }

    public interface ISpatialValueDefinedType : ISpatialValue
    {
        DefinedTypeValue Value { get; }
    }

    public interface ISpatialValueRepresentationNumber : ISpatialValue
    {
        VariableNumber Value { get; }
    }

    public interface ISpatialValueUomNumber : ISpatialValue
    {
        BaseNumber Number { get; }
    }
}

namespace JohnDeere.GISGeneral
{
    // Runs a cursor over a list: Reset puts it before the first item.
    public class ItemCursor<T> where T : class
    {
        public readonly List<T> Items = new List<T>();
        int _index = -1;

        public T Current { get { return _index >= 0 && _index < Items.Count ? Items[_index] : null; } }
        public void Reset() { _index = -1; }
        public bool MoveNext() { if (_index < Items.Count) _index++; return _index < Items.Count; }
        public int Index { get { return _index; } }

        // Appends an item and puts the cursor on it.
        public T Add(T item) { Items.Add(item); _index = Items.Count - 1; return item; }
    }

    public class Point : IPoint
    {
        readonly UnitOfMeasure _xUnit, _yUnit;

        public Point(UnitOfMeasure xUnit, UnitOfMeasure yUnit)
        {
            _xUnit = xUnit;
            _yUnit = yUnit;
        }

        public BaseNumber X { get; private set; }
        public BaseNumber Y { get; private set; }

        public void SetXY(double x, double y)
        {
            X = new BaseNumber(x, _xUnit);
            Y = new BaseNumber(y, _yUnit);
        }
    }

    public class Part : IPart
    {
        readonly UnitOfMeasure _xUnit, _yUnit;

        public Part(UnitOfMeasure xUnit, UnitOfMeasure yUnit)
        {
            _xUnit = xUnit;
            _yUnit = yUnit;
        }

        public ItemCursor<IPoint> Points { get; } = new ItemCursor<IPoint>();
        public IPoint CurrentPoint { get { return Points.Current; } }
        public void ResetPointCursor() { Points.Reset(); }
        public bool MoveToNextPoint() { return Points.MoveNext(); }
        public IPoint NewPoint() { return Points.Add(new Point(_xUnit, _yUnit)); }
    }

    public class Shape : IShape
    {
        protected readonly UnitOfMeasure XUnit, YUnit;

        public Shape(UnitOfMeasure xUnit, UnitOfMeasure yUnit)
        {
            XUnit = xUnit;
            YUnit = yUnit;
        }

        public ItemCursor<IPart> Parts { get; } = new ItemCursor<IPart>();
        public IPart CurrentPart { get { return Parts.Current; } }
        public void ResetPartCursor() { Parts.Reset(); }
        public bool MoveToNextPart() { return Parts.MoveNext(); }
        public IPart NewPart() { return Parts.Add(new Part(XUnit, YUnit)); }
    }

    // A shape of one part holding one point.
    public class PointShape : Shape, IPointShape
    {
        readonly IPoint _point;

        public PointShape(double x, double y, UnitOfMeasure xUnit, UnitOfMeasure yUnit) : base(xUnit, yUnit)
        {
            _point = NewPart().NewPoint();
            _point.SetXY(x, y);
            Parts.Reset();
        }

        public BaseNumber X { get { return _point.X; } }
        public BaseNumber Y { get { return _point.Y; } }
    }

    public class SpatialValueDefinedType : ISpatialValueDefinedType
    {
        public DefinedTypeValue Value { get; set; }
        public override string ToString() { return Value == null ? "" : Value.ToString(); }
    }

    public class SpatialValueRepresentationNumber : ISpatialValueRepresentationNumber
    {
        public VariableNumber Value { get; set; }
        public override string ToString() { return Value == null ? "" : Value.ToString(); }
    }

    public class SpatialValueUomNumber : ISpatialValueUomNumber
    {
        public BaseNumber Number { get; set; }
        public override string ToString() { return Number == null ? "" : Number.ToString(); }
    }
}
