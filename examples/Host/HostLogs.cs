/*
 * Two console commands show what plug-in components change on disk and in the registry. Settings
 * prints the harvest values saved under the current user's key, calls ShowAdvanced, then prints
 * them again so the two listings can be compared. Fixup snapshots each .fdl file's bytes and Brand
 * sourceNode attributes, runs BrandSourceNodeFixUp on the card, then compares every file with its
 * snapshot.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using TorraNor.FODDs.eicSub2404;

namespace Host
{
    public static partial class Program
    {
        /// <summary>
        /// Opens the harvest settings dialog (eicYield.ShowAdvanced) for "Grain" or "Cotton"; prints the settings
        /// saved for the user before, the result, and the saved settings after.
        /// </summary>
        public static int Settings(string context)
        {
            // The case-insensitive match returns the canonical casing, so "cotton" becomes
            // "Cotton" and builds the key "GS2CottonYield" and the registry subkey "CottonImport".
            string name = new[] { "Grain", "Cotton" }.FirstOrDefault(n => n.Equals(context, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                Console.Error.WriteLine("settings: Grain or Cotton");
                // Exit code 2 matches the usage error that Main returns.
                return 2;
            }
            eicDescriptions descriptions = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            eicYield yield = (eicYield)descriptions.InstantiateFODD("GS2" + name + "Yield");
            Console.WriteLine("GS2{0}Yield (context '{1}'); saved settings:", name, yield.Context);
            PrintSettings(name);
            Console.WriteLine("ShowAdvanced: {0}", yield.ShowAdvanced());
            Console.WriteLine("saved settings:");
            PrintSettings(name);
            return 0;
        }

        // The values saved under the user's key; none until the dialog is first confirmed with OK.
        static void PrintSettings(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\VB And VBA Program Settings\FODM\TorraNorGS2\" + name + "Import"))
            {
                // A missing key counts as no values, so key is dereferenced below only when it
                // exists.
                string[] values = key == null ? new string[0] : key.GetValueNames();
                if (values.Length == 0) Console.WriteLine("  (none saved)");
                foreach (string value in values) Console.WriteLine("  {0} = {1}", value, key.GetValue(value));
            }
        }

        /// <summary>
        /// Runs eicApp.BrandSourceNodeFixUp(card); prints per .fdl whether it was rewritten and each Brand's sourceNode
        /// (before -> after when it changed).
        /// </summary>
        public static int Fixup(string card)
        {
            string rcd = Path.Combine(card, "RCD");
            // Without an RCD folder nothing is listed and only the fixup's result is printed;
            // sorting keeps the output order stable.
            string[] files = Directory.Exists(rcd) ? Directory.GetFiles(rcd, "*.fdl").OrderBy(f => f).ToArray() : new string[0];
            // Both snapshots are taken before the fixup, because it may rewrite the files in
            // place.
            byte[][] bytes = files.Select(File.ReadAllBytes).ToArray();
            string[][] before = files.Select(BrandSourceNodes).ToArray();
            eicApp app = (eicApp)((eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions")).InstantiateFODD("GS2App");
            Console.WriteLine("BrandSourceNodeFixUp: {0}", app.BrandSourceNodeFixUp(card));
            for (int i = 0; i < files.Length; i++)
            {
                string[] after = BrandSourceNodes(files[i]);
                // Whether a file is "rewritten" comes from comparing raw bytes, not from the
                // parsed Brands.
                Console.WriteLine("{0} ({1}){2}", Path.GetFileName(files[i]), bytes[i].SequenceEqual(File.ReadAllBytes(files[i])) ? "untouched" : "rewritten",
                    after.Length == 0 ? ": no Brand" : "");
                for (int b = 0; b < after.Length; b++)
                    Console.WriteLine("  {0}", after[b] == before[i][b] ? after[b] : before[i][b] + " -> " + after[b].Substring(after[b].LastIndexOf(' ') + 1));
            }
            return 0;
        }

        /// <summary>
        /// Gives one line per Brand element, or a single "unreadable" line when the XML fails to
        /// parse, so Fixup still lists that file.
        /// </summary>
        static string[] BrandSourceNodes(string fdl)
        {
            XmlDocument doc = new XmlDocument();
            try { doc.Load(fdl); }
            catch (XmlException ex) { return new[] { "unreadable: " + ex.Message }; }
            // The namespace URI "*" matches Brand elements in any namespace.
            return doc.GetElementsByTagName("Brand", "*").Cast<XmlElement>().Select(b => "Brand '" + b.GetAttribute("name") + "' sourceNode "
                + (b.HasAttribute("sourceNode") ? b.GetAttribute("sourceNode") : "(none)")).ToArray();
        }
    }
}
