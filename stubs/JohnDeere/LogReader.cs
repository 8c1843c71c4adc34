// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Reads a log into the import model: the .fdl (XML: the header's task, then per RCDLogBlock a ConfigBlock with
// Setup, EquipmentConfigurations and LogTaskRegion) and the .fdd beside it (one text line per logged point).
// Layouts and a worked example: stubs/README.md. The engine's own filters (status transition filter, yield and
// moisture delays) are NOT rebuilt: the import settings reach the stand-in and are not applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.RCD.ExportData;
using JohnDeere.EquipmentInterface.SpatialLibrary;
using JohnDeere.GISGeneral;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.RepresentationSystem;
using JohnDeere.UnitSystem;

namespace JohnDeere.EquipmentInterface.RCD.ImportData
{
    internal static class LogReader
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // "client, farm, field, task" from the first Client, Farm and Field and the header's Task; null when the
        // file is not XML.
        public static string DisplayName(string fdl)
        {
            XmlDocument doc = new XmlDocument();
            try { doc.Load(fdl); }
            catch (XmlException) { return null; }
            return string.Join(", ", new[] { FirstName(doc, "Client"), FirstName(doc, "Farm"), FirstName(doc, "Field"), FirstName(doc, "Task") });
        }

        static string FirstName(XmlDocument doc, string localName)
        {
            XmlNodeList list = doc.GetElementsByTagName(localName, "*");
            return list.Count > 0 ? ((XmlElement)list[0]).GetAttribute("name") : "";
        }

