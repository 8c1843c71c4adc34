/*
 * Read follows the host's order of calls on a FODD. LoadDeviceProperties fills a device loader,
 * ValidateFolder fills that loader's Device.Files from the card, and ReadFiles reads those files
 * into a summary loader. PrintSummary then walks the summary's domains, crops, products, tasks,
 * operators, machines and regions. Guidance checks two field folders and copies guidance lines
 * between them. Small helpers at the end turn enum integers into names, print numbers in the
 * invariant culture and print values with their unit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.eicSub2404;

namespace Host
{
    public static partial class Program
    {
        /// <summary>
        /// Does what the host does with a FODD: LoadDeviceProperties, ValidateFolder, ReadFiles into a summary
        /// loader; then prints the files listed and everything the summary holds.
        /// </summary>
        public static int Read(string key, string card)
        {
            // Components are created by ProgID through Common.CreateObject, the same way the host
            // creates them.
            eicDescriptions descriptions = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            IfoFODD fodd = descriptions.InstantiateFODD(key);
            // An unknown key yields null, which is reported here before any call is made on it.
            if (fodd == null)
            {
                Console.WriteLine("{0}: nothing found", key);
                return 1;
            }
            foDeviceLoader deviceLoader = new foDeviceLoader();
            foCallBack callback = new foCallBack();
            // The same deviceLoader is passed to each later step, so LoadDeviceProperties has to
            // run first, and ValidateFolder has to fill Device.Files before ReadFiles reads them.
            Console.WriteLine("{0} ({1}, context '{2}'): LoadDeviceProperties {3}", key, fodd.Name, fodd.Context, fodd.LoadDeviceProperties(deviceLoader));
            Console.WriteLine("declared device properties: {0}; file columns: {1}", string.Join(", ", deviceLoader.DeviceProperties.Cast<IfoProperty>().Select(p => p.Key)),
                string.Join(", ", deviceLoader.FilesProperties));
            Console.WriteLine("ValidateFolder: {0}", fodd.ValidateFolder(deviceLoader, card, callback));
            // Count is read through the concrete foFiles class, because the code casts to it to
            // reach Count.
            Console.WriteLine("files: {0}", ((foFiles)deviceLoader.Device.Files).Count);
            foreach (IfoFile f in deviceLoader.Device.Files)
            {
                Console.WriteLine("  {0}: {1}{2}", f.Key, f.FullPath, f.Selected ? " (selected)" : "");
                Props("    ", f.Properties);
            }
            foSummaryLoader summaryLoader = (foSummaryLoader)Common.CreateObject("FODM.foSummaryLoader");
            // The callback is shared with ValidateFolder; Position and Max, read after ReadFiles,
            // show how far the progress reporting got.
            Console.WriteLine("ReadFiles: {0} (progress {1} of {2})", fodd.ReadFiles(summaryLoader, deviceLoader.Device.Files, callback),
                N(callback.Position), N(callback.Max));
            PrintSummary(summaryLoader);
            return 0;
        }

        /// <summary>Prints GuidanceLinesExist and MapExists for both folders, then copies the lines.</summary>
        public static int Guidance(string fromFolder, string toFolder)
        {
            eicSetupReader reader = (eicSetupReader)Common.CreateObject("eicSub2404.eicSetupReader");
            // Both folders are checked before copying, so the listing shows the target's state
            // before the copy, not after it.
            foreach (string folder in new[] { fromFolder, toFolder })
                Console.WriteLine("{0}: GuidanceLinesExist {1}, MapExists {2}", folder, reader.GuidanceLinesExist(folder), reader.MapExists(folder));
            bool copied = reader.CopyGuidanceLines(fromFolder, toFolder);
            Console.WriteLine("CopyGuidanceLines: {0}", copied);
            return copied ? 0 : 1;
        }

        /// <summary>
        /// Indexed by the enum's integer value through Name; an unknown value prints as its number.
        /// </summary>
        static readonly string[] DomainTypes = { "?", "client", "farm", "field", "cropzone" };
        /// <summary>
        /// Each entry stands for one bit of ProductType: bit i means ProductTypes[i], so the value
        /// 5 (bits 0 and 2) prints as "seed+chemical".
        /// </summary>
        static readonly string[] ProductTypes = { "seed", "fertilizer", "chemical", "insecticide", "fungicide", "carrier", "stabilizer", "mix", "commodity" };
        static readonly string[] Forms = { "unknown form", "dry", "liquid", "gas", "counted" };
        /// <summary>
        /// Indexed by the site's State value through Name.
        /// </summary>
        static readonly string[] States = { "ok", "outside limits", "outlier", "not mappable", "bad" };

        static void PrintSummary(foSummaryLoader loader)
        {
            IfoSummary3 s = loader.Summary;
            Console.WriteLine("device properties:");
            Props("  ", loader.DeviceProperties);
            Console.WriteLine("summary properties:");
            Props("  ", s.Properties);
            Console.WriteLine("domains: {0}", s.Domains.Count);
            foreach (IfoDomain d in s.Domains)
                Console.WriteLine("  {0} {1} '{2}'{3}{4}{5}", Name(DomainTypes, (int)d.DomainType), d.Key, d.Name,
                    d.Parent == null ? "" : " in '" + d.Parent.Name + "'",
                    d.ReportedArea.Value == 0 ? "" : " area " + V(d.ReportedArea) + " (" + N(d.ReportedArea.Convert((MPS_UOM_Units)0x302, 1, 0, 0)) + " ha)",
                    string.IsNullOrEmpty(d.BoundaryWKT) ? "" : " boundary " + d.BoundaryWKT);
            Console.WriteLine("crops: {0}", s.Crops.Count);
            foreach (IfoCrop c in s.Crops)
            {
                Console.WriteLine("  {0} '{1}' commodities: {2}", c.Key, c.Name, string.Join(", ", c.Commodities.Select(p => p.Key)));
                Props("    ", c.Properties);
            }
            Console.WriteLine("products: {0}", s.Products.Count);
            foreach (foProduct p in s.Products)
            {
                List<string> types = new List<string>();
                // Tests every bit that has a name; a product with no known bit prints "no type".
                for (int i = 0; i < ProductTypes.Length; i++)
                    if (((int)p.ProductType & (1 << i)) != 0) types.Add(ProductTypes[i]);
                // Market, inventory, factor and target moisture are printed only when the
                // application unit is a commodity unit.
                ImpsCommodityUOM cu = p.AppUOM as ImpsCommodityUOM;
                Console.WriteLine("  {0} '{1}' {2}, {3}, unit {4}{5}{6}{7}", p.Key, p.Name, types.Count == 0 ? "no type" : string.Join("+", types),
                    Name(Forms, (int)p.ProductForm), p.AppUOM == null ? "-" : p.AppUOM.Name,
                    cu == null ? "" : string.Format(" (market {0}, inventory {1}, factor {2}, target moisture {3})", U(cu.MarketUnit), U(cu.InventoryUnit), N(cu.MarketFactor), N(cu.TargetMC)),
                    p.DefaultRate == null ? "" : ", default rate " + V(p.DefaultRate), p.SubType == null ? "" : ", subtype " + p.SubType);
                // The carrier is found by reference equality with MixElements.Carrier, and it is
                // listed among the other elements.
                if (p.MixElements.Count > 0)
                {
                    Console.WriteLine("    mix quantity {0}", V(p.MixElements.MixQuantity));
                    foreach (IfoMixElement e in p.MixElements)
                        Console.WriteLine("    {0}{1} {2}", e == p.MixElements.Carrier ? "carrier " : "", e.Product == null ? "(none)" : "'" + e.Product.Name + "'", V(e.Quantity));
                }
            }
            Console.WriteLine("tasks: {0}", s.Tasks.Count);
            foreach (IfoTask t in s.Tasks)
                Console.WriteLine("  {0} '{1}'", t.Key, t.Name);
            Console.WriteLine("operators: {0}", s.Operators.Count);
            foreach (IfoOperator o in s.Operators)
            {
                Console.WriteLine("  {0} '{1}'", o.Key, o.Name);
                Props("    ", o.Properties);
            }
            Console.WriteLine("machines: {0}", s.Machines.Count);
            foreach (foMachine m in s.Machines)
            {
                Console.WriteLine("  {0} {1} '{2}'{3}, width {4}, offset {5}", m.IsPowered ? "machine" : "implement", m.Key, m.Name,
                    m.SubType == null ? "" : ", type " + m.SubType, V(m.MaxWidth), Offset(m.Offset));
                // Passing the machine as the parent starts the tree at the components and
                // containers attached directly to the machine.
                Parts(m, m, "    ");
            }
            Console.WriteLine("regions: {0}", s.Regions.Count);
            foreach (foRegion r in s.Regions)
                PrintRegion(r);
        }

        // The machine's components (with their sensors) and containers below one parent, as a tree.
        static void Parts(foMachine m, object parent, string indent)
        {
            // Parent links are matched by reference, so only the direct children of the given
            // parent are printed at this level. Each child then recurses as the new parent, and
            // the indent grows by two spaces for each level.
            foreach (foComponent c in m.Components.Where(c => c.Parent == parent))
            {
                Console.WriteLine("{0}component {1} '{2}' offset {3}", indent, c.Key, c.Name, Offset(c.Offset));
                foreach (foSensor x in m.Sensors.Where(x => x.Component == c))
                    Console.WriteLine("{0}  sensor {1} '{2}' id {3}, {4}{5}{6}", indent, x.Key, x.Name, x.Id, V(x.Value),
                        x.Master == null ? "" : ", slave of " + x.Master.Key, x.Container == null ? "" : ", container " + ((foContainer)x.Container).Key);
                Parts(m, c, indent + "  ");
            }
            foreach (foContainer c in m.Containers.Where(c => c.Parent == parent))
            {
                Console.WriteLine("{0}container {1} '{2}' capacity {3}", indent, c.Key, c.Name, V(c.Capacity));
                Parts(m, c, indent + "  ");
            }
        }

        static void PrintRegion(foRegion r)
        {
            // The cast to foExtent gives access to the longitude, latitude and UTC bounds.
            foExtent x = (foExtent)r.Extent;
            Console.WriteLine("  region {0}: type {1}, field '{2}', task '{3}'{4}", r.Key, r.RegionType, r.Domain == null ? "" : r.Domain.Name, r.TaskName,
                string.IsNullOrEmpty(r.Notes) ? "" : ", notes '" + r.Notes + "'");
            Console.WriteLine("    extent lon {0}..{1} lat {2}..{3}, utc {4}..{5}", N(x.MinLon), N(x.MaxLon), N(x.MinLat), N(x.MaxLat), N(x.MinUTC), N(x.MaxUTC));
            Console.WriteLine("    machines: {0}", string.Join(", ", r.MachineUses.Cast<foMachineUse>().Select(u => "'" + u.Machine.Name + "'")));
            Console.WriteLine("    operators: {0}", string.Join(", ", r.OperatorUses.Cast<foOperatorUse>().Select(u => (u.Operator == null ? "(none)" : "'" + u.Operator.Name + "'") + " " + V(u.Value))));
            Console.WriteLine("    products: {0}", string.Join(", ", r.ProductUses.Cast<foProductUse>().Select(u => u.Product == null ? "(none)" : "'" + u.Product.Name + "'")));
            foreach (foContainerProductUse l in r.ContainerProductUses)
            {
                IfoProduct p = ((foProductUse)l.ProductUse).Product;
                Console.WriteLine("    container {0} holds {1} ratio {2}", l.ContainerUse == null ? "(none)" : ((foContainer)l.ContainerUse.Container).Key,
                    p == null ? "(none)" : "'" + p.Name + "'", N(l.Ratio));
            }
            Console.WriteLine("    sensors: {0}", string.Join(", ", r.SensorUses.Select(u => ((foSensor)u.Sensor).Key)));
            // Only disengaged components are listed; engaged ones are left out.
            Console.WriteLine("    components off: {0}", string.Join(", ", r.ComponentUses.Where(u => !u.Engaged).Select(u => u.Key)));
            Props("    ", r.UserProperties);
            Console.WriteLine("    sites: {0}", r.Sites.Count);
            foreach (foSite site in r.Sites)
                Console.WriteLine("      {0} {1} utc {2} {3}{4} heading {5} | {6} | {7}", N(site.X), N(site.Y), N(site.UTC), Name(States, (int)site.State),
                    site.IsWorking ? " working" : "", N(site.Heading), string.Join("; ", site.Values.Select(V)), string.Join("; ", site.SensorValues.Select(V)));
        }

        static void Props(string indent, IfoProperties properties)
        {
            foreach (IfoProperty p in properties)
                Console.WriteLine("{0}{1} ({2}) = {3}", indent, p.Key, p.Name, p.Value);
        }

        static string Offset(IfoOffset o)
        {
            foOffset f = (foOffset)o;
            return string.Format("lateral {0}, inline {1}, vertical {2}, width {3}", V(f.CenterLateralOffset), V(f.InlineOffset), V(f.VerticalOffset), V(f.Width));
        }

        /// <summary>
        /// Falls back to the number itself: Name(Forms, 7) gives "7", and so does any negative
        /// index, as its own digits.
        /// </summary>
        static string Name(string[] names, int i) { return i >= 0 && i < names.Length ? names[i] : i.ToString(); }
        /// <summary>
        /// Prints at most six decimals with no trailing zeros, always with a dot: 2.50 gives "2.5"
        /// and 1.23456789 gives "1.234568".
        /// </summary>
        static string N(double d) { return d.ToString("0.######", CultureInfo.InvariantCulture); }
        static string U(MPS_UOM_Units u) { return new mpsUOM(u).Name; }
        /// <summary>
        /// A null value prints "-"; TrimEnd drops the trailing space left when the unit name is
        /// empty.
        /// </summary>
        static string V(ImpsUOMValue v) { return v == null ? "-" : (N(v.Value) + " " + v.Name).TrimEnd(); }
    }
}
