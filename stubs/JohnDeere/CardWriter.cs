// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// The writing side of the "GreenStar 2" provider: Export writes an RcdExportModelRoot under <CardPath>/RCD in the
// stand-in's plain form, the one the project's own readers read (stubs/README.md describes each file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.RCD.ExportData;
using JohnDeere.EquipmentInterface.SpatialCatalog;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.SpatialCatalog.Interfaces;
using JohnDeere.SpatialII.DefaultImplementation;
using JohnDeere.UnitSystem;

namespace JohnDeere.EquipmentInterface.RCD
{
    public partial class RcdProvider
    {
        const string SetupNs = "urn:schemas-johndeere-com:RCD:Setup";
        const string ImportExportNs = "urn:schemas-johndeere-com:RCD:SpatialCatalog:FieldImportExport";
        const string ExportNs = "urn:schemas-johndeere-com:RCD:SpatialCatalog:FieldExport";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Writes setup.fds, and for each field catalog its folder RCD/<field erid>. Other files on the card stay.
        public override void Export(EicDataModelRoot root, bool overwrite)
        {
            RcdExportModelRoot model = (RcdExportModelRoot)root;
            string rcd = Path.Combine(CardPath, "RCD");
            string setupFile = Path.Combine(rcd, "setup.fds");
            if (!overwrite && File.Exists(setupFile)) throw new IOException("The card already holds a setup: " + setupFile);
            Directory.CreateDirectory(rcd);
            Xml(setupFile, w => WriteSetup(w, model.Setup ?? new Setup()));
            foreach (FieldImportExportCatalog c in model.FieldImportExportCatalogs)
                WriteCatalog(Directory.CreateDirectory(Path.Combine(rcd, c.FieldRef.ToString())).FullName, c);
            foreach (FieldExportCatalog c in model.FieldExportCatalogs)
                WriteCatalog(Directory.CreateDirectory(Path.Combine(rcd, c.FieldRef.ToString())).FullName, c);
        }