        public static RcdImportModelRoot Read(string fdl)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fdl);
            RcdImportModelRoot root = new RcdImportModelRoot();
            RCDLogFile log = root.RCDLogFile;

            XmlElement task = Kid(Kid(doc.DocumentElement, "LogHeader"), "Task");
            if (task != null)
            {
                log.LogHeader.Task = Entity(new Task(), task);
                foreach (XmlElement op in Kids(task, "Operation"))
                    log.LogHeader.Task.Operations.Add(new Operation { OperationClass = new DefinedTypeValue(op.GetAttribute("class")) });
            }

            // .fdd: a header line of column names, then one line per point; the "block" column numbers the
            // RCDLogBlock (1, 2, ...) the point belongs to.
            string fdd = Path.ChangeExtension(fdl, ".fdd");
            Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, List<string[]>> rows = new Dictionary<string, List<string[]>>();
            if (File.Exists(fdd))
            {
                string[] lines = File.ReadAllLines(fdd);
                if (lines.Length > 0)
                {
                    string[] names = lines[0].Split(',');
                    for (int i = 0; i < names.Length; i++) columns[names[i].Trim()] = i;
                }
                for (int i = 1; i < lines.Length; i++)
                {
                    if (lines[i].Trim().Length == 0) continue;
                    string[] row = lines[i].Split(',');
                    string block = Cell(columns, row, "block");
                    if (!rows.ContainsKey(block)) rows.Add(block, new List<string[]>());
                    rows[block].Add(row);
                }
            }

            int n = 0;
            foreach (XmlElement blockElement in doc.GetElementsByTagName("RCDLogBlock", "*"))
            {
                n++;
                List<string[]> blockRows;
                if (!rows.TryGetValue(n.ToString(Inv), out blockRows)) blockRows = new List<string[]>();
                log.LogBlocks.Add(ReadBlock(Kid(blockElement, "ConfigBlock"), new LogLayer(columns, blockRows)));
            }
            return root;
        }

        static RCDLogBlock ReadBlock(XmlElement config, LogLayer layer)
        {
            RCDLogBlock block = new RCDLogBlock();
            ConfigBlock cb = block.ConfigBlock;
            Dictionary<Guid, DefinedEntity> setup = ReadSetup(cb.Setup, Kid(config, "Setup"));

            Dictionary<int, Section> sections = new Dictionary<int, Section>();
            foreach (XmlElement ec in Kids(config, "EquipmentConfiguration"))
            {
                EquipmentConfiguration eq = new EquipmentConfiguration();
                XmlElement nav = Kid(ec, "NavigationReference");
                if (nav != null) eq.NavigationReference = new NavigationReference { InlineOffset = Number(nav, "inlineOffset") };
                foreach (XmlElement se in Kids(ec, "Section"))
                {
                    Section s = new Section { Id = Int(se, "id"), Width = Number(se, "width"), LateralOffset = Number(se, "lateralOffset") };
                    string column = se.GetAttribute("column");
                    if (column.Length > 0) s.RecordingState.SpatialValue = new LogStateValue(layer, column);
                    eq.Sections.Add(s);
                    sections[s.Id] = s;
                }
                cb.EquipmentConfigurations.Add(eq);
            }

            XmlElement tr = Kid(config, "LogTaskRegion");
            LogTaskRegion region = cb.LogTaskRegion;
            region.SpatialLayer = layer;
            if (tr == null) return block;
            region.TaskRegionId = Int(tr, "id");
            if (tr.GetAttribute("time").Length > 0) region.TimeStamp = Time(tr.GetAttribute("time"));
            region.Comment = tr.GetAttribute("comment");
            region.GrowthStage = tr.GetAttribute("growthStage");
            region.LogInterval = Number(tr, "interval");
            region.Operator = Ref(setup, tr, "operator") as Operator;
            foreach (XmlElement oe in Kids(tr, "LogOperation"))
            {
                LogOperation op = new LogOperation
                {
                    Id = Int(oe, "id"),
                    OperationClass = new DefinedTypeValue(oe.GetAttribute("class")),
                    LoadNumber = oe.GetAttribute("load"),
                    ModuleId = oe.GetAttribute("module"),
                    Product = Ref(setup, oe, "product") as CropInput,
                    Crop = Ref(setup, oe, "crop") as Crop
                };
                foreach (XmlElement me in Kids(oe, "Meter")) op.Meters.Add(ReadMeter(me, layer, sections));
                region.LogOperations.Add(op);
            }
            foreach (XmlElement me in Kids(tr, "TaskMeasurement"))
                region.TaskMeasurements.Add(new TaskMeasurement { Meter = ReadMeter(me, layer, sections) });
            return block;
        }

        // The setup's entities in document order; a reference (client, farm, crop, brand, product) names the erid
        // of an entity written before it.
        static Dictionary<Guid, DefinedEntity> ReadSetup(Setup setup, XmlElement e)
        {
            Dictionary<Guid, DefinedEntity> byErid = new Dictionary<Guid, DefinedEntity>();
            if (e == null) return byErid;
            foreach (XmlNode node in e.ChildNodes)
            {
                XmlElement x = node as XmlElement;
                if (x == null) continue;
                DefinedEntity entity = null;
                switch (x.LocalName)
                {
                    case "Client": Client client = Entity(new Client(), x); setup.Clients.Add(client); entity = client; break;
                    case "Farm": Farm farm = Entity(new Farm(), x); farm.Client = Ref(byErid, x, "client") as Client; setup.Farms.Add(farm); entity = farm; break;
                    case "Field": Field field = Entity(new Field(), x); field.Farm = Ref(byErid, x, "farm") as Farm; setup.Fields.Add(field); entity = field; break;
                    case "Brand": Brand brand = Entity(new Brand(), x); setup.Brands.Add(brand); entity = brand; break;
                    case "Crop":
                        Crop crop = Entity(new Crop(), x);
                        crop.Id = Int(x, "id");
                        crop.CropWeight = Number(x, "weight");
                        crop.StandardPayableMoisture = Number(x, "moisture");
                        setup.Crops.Add(crop); entity = crop; break;
                    case "CropVariety":
                        CropVariety variety = Entity(new CropVariety(), x);
                        variety.Crop = Ref(byErid, x, "crop") as Crop;
                        variety.Brand = Ref(byErid, x, "brand") as Brand;
                        if (variety.Crop != null) variety.Crop.CropVarieties.Add(variety);
                        setup.CropVarieties.Add(variety); entity = variety; break;
                    case "Machine": Machine machine = Entity(new Machine(), x); machine.SerialNumber = x.GetAttribute("serial"); setup.Machines.Add(machine); entity = machine; break;
                    case "Operator": Operator oper = Entity(new Operator(), x); oper.OperatorLicense = x.GetAttribute("license"); setup.Operators.Add(oper); entity = oper; break;
                    case "Chemical": Chemical chemical = Entity(new Chemical(), x); chemical.MaterialClassification = Class(x); setup.Chemicals.Add(chemical); entity = chemical; break;
                    case "Fertilizer": Fertilizer fertilizer = Entity(new Fertilizer(), x); fertilizer.MaterialClassification = Class(x); setup.Fertilizers.Add(fertilizer); entity = fertilizer; break;
                    case "ProductMix":
                        ProductMix mix = Entity(new ProductMix(), x);
                        mix.MaterialClass = Class(x);
                        mix.SolutionRate = Number(x, "rate");
                        XmlElement carrier = Kid(x, "Carrier");
                        if (carrier != null) mix.Carrier = new Carrier(Ref(byErid, carrier, "product") as CropInputComponent, Number(carrier, "rate"));
                        foreach (XmlElement c in Kids(x, "Component"))
                            mix.ProductMixComponents.Add(new ProductMixComponent(Ref(byErid, c, "product") as CropInputComponent, Number(c, "rate")));
                        setup.ProductMixes.Add(mix); entity = mix; break;
                }
                if (entity != null) byErid[entity.Erid] = entity;
            }
            return byErid;
        }

        // A meter (or a task measurement): its Measured / Metered / Target elements and the sections it names.
        static Meter ReadMeter(XmlElement e, LogLayer layer, Dictionary<int, Section> sections)
        {
            Meter meter = new Meter { Id = Int(e, "id") };
            XmlElement x = Kid(e, "Measured");
            if (x != null)
            {
                MeasuredElement measured = Element(new MeasuredElement(), x, layer);
                string calibration = x.GetAttribute("calibration");
                if (calibration.Length > 0) measured.Calibration = double.Parse(calibration, Inv);
                measured.Turnout = Number(x, "turnout");
                meter.MeasuredElement = measured;
            }
            x = Kid(e, "Metered");
            if (x != null) meter.MeteredElement = Element(new EquipmentElement(), x, layer);
            x = Kid(e, "Target");
            if (x != null) meter.TargetElement = Element(new EquipmentElement(), x, layer);
            foreach (string id in e.GetAttribute("sections").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Section s = sections[int.Parse(id, Inv)];
                meter.Sections.Add(s);
                s.ReferringMeters.Add(meter);
            }
            return meter;
        }

        // column: a logged value (VRColumn following the cursor); else unit + value: a constant number
        // (VRColumn); else value: a defined type (SpatialValue).
        static T Element<T>(T element, XmlElement x, LogLayer layer) where T : EquipmentElement
        {
            string rep = x.GetAttribute("rep"), unit = x.GetAttribute("unit"), column = x.GetAttribute("column"), value = x.GetAttribute("value");
            element.Representation = new Representation(rep, x.GetAttribute("name"));
            if (column.Length > 0 || unit.Length > 0)
                element.VRColumn = new VariableRepresentationColumn
                {
                    RepresentationDomainId = rep,
                    SourceUnitOfMeasureDomainId = unit,
                    SpatialValue = column.Length > 0 ? (ISpatialValue)new LogNumberValue(layer, column, rep, unit)
                        : new SpatialValueRepresentationNumber { Value = new VariableNumber(rep, new BaseNumber(double.Parse(value, Inv), Unit(unit))) }
                };
            else if (value.Length > 0)
                element.SpatialValue = new SpatialValueDefinedType { Value = new DefinedTypeValue(value) };
            return element;
        }

        static T Entity<T>(T entity, XmlElement x) where T : DefinedEntity
        {
            entity.Erid = ToGuid(x.GetAttribute("erid"));
            entity.Name = x.GetAttribute("name");
            entity.SourceNode = ToGuid(x.GetAttribute("sourceNode"));
            entity.Active = true;
            return entity;
        }

        static DefinedEntity Ref(Dictionary<Guid, DefinedEntity> byErid, XmlElement x, string attribute)
        {
            DefinedEntity entity;
            string erid = x.GetAttribute(attribute);
            return erid.Length > 0 && byErid.TryGetValue(ToGuid(erid), out entity) ? entity : null;
        }

        static MaterialClassification Class(XmlElement x)
        {
            string text = x.GetAttribute("class");
            return text.Length == 0 ? MaterialClassification.Unknown : (MaterialClassification)Enum.Parse(typeof(MaterialClassification), text);
        }

        // "9144 mm": a value and the engine's unit string; empty gives null.
        static VariableNumber Number(XmlElement x, string attribute)
        {
            string[] parts = x.GetAttribute(attribute).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            return new VariableNumber("", new BaseNumber(double.Parse(parts[0], Inv), Unit(parts.Length > 1 ? parts[1] : "")));
        }

        static Guid ToGuid(string text) { return text.Length == 0 ? Guid.Empty : new Guid(text); }
        static int Int(XmlElement x, string attribute) { string t = x.GetAttribute(attribute); return t.Length == 0 ? 0 : int.Parse(t, Inv); }
        internal static double ToDouble(string text) { return text.Length == 0 ? 0 : double.Parse(text, Inv); }
        internal static UnitOfMeasure Unit(string unit) { return UnitSystemManager.Instance.UnitOfMeasures[unit]; }

        // A time as written (ISO 8601), taken as it stands.
        internal static DateTime Time(string text)
        {
            return DateTime.Parse(text, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        internal static string Cell(Dictionary<string, int> columns, string[] row, string column)
        {
            int i;
            return columns.TryGetValue(column, out i) && i < row.Length ? row[i].Trim() : "";
        }

        static XmlElement Kid(XmlNode parent, string localName)
        {
            foreach (XmlElement x in Kids(parent, localName)) return x;
            return null;
        }

        static IEnumerable<XmlElement> Kids(XmlNode parent, string localName)
        {
            if (parent == null) yield break;
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement && node.LocalName == localName) yield return (XmlElement)node;
        }
    }

    // A block's points; moving the cursor sets the point's time, distance (cm), elevation (m) and heading (arcdeg).
    internal class LogLayer : LogSpatialLayer
    {
        readonly Dictionary<string, int> _columns;
        readonly List<string[]> _rows;
        readonly SpatialValueUomNumber _heading = new SpatialValueUomNumber();

        public LogLayer(Dictionary<string, int> columns, List<string[]> rows)
        {
            _columns = columns;
            _rows = rows;
            foreach (string[] row in rows)
                Shapes.Add(new PointShape(LogReader.ToDouble(LogReader.Cell(columns, row, "lon")), LogReader.ToDouble(LogReader.Cell(columns, row, "lat")), XUnit, YUnit));
            ResetShapeCursor();
            Distance = new BaseNumber(0, LogReader.Unit("cm"));
            Elevation = new BaseNumber(0, LogReader.Unit("m"));
            _heading.Number = new BaseNumber(0, LogReader.Unit("arcdeg"));
            SpatialValueHeading = _heading;
        }

        // The current point's text in a column; "" before the first point, after the last, or when missing.
        public string Cell(string column)
        {
            return Position >= 0 && Position < _rows.Count ? LogReader.Cell(_columns, _rows[Position], column) : "";
        }

        public override bool MoveToNextShape()
        {
            if (!base.MoveToNextShape()) return false;
            Time = LogReader.Time(Cell("time"));
            Distance = new BaseNumber(LogReader.ToDouble(Cell("distance")), Distance.SourceUnitOfMeasure);
            Elevation = new BaseNumber(LogReader.ToDouble(Cell("elevation")), Elevation.SourceUnitOfMeasure);
            _heading.Number = new BaseNumber(LogReader.ToDouble(Cell("heading")), _heading.Number.SourceUnitOfMeasure);
            return true;
        }
    }

    // A logged number at the current point; null when the point has no value.
    internal class LogNumberValue : ISpatialValueRepresentationNumber
    {
        readonly LogLayer _layer;
        readonly string _column, _rep;
        readonly UnitOfMeasure _unit;

        public LogNumberValue(LogLayer layer, string column, string rep, string unit)
        {
            _layer = layer; _column = column; _rep = rep; _unit = LogReader.Unit(unit);
        }

        public VariableNumber Value
        {
            get
            {
                string text = _layer.Cell(_column);
                return text.Length == 0 ? null : new VariableNumber(_rep, new BaseNumber(LogReader.ToDouble(text), _unit));
            }
        }

        public override string ToString() { VariableNumber v = Value; return v == null ? "" : v.ToString(); }
    }

    // A section's recording state at the current point: 1 on, 0 off, empty: no value type.
    internal class LogStateValue : ISpatialValueType
    {
        static readonly DefinedTypeValue On = new DefinedTypeValue("dtiRecordingStatusOn"), Off = new DefinedTypeValue("dtiRecordingStatusOff");
        readonly LogLayer _layer;
        readonly string _column;

        public LogStateValue(LogLayer layer, string column) { _layer = layer; _column = column; }

        public DefinedTypeValue ValueType
        {
            get { string text = _layer.Cell(_column); return text == "1" ? On : text == "0" ? Off : null; }
        }
    }
}
