using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using TorraNor.FODDs.eicSub2404;

namespace Host
{
    public static partial class Program
    {
        /// <summary>
        /// Opens the harvest settings dialog (eicYield.ShowAdvanced) for "Grain" or "Cotton"; prints the settings
        /// before, the result, and the settings a new import reads back.
        /// </summary>
        public static int Settings(string context)
        {
            string key = context.Equals("Grain", StringComparison.OrdinalIgnoreCase) ? "GS2GrainYield"
                : context.Equals("Cotton", StringComparison.OrdinalIgnoreCase) ? "GS2CottonYield" : null;
            if (key == null)
            {
                Console.Error.WriteLine("settings: Grain or Cotton");
                return 2;
            }
            eicDescriptions descriptions = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            eicYield yield = (eicYield)descriptions.InstantiateFODD(key);
            Console.WriteLine("{0} (context '{1}') settings:", key, yield.Context);
            PrintSettings(yield);
            Console.WriteLine("ShowAdvanced: {0}", yield.ShowAdvanced());
            Console.WriteLine("a new import reads:");
            PrintSettings((eicYield)descriptions.InstantiateFODD(key));
            return 0;
        }

        // The host sees the settings only in the dialog; the start looks into the import's collection to print them.
        static void PrintSettings(eicYield yield)
        {
            object import = typeof(eicYield).GetField("_import", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(yield);
            NameValueCollection parameters = (NameValueCollection)import.GetType().GetProperty("Parameters").GetValue(import, null);
            foreach (string name in parameters.AllKeys.Where(k => k != "CardPath"))
                Console.WriteLine("  {0} = {1}", name, parameters[name]);
        }

        /// <summary>
        /// Runs eicApp.BrandSourceNodeFixUp(card); prints per .fdl whether it was rewritten and each Brand's sourceNode
        /// (before -> after when it changed).
        /// </summary>
        public static int Fixup(string card)
        {
            string rcd = Path.Combine(card, "RCD");
            string[] files = Directory.Exists(rcd) ? Directory.GetFiles(rcd, "*.fdl").OrderBy(f => f).ToArray() : new string[0];
            byte[][] bytes = files.Select(File.ReadAllBytes).ToArray();
            string[][] before = files.Select(BrandSourceNodes).ToArray();
            eicApp app = (eicApp)((eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions")).InstantiateFODD("GS2App");
            Console.WriteLine("BrandSourceNodeFixUp: {0}", app.BrandSourceNodeFixUp(card));
            for (int i = 0; i < files.Length; i++)
            {
                string[] after = BrandSourceNodes(files[i]);
                Console.WriteLine("{0} ({1}){2}", Path.GetFileName(files[i]), bytes[i].SequenceEqual(File.ReadAllBytes(files[i])) ? "untouched" : "rewritten",
                    after.Length == 0 ? ": no Brand" : "");
                for (int b = 0; b < after.Length; b++)
                    Console.WriteLine("  {0}", after[b] == before[i][b] ? after[b] : before[i][b] + " -> " + after[b].Substring(after[b].LastIndexOf(' ') + 1));
            }
            return 0;
        }

        static string[] BrandSourceNodes(string fdl)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fdl);
            return doc.GetElementsByTagName("Brand", "*").Cast<XmlElement>().Select(b => "Brand '" + b.GetAttribute("name") + "' sourceNode "
                + (b.HasAttribute("sourceNode") ? b.GetAttribute("sourceNode") : "(none)")).ToArray();
        }
    }
}