        // Emptied only once open, so a file another reader holds open stays as it was.
        static void Xml(string path, Action<XmlWriter> write)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.SetLength(0);
                using (XmlWriter w = XmlWriter.Create(file, settings))
                {
                    w.WriteStartDocument();
                    write(w);
                    w.WriteEndDocument();
                }
            }
        }

        static void Attr(XmlWriter w, string name, object value)
        {
            if (value == null) return;
            if (value is DefinedEntity) value = ((DefinedEntity)value).Erid;
            w.WriteAttributeString(name, value is double ? ((double)value).ToString("R", Inv) : Convert.ToString(value, Inv));
        }

        // Opens an element with the entity's erid (unless empty) and name.
        static void Start(XmlWriter w, string element, string ns, DefinedEntity e)
        {
            w.WriteStartElement(element, ns);
            if (e.Erid != Guid.Empty) Attr(w, "erid", e.Erid);
            Attr(w, "name", e.Name);
        }

        // A number with its unit: <name sourceUOM value/>.
        static void Number(XmlWriter w, string element, BaseNumber n)
        {
            if (n == null) return;
            w.WriteStartElement(element, SetupNs);
            if (n.SourceUnitOfMeasure != null) Attr(w, "sourceUOM", n.SourceUnitOfMeasure.DomainID);
            Attr(w, "value", n.SourceValue);
            w.WriteEndElement();
        }

        // The setup reader compares "Liquid" and "Dry".
        static string Material(MaterialClassification m)
        {
            return m == MaterialClassification.Solid ? "Dry" : m == MaterialClassification.Water ? "Liquid" : m == MaterialClassification.Gas ? "Gas" : null;
        }

        // A list element holding one element per entity; write adds the item's own attributes and children.
        static void List<T>(XmlWriter w, string list, string item, IEnumerable<T> items, Action<T> write) where T : DefinedEntity
        {
            if (!items.Any()) return;
            w.WriteStartElement(list, SetupNs);
            foreach (T e in items)
            {
                Start(w, item, SetupNs, e);
                if (write != null) write(e);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        static void WriteSetup(XmlWriter w, Setup s)
        {
            w.WriteStartElement("Setup", SetupNs);
            List(w, "Clients", "Client", s.Clients, null);
            List(w, "Farms", "Farm", s.Farms, f => Attr(w, "clientRef", f.Client));
            List(w, "Fields", "Field", s.Fields, f => { Attr(w, "farmRef", f.Farm); Number(w, "Area", f.Area); });
            List(w, "Brands", "Brand", s.Brands, null);
            List(w, "Crops", "Crop", s.Crops, c =>
            {
                Attr(w, "id", c.Id);
                Attr(w, "legacyId", c.LegacyCropTag);
                foreach (CropVariety v in c.CropVarieties)
                {
                    Start(w, "CropVariety", SetupNs, v);
                    Attr(w, "brandRef", v.Brand);
                    w.WriteEndElement();
                }
            });
            List(w, "FertilizerTypes", "FertilizerType", s.FertilizerTypes, null);
            // "fertillizerTypeRef" is the spelling the setup reader looks for.
            List(w, "Fertilizers", "Fertilizer", s.Fertilizers, f => { Attr(w, "materialClassification", Material(f.MaterialClassification)); Attr(w, "fertillizerTypeRef", f.FertilizerType); });
            List(w, "ChemicalTypes", "ChemicalType", s.ChemicalTypes, null);
            List(w, "Chemicals", "Chemical", s.Chemicals, c => { Attr(w, "materialClassification", Material(c.MaterialClassification)); Attr(w, "chemicalTypeRef", c.ChemicalType); });
            List(w, "ProductMixes", "ProductMix", s.ProductMixes, m =>
            {
                Attr(w, "materialClassification", Material(m.MaterialClass));
                Number(w, "SolutionRate", m.SolutionRate);
                if (m.Carrier != null) MixPart(w, "Carrier", m.Carrier.Product, m.Carrier.SolutionRate);
                foreach (ProductMixComponent c in m.ProductMixComponents) MixPart(w, "ProductMixComponent", c.Product, c.SolutionRate);
            });
            List(w, "Operators", "Operator", s.Operators, null);
            List(w, "MachineTypes", "MachineType", s.MachineTypes, t =>
            {
                Attr(w, "referenceId", t.ReferenceId);
                foreach (ImplementType i in t.CompatibleImplementTypes.Where(i => i != null))
                {
                    w.WriteStartElement("CompatibleImplementType", SetupNs);
                    Attr(w, "implementTypeRef", i);
                    w.WriteEndElement();
                }
            });
            List(w, "Machines", "Machine", s.Machines, m => Attr(w, "machineTypeRef", m.MachineType));
            List(w, "ImplementTypes", "ImplementType", s.ImplementTypes, t => Attr(w, "referenceId", t.ReferenceId));
            List(w, "Implements", "Implement", s.Implements, i => Attr(w, "implementTypeRef", i.ImplementType));
            List(w, "Tasks", "Task", s.Tasks, null);
            List(w, "UserDefinedTypes", "UserDefinedType", s.UserDefinedTypes, null);
            List(w, "FlagTypes", "NamedFlagType", s.FlagTypes, null);
            w.WriteEndElement();
        }

        static void MixPart(XmlWriter w, string element, CropInputComponent product, BaseNumber rate)
        {
            w.WriteStartElement(element, SetupNs);
            Attr(w, "productRef", product);
            Number(w, "SolutionRate", rate);
            w.WriteEndElement();
        }

        static void Item(XmlWriter w, string element, SpatialItem item)
        {
            Start(w, element, null, item);
            Attr(w, "fileName", item.FileName);
        }

        // ImportExport.SpatialCatalog: the boundary (its shapes in their own file).
        static void WriteCatalog(string folder, FieldImportExportCatalog c)
        {
            Boundary b = c.Boundary;
            if (b != null && b.FileName.Length == 0) b.FileName = "boundary.fdBoundary";
            Xml(Path.Combine(folder, "ImportExport.SpatialCatalog"), w =>
            {
                w.WriteStartElement("SpatialCatalog", ImportExportNs);
                w.WriteStartElement("SpatialItems");
                if (b != null)
                {
                    Item(w, "Boundary", b);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            });
            if (b != null) WriteBoundary(Path.Combine(folder, b.FileName), b);
        }

        // The boundary file as Boundary.Fill reads it: "shape <type> <nameId> <parentId>", "part", then "x y" lines.
        static void WriteBoundary(string path, Boundary b)
        {
            StringBuilder text = new StringBuilder();
            ISpatialLayer layer = b.BoundaryLayer;
            if (layer != null)
            {
                layer.ResetShapeCursor();
                while (layer.MoveToNextShape())
                {
                    text.AppendFormat(Inv, "shape {0} {1} {2}\n", Value(b.BoundaryType), Value(b.BoundaryNameId), Value(b.ParentBoundaryId));
                    IShape shape = layer.CurrentShape;
                    shape.ResetPartCursor();
                    while (shape.MoveToNextPart())
                    {
                        text.Append("part\n");
                        IPart part = shape.CurrentPart;
                        part.ResetPointCursor();
                        while (part.MoveToNextPoint())
                            text.AppendFormat(Inv, "{0:R} {1:R}\n", part.CurrentPoint.X.SourceValue, part.CurrentPoint.Y.SourceValue);
                    }
                }
            }
            File.WriteAllText(path, text.ToString());
        }

        static int Value(ISpatialValueInt32 v) { return v == null ? 0 : v.Value; }

        // ExportOnly.SpatialCatalog: each prescription layer with its rate table, the variety locator with its
        // aliases, and each layer's grid in <fileName>.fdShape / .fdData.
        static void WriteCatalog(string folder, FieldExportCatalog c)
        {
            VarietyLocatorLayer vl = c.VarietyLocatorLayer;
            Xml(Path.Combine(folder, "ExportOnly.SpatialCatalog"), w =>
            {
                w.WriteStartElement("SpatialCatalog", ExportNs);
                w.WriteStartElement("SpatialItems");
                foreach (PrescriptionLayer layer in c.PrescriptionLayers)
                {
                    Item(w, "PrescriptionLayer", layer);
                    PrescriptionDataValue d = layer.PrescriptionDataValue;
                    w.WriteStartElement("PrescriptionDataValue");
                    Attr(w, "cropInputRef", d.CropInput);
                    Attr(w, "sourceUOM", d.SourceUOM);
                    foreach (KeyValuePair<byte, double> rate in d.RateValues)
                    {
                        w.WriteStartElement("ValueLookup");
                        Attr(w, "encodedValue", rate.Key);
                        Attr(w, "value", rate.Value);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                    WriteGrid(Path.Combine(folder, layer.FileName), layer.PrescriptionRasterLayer, d.SpatialValue);
                }
                if (vl != null)
                {
                    Item(w, "VarietyLocatorLayer", vl);
                    w.WriteStartElement("VarietyDataValue");
                    foreach (KeyValuePair<byte, Guid> alias in vl.VarietyDataValue.CropInputAliases)
                    {
                        w.WriteStartElement("CropInputAlias");
                        Attr(w, "encodedValue", alias.Key);
                        Attr(w, "cropInputRef", alias.Value);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                    WriteGrid(Path.Combine(folder, vl.FileName), vl.VarietyRasterLayer, vl.VarietyDataValue.SpatialValue);
                }
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        // <name>.fdShape: 32 bytes of signature, Int32 row count, Int32 cells per row, then the doubles south latitude,
        // north latitude, east longitude, west longitude (little-endian). <name>.fdData: the same header padded to
        // 80 bytes, then one byte per cell, north row first, west to east; 255 is out of field.
        static void WriteGrid(string path, DefRasterGridLayer grid, ISpatialValue value)
        {
            byte[] header;
            using (MemoryStream m = new MemoryStream())
            using (BinaryWriter h = new BinaryWriter(m))
            {
                byte[] signature = Encoding.ASCII.GetBytes("RCD prescription grid");
                h.Write(signature);
                h.Write(new byte[32 - signature.Length]);
                h.Write(grid.Height);
                h.Write(grid.Width);
                h.Write(grid.Extent.South.SourceValue);
                h.Write(grid.Extent.North.SourceValue);
                h.Write(grid.Extent.East.SourceValue);
                h.Write(grid.Extent.West.SourceValue);
                h.Flush();
                header = m.ToArray();
            }
            File.WriteAllBytes(path + ".fdShape", header);
            byte[] data = new byte[80 + grid.Width * grid.Height];
            header.CopyTo(data, 0);
            ISpatialValueInt32 cells = (ISpatialValueInt32)value;
            for (int y = 0; y < grid.Height; y++)
                for (int x = 0; x < grid.Width; x++)
                {
                    grid.SetCurrentCell(x, y);
                    data[80 + y * grid.Width + x] = (byte)cells.Value;
                }
            File.WriteAllBytes(path + ".fdData", data);
        }
    }
}
