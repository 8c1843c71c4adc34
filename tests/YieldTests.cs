/*
 * Tests the grain and cotton yield imports end to end. A FODD is created by key, lists a fresh
 * copy of the logs card, may have its MergeRegions and IgnoreLoads settings overwritten on each
 * listed file, and then reads the files into a summary loader whose machines, products, regions
 * and points are checked. The settings-dialog test snapshots and clears the registry key the
 * dialog uses, drives the dialog from a second thread, and restores the snapshot afterwards. Test
 * parallelization is disabled for the assembly, so no two tests share that registry key or the
 * open-forms list at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TorraNor.COM.FODM;
using TorraNor.FODDs.eicSub2404;
using Xunit;

namespace eicSub2404.Tests
{
    // The grain and cotton harvest imports (eicYield) on tests/data/logs, and the harvest settings dialog.
    public class YieldTests
    {
        /// <summary>
        /// Start of Unix time, used to turn an expected local timestamp into the seconds-since-1970
        /// value that a site's UTC holds.
        /// </summary>
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        internal static IfoFODD Create(string key)
        {
            // The descriptions object is made by its registered name, and the key chooses the
            // import, either GS2GrainYield or GS2CottonYield here.
            return ((eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions")).InstantiateFODD(key);
        }

        // The import's settings, as its files hand them on.
        static NameValueCollection Parameters(IfoFile file)
        {
            // Every listed file is one of these two types; any other type fails the cast with an
            // InvalidCastException.
            return file is RCDGrainFile ? ((RCDGrainFile)file).Parameters : ((RCDCottonFile)file).Parameters;
        }

        // Lists and reads the card (a copy of tests/data/logs unless given) as the host does; merge and ignoreLoads,
        // when given, set the import's settings.
        static foSummaryLoader Read(IfoFODD fodd, foDeviceLoader device, string merge, string ignoreLoads, foCallBack callback, out bool result, string card = null)
        {
            // ValidateFolder fills device.Device.Files, which both the settings loop and ReadFiles
            // then use, so it must run first.
            fodd.LoadDeviceProperties(device);
            // Each read gets its own temporary copy unless a card is passed, so edits to the logs
            // never touch tests/data; the copies are not deleted.
            Assert.True(fodd.ValidateFolder(device, card ?? TestSupport.CopyCard("logs"), callback));
            foreach (IfoFile file in device.Device.Files)
            {
                // A null argument leaves the value that listing put there, which the settings test
                // shows comes from the saved dialog settings.
                if (merge != null) Parameters(file).Set("MergeRegions", merge);
                if (ignoreLoads != null) Parameters(file).Set("IgnoreLoads", ignoreLoads);
            }
            foSummaryLoader loader = (foSummaryLoader)Common.CreateObject("FODM.foSummaryLoader");
            // The result is false when the callback cancels, as the cancel test shows.
            result = fodd.ReadFiles(loader, device.Device.Files, callback);
            return loader;
        }

        /// <summary>
        /// Convenience overload that uses a fresh callback and fails the test unless the read
        /// succeeds.
        /// </summary>
        static foSummaryLoader Read(string key, foDeviceLoader device, string merge, string ignoreLoads, string card = null)
        {
            bool result;
            foSummaryLoader loader = Read(Create(key), device, merge, ignoreLoads, new foCallBack(), out result, card);
            Assert.True(result);
            return loader;
        }

        static string Keys(IEnumerable<object> items)
        {
            // Keys are joined in collection order, so the expected strings also check the order.
            return string.Join(" ", items.Select(i => i is IfoFile ? ((IfoFile)i).Key : ((IfoRegion)i).Key));
        }

        [Fact]
        public void GrainListsGrainLogsAndReadsTheirPoints()
        {
            foDeviceLoader device = new foDeviceLoader();
            // Merging is on and loads are honoured, so only blocks that share a load are merged.
            foSummaryLoader loader = Read("GS2GrainYield", device, "true", "false");

            // not cotton.fdl, app.fdl, nor the Guidance task in guide1.fdl
            Assert.Equal("grain1.fdl grain2.fdl", Keys(device.Device.Files.Cast<object>()));
            IfoProperties file = ((foFiles)device.Device.Files)["grain1.fdl"].Properties;
            Assert.Equal("North|Back 40|Harvest", file["Farm"].Value + "|" + file["Field"].Value + "|" + file["Task"].Value);

            IfoSummary3 s = loader.Summary;
            foMachine combine = (foMachine)s.Machines["S780 -- 1H0S780"];
            Assert.Equal("/GrainFlow /GrainMoisture", string.Join(" ", combine.Sensors.Select(x => x.Key)));
            Assert.NotNull(s.Machines["GS2Combine"]);
            Assert.Equal("Corn", s.Products["com6"].Name);
            // The device properties hold grain2.fdl's values, not grain1.fdl's. The calibration is
            // formatted with N0 in the current culture, for example "1,000" in en-US.
            Assert.Equal("P1197|grain2.fdl|" + 1000.ToString("N0"), loader.DeviceProperties["Load"].Value + "|" + loader.DeviceProperties["Filename"].Value + "|" + loader.DeviceProperties["GrainCalibration"].Value);

            // blocks 1 and 2 of grain1 share load L1
            Assert.Equal("1 3 4", Keys(s.Regions.Cast<object>()));
            // Region 1 holds the points of both merged blocks, three in all.
            Assert.Equal(3, ((foRegion)s.Regions["1"]).Sites.Count);
            foRegion region = (foRegion)s.Regions["4"];
            Assert.Equal("South 80", region.Domain.Name);
            Assert.Equal(s.Products["com6"], ((foProductUse)region.ProductUses[1]).Product);
            foSite first = region.Sites[0];
            // The heading and the UTC seconds are compared as doubles alongside the coordinates.
            Assert.Equal(new[] { -93.5, 42.1, (new DateTime(2024, 9, 21, 10, 0, 0) - Epoch).TotalSeconds, 180 }, new[] { first.X, first.Y, first.UTC, first.Heading });
            Assert.True(first.IsWorking);
            // The expected value is 8.25 divided by 0.45359237, the number of kilograms in a
            // pound, which is about 18.19. It is compared to six decimal places.
            Assert.Equal(8.25 / 0.45359237, first.SensorValues[0].Value, 6);
            Assert.Equal(16, first.SensorValues[1].Value, 6);
            // the second point lacks its yield value, the third has its section off
            Assert.Equal(new[] { FODM_MappableStates.smsMappableState_OK, FODM_MappableStates.smsMappableState_Bad, FODM_MappableStates.smsMappableState_UnableToMap },
                region.Sites.Select(x => x.State).ToArray());
            // A missing yield value reads as 0 and does not drop the point.
            Assert.Equal(0, region.Sites[1].SensorValues[0].Value);
            Assert.False(region.Sites[2].IsWorking);
        }

        [Theory]
        [InlineData("false", "false", "1 2 3 4")]
        [InlineData("true", "true", "1 4")]
        public void GrainRegionsFollowMergeAndLoads(string merge, string ignoreLoads, string regions)
        {
            // With merging off every block is its own region. With merging on and loads ignored,
            // blocks 1 to 3 collapse into region 1.
            foSummaryLoader loader = Read("GS2GrainYield", new foDeviceLoader(), merge, ignoreLoads);
            Assert.Equal(regions, Keys(loader.Summary.Regions.Cast<object>()));
        }

        [Fact]
        public void FalseFromTheCallbackStopsTheRead()
        {
            bool result;
            // A cancelling callback makes the read return false after the first point.
            foSummaryLoader loader = Read(Create("GS2GrainYield"), new foDeviceLoader(), "true", "false", new foCallBack { Cancel = true }, out result);
            Assert.False(result);
            // Only that first point reached the summary, across all regions.
            Assert.Single(loader.Summary.Regions.Cast<foRegion>().SelectMany(r => r.Sites));
        }

        [Fact]
        public void CottonListsCottonLogsAndReadsTheirPoints()
        {
            foDeviceLoader device = new foDeviceLoader();
            // Both settings are true here, yet region 5 still exists as its own region.
            foSummaryLoader loader = Read("GS2CottonYield", device, "true", "true");

            Assert.Equal("cotton.fdl", Keys(device.Device.Files.Cast<object>()));
            Assert.Equal("/CottonFlow /Turnout", string.Join(" ", ((foMachine)loader.Summary.Machines["GS2Picker"]).Sensors.Select(x => x.Key)));
            Assert.Equal("M12|7|38|950", string.Join("|", new[] { "Module", "Load", "TurnOut", "Calibration" }.Select(k => loader.DeviceProperties[k].Value)));
            foRegion region = (foRegion)loader.Summary.Regions["5"];
            // The turnout of 38 in the device properties also becomes the region's turnout sensor
            // value.
            Assert.Equal(38, region.SensorUses["GS2Picker/Turnout"].Value.Value, 6);
            Assert.Equal("Cotton", ((foProductUse)region.ProductUses[1]).Product.Name);
            Assert.Equal(new[] { -90.1, 33.4 }, new[] { region.Sites[0].X, region.Sites[0].Y });
            // The first point's flow reads 2.5 when converted to kilograms per second.
            Assert.Equal(2.5, region.Sites[0].SensorValues[0].Convert(TorraNor.COM.UOM.MPS_UOM_Units.MPS_UOM_Kilogram, 1, TorraNor.COM.UOM.MPS_UOM_Units.MPS_UOM_Seconds, 0), 6);
            // the second point lacks its yield value, the third has its section off
            Assert.Equal(new[] { FODM_MappableStates.MPS_Mappable_Valid, FODM_MappableStates.MPS_Mappable_FlgSensorNG, FODM_MappableStates.MPS_Mappable_NotWorked },
                region.Sites.Select(x => x.State).ToArray());
        }

        [Fact]
        public void HarvestReadsACropWithoutPayableMoistureAndAMeterWithoutAValueColumn()
        {
            // One shared card is edited before either import reads it.
            string card = TestSupport.CopyCard("logs");
            foreach (string log in new[] { "grain2.fdl", "cotton.fdl" })
            {
                string path = Path.Combine(card, "RCD", log);
                // Removes every moisture attribute from the log.
                string text = Regex.Replace(File.ReadAllText(path), " moisture=\"[^\"]*\"", "");
                // Replace inserts the extra meter before every closing LogOperation tag, not only
                // the first.
                File.WriteAllText(path, text.Replace("</LogOperation>", "<Meter id=\"9\" sections=\"1\"><Measured rep=\"vrCropFlow\" name=\"Flow\" value=\"dtiFlowHigh\"/></Meter></LogOperation>"));
            }
            foreach (string key in new[] { "GS2GrainYield", "GS2CottonYield" })
            {
                foSummaryLoader loader = Read(key, new foDeviceLoader(), null, null, card);
                // Grain point region 4 and cotton region 5 still keep all three points after the
                // edits.
                Assert.Equal(3, ((foRegion)loader.Summary.Regions[key == "GS2GrainYield" ? "4" : "5"]).Sites.Count);
            }
        }

        [Theory]
        [InlineData("GS2GrainYield", "GrainImport", true)]
        [InlineData("GS2GrainYield", "GrainImport", false)]
        [InlineData("GS2CottonYield", "CottonImport", true)]
        public void SettingsDialogSavesOnOkOnly(string key, string registryKey, bool ok)
        {
            // CreateSubKey opens the key or creates it, and each call returns a new handle that
            // the using blocks dispose.
            Func<RegistryKey> settings = () => Registry.CurrentUser.CreateSubKey(@"Software\VB And VBA Program Settings\FODM\TorraNorGS2\" + registryKey);
            Dictionary<string, object> saved;
            using (RegistryKey k = settings())
            {
                // The existing values are kept in memory and deleted, so the dialog opens on its
                // defaults. The finally block puts them back.
                saved = k.GetValueNames().ToDictionary(n => n, n => k.GetValue(n));
                foreach (string name in saved.Keys) k.DeleteValue(name);
            }
            try
            {
                // the dialog opens on the defaults; untick MergeRegions, then click OK or Cancel
                Assert.Equal(ok, ShowAdvanced(Create(key), "MergeRegions", ok ? "btnOK" : "btnCancel"));
                // After OK the value is stored as the string "false". After Cancel nothing is
                // written, so GetValue returns null.
                using (RegistryKey k = settings())
                    Assert.Equal(ok ? "false" : null, k.GetValue("MergeRegions"));

                foDeviceLoader device = new foDeviceLoader();
                Create(key).ValidateFolder(device, TestSupport.CopyCard("logs"), null);
                // A new listing picks up the stored setting. Without one, the file parameter
                // defaults to "true".
                Assert.Equal(ok ? "false" : "true", Parameters(((foFiles)device.Device.Files)[1]).Get("MergeRegions"));
            }
            finally
            {
                using (RegistryKey k = settings())
                {
                    // Runs even when an assertion fails: the test's values are wiped and the
                    // snapshot is written back.
                    foreach (string name in k.GetValueNames()) k.DeleteValue(name);
                    foreach (KeyValuePair<string, object> value in saved) k.SetValue(value.Key, value.Value);
                }
            }
        }

        // Calls ShowAdvanced; a second thread waits for the dialog, toggles a check box and clicks a button.
        static bool ShowAdvanced(IfoFODD fodd, string toggle, string button)
        {
            Thread clicker = new Thread(() =>
            {
                // Polls every 50 ms up to 200 times, about ten seconds, for the first open form.
                for (int i = 0; i < 200; i++)
                {
                    Thread.Sleep(50);
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    // BeginInvoke needs a window handle, so a form that is still being created is
                    // skipped until its handle exists.
                    if (form == null || !form.IsHandleCreated) continue;
                    // The toggle and the click are posted to the thread that owns the form,
                    // because controls may only be changed there.
                    form.BeginInvoke((Action)(() =>
                    {
                        CheckBox check = (CheckBox)form.Controls[toggle];
                        check.Checked = !check.Checked;
                        ((Button)form.Controls[button]).PerformClick();
                    }));
                    // Stops after one posting, so the button is clicked only once.
                    return;
                }
            });
            // As a background thread, a clicker that never finds a form does not keep the test
            // process alive.
            clicker.IsBackground = true;
            clicker.Start();
            // Runs on the test thread and returns after the click closes the dialog. The settings
            // test expects true for OK and false for Cancel.
            return fodd.ShowAdvanced();
        }
    }
}
