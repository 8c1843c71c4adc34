/*
 * Main sends the first argument to one command method, after checking the argument count for that
 * command. Folder and file arguments are made absolute with Full before any plug-in call. A wrong
 * count or an unknown command falls through to the usage text and exit code 2. Catalog lists every
 * component in the descriptions collection and creates each one twice, by key and by index, so the
 * two lookups can be compared line by line.
 */
using System;
using TorraNor.COM.FODM;
using TorraNor.FODDs.eicSub2404;

namespace Host
{
    /// <summary>
    /// The start: a short console program that does the host program's part for each job, the way
    /// the host creates and calls the plug-in's components. See README.md for the commands.
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the command is the empty string, which matches no case and leads
            // to the usage text.
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "catalog":
                    // Catalog accepts any number of arguments; it uses only the second as an extra
                    // key and ignores the rest.
                    return Catalog(args.Length > 1 ? args[1] : null);
                case "read":
                    if (args.Length == 3)
                        return Read(args[1], Full(args[2]));
                    // Each break is taken when the argument count is wrong, so the code continues
                    // to the usage text below the switch.
                    break;
                case "guidance":
                    if (args.Length == 3)
                        return Guidance(Full(args[1]), Full(args[2]));
                    break;
                case "settings":
                    if (args.Length == 2)
                        return Settings(args[1]);
                    break;
                case "fixup":
                    if (args.Length == 2)
                        return Fixup(Full(args[1]));
                    break;
                case "publish":
                    // The grid CSV is optional; null tells Publish not to add a grid.
                    if (args.Length == 3 || args.Length == 4)
                        return Publish(Full(args[1]), Full(args[2]), args.Length == 4 ? Full(args[3]) : null);
                    break;
                case "rx":
                    if (args.Length == 2)
                        return Rx(Full(args[1]));
                    break;
            }
            Console.Error.WriteLine("usage: Host.exe catalog [key] | read <key> <card> | guidance <fromFieldFolder> <toFieldFolder>");
            Console.Error.WriteLine("       | settings <Grain|Cotton> | fixup <card> | publish <fromCard> <toCard> [grid.csv] | rx <card>");
            return 2;
        }

        // The host hands the plug-in absolute folders; under Mono a relative one joined with "\\RCD" is not found.
        static string Full(string path)
        {
            return System.IO.Path.GetFullPath(path);
        }

        /// <summary>Lists the components and creates each by key and by index.</summary>
        public static int Catalog(string extraKey)
        {
            eicDescriptions descriptions = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            Console.WriteLine("{0} components", descriptions.Count);
            // Counts the position in the enumeration, so the index passed to Instantiate* belongs
            // to the same description that was created by key on the line above.
            int index = 0;
            foreach (eicDescription d in descriptions)
            {
                Console.WriteLine("[{0}] {1}: {2} | {3} | context '{4}' | {5} | filter {6}", index, d.Key, d.Name, d.Description,
                    d.Context, (bool)d.IsPublisher ? "publisher" : "FODD", d.DataFilter);
                // IsPublisher is typed as object and must be cast. The cast to object lets the two
                // branches of the conditional share one type, because they call different
                // Instantiate methods.
                Created("by key", (bool)d.IsPublisher ? (object)descriptions.InstantiatePublisher(d.Key) : descriptions.InstantiateFODD(d.Key));
                Created("by index", (bool)d.IsPublisher ? (object)descriptions.InstantiatePublisher(index) : descriptions.InstantiateFODD(index));
                index++;
            }
            // The extra key is reported only when nothing is found for it; a successful lookup
            // prints nothing.
            if (extraKey != null && descriptions.InstantiateFODD(extraKey) == null)
                Console.WriteLine("{0}: nothing found", extraKey);
            return 0;
        }

        /// <summary>
        /// Reads Name and Context through whichever host interface the object implements, checking
        /// IfoFODD first. A null object prints "nothing created".
        /// </summary>
        static void Created(string how, object created)
        {
            IfoFODD fodd = created as IfoFODD;
            IfoPublisher publisher = created as IfoPublisher;
            if (created == null)
                Console.WriteLine("  {0}: nothing created", how);
            else
                Console.WriteLine("  {0}: {1} Name '{2}' Context '{3}'", how, created.GetType().Name,
                    fodd != null ? fodd.Name : publisher.Name, fodd != null ? fodd.Context : publisher.Context);
        }
    }
}
