using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eicSub2404.Tests
{
    /// <summary>Card folders: copies of tests/data in fresh temporary folders, and what their field catalogs hold.</summary>
    internal static class TestSupport
    {
        public static string DataFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"); }
        }

        // A new folder name under the temporary folder (not created).
        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "eicSub2404-" + Guid.NewGuid().ToString("N"));
        }

        public static string CopyCard(string name)
        {
            string target = NewFolder();
            CopyFolder(Path.Combine(DataFolder, name), target);
            return target;
        }

        // The names of the items in a field folder's ImportExport.SpatialCatalog, in order.
        public static string[] CatalogItemNames(string fieldFolder)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(fieldFolder, "ImportExport.SpatialCatalog"));
            return doc.DocumentElement.FirstChild.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("name")).ToArray();
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
