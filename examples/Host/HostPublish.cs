using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.eicSub2404;

namespace Host
{
    public static partial class Program
    {
        /// <summary>
        /// Publishes the setup read from one card, plus an optional grid prescription, to another card through the
        /// GS2Publisher, and prints the publisher's report and the files written.
        /// </summary>
        public static int Publish(string fromCard, string toCard, string gridCsv)
        {
            IfoSummary3 summary = new eicSetupReader().ReadSetupFile(fromCard + "\\RCD\\setup.fds");
            if (summary == null)
            {
                Console.Error.WriteLine("No setup read from {0}", fromCard);
                return 1;
            }
            if (gridCsv != null && !AddGrid(summary, gridCsv)) return 1;

            eicDescriptions descriptions = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            IfoPublisher publisher = descriptions.InstantiatePublisher("GS2Publisher");
            publisher.OutputPath = toCard;
            publisher.CallBack = new foCallBack();
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            bool published;
            try { published = publisher.Publish(summary, FODM_PublishMasks.fpmRx, 0); }
            catch (Exception ex)
            {
                // The host reports an error the plug-in raises (such as an unknown Firmware setting) as a message.
                Console.Error.WriteLine(ex.InnerException == null ? ex.Message : ex.Message + ": " + ex.InnerException.Message);
                return 1;
            }
            Console.WriteLine(publisher.ResultXML);
            Console.WriteLine("Published: {0}; files written:", published);
            foreach (string file in Directory.GetFiles(toCard, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                if (File.GetLastWriteTimeUtc(file) >= start)
                    Console.WriteLine("  {0} ({1} bytes)", file.Substring(toCard.Length).TrimStart('/', '\\'), new FileInfo(file).Length);
            return published ? 0 : 1;
        }

        /// <summary>
        /// Adds to the summary the grid prescription a CSV file describes. First line: field, product (each by key or
        /// name), then the grid's west, south, east and north edges in degrees. Each further line is one row of cells,
        /// north row first, west to east: a rate per acre in the product's unit, or nothing for a cell out of field.
        /// Returns false, having said so, when the setup holds no such field or product.
        /// </summary>
        static bool AddGrid(IfoSummary3 summary, string csv)
        {
            string[][] lines = File.ReadAllLines(csv).Where(l => l.Trim().Length > 0).Select(l => l.Split(',').Select(t => t.Trim()).ToArray()).ToArray();
            string[] head = lines[0];
            IfoDomain field = summary.Domains.FirstOrDefault(d => d.Key == head[0] || d.Name == head[0]);
            IfoProduct product = summary.Products.FirstOrDefault(p => p.Key == head[1] || p.Name == head[1]);
            if (field == null || product == null)
            {
                Console.Error.WriteLine("{0} '{1}' is not in the setup; nothing published", field == null ? "Field" : "Product", head[field == null ? 0 : 1]);
                return false;
            }
            double west = Number(head[2]), south = Number(head[3]), east = Number(head[4]), north = Number(head[5]);
            int columns = lines[1].Length, rows = lines.Length - 1;
            double width = 0, height = 0;
            new foFactory().ProjectLLtoXY(west, north, east, south, ref width, ref height);
            IfoRxSurface rx = summary.Rxs.CreateRxSurface("Rx:" + product.Key, product.Name, field.Key, "", columns, rows,
                width / columns, height / rows, west, north);
            // The publisher labels the rates per acre in the product's own unit ("l1ac-1" for a product in l/ha).
            ImpsUOMFactory units = (ImpsUOMFactory)Common.CreateObject("mpsUOMEngine.mpsUOMFactory");
            MPS_UOM_Units perAcre = units.DeereUOMToTorraNor(units.TorraNorToDeereUOM(product.AppUOM.Numerator) + "1ac-1");
            IfoRxValue rate = rx.CreateValue("Rate", product.Name, FODM_RxTypes.FODM_RX_PRODUCT, product.Key, 2, perAcre, 0, 0,
                FODM_CellValueMethods.CVM_Nearest, true);
            rx.Initialize();
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < columns; x++)
                {
                    rx.MoveToCell(x, y);
                    string cell = x < lines[y + 1].Length ? lines[y + 1][x] : "";
                    rx.IsOutOfField = cell.Length == 0;
                    if (cell.Length > 0) rate.Value = Number(cell);
                }
            Console.WriteLine("Grid: {0} x {1} cells of {2:0.#} x {3:0.#} m, {4} on field {5}, rates in {6}", columns, rows, width / columns, height / rows,
                product.Name, field.Name, units.TorraNorToDeereUOM(perAcre));
            return true;
        }

        static double Number(string text) { return double.Parse(text, CultureInfo.InvariantCulture); }

        /// <summary>
        /// Reads the card's setup (with its prescription layers), converts every layer to a shapefile in its field
        /// folder and the first one also to <card>/Shapefiles/<layer erid>.shp, and prints each with its cells' rates.
        /// </summary>
        public static int Rx(string card)
        {
            eicSetupReader reader = new eicSetupReader();
            if (reader.ReadSetupFile(card + "\\RCD\\setup.fds") == null)
            {
                Console.Error.WriteLine("No setup read from {0}", card);
                return 1;
            }
            eicRxReaders layers = reader.RxReaders;
            Console.WriteLine("{0} prescription layers; {1} converted", layers.Count, layers.ConvertToShapefiles());
            foreach (eicRxReader layer in layers)
                ShowShapefile(layer.Name, layer.FullPath + ".shp");
            foreach (eicRxReader layer in layers)
            {
                string folder = card + "\\Shapefiles";
                Console.WriteLine("ConvertToShapefile: {0}", layer.ConvertToShapefile(folder, layer.Key));
                ShowShapefile(layer.Name, folder + "\\" + layer.Key + ".shp");
                break;
            }
            return 0;
        }

        static void ShowShapefile(string name, string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
            {
                Console.WriteLine("{0}: {1} not written", name, path);
                return;
            }
            Feature[] cells = Shapefile.ReadAllFeatures(path);
            Console.WriteLine("{0}: {1}, {2} cells; rates row by row: {3}{4}", name, path, cells.Length,
                string.Join(", ", cells.Take(24).Select(c => Convert.ToDouble(c.Attributes["Value"], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))),
                cells.Length > 24 ? ", ..." : "");
        }
    }
}
