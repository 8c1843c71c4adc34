/*
 * Reads the card1 data through eicSetupReader and checks the records, geometry and error handling
 * that result. It reads both by the host's path (LoadDeviceProperties, ValidateFolder, then
 * ReadFiles into a foSummaryLoader) and by ReadSetupFile directly. Further tests copy guidance
 * lines between field folders, which needs a spatial catalog in each. Tests that change files work
 * on a fresh copy of the card.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.eicSub2404;
using Xunit;

namespace eicSub2404.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Keys of the card's two fields: Field1 has a boundary and Field2 has none.
        /// </summary>
        const string Field1 = "e1000000-0000-0000-0000-000000000001", Field2 = "e1000000-0000-0000-0000-000000000002";

        /// <summary>
        /// Created by class name, as the host would create it.
        /// </summary>
        static eicSetupReader Reader() { return (eicSetupReader)Common.CreateObject("eicSub2404.eicSetupReader"); }

        [Fact]
        public void SetupJobReadsTheCardIntoTheHostsRecords()
        {
            string card = TestSupport.CopyCard("card1");
            eicDescriptions catalog = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            IfoFODD reader = catalog.InstantiateFODD("GS2SetupReader");
            foDeviceLoader device = new foDeviceLoader();
            Assert.True(reader.LoadDeviceProperties(device));
            // Given the card root, ValidateFolder registers exactly one file, keyed Setup; given
            // the RCD folder instead, it fails.
            Assert.True(reader.ValidateFolder(device, card, new foCallBack()));
            IfoFile file = device.Device.Files.Cast<IfoFile>().Single();
            Assert.Equal("Setup", file.Key);
            Assert.True(File.Exists(file.FullPath));

            foSummaryLoader loader = (foSummaryLoader)Common.CreateObject("FODM.foSummaryLoader");
            Assert.True(reader.ReadFiles(loader, device.Device.Files, new foCallBack()));
            IfoSummary3 s = loader.Summary;

            IfoDomain home = s.Domains[Field1], river = s.Domains[Field2];
            Assert.Equal(FODM_DomainTypes.FODM_DOMAIN_FIELD, home.DomainType);
            // Farm and client are reached by following Parent links up from the field.
            Assert.Equal("North", home.Parent.Name);
            Assert.Equal(FODM_DomainTypes.FODM_DOMAIN_CLIENT, home.Parent.Parent.DomainType);
            Assert.Equal("Smith Farms", home.Parent.Parent.Name);
            Assert.Equal("Jones Ag", river.Parent.Parent.Name);
            Assert.Equal(40, home.ReportedArea.Value, 6);
            // Without a boundary, a field reports zero area and an empty WKT string.
            Assert.Equal(0.0, river.ReportedArea.Value);
            Assert.Equal("", river.BoundaryWKT);
            Assert.Equal(1, ((eicSetupReader)reader).RxReaders.Count);

            // A crop is keyed "C:" plus its legacy ID, and its commodity "P:" plus the same ID.
            // Commodities is indexed from 1, and its entry is the same object as the one in
            // Products.
            IfoCrop corn = s.Crops["C:6"];
            Assert.Equal("6", corn.Properties["DeereLegacyID"].Value);
            IfoProduct commodity = corn.Commodities[1];
            Assert.Same(s.Products["P:6"], commodity);
            Assert.Equal(FODM_ProductTypes.FODM_ProductType_Commodity, commodity.ProductType);
            Assert.Equal(15.5, ((ImpsCommodityUOM)commodity.AppUOM).TargetMC);
            IfoProduct seed = s.Products["a1000000-0000-0000-0000-000000000003"];
            Assert.Equal(FODM_ProductTypes.FODM_ProductType_Seed, seed.ProductType);
            // A seed's SubType holds its crop's key.
            Assert.Equal("C:23", seed.SubType);

            Assert.Equal(new[] { "Spring Planting", "Harvest 2026" }, s.Tasks.Select(t => t.Name));
            Assert.Equal("Ann Driver", s.Operators.Single().Name);
            // Machines are also indexed from 1.
            IfoMachine tractor = s.Machines[1], planter = s.Machines[2];
            Assert.True(tractor.IsPowered && !planter.IsPowered);
            Assert.Equal("Tractor", tractor.SubType);
            Assert.Equal("Planter", planter.SubType);

            IfoProduct uan = s.Products["fb000000-0000-0000-0000-000000000001"], granular = s.Products["cb000000-0000-0000-0000-000000000002"];
            Assert.Equal(FODM_ProductTypes.FODM_ProductType_Fertilizer, uan.ProductType);
            Assert.Equal(FODM_ProductForms.FODM_ProductForm_Liquid, uan.ProductForm);
            Assert.Equal("Nitrogen", uan.SubType);
            Assert.Equal(MPS_UOM_Units.MPS_UOM_LitresPerHectare, uan.AppUOM.Unit);
            Assert.Equal(MPS_UOM_Units.MPS_UOM_Kilograms, granular.AppUOM.Numerator);
            Assert.Equal(FODM_ProductTypes.FODM_ProductType_Chemical, granular.ProductType);
            Assert.Equal(FODM_ProductForms.FODM_ProductForm_Dry, granular.ProductForm);
            Assert.Equal("Herbicide", s.Products["cb000000-0000-0000-0000-000000000001"].SubType);

            // The ring ends at the point where it starts, and the numbers use a dot as the decimal
            // separator.
            Assert.Equal("POLYGON((-93.5 42.1,-93.49 42.1,-93.49 42.11,-93.5 42.11,-93.5 42.1))", home.BoundaryWKT);
        }

        [Fact]
        public void VarietiesTakeTheirBrandAndCropsWithoutIdOrOtherMaterialsAreSkipped()
        {
            // Reads the data folder's file in place, since this test changes nothing.
            IfoSummary3 s = Reader().ReadSetupFile(Path.Combine(TestSupport.DataFolder, "card1", "RCD", "setup.fds"));
            // The first variety's name is prefixed with a brand; the second's is not.
            Assert.Equal("Acme X100", s.Products["a1000000-0000-0000-0000-000000000001"].Name);
            Assert.Equal("Y200", s.Products["a1000000-0000-0000-0000-000000000002"].Name);
            Assert.Equal(new[] { "Corn", "Soybeans" }, s.Crops.Select(c => c.Name));
            // Skipped materials leave no product, so the indexer gives null, and nine products
            // remain.
            Assert.Null(s.Products["a1000000-0000-0000-0000-000000000004"]);
            Assert.Null(s.Products["fb000000-0000-0000-0000-000000000003"]);
            Assert.Equal(9, s.Products.Count);
        }

        [Fact]
        public void BoundaryWktClosesEachRingAndWritesInvariantNumbers()
        {
            string card = TestSupport.CopyCard("card1");
            // Adds a second part to the first field's boundary file: a "part" line and four points
            // whose last repeats the first.
            File.AppendAllText(Path.Combine(card, "RCD", Field1, "boundary.fdBoundary"), "part\n-93.498 42.102\n-93.495 42.102\n-93.495 42.105\n-93.498 42.102\n");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator, yet the WKT must keep dots.
            // The finally restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                IfoSummary3 s = Reader().ReadSetupFile(Path.Combine(card, "RCD", "setup.fds"));
                // The appended part becomes a second ring after the outer one.
                Assert.Equal("POLYGON((-93.5 42.1,-93.49 42.1,-93.49 42.11,-93.5 42.11,-93.5 42.1),(-93.498 42.102,-93.495 42.102,-93.495 42.105,-93.498 42.102))", s.Domains[Field1].BoundaryWKT);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void SetupReadFailsWithoutASelectedFileOrOnADuplicateFertilizerType()
        {
            string card = TestSupport.CopyCard("card1");
            eicSetupReader reader = Reader();
            foDeviceLoader device = new foDeviceLoader();
            // The RCD folder is not a card root, so validation fails and no file is added.
            Assert.False(reader.ValidateFolder(device, Path.Combine(card, "RCD"), new foCallBack()));
            Assert.Empty(device.Device.Files);
            // A missing setup file gives null rather than an exception.
            Assert.Null(reader.ReadSetupFile(Path.Combine(card, "missing.fds")));

            // The callback may be null.
            Assert.True(reader.ValidateFolder(device, card, null));
            // With no file selected, ReadFiles reports failure and loads nothing.
            foreach (IfoFile file in device.Device.Files) file.Selected = false;
            foSummaryLoader unread = new foSummaryLoader();
            Assert.False(reader.ReadFiles(unread, device.Device.Files, null));
            Assert.Equal(0, unread.Summary.Domains.Count);

            string setup = Path.Combine(card, "RCD", "setup.fds");
            string type = "<FertilizerType erid=\"fa000000-0000-0000-0000-000000000001\" name=\"Nitrogen\" />";
            // Doubles the element that declares the Nitrogen fertilizer type.
            File.WriteAllText(setup, File.ReadAllText(setup).Replace(type, type + type));
            foSummaryLoader loader = new foSummaryLoader();
            // Reading fails, but the loader keeps what it already has: both machines are there,
            // while the UAN product of that type is not.
            Assert.False(reader.ReadSetupIntoLoader(loader, setup));
            Assert.Equal(2, loader.Summary.Machines.Count);
            Assert.Null(loader.Summary.Products["fb000000-0000-0000-0000-000000000001"]);
        }

        [Fact]
        public void GuidanceLinesAreReadAndWrittenInACatalogWithoutNamespaces()
        {
            string rcd = Path.Combine(TestSupport.CopyCard("card1"), "RCD");
            string from = Path.Combine(rcd, Field1), to = Path.Combine(rcd, Field2);
            // The destination catalog has no xmlns and already holds "Old AB".
            File.WriteAllText(Path.Combine(to, "ImportExport.SpatialCatalog"), "<SpatialCatalog><SpatialItems><ABLine name=\"Old AB\" /></SpatialItems></SpatialCatalog>");
            eicSetupReader reader = Reader();
            Assert.True(reader.GuidanceLinesExist(to));
            Assert.True(reader.CopyGuidanceLines(from, to));
            // Copied lines go in front of the destination's existing ones.
            Assert.Equal(new[] { "East AB", "Creek Curve", "Pivot", "Old AB" }, TestSupport.CatalogItemNames(to));
        }

        [Fact]
        public void APrescriptionCatalogThatFailsToLoadIsLeftFree()
        {
            string card = TestSupport.CopyCard("card1");
            string catalog = Path.Combine(card, "RCD", Field1, "ExportOnly.SpatialCatalog");
            // A catalog that isn't XML makes the whole read return null.
            File.WriteAllText(catalog, "not xml");
            Assert.Null(Reader().ReadSetupFile(Path.Combine(card, "RCD", "setup.fds")));
            // Rewriting the file succeeds only if the reader released it after the failed load.
            File.WriteAllText(catalog, "");
        }

        [Fact]
        public void AnEmptyElementReadsAsTheDefault()
        {
            XmlDocument crop = new XmlDocument();
            crop.LoadXml("<Crop><Weight /></Crop>");
            // An empty element counts as absent, so the default 56.0 is returned.
            Assert.Equal(56.0, Common.XML_ValueFromElement("Weight", crop.DocumentElement, 56.0));
        }

        [Fact]
        public void GuidanceJobCopiesLinesToTheTopOfTheDestination()
        {
            string rcd = Path.Combine(TestSupport.CopyCard("card1"), "RCD");
            string from = Path.Combine(rcd, Field1), to = Path.Combine(rcd, Field2);
            eicSetupReader reader = Reader();
            // Copying needs guidance lines in the source and a catalog, as MapExists checks, in
            // the destination.
            Assert.True(reader.GuidanceLinesExist(from) && reader.MapExists(to));
            Assert.True(reader.CopyGuidanceLines(from, to));

            Assert.Equal(new[] { "East AB", "Creek Curve", "Pivot", "Old AB" }, TestSupport.CatalogItemNames(to));
            // The curve's shape file arrives with the same text.
            Assert.Equal(File.ReadAllText(Path.Combine(from, "Curve1.fdShape")), File.ReadAllText(Path.Combine(to, "Curve1.fdShape")));
        }

        [Fact]
        public void GuidanceCopyNeedsLinesAndBothCatalogsAndKeepsFilesInsideTheFolders()
        {
            string card = TestSupport.CopyCard("card1");
            string from = Path.Combine(card, "RCD", Field1), to = Path.Combine(card, "RCD", Field2);
            string empty = Path.Combine(card, "empty"), other = Path.Combine(card, "other", "field");
            Directory.CreateDirectory(empty);
            // A catalog with a namespace but no items holds no guidance lines.
            File.WriteAllText(Path.Combine(empty, "ImportExport.SpatialCatalog"), "<SpatialCatalog xmlns=\"urn:x\"><SpatialItems /></SpatialCatalog>");
            eicSetupReader reader = Reader();
            Assert.False(reader.GuidanceLinesExist(empty));
            Assert.False(reader.CopyGuidanceLines(empty, to));
            // The card root has no catalog, so it can be neither destination nor source.
            Assert.False(reader.MapExists(card));
            Assert.False(reader.CopyGuidanceLines(from, card));
            Assert.False(reader.CopyGuidanceLines(card, to));

            // A curved line named "..\outside.fdShape" must not be read or written outside the field folders.
            string catalog = Path.Combine(from, "ImportExport.SpatialCatalog");
            File.WriteAllText(catalog, File.ReadAllText(catalog).Replace("Curve1.fdShape", "..\\outside.fdShape"));
            // A file at the place the relative name reaches from the source field folder.
            File.WriteAllText(Path.Combine(card, "RCD", "outside.fdShape"), "x");
            // A destination one level deeper, whose parent folder is card/other.
            TestSupport.CopyFolder(to, other);
            Assert.True(reader.CopyGuidanceLines(from, other));
            // Nothing is written at card/other/outside.fdShape, where the relative name would lead
            // from the destination.
            Assert.False(File.Exists(Path.Combine(card, "other", "outside.fdShape")));
            // The three copied items plus "Old AB" are still listed, the renamed curve among them.
            Assert.Equal(4, TestSupport.CatalogItemNames(other).Length);
        }
    }
}
