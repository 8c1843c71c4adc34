/*
 * Round-trips card setups through the publisher and the setup reader, and checks the files the
 * publisher writes. Most tests read card1 with ReadSetup, sometimes add a prescription, and
 * publish into a new folder. They then read the result back or convert its prescription layers,
 * and compare records through List projections. Publish fixes firmware, boundary export and
 * guidance preservation, and it fails the test unless publishing returns true, so tests that
 * expect a failure call Publisher instead. The per-user registry key is the one piece of state
 * shared across tests: the constructor snapshots and clears it, and Dispose restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.eicSub2404;
using Xunit;

namespace eicSub2404.Tests
{
    /// <summary>
    /// Jobs "publish" and "prescriptions": eicWriter publishing to a card, eicSetupReader reading it back, eicRxReader(s)
    /// converting its prescription layers to shapefiles. Each test starts from the publisher's default settings and
    /// puts the user's saved settings back afterwards.
    /// </summary>
    public class PublishTests : IDisposable
    {
        /// <summary>
        /// Per-user registry key holding the publisher's saved settings; the mask test looks in it
        /// for a GridSize value.
        /// </summary>
        const string SettingsKey = @"Software\VB And VBA Program Settings\FODM\TorraNorGS2\RxExport";
        /// <summary>
        /// Null when the key did not exist before the test, so Dispose then leaves it deleted
        /// instead of creating an empty one.
        /// </summary>
        readonly Dictionary<string, object> _savedSettings;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It copies the
        /// key's own values, not those of its subkeys, and then deletes the whole tree. The false
        /// argument makes the deletion a no-op when the key is absent.
        /// </summary>
        public PublishTests()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                _savedSettings = key == null ? null : key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        }

        /// <summary>
        /// Deletes whatever the test wrote first, so values added during the test don't survive
        /// beside the restored ones, and then writes back each snapshotted value.
        /// </summary>
        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            if (_savedSettings != null)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                    foreach (KeyValuePair<string, object> value in _savedSettings) key.SetValue(value.Key, value.Value);
        }

        /// <summary>
        /// A card keeps its setup at RCD\setup.fds under the card root, which is also the folder
        /// the publisher is given as its output path.
        /// </summary>
        static IfoSummary3 ReadSetup(string card)
        {
            return new eicSetupReader().ReadSetupFile(card + "\\RCD\\setup.fds");
        }

        /// <summary>
        /// Built through the catalog, as the host does, so this is the publisher registered as
        /// GS2Publisher. Each call gets a fresh callback object, and the publisher writes its RCD
        /// folder beneath the given path.
        /// </summary>
        static IfoPublisher Publisher(string card)
        {
            IfoPublisher publisher = ((eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions")).InstantiatePublisher("GS2Publisher");
            publisher.OutputPath = card;
            publisher.CallBack = new foCallBack();
            return publisher;
        }

        /// <summary>
        /// Property values are strings, so preserveGuidance is passed as "True" or "False". The
        /// fpmRx mask includes prescriptions, as the mask test shows by taking that flag out. The
        /// returned ResultXML is the message log that tests search with Contains.
        /// </summary>
        static string Publish(IfoSummary3 summary, string card, string preserveGuidance = "True")
        {
            IfoPublisher publisher = Publisher(card);
            publisher.Properties["Firmware"].Value = "GS2 3.3 (2010 Summer Bundle)";
            publisher.Properties["ExportBoundaries"].Value = "True";
            publisher.Properties["PreserveGuidance"].Value = preserveGuidance;
            Assert.True(publisher.Publish(summary, FODM_PublishMasks.fpmRx, 0));
            return publisher.ResultXML;
        }

        /// <summary>
        /// Convert.ToString turns each projection into text, with null becoming an empty string, so
        /// two summaries compare element by element, in order, with one Assert.Equal.
        /// </summary>
        static string[] List<T>(IEnumerable<T> items, Func<T, object> text)
        {
            return items.Select(i => Convert.ToString(text(i))).ToArray();
        }

        [Fact]
        public void SetupPublishedToACardReadsBackTheSame()
        {
            // Summary a comes from the card1 copy, and summary b is read back from the new folder
            // after publishing.
            IfoSummary3 a = ReadSetup(TestSupport.CopyCard("card1"));
            string card = TestSupport.NewFolder();
            string result = Publish(a, card);
            Assert.Contains("2 fields were written to the card", result);
            Assert.Contains("3 varieties were written to the card", result);
            Assert.DoesNotContain("<Error>", result);
            IfoSummary3 b = ReadSetup(card);

            // Area and boundary text are part of each domain's line, so geometry must survive the
            // trip exactly, not just the names.
            Func<IfoDomain, object> domain = d => d.Key + " " + d.Name + " " + d.DomainType + " " + d.ReportedArea.Value + " " + d.BoundaryWKT;
            Assert.Equal(List(a.Domains, domain), List(b.Domains, domain));
            Assert.Contains("POLYGON((-93.5 42.1,", b.Domains["e1000000-0000-0000-0000-000000000001"].BoundaryWKT);
            Func<IfoCrop, object> crop = c => c.Name + " " + c.Properties["DeereLegacyID"].Value;
            Assert.Equal(List(a.Crops, crop), List(b.Crops, crop));
            // Varieties keep their erids; they go under the "All Varieties" brand, whose name the reader puts first.
            Func<IfoProduct, object> product = p => p.Key + " " + p.ProductType + " " + p.ProductForm + " " + (p.ProductType == FODM_ProductTypes.FODM_PROD_SEED ? "" : p.Name);
            // Commodities are left out of both lists. Seeds are compared without their names,
            // because b's names carry the brand prefix checked just below.
            IEnumerable<IfoProduct> productsA = a.Products.Where(p => p.ProductType != FODM_ProductTypes.FODM_ProductType_Commodity);
            Assert.Equal(List(productsA, product), List(b.Products.Where(p => p.ProductType != FODM_ProductTypes.FODM_ProductType_Commodity), product));
            Assert.Contains("All Varieties Acme X100", List(b.Products, p => p.Name));
            Assert.Equal(List(a.Operators, o => o.Key + " " + o.Name), List(b.Operators, o => o.Key + " " + o.Name));
            Func<IfoMachine, object> machine = m => m.Key + " " + m.Name + " " + m.IsPowered + " " + m.SubType;
            Assert.Equal(List(a.Machines, machine), List(b.Machines, machine));
            Assert.Equal(List(a.Tasks, t => t.Key + " " + t.Name), List(b.Tasks, t => t.Key + " " + t.Name));
        }

        [Fact]
        public void PublishedGridConvertsToAShapefileWithItsRates()
        {
            // The host's 2 x 2 grid of UAN 28 over the first field, its north-east cell out of field.
            IfoSummary3 summary = ReadSetup(TestSupport.CopyCard("card1"));
            // The liquid UAN product; its application unit is passed below as the rate unit.
            IfoProduct uan = summary.Products["fb000000-0000-0000-0000-000000000001"];
            double width = 0, height = 0;
            // Projects the grid's north-west and south-east corners and returns its width and
            // height by ref. Halving each gives the size of one cell of the 2 x 2 grid.
            new foFactory().ProjectLLtoXY(-93.5, 42.11, -93.49, 42.1, ref width, ref height);
            // Two columns and two rows on the first field's key, anchored at longitude -93.5,
            // latitude 42.11, the grid's north-west corner.
            IfoRxSurface rx = summary.Rxs.CreateRxSurface("Rx:" + uan.Key, uan.Name, "e1000000-0000-0000-0000-000000000001", "", 2, 2,
                width / 2, height / 2, -93.5, 42.11);
            IfoRxValue rate = rx.CreateValue("Rate", uan.Name, FODM_RxTypes.FODM_RX_PRODUCT, uan.Key, 2, uan.AppUOM.Unit, 0, 0,
                FODM_CellValueMethods.CVM_Nearest, true);
            // and a variety locator: cell number 1 stands for the variety X100
            foRxValue variety = (foRxValue)rx.CreateValue("Variety", "Variety", FODM_RxTypes.RT_Nominal, "", 0, 0, 0, 0,
                FODM_CellValueMethods.CVM_Nearest, true);
            // Locator value 1 maps to the variety key, which the spatial catalog later records as
            // a CropInputAlias.
            variety.AddIndex(1, "a1000000-0000-0000-0000-000000000001");
            // Initialize comes before the cell loop, and each cell is then changed inside an Edit
            // and Update pair.
            rx.Initialize();
            // Cell i is column i % 2 and row i / 2, giving 100 at (0,0), 0 at (1,0), 140 at (0,1)
            // and 100.5 at (1,1). The zero rate marks (1,0), the north-east cell, as out of field.
            double[] rates = { 100, 0, 140, 100.5 };
            for (int cell = 0; cell < rates.Length; cell++)
            {
                rx.MoveToCell(cell % 2, cell / 2);
                rx.Edit();
                rx.IsOutOfField = rates[cell] == 0;
                rate.Value = rates[cell];
                variety.Value = 1;
                rx.Update();
            }
            string card = TestSupport.NewFolder();
            Publish(summary, card);
            eicSetupReader reader = new eicSetupReader();
            reader.ReadSetupFile(card + "\\RCD\\setup.fds");
            Assert.Equal(1, reader.RxReaders.ConvertToShapefiles());
            eicRxReader layer = null;
            foreach (eicRxReader one in reader.RxReaders) layer = one;
            // the rate table is per acre in the product's own unit (litres per hectare gives litres per acre)
            string catalog = File.ReadAllText(layer.Folder.Replace('\\', '/') + "/ExportOnly.SpatialCatalog");
            Assert.Contains("sourceUOM=\"l1ac-1\"", catalog);
            Assert.Contains("<CropInputAlias encodedValue=\"1\" cropInputRef=\"a1000000-0000-0000-0000-000000000001\" />", catalog);
            // After the first 80 bytes there is one byte per cell in the loop's order: the
            // out-of-field second cell reads 255, and the other three hold locator value 1.
            Assert.Equal(new byte[] { 1, 255, 1, 1 }, File.ReadAllBytes(layer.Folder.Replace('\\', '/') + "/VarietyLocator.fdData").Skip(80));
            // A second conversion to an explicit folder and base name, checked below alongside the
            // file that ConvertToShapefiles already wrote at the layer's FullPath.
            Assert.True(layer.ConvertToShapefile(card + "\\Shapes", "one"));

            foreach (string shapefile in new[] { layer.FullPath + ".shp", card + "/Shapes/one.shp" })
            {
                Feature[] cells = Shapefile.ReadAllFeatures(shapefile.Replace('\\', '/'));
                // The in-field cells row by row; 100.5 is within 1% of 100 and shares its rate table slot.
                Assert.Equal(new[] { 100.0, 140, 100 }, cells.Select(c => (double)c.Attributes["Value"]));
                Envelope extent = new Envelope();
                foreach (Feature cell in cells) extent.ExpandToInclude(cell.Geometry.EnvelopeInternal);
                // Rounding to 9 places absorbs floating-point error. The three in-field cells
                // still span the whole grid because the north-west and south-east cells are among
                // them.
                Assert.Equal(new[] { -93.5, 42.1, -93.49, 42.11 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY }.Select(v => Math.Round(v, 9)));
                // The first feature is the north-west cell, since its centroid lies west of
                // -93.495 and north of 42.105, the grid's midlines; so rows run from the north.
                Assert.True(cells[0].Geometry.Centroid.X < -93.495 && cells[0].Geometry.Centroid.Y > 42.105);
            }
        }

        // card1's setup with a polygon prescription of UAN 28 over the west half of its first field.
        static IfoSummary3 SetupWithZones()
        {
            IfoSummary3 summary = ReadSetup(TestSupport.CopyCard("card1"));
            // A polygon prescription keyed "Zones" on the first field; its single value gives each
            // record's rate in gallons of the UAN product.
            foRxPoly zones = new foRxPoly("Zones", "N zones", "e1000000-0000-0000-0000-000000000001");
            zones.CreateValue("N", "UAN 28", FODM_RxTypes.FODM_RX_PRODUCT, "fb000000-0000-0000-0000-000000000001", MPS_UOM_Units.MPS_UOM_gal, 0, 0);
            // One closed ring from longitude -93.5 to -93.495 over the field's full height, with
            // rate 50.
            zones.AddRecord("POLYGON((-93.5 42.1,-93.495 42.1,-93.495 42.11,-93.5 42.11,-93.5 42.1))", 50);
            ((foRxs)summary.Rxs).Add(zones.Key, zones);
            return summary;
        }

        [Fact]
        public void PolygonPrescriptionIsPublishedAsAGridOfTheGridSize()
        {
            IfoSummary3 summary = SetupWithZones();
            string card = TestSupport.NewFolder();
            // Publishing must turn the polygons into a grid layer that the reader can convert like
            // any other.
            Assert.Contains("Prescription exported successfully", Publish(summary, card));

            eicSetupReader reader = new eicSetupReader();
            reader.ReadSetupFile(card + "\\RCD\\setup.fds");
            reader.RxReaders.ConvertToShapefiles();
            // The converted layer appears in the field's folder as UAN 28.shp.
            Feature[] cells = Shapefile.ReadAllFeatures(card + "/RCD/e1000000-0000-0000-0000-000000000001/UAN 28.shp");
            Envelope cell = cells[0].Geometry.EnvelopeInternal;
            // 30 m, the publisher's default grid size.
            Assert.Equal(30, cell.Height * 6378137 * Math.PI / 180, 6);
        }

        [Fact]
        public void WhatCannotBePublishedIsSkippedWithAWarning()
        {
            foSummaryLoader loader = new foSummaryLoader();
            // A farm listed before its client, and a field of that farm.
            loader.AddDomainEx("F1", "Early Farm", FODM_DomainTypes.FODM_DOMAIN_FARM, "C1", "", "");
            loader.AddDomainEx("X1", "Early Field", FODM_DomainTypes.FODM_DOMAIN_FIELD, "F1", "", "");
            loader.AddDomainEx("C1", "Client", FODM_DomainTypes.FODM_DOMAIN_CLIENT, "", "", "");
            loader.AddDomainEx("F2", "Farm", FODM_DomainTypes.FODM_DOMAIN_FARM, "C1", "", "");
            loader.AddDomainEx("X2", "Field", FODM_DomainTypes.FODM_DOMAIN_FIELD, "F2", "", "");
            // Neither "Maize Blend" nor "Mystery" is a crop name gsCrops knows; Maize Blend's commodity is.
            mpsUOMFactory units = new mpsUOMFactory();
            loader.AddProductEx("P1", "Corn", "", units.GetCommodityUOM(MPS_UOM_Units.MPS_UOM_Kilograms, MPS_UOM_Units.MPS_UOM_Bushels, 25.4, 15, true, false),
                FODM_ProductTypes.FODM_ProductType_Commodity, FODM_ProductForms.FODM_ProductForm_Dry, null);
            loader.AddCrop("C:1", "Maize Blend", "");
            loader.AddCommodityToCrop("C:1", "P1");
            loader.AddCrop("C:2", "Mystery", "");
            // Mixes of water and a herbicide, one exported and one not (its form is not valid).
            ImpsUOM gal = units.GetUOM2(MPS_UOM_Units.MPS_UOM_gal);
            IfoProduct water = loader.AddProductEx("W", "Water", "", gal, FODM_ProductTypes.FODM_PROD_CARRIER, FODM_ProductForms.FODM_PROD_FORM_LIQUID, null);
            IfoProduct herbicide = loader.AddProductEx("H", "Glyphos", "", gal, FODM_ProductTypes.FODM_PROD_HERBICIDE, FODM_ProductForms.FODM_PROD_FORM_LIQUID, null);
            IfoProduct powder = loader.AddProductEx("O", "Odd Powder", "", gal, FODM_ProductTypes.FODM_PROD_HERBICIDE, FODM_ProductForms.FODM_PROD_FORM_INVALID, null);
            powder.GUID = Guid.NewGuid().ToString();
            // Each mix is 20 gallons: an 18-gallon water carrier plus 2 gallons of the part, keyed
            // "M" plus the part's key (MH and MO).
            foreach (IfoProduct part in new[] { herbicide, powder })
            {
                IfoProduct mix = loader.AddProductEx("M" + part.Key, part.Name + " Mix", "", gal, FODM_ProductTypes.FODM_PROD_MIX,
                    FODM_ProductForms.FODM_PROD_FORM_LIQUID, units.GetUOMValue3(MPS_UOM_Units.MPS_UOM_gal, 20));
                mix.MixElements.Carrier = mix.MixElements.Create(water, units.GetUOMValue3(MPS_UOM_Units.MPS_UOM_gal, 18));
                mix.MixElements.Create(part, units.GetUOMValue3(MPS_UOM_Units.MPS_UOM_gal, 2));
            }
            string card = TestSupport.NewFolder();
            string result = Publish(loader.Summary, card);

            Assert.Contains("Farm without client", result);
            Assert.Contains("Field without farm", result);
            Assert.Contains("Crop Mystery skipped.", result);
            // Odd Powder's mix loses its element, and the file read below shows that only the
            // Glyphos mix reaches the card.
            Assert.Contains("Product mix element was not included as a product in the export", result);
            IfoSummary3 b = ReadSetup(card);
            Assert.Equal(new[] { "Client", "Farm", "Field" }, List(b.Domains, d => d.Name));
            Assert.Equal(new[] { "Maize Blend" }, List(b.Crops, c => c.Name));
            // Crop indexes start at 1, so this is Maize Blend, which takes legacy ID 6 through its
            // Corn commodity.
            Assert.Equal("6", b.Crops[1].Properties["DeereLegacyID"].Value);
            XNamespace ns = "urn:schemas-johndeere-com:RCD:Setup";
            // Single fails unless exactly one ProductMix element was written, and that mix's
            // component must point at the herbicide by its GUID.
            XElement goodMix = XDocument.Load(card + "/RCD/setup.fds").Descendants(ns + "ProductMix").Single();
            Assert.Equal("Glyphos Mix", (string)goodMix.Attribute("name"));
            Assert.Equal(herbicide.GUID, (string)goodMix.Element(ns + "ProductMixComponent").Attribute("productRef"));
        }

        [Fact]
        public void PublishKeepsTheCardsGuidanceLinesWhenAskedTo()
        {
            // A card with guidance lines on both fields gets the setup of a card like it.
            string card = TestSupport.CopyCard("card1");
            // The setup comes from a second copy, so the card being written to is separate from
            // the one the setup was read from.
            IfoSummary3 summary = ReadSetup(TestSupport.CopyCard("card1"));
            // PreserveGuidance "True" keeps the three guidance items ahead of the boundary written
            // by ExportBoundaries, and the second field keeps its own line.
            Assert.DoesNotContain("<Error>", Publish(summary, card));
            Assert.Equal(new[] { "East AB", "Creek Curve", "Pivot", "Boundary" }, TestSupport.CatalogItemNames(card + "/RCD/e1000000-0000-0000-0000-000000000001"));
            Assert.Equal(new[] { "Old AB", "Boundary" }, TestSupport.CatalogItemNames(card + "/RCD/e1000000-0000-0000-0000-000000000002"));
            // Preserving also keeps the curve's shape file beside the catalog.
            Assert.True(File.Exists(card + "/RCD/e1000000-0000-0000-0000-000000000001/Curve1.fdShape"));

            // With "False" the same card is rewritten, and only the boundary item is left.
            Publish(summary, card, "False");
            Assert.Equal(new[] { "Boundary" }, TestSupport.CatalogItemNames(card + "/RCD/e1000000-0000-0000-0000-000000000001"));
        }

        [Fact]
        public void UnknownFirmwareOrAnOutputPathThatIsAFileMakesPublishThrow()
        {
            string card = TestSupport.CopyCard("card1");
            IfoPublisher publisher = Publisher(TestSupport.NewFolder());
            // Firmware the publisher doesn't recognize. Assert.Throws matches the exact type, so
            // Publish throws a plain Exception.
            publisher.Properties["Firmware"].Value = "GS2 4.0";
            Assert.Throws<Exception>(() => publisher.Publish(ReadSetup(card), FODM_PublishMasks.fpmRx, 0));
            // A new publisher starts with the value set on the first one, even though that Publish
            // threw, so the setting persists between publishers.
            Assert.Equal("GS2 4.0", Publisher(card).Properties["Firmware"].Value);

            // An output path that is a file: the publisher says why it cannot write there.
            string file = TestSupport.NewFolder();
            // The new path is made a file, so the publisher can't create folders under it.
            File.WriteAllText(file, "");
            publisher = Publisher(file);
            // A firmware the publisher accepts, so the only failure left is the output path.
            publisher.Properties["Firmware"].Value = "GS2 3.3";
            // The cause arrives as the InnerException, an IOException.
            Assert.IsType<IOException>(Assert.Throws<Exception>(() => publisher.Publish(ReadSetup(card), FODM_PublishMasks.fpmRx, 0)).InnerException);
        }

        [Fact]
        public void AMaskWithoutPrescriptionsPublishesResourcesOnly()
        {
            IfoSummary3 summary = SetupWithZones();
            string card = TestSupport.NewFolder();
            eicWriter publisher = (eicWriter)Publisher(card);
            // The two-argument overload on eicWriter, with a mask of every flag except fpmRx.
            Assert.True(publisher.Publish(summary, FODM_PublishMasks.fpmALL & ~FODM_PublishMasks.fpmRx));

            Assert.DoesNotContain("Prescription", publisher.ResultXML);
            Assert.False(File.Exists(card + "/RCD/e1000000-0000-0000-0000-000000000001/ExportOnly.SpatialCatalog"));
            // The key exists after publishing, since GetValue on a null key would throw, but it
            // holds no GridSize value.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                Assert.Null(key.GetValue("GridSize"));
        }
    }
}
