/*
 * Tests the as-applied import and the brand fix-up on the "logs" card from TestSupport.CopyCard.
 * Read drives the GS2App driver through its load, validate and read calls, and most Facts then
 * check what the resulting summary holds: regions, products, sites, machine geometry, mix shares
 * and operators. The last Fact calls BrandSourceNodeFixUp and checks the Brand elements it writes
 * into the card's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using TorraNor.COM.FODM;
using TorraNor.FODDs.eicSub2404;
using Xunit;

namespace eicSub2404.Tests
{
    // The as-applied import (eicApp) and the brand fix-up on tests/data/logs. app.fdl holds block 1 (region 6:
    // seeding with two meters, spraying a mix) and block 2 (region 7: two seeding operations, zero interval).
    public class AppTests
    {
        /// <summary>
        /// The calls run in a set order: load the device properties, validate the card folder, then
        /// read the device's files. ValidateFolder fills device.Device.Files, and ReadFiles reads
        /// from that list. The device is supplied by the caller so a test can inspect the file list
        /// afterwards.
        /// </summary>
        static foSummaryLoader Read(foDeviceLoader device)
        {
            IfoFODD app = YieldTests.Create("GS2App");
            app.LoadDeviceProperties(device);
            app.ValidateFolder(device, TestSupport.CopyCard("logs"), null);
            foSummaryLoader loader = (foSummaryLoader)Common.CreateObject("FODM.foSummaryLoader");
            Assert.True(app.ReadFiles(loader, device.Device.Files, new foCallBack()));
            return loader;
        }

        /// <summary>
        /// Tests use index 1 for block 1's planter and index 2 for block 2's seeder.
        /// </summary>
        static foMachine Machine(foSummaryLoader loader, int index) { return (foMachine)loader.Summary.Machines[index]; }
        /// <summary>
        /// Single throws when the key is missing or appears twice, so each lookup also asserts that
        /// the component key is unique.
        /// </summary>
        static foComponent Component(foMachine machine, string key) { return machine.Components.Single(c => c.Key == key); }

        [Fact]
        public void AppListsAsAppliedLogsAndReadsTheirBlocks()
        {
            foDeviceLoader device = new foDeviceLoader();
            foSummaryLoader loader = Read(device);

            // not the harvest logs, nor the Guidance task in guide2.fdl
            Assert.Equal(new[] { "app.fdl" }, device.Device.Files.Cast<IfoFile>().Select(f => f.Key).ToArray());
            // Region keys are joined in collection order, so this also checks that region 6 comes
            // before region 7.
            Assert.Equal("6 7", string.Join(" ", loader.Summary.Regions.Cast<IfoRegion>().Select(r => r.Key)));
            foRegion region = (foRegion)loader.Summary.Regions["6"];
            Assert.Equal("planted and sprayed", region.Notes);
            // The values are joined with "|" rather than a space because the temperature value "72
            // F" contains a space itself.
            Assert.Equal("V2|72 F|NW", string.Join("|", new[] { "GrowthStage", "AirTemperature", "WindDirection" }.Select(k => region.UserProperties[k].Value)));
            // MaxUTC is in seconds since 1970-01-01 UTC, so the expected value is the time span
            // from that date to region 6's last point at 08:00:02.
            Assert.Equal((new DateTime(2024, 5, 1, 8, 0, 2) - new DateTime(1970, 1, 1)).TotalSeconds, ((foExtent)region.Extent).MaxUTC);
            Assert.Equal("P1197 Water Glyphosate", string.Join(" ", region.ProductUses.Cast<foProductUse>().Select(u => u.Product.Name)));
            Assert.Equal(FODM_ProductTypes.FODM_PT_Seed, loader.Summary.Products["a1000000-0000-0000-0000-000000000001"].ProductType);
            Assert.Equal("crp6", loader.Summary.Crops[1].Key);
            Assert.Equal("crp6", loader.Summary.Products["a1000000-0000-0000-0000-000000000001"].SubType);

            foSite first = region.Sites[0];
            Assert.Equal(new[] { -93.61, 42.01 }, new[] { first.X, first.Y });
            // the machine's 240 in span, as the site's width in feet
            Assert.Equal(20, first.Values[2].Value, 6);
            // Sensor1 (meter 1), its slaves Sensor1:1 and Sensor1:2, Sensor2 (meter 2), Sensor3 (spraying)
            Assert.Equal(new[] { 32100, 32100, 32100, 31900, 19.5 }, first.SensorValues.Select(v => v.Value).ToArray());
            // section 3 (meter 2) is off at the last point
            Assert.False(region.ComponentUses.Single(u => u.Component.Key == "dtiSeeding:1:2").Engaged);
            Assert.True(region.ComponentUses.Single(u => u.Component.Key == "Section1").Engaged);
        }

        [Fact]
        public void MachineSpanSectionOffsetsAndSeedingComponent()
        {
            foSummaryLoader loader = Read(new foDeviceLoader());

            // block 1: sections from -90 to 150 in, navigation inline offset 48 in; one seeding operation
            foMachine planter = Machine(loader, 1);
            // Worked: the sections run from -90 to 150 in, which gives 150 − (−90) = 240 in.
            Assert.Equal(240, planter.MaxWidth.Value);
            Assert.Equal(-24, ((foOffset)planter.Offset).InlineOffset.Value);
            Assert.Same(planter, Component(planter, "dtiSeeding1").Parent);
            Func<string, string> offset = k => Component(planter, k).Offset.CenterLateralOffset.Value + "/" + ((foOffset)Component(planter, k).Offset).Width.Value;
            // Each entry is CenterLateralOffset/Width in the order of the listed keys, so a change
            // to the offset sign or the order fails this single assert.
            Assert.Equal("0/180 -30/120 60/60 -30/60 30/60", string.Join(" ", new[] { "dtiSeeding1", "dtiSeeding:1:1", "dtiSeeding:1:2", "Section1", "Section2" }.Select(offset)));
            // Sensor1:2 is a slave sensor, and its Master must resolve to Sensor1.
            Assert.Equal("Sensor1", planter.Sensors.Single(s => s.Key == "Sensor1:2").Master.Key);
            Assert.DoesNotContain(planter.Components, c => c.Key == "Seeding");

            // block 2: two seeding operations go under a Seeding component and a Hoppers container
            foMachine seeder = Machine(loader, 2);
            // Assert.Same checks object identity, so the parent must be the same Seeding instance
            // held in Components, not merely one with an equal key.
            Assert.Same(Component(seeder, "Seeding"), Component(seeder, "dtiSeeding2").Parent);
            Assert.Same(seeder.Containers.Single(c => c.Key == "Hoppers"), seeder.Containers.Single(c => c.Key == "Container2").Parent);
        }

        [Fact]
        public void MixElementsAreLinkedByTheirShare()
        {
            foSummaryLoader loader = Read(new foDeviceLoader());
            IfoProduct mix = loader.Summary.Products["c1000000-0000-0000-0000-000000000003"];
            Assert.Equal("Water", mix.MixElements.Carrier.Product.Name);
            Assert.Equal(20, mix.MixElements.MixQuantity.Value);
            foRegion region = (foRegion)loader.Summary.Regions["6"];
            // The ratios are rounded to six decimals before the string compare, so tiny
            // floating-point differences do not break the match. Only lines that load Container2
            // are included.
            Assert.Equal("Water 0.90001 Glyphosate 0.10001", string.Join(" ", region.ContainerProductUses
                .Where(l => ((foContainer)l.ContainerUse.Container).Key == "Container2")
                .Select(l => ((foProductUse)l.ProductUse).Product.Name + " " + Math.Round(l.Ratio, 6))));
        }

        [Fact]
        public void MappableStatesFollowIntervalAndDistance()
        {
            // Worked for region 6: 500 cm is 16.4 ft, which is at least 12 ft and gives On. 200 cm
            // is 6.6 ft, under 12 ft, which gives OutsideLimits. 20000 cm in 1 s is 200 m/s, about
            // 656 ft/s, over 600, which gives Outlier.
            foSummaryLoader loader = Read(new foDeviceLoader());
            // region 6 (interval 1 s): 500 cm, 200 cm (below 12 ft), 20000 cm (over 600 ft per second)
            Assert.Equal(new[] { FODM_MappableStates.FODM_MS_On, FODM_MappableStates.FODM_MS_OutsideLimits, FODM_MappableStates.FODM_MS_Outlier },
                ((foRegion)loader.Summary.Regions["6"]).Sites.Select(s => s.State).ToArray());
            // region 7: zero interval, then every section off (not mappable, not working)
            foSite[] sites = ((foRegion)loader.Summary.Regions["7"]).Sites.ToArray();
            // State and IsWorking are separate: region 7's first site is outside limits but still
            // working.
            Assert.Equal(new[] { FODM_MappableStates.FODM_MS_OutsideLimits, FODM_MappableStates.FODM_MS_NotMappable }, sites.Select(s => s.State).ToArray());
            Assert.Equal(new[] { true, false }, sites.Select(s => s.IsWorking).ToArray());
        }

        [Fact]
        public void ExistingOperatorIsReusedByName()
        {
            foSummaryLoader loader = Read(new foDeviceLoader());
            // both blocks name "Jane Doe" under different erids; the second block's licence is the last written
            IfoOperator jane = loader.Summary.Operators.Single();
            Assert.Equal("L-456", jane.Properties.Cast<IfoProperty>().Single(p => p.Name == "LicenseID").Value);
            // Each region's OperatorUses[1] must be the very same operator instance.
            Assert.All(loader.Summary.Regions.Cast<IfoRegion>(), r => Assert.Same(jane, ((foOperatorUse)r.OperatorUses[1]).Operator));
        }

        [Fact]
        public void FixupGivesEachBrandTheFieldSourceNode()
        {
            string card = TestSupport.CopyCard("logs");
            string grain1 = Path.Combine(card, "RCD", "grain1.fdl");
            // The raw bytes are kept so that later the file can be shown to be byte-for-byte
            // unchanged, not just equal in its XML content.
            byte[] before = File.ReadAllBytes(grain1);

            // The cast to eicApp gives access to BrandSourceNodeFixUp. This call is given the card
            // root.
            Assert.True(((eicApp)YieldTests.Create("GS2App")).BrandSourceNodeFixUp(card));

            XmlDocument app = new XmlDocument();
            app.Load(Path.Combine(card, "RCD", "app.fdl"));
            // Both Brand elements in app.fdl must carry the same sourceNode value after the
            // fix-up.
            Assert.Equal(new[] { "5a000000-0000-0000-0000-000000000001", "5a000000-0000-0000-0000-000000000001" },
                app.GetElementsByTagName("Brand", "urn:stand-in:rcd:setup").Cast<XmlElement>().Select(b => b.GetAttribute("sourceNode")).ToArray());
            // grain1.fdl's Brand has a sourceNode already: the file is not rewritten
            Assert.Equal(before, File.ReadAllBytes(grain1));
            // Called again with the RCD folder itself instead of the card root, the fix-up still
            // returns true.
            Assert.True(((eicApp)YieldTests.Create("GS2App")).BrandSourceNodeFixUp(Path.Combine(card, "RCD")));
        }
    }
}
