// Stand-in for the host program's unit engine (namespace TorraNor.COM.UOM, ProgID mpsUOMEngine.mpsUOMFactory),
// written from its callers in src/. It converts for real between the units the jobs use.
//
// Unit codes: a simple unit is (dimension << 8) | index, e.g. 0x201 = metre (the writer's default grid unit 513).
// A rate is numerator | (denominator << 16), e.g. MPS_UOM_LitresPerHectare. 0 means no unit.
// Names that src/ spells differently for one unit share one code.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace TorraNor.COM.UOM
{
    public enum MPS_UOM_Units
    {
        MPS_UOM_NONE = 0, MPS_UOM_Unitless = 0, EnglishNone = 0, FODM_UOM_UNIT_INVALID = 0,
        MPS_UOM_Units = 0x101, MPS_UOM_kernel = 0x101, DIS_Count = 0x101,
        MPS_UOM_m = 0x201, MPS_UOM_Meter = 0x201, Elevation = 0x201,
        MPS_UOM_ft = 0x202, MPS_UOM_Foot = 0x202, MassFlowDensity = 0x202,
        MPS_UOM_inch = 0x203, LinearVelocity = 0x203,
        MPS_UOM_Centimeter = 0x204, Distance = 0x204,
        MPS_UOM_km = 0x205,
        // acre: as a denominator it makes a per-acre rate
        MPS_UOM_Population = 0x301, FODM_UOM_UNIT_LENGTH_PER_AREA = 0x301,
        MPS_UOM_gal = 0x401, MPS_UOM_ft3 = 0x403,
        MPS_UOM_Bushels = 0x404, CommodityVolumeAlternate = 0x404,
        MPS_UOM_lb = 0x501, MPS_UOM_Weight = 0x501, CommodityMass = 0x501,
        MPS_UOM_Kilogram = 0x502, MPS_UOM_Kilograms = 0x502, Mass = 0x502,
        MPS_UOM_Seconds = 0x601, Time = 0x601,
        MPS_UOM_Percent = 0x701, MPS_UOM_Perecnt = 0x701, Ratio = 0x701,
        MPS_UOM_boll = 0x901, FODM_UOM_UNIT_BALE = 0x901,
        MPS_UOM_LitresPerHectare = 0x402 | (0x302 << 16)
    }

    // The value is the unit code's dimension (code >> 8).
    public enum MPS_UOM_Domains { FODM_UOM_DOMAIN_VOLUME = 4, MPS_UOM_DOMAIN_VOLUME = 4, FODM_UOM_DOMAIN_MASS = 5 }

    public interface ImpsUOM
    {
        MPS_UOM_Units Unit { get; }
        MPS_UOM_Units Numerator { get; }
        MPS_UOM_Units Denominator { get; }
        string Name { get; }
    }

    public interface ImpsUOMValue : ImpsUOM
    {
        double Value { get; set; }
        MPS_UOM_Domains Domain { get; }
        void LoadValue(double value, MPS_UOM_Units numerator, MPS_UOM_Units denominator);
        double Convert(MPS_UOM_Units numerator, double factor, MPS_UOM_Units denominator, MPS_UOM_Units perUnit);
    }

    public interface ImpsCommodityUOM : ImpsUOM
    {
        MPS_UOM_Units MarketUnit { get; }
        MPS_UOM_Units InventoryUnit { get; }
        double MarketFactor { get; }
        double TargetMC { get; }
        bool CalcAsTurnout { get; set; }
    }

    public interface ImpsUOMFactory
    {
        ImpsUOM GetUOM(MPS_UOM_Units numerator, MPS_UOM_Units denominator);
        ImpsUOM GetUOM2(MPS_UOM_Units unit);
        ImpsUOMValue GetUOMValue(MPS_UOM_Units numerator, MPS_UOM_Units denominator);
        ImpsUOMValue GetUOMValue2(MPS_UOM_Units unit);
        ImpsUOMValue GetUOMValue3(MPS_UOM_Units unit, double value);
        ImpsUOMValue GetUOMValueEx(MPS_UOM_Units numerator, MPS_UOM_Units denominator, double value);
        ImpsCommodityUOM GetCommodityUOM(MPS_UOM_Units marketUnit, MPS_UOM_Units inventoryUnit, double marketFactor,
            double targetMC, bool flag1, bool flag2);
        MPS_UOM_Domains GetDomain(MPS_UOM_Units unit);
        double Convert(double value, ImpsUOM from, ImpsUOM to);
        MPS_UOM_Units DeereUOMToTorraNor(string deereUnit);
        ImpsUOM DeereUOMToTorraNorUOM(string deereUnit);
        ImpsUOMValue DeereUOMToTorraNorUOMValue(string deereUnit, double value);
        string TorraNorToDeereUOM(MPS_UOM_Units unit);
    }

    // Unit table and arithmetic shared by the classes below.
    internal static class Units
    {
        // code -> (engine unit string, size in the dimension's base unit: m, m2, l, kg, s, fraction, count, degree)
        static readonly Dictionary<int, KeyValuePair<string, double>> _table = new Dictionary<int, KeyValuePair<string, double>>();
        static readonly Dictionary<string, int> _byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        static Units()
        {
            Def(0x101, 1, "seeds", "count", "kernel", "unit");
            Def(0x201, 1, "m"); Def(0x202, 0.3048, "ft"); Def(0x203, 0.0254, "in"); Def(0x204, 0.01, "cm");
            Def(0x205, 1000, "km"); Def(0x206, 0.001, "mm");
            Def(0x301, 4046.8564224, "ac"); Def(0x302, 10000, "ha");
            Def(0x401, 3.785411784, "gal"); Def(0x402, 1, "l", "L"); Def(0x403, 28.316846592, "ft3"); Def(0x404, 35.23907016688, "bu");
            Def(0x501, 0.45359237, "lb"); Def(0x502, 1, "kg");
            Def(0x601, 1, "s", "sec"); Def(0x604, 0.001, "ms");
            Def(0x701, 0.01, "prcnt", "%");
            Def(0x801, 1, "arcdeg", "deg");
            Def(0x901, 1, "bale", "boll");
        }

        static void Def(int code, double size, params string[] names)
        {
            _table[code] = new KeyValuePair<string, double>(names[0], size);
            foreach (string n in names) if (!_byName.ContainsKey(n)) _byName[n] = code;
        }

        public static int Num(MPS_UOM_Units u) { return (int)u & 0xFFFF; }
        public static int Den(MPS_UOM_Units u) { return ((int)u >> 16) & 0xFFFF; }
        public static int Dim(int simple) { return simple >> 8; }

        // Joins a unit (simple or rate) with a further denominator.
        public static MPS_UOM_Units Make(MPS_UOM_Units numerator, MPS_UOM_Units denominator)
        {
            int n = Num(numerator), d = Den(numerator);
            if (d == 0) d = Num(denominator);
            return (MPS_UOM_Units)(n | (d << 16));
        }

        static double Size(int simple)
        {
            if (simple == 0) return 1;
            KeyValuePair<string, double> e;
            if (!_table.TryGetValue(simple, out e)) throw new ArgumentException("Unknown unit code " + simple);
            return e.Value;
        }

        public static bool Compatible(MPS_UOM_Units a, MPS_UOM_Units b)
        {
            return Dim(Num(a)) == Dim(Num(b)) && Dim(Den(a)) == Dim(Den(b));
        }

        public static double Convert(double value, MPS_UOM_Units from, MPS_UOM_Units to)
        {
            if (from == to) return value;
            if (!Compatible(from, to)) throw new InvalidOperationException("Cannot convert " + Name(from) + " to " + Name(to));
            return value * (Size(Num(from)) / Size(Den(from))) / (Size(Num(to)) / Size(Den(to)));
        }

        static string Simple(int code)
        {
            KeyValuePair<string, double> e;
            return _table.TryGetValue(code, out e) ? e.Key : "";
        }

        // Engine form: "ft", or "lb1ac-1" for a rate.
        public static string Name(MPS_UOM_Units u)
        {
            int d = Den(u);
            return d == 0 ? Simple(Num(u)) : Simple(Num(u)) + "1" + Simple(d) + "-1";
        }

        // Reads "ft", "lb1ac-1", "seeds1ac-1"; an unknown unit gives 0.
        public static MPS_UOM_Units Parse(string deereUnit)
        {
            int n = 0, d = 0, code;
            if (string.IsNullOrEmpty(deereUnit)) return 0;
            if (_byName.TryGetValue(deereUnit, out code)) return (MPS_UOM_Units)code;
            foreach (Match m in Regex.Matches(deereUnit, @"([A-Za-z%]+)(-?\d+)?"))
            {
                if (!_byName.TryGetValue(m.Groups[1].Value, out code)) return 0;
                if (m.Groups[2].Value.StartsWith("-")) d = code; else n = code;
            }
            return (MPS_UOM_Units)(n | (d << 16));
        }
    }

    [ComVisible(true)]
    public class mpsUOM : ImpsUOM
    {
        protected MPS_UOM_Units _unit;
        public mpsUOM(MPS_UOM_Units unit) { _unit = unit; }
        public MPS_UOM_Units Unit { get { return _unit; } }
        public MPS_UOM_Units Numerator { get { return (MPS_UOM_Units)Units.Num(_unit); } }
        public MPS_UOM_Units Denominator { get { return (MPS_UOM_Units)Units.Den(_unit); } }
        public string Name { get { return Units.Name(_unit); } }
        public override string ToString() { return Name; }
    }

    [ComVisible(true)]
    public class mpsUOMValue : mpsUOM, ImpsUOMValue
    {
        public mpsUOMValue(MPS_UOM_Units unit, double value) : base(unit) { Value = value; }
        public double Value { get; set; }
        public MPS_UOM_Domains Domain { get { return (MPS_UOM_Domains)Units.Dim(Units.Num(_unit)); } }

        // A value given in other units is converted into this value's unit; a value without a unit, or of
        // another kind, takes the given unit.
        public void LoadValue(double value, MPS_UOM_Units numerator, MPS_UOM_Units denominator)
        {
            MPS_UOM_Units given = Units.Make(numerator, denominator);
            if (_unit != 0 && Units.Compatible(given, _unit)) Value = Units.Convert(value, given, _unit);
            else { _unit = given; Value = value; }
        }

        // This value in the given unit, times factor.
        public double Convert(MPS_UOM_Units numerator, double factor, MPS_UOM_Units denominator, MPS_UOM_Units perUnit)
        {
            MPS_UOM_Units to = Units.Make(numerator, denominator);
            return Units.Convert(Value, _unit, to) * factor;
        }

        public override string ToString() { return Value + " " + Name; }
    }

    [ComVisible(true)]
    public class mpsCommodityUOM : mpsUOM, ImpsCommodityUOM
    {
        public mpsCommodityUOM(MPS_UOM_Units marketUnit, MPS_UOM_Units inventoryUnit, double marketFactor, double targetMC)
            : base(Units.Make(marketUnit, inventoryUnit))
        {
            MarketUnit = marketUnit; InventoryUnit = inventoryUnit; MarketFactor = marketFactor; TargetMC = targetMC;
        }
        public MPS_UOM_Units MarketUnit { get; private set; }
        public MPS_UOM_Units InventoryUnit { get; private set; }
        public double MarketFactor { get; private set; }
        public double TargetMC { get; private set; }
        public bool CalcAsTurnout { get; set; }
    }

    [ComVisible(true)]
    [ProgId("mpsUOMEngine.mpsUOMFactory")]
    public class mpsUOMFactory : ImpsUOMFactory
    {
        public ImpsUOM GetUOM(MPS_UOM_Units numerator, MPS_UOM_Units denominator) { return new mpsUOM(Units.Make(numerator, denominator)); }
        public ImpsUOM GetUOM2(MPS_UOM_Units unit) { return new mpsUOM(unit); }
        public ImpsUOMValue GetUOMValue(MPS_UOM_Units numerator, MPS_UOM_Units denominator) { return GetUOMValueEx(numerator, denominator, 0); }
        public ImpsUOMValue GetUOMValue2(MPS_UOM_Units unit) { return new mpsUOMValue(unit, 0); }
        public ImpsUOMValue GetUOMValue3(MPS_UOM_Units unit, double value) { return new mpsUOMValue(unit, value); }
        public ImpsUOMValue GetUOMValueEx(MPS_UOM_Units numerator, MPS_UOM_Units denominator, double value)
        {
            return new mpsUOMValue(Units.Make(numerator, denominator), value);
        }
        public ImpsCommodityUOM GetCommodityUOM(MPS_UOM_Units marketUnit, MPS_UOM_Units inventoryUnit, double marketFactor,
            double targetMC, bool flag1, bool flag2)
        {
            return new mpsCommodityUOM(marketUnit, inventoryUnit, marketFactor, targetMC);
        }
        public MPS_UOM_Domains GetDomain(MPS_UOM_Units unit) { return (MPS_UOM_Domains)Units.Dim(Units.Num(unit)); }
        public double Convert(double value, ImpsUOM from, ImpsUOM to) { return Units.Convert(value, from.Unit, to.Unit); }
        public MPS_UOM_Units DeereUOMToTorraNor(string deereUnit) { return Units.Parse(deereUnit); }
        public ImpsUOM DeereUOMToTorraNorUOM(string deereUnit) { return new mpsUOM(Units.Parse(deereUnit)); }
        public ImpsUOMValue DeereUOMToTorraNorUOMValue(string deereUnit, double value) { return new mpsUOMValue(Units.Parse(deereUnit), value); }
        public string TorraNorToDeereUOM(MPS_UOM_Units unit) { return Units.Name(unit); }
    }
}
