// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Field spatial catalogs: boundary (ImportExport.SpatialCatalog), prescription and variety locator
// layers (ExportOnly.SpatialCatalog), their data values and extents (MBR).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.XPath;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.RCD.ExportData;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.RepresentationSystem;
using JohnDeere.SpatialCatalog.Interfaces;
using JohnDeere.SpatialII.DefaultImplementation;
using JohnDeere.UnitSystem;
using JohnDeere.Utilities;

namespace JohnDeere.EquipmentInterface.SpatialCatalog
{
    public enum GeometryType
    {
        GeometryTypePOLYGON = 1,
        GeometryTypeGRID = 2
    }

    // Minimum bounding rectangle; the card's files carry the extents, so nothing of it is kept.
    public class MBR
    {
        public MBR(string representation, string sourceUnit, string targetUnit, double maxLat, double minLat, double maxLon, double minLon)
        {
        }
    }

    // An item of a spatial catalog, stored in its own file (FileName) beside the catalog.
    public class SpatialItem : DefinedEntity
    {
        public GeometryType GeometryType { get; set; }
        public string FileName { get; set; } = "";
        public MBR MBR { get; set; }
    }

    public class BoundaryAttributes
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public bool Passable { get; set; }
        public bool UseDrivenHeadLand { get; set; }
    }

    public class Boundary : SpatialItem
    {
        public Boundary() { }

        public Boundary(Guid erid, DateTime lastModified, Guid sourceNode, GeometryType geometryType, string name, MBR mbr)
        {
            Erid = erid;
            LastModified = lastModified;
            SourceNode = sourceNode;
            GeometryType = geometryType;
            Name = name;
            MBR = mbr;
        }

        public ISpatialLayer BoundaryLayer { get; set; }
        public ISpatialValueInt32 BoundaryType { get; set; }
        public ISpatialValueInt32 BoundaryNameId { get; set; }
        public ISpatialValueInt32 ParentBoundaryId { get; set; }
        public ISpatialValueInt32 HeadlandLookupId { get; set; }
        public ISpatialValueInt32 SignalType { get; set; }
        public Dictionary<int, BoundaryAttributes> NameIdPairs { get; } = new Dictionary<int, BoundaryAttributes>();

        // Reads the boundary file (as the provider writes it) into BoundaryLayer: a line "shape <type> <nameId>
        // <parentId>" starts a shape, "part" starts a part of it, and each "x y" line adds a point (invariant culture).
        public void Fill(string path)
        {
            UnitOfMeasure deg = UnitSystemManager.Instance.UnitOfMeasures["arcdeg"];
            DefPolygonShapeLayer layer = new DefPolygonShapeLayer(deg, deg);
            BoundaryLayer = layer;
            BoundaryType = layer.AddSpatialValueInt32();
            BoundaryNameId = layer.AddSpatialValueInt32();
            ParentBoundaryId = layer.AddSpatialICValueInt32();
            IShape shape = null;
            IPart part = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "shape")
                {
                    shape = layer.NewShape();
                    BoundaryType.Value = int.Parse(t[1], CultureInfo.InvariantCulture);
                    BoundaryNameId.Value = int.Parse(t[2], CultureInfo.InvariantCulture);
                    ParentBoundaryId.Value = int.Parse(t[3], CultureInfo.InvariantCulture);
                }
                else if (t[0] == "part")
                    part = shape.NewPart();
                else
                    part.NewPoint().SetXY(double.Parse(t[0], CultureInfo.InvariantCulture), double.Parse(t[1], CultureInfo.InvariantCulture));
            }
        }
    }

    // A field's ImportExport.SpatialCatalog: its boundary and the setup entities it belongs to.
    public class FieldImportExportCatalog
    {
        public FieldImportExportCatalog(Guid fieldRef)
        {
            FieldRef = fieldRef;
        }

        public Guid FieldRef { get; private set; }
        public Boundary Boundary { get; set; }
        public Setup Setup { get; set; }

        // Reads the catalog's first Boundary entry: its file name (the shapes stay in that file until Fill).
        public void DeSerialize(XPathNavigator node, VersionInfo version)
        {
            XPathNavigator entry = node.SelectSingleNode("//*[local-name()='Boundary']");
            if (entry != null)
                Boundary = new Boundary { FileName = entry.GetAttribute("fileName", "") };
        }
    }

    // A field's ExportOnly.SpatialCatalog: prescriptions and a variety locator.
    public class FieldExportCatalog
    {
        public FieldExportCatalog(Guid fieldRef)
        {
            FieldRef = fieldRef;
        }

        public Guid FieldRef { get; private set; }
        public List<PrescriptionLayer> PrescriptionLayers { get; } = new List<PrescriptionLayer>();
        public VarietyLocatorLayer VarietyLocatorLayer { get; set; }
    }

    // What a prescription grid's cell values stand for: an index into RateValues.
    public class PrescriptionDataValue
    {
        public Guid CropInput { get; set; }
        public string SourceUOM { get; set; } = "";
        public string TargetUOM { get; set; } = "";
        public string VariableRepresentation { get; set; } = "";
        public string DataPlaneID { get; set; } = "";
        public VariableNumber OutOfFieldRate { get; set; }
        public VariableNumber LossOfGPSRate { get; set; }
        public ISpatialValue SpatialValue { get; set; }
        public SortedDictionary<byte, double> RateValues { get; } = new SortedDictionary<byte, double>();

        public void AddRateValue(byte index, double rate)
        {
            RateValues[index] = rate;
        }
    }

    public class PrescriptionLayer : SpatialItem
    {
        public PrescriptionDataValue PrescriptionDataValue { get; set; }
        public DefRasterGridLayer PrescriptionRasterLayer { get; set; }
    }

    // What a variety locator grid's cell values stand for: an index into CropInputAliases.
    public class VarietyDataValue
    {
        public string DataPlaneID { get; set; } = "";
        public ISpatialValue SpatialValue { get; set; }
        public SortedDictionary<byte, Guid> CropInputAliases { get; } = new SortedDictionary<byte, Guid>();

        public void AddCropInputAlias(byte index, Guid cropInput)
        {
            CropInputAliases[index] = cropInput;
        }
    }

    public class VarietyLocatorLayer : SpatialItem
    {
        public VarietyDataValue VarietyDataValue { get; set; }
        public DefRasterGridLayer VarietyRasterLayer { get; set; }
    }
}
