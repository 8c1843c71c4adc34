// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Units of measure, numbers with units, representations, version info.
using System;
using System.Collections.Generic;
using System.Globalization;
using JohnDeere.UnitSystem;

namespace JohnDeere.UnitSystem
{
    // A unit named by the engine's unit string ("ac", "arcdeg", "prcnt", "kg1bu-1", "lb1ac-1", ...).
    public class UnitOfMeasure
    {
        public UnitOfMeasure(string domainId)
        {
            DomainID = domainId;
        }

        public string DomainID { get; private set; }
        public override string ToString() { return DomainID; }
    }

    public class UnitOfMeasureCollection
    {
        readonly Dictionary<string, UnitOfMeasure> _units = new Dictionary<string, UnitOfMeasure>();

        // Any non-empty unit string gives its unit (one object per string); null or "" gives null.
        public UnitOfMeasure this[string domainId]
        {
            get
            {
                if (string.IsNullOrEmpty(domainId)) return null;
                UnitOfMeasure unit;
                if (!_units.TryGetValue(domainId, out unit))
                {
                    unit = new UnitOfMeasure(domainId);
                    _units.Add(domainId, unit);
                }
                return unit;
            }
        }
    }

    public class UnitSystemManager
    {
        static readonly UnitSystemManager _instance = new UnitSystemManager();

        public static UnitSystemManager Instance { get { return _instance; } }
        public UnitOfMeasureCollection UnitOfMeasures { get; } = new UnitOfMeasureCollection();
    }

    // A value in a unit. The target side is the value as displayed; without a target unit it equals the source.
    public class BaseNumber
    {
        public BaseNumber(double value, UnitOfMeasure unit)
        {
            SourceValue = value;
            SourceUnitOfMeasure = unit;
        }

        public double SourceValue { get; set; }
        public UnitOfMeasure SourceUnitOfMeasure { get; set; }
        public double TargetValue { get { return SourceValue; } }
        public string TargetUnitLabel { get { return SourceUnitOfMeasure == null ? "" : SourceUnitOfMeasure.DomainID; } }

        public override string ToString()
        {
            return SourceValue.ToString(CultureInfo.InvariantCulture) + (SourceUnitOfMeasure == null ? "" : " " + SourceUnitOfMeasure.DomainID);
        }
    }
}

namespace JohnDeere.RepresentationSystem
{
    // A number that stands for a representation ("vrReportedFieldArea", "vrSolutionRateLiquid", ...).
    public class VariableNumber : BaseNumber
    {
        public VariableNumber(string representationDomainId, BaseNumber number)
            : base(number.SourceValue, number.SourceUnitOfMeasure)
        {
        }
    }

    public class Representation
    {
        public Representation(string domainId, string name)
        {
            DomainID = domainId;
            Name = name;
        }

        public string DomainID { get; private set; }
        public string Name { get; private set; }
    }

    // A member of a defined type ("dtiHarvest", "dtiRecordingStatusOn", ...); its text is its code.
    public class DefinedTypeValue
    {
        public DefinedTypeValue(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }
        public override string ToString() { return Code; }
    }
}

namespace JohnDeere.Utilities
{
    public class VersionInfo
    {
        public VersionInfo(int major, int minor)
        {
        }
    }
}
