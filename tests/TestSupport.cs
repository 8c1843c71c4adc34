using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eicSub2404.Tests
{
    /// <summary>Copies a card folder from tests/data to a fresh temporary folder.</summary>
    internal static class TestSupport
    {
        public static string DataFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"); }
        }

        public static string CopyCard(string name)
        {
            string target = Path.Combine(Path.GetTempPath(), "eicSub2404-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(DataFolder, name), target);
            return target;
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
