using System;
using System.Reflection;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using TorraNor.COM;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;

using JohnDeere.GISGeneral;
using JohnDeere.SpatialCatalog;

namespace TorraNor.FODDs.eicSub2404
{
    //**********************************************************
    //NodeKeeper class
    //This class was created to consolidate some very spread out code
    //**********************************************************
    internal static class NodeKeeper
    {
        public static XmlNamespaceManager BuildNameSpaceManager(XmlDocument xmlDoc)
        {
            //XmlNamespace manager is used to handle the namespaces 
            //read from the file schema it is used to avoid the errors pertaining to namespace to get the exact data
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // Only namespaces declared on the root element are registered; a declaration on a
            // deeper element is not visible to the XPath queries.
            foreach (XmlAttribute attr in xmlDoc.SelectSingleNode("/*").Attributes)
            {
                if (attr.Prefix == "xmlns")
                {
                    Debug.WriteLine("attr.LocalName:  " + attr.LocalName + "  attr.Value:  " + attr.Value);
                    nsMgr.AddNamespace(attr.LocalName, attr.Value);
                }
                else if (attr.LocalName == "xmlns")
                {
                    Debug.WriteLine("attr.LocalName:  " + attr.LocalName + "  attr.Value:  " + attr.Value);
                    // The default namespace has no prefix, and XPath cannot match it without one,
                    // so it is registered under the fixed prefix "ns" that the queries in
                    // ReadLines and WriteLines use.
                    nsMgr.AddNamespace("ns", attr.Value);
                }
            }
            return nsMgr;
        }

        public static bool LinesExist(string fileName)
        {
            // Loads and queries the whole file only to count the lines; the nodes themselves are
            // discarded.
            return ReadLines(fileName).Count > 0;
        }

        public static XmlNodeList ReadLines(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            doc.XmlResolver = null;
            doc.Load(fileName);

            XmlNamespaceManager nsMgr = BuildNameSpaceManager(doc);

            XmlNodeList lineNodes = null;

            string xPath = "";

            try
            {
                // With namespaces
                xPath = "/ns:SpatialCatalog/ns:SpatialItems/ABLine | /ns:SpatialCatalog/ns:SpatialItems/ns:ABLine | /ns:SpatialCatalog/ns:SpatialItems/CurvedTrackLine | /ns:SpatialCatalog/ns:SpatialItems/ns:CurvedTrackLine | /ns:SpatialCatalog/ns:SpatialItems/CircleTrack | /ns:SpatialCatalog/ns:SpatialItems/ns:CircleTrack";

                // Every path uses the "ns" prefix, which is registered only when the root declares
                // a default namespace; without one, SelectNodes throws and the catch retries the
                // un-prefixed paths. Each path is listed with and without the prefix because line
                // elements may or may not carry the namespace.
                lineNodes = doc.SelectNodes(xPath, nsMgr);
            }
            catch
            {
                // With namespaces
                xPath = "/SpatialCatalog/SpatialItems/ABLine | /rcdscfldie:SpatialCatalog/SpatialItems/rcdscfldie:ABLine | /rcdscfldie:SpatialCatalog/SpatialItems/ABLine | /SpatialCatalog/SpatialItems/rcdscbase:ABLine | /SpatialCatalog/SpatialItems/CurvedTrackLine | /SpatialCatalog/SpatialItems/CircleTrack";

                // Paths with the "rcdscfldie" or "rcdscbase" prefix resolve only if the root
                // declares those prefixes; if it does not, this call throws and the catch queries
                // the un-prefixed paths alone.
                try
                {
                    lineNodes = doc.SelectNodes(xPath, nsMgr);
                }
                catch
                {
                    lineNodes = doc.SelectNodes("/SpatialCatalog/SpatialItems/ABLine | /SpatialCatalog/SpatialItems/CurvedTrackLine | /SpatialCatalog/SpatialItems/CircleTrack");
                }
            }

            return lineNodes;
        }

        public static void WriteLines(string fileName, XmlNodeList lineNodes)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);

            XmlNamespaceManager nsMgr = BuildNameSpaceManager(doc);

            XmlNode masterNode = null;

            try
            {
                // With namespaces
                masterNode = doc.SelectSingleNode("/ns:SpatialCatalog/ns:SpatialItems", nsMgr);
            }
            catch
            {
                // With namespaces; a root that declares no "rcdscfldie" prefix makes this throw,
                // and the un-prefixed path is queried.
                try
                {
                    masterNode = doc.SelectSingleNode("/rcdscfldie:SpatialCatalog/SpatialItems", nsMgr);
                }
                catch
                {
                    masterNode = doc.SelectSingleNode("/SpatialCatalog/SpatialItems");
                }
            }   

            XmlNode prev = null;

            foreach (XmlNode lineNode in lineNodes)
            {
                // ImportNode with deep=true copies the line and all its children into this
                // document; a node owned by the source document cannot be inserted here directly.
                XmlNode newLineNode = doc.ImportNode(lineNode, true);

                // The first imported line is prepended and each later one goes after the previous,
                // so the copied lines sit at the top of SpatialItems in their source order, ahead
                // of any lines the target already had.
                if (prev == null)
                    masterNode.PrependChild(newLineNode);
                else
                {
                    // note: InsertAfter inserts immediately after the reference node, not after the node as you would expect
                    masterNode.InsertAfter(newLineNode, prev);
                }
                prev = newLineNode;
            }
            // Overwrites the target file in place; if anything above throws, the file is left
            // untouched.
            doc.Save(fileName);
        }

    }

    //**********************************************************
    //eicApp
    //**********************************************************
    [
    ProgId("eicSub2404.eicApp"),
    Guid("0D745C34-40DC-4b7b-B5EE-95827CE3C6DC"),
    ClassInterface(ClassInterfaceType.AutoDispatch),
    Serializable
    ]
    public class eicApp: IfoFODD, _eicApp
    {
        // The Plugin instance is obtained from the variable within the RCDAppImport class
        private RCDAppImport _import;

        /// <summary>
        /// Keep the name short; the comment on this line limits it to 13 characters so it fits in
        /// the tree view nodes.
        /// </summary>
        private string _name = "GS2 Application";           // is the name of the plugin; required; use 13 characters or less so it can be displayed in the tree view nodes
        private string _version = "2.0";                    // is the version of the plugin; required; can be any text, but usually just a number
        private string _language = "EN";                    // is the preferred language of the plugin; required

        private string _context = "Application";           // is the directory or area where the plugin may perform tasks (Application, Yield, Scouting, Products, Variables, Flags, Events, Grid Sample, Grid Sample Detail); required

        private string _syncName = "GS2";                        // optional
        private bool _multiSelect = true;                     // is true if the plugin handles multiple files (like Seeding); optional
        // is true if the plugin wants to show the Advanced button; optional
        private bool _canAdvanced = true;
        // is true if the plugin wants to use the summary screen to get values to populate the Results.xml file; optional
        private bool _canSummarize = false;
        // is true if the plugin supports the Products dropdown (RCDProx); optional
        private bool _canSelectProducts = false;
        // is true if the plugin supports changing the sensor used in the files and the Sensor dropdown control is active (RCDProx)
        private bool _canSetSensors = false;

        public eicApp()
        {
            // Get an instance of the plugin class RCDAppImport to be able to call its methods and properties
            _import = new RCDAppImport();
        }

        //required method
        public string Name
        {
            get { return _name; }
        }

        //required method
        public string Version
        {
            // The version shown comes from the assembly version, not from _version, which is never
            // read.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        //required method
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        public bool MultiSelect
        {
            get
            {
                return _multiSelect;
            }
        }

        public bool CanSelectProducts
        {
            get
            {
                return _canSelectProducts;
            }
        }

        public bool CanSetSensors
        {
            get
            {
                return _canSetSensors;
            }
        }

        public bool CanAdvanced
        {
            get
            {
                return _canAdvanced;
            }
        }

        public bool CanSummarize
        {
            get
            {
                return _canSummarize;
            }
        }

        //required method
        public string Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
            }
        }

        
        public string SyncName
        {
            get
            {
                return _syncName;
            }
        }

        //required method
        public bool LoadDeviceProperties(IfoDeviceLoader loader)
        {
            // Calls the method to configure the headers for the plugin context
            loader.AddDeviceProperty("Commodity", "Commodity", "");
            loader.AddDeviceProperty("Farm", "Farm", "");
            loader.AddDeviceProperty("Field", "Field", "");

            // Column widths are in the host's units; the final true flag is passed the same way
            // for every column.
            loader.AddFilesProperty("Farm", "Farm", 100, FODM_ColumnAlignments.fodmAlignLeft, true);
            loader.AddFilesProperty("Field", "Field", 120, FODM_ColumnAlignments.fodmAlignLeft, true);
            loader.AddFilesProperty("Task", "Task", 70, FODM_ColumnAlignments.fodmAlignLeft, true);
            loader.AddFilesProperty("Date", "Date", 80, FODM_ColumnAlignments.fodmAlignLeft, true);
            loader.AddFilesProperty("Size", "Size", 70, FODM_ColumnAlignments.fodmAlignLeft, true);
            loader.AddFilesProperty("CropYear", "CropYear", 70, FODM_ColumnAlignments.fodmAlignCenter, true);

            return true;
        }

        //required method
        //The ValidateFolder method is called for each folder selected in the file selection screen
        //If a folder is selected 10 times, the method will be called 10 times
        //folder = path of the selected directory
        //callback.StartProgress - regular use of this resets the directory tree to the beginning
        //   avoid using callback.StartProgress unless the number of steps for the directory tree is known
        //set callback to NULL to avoid using StartProgress
        public bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback)
        { // Common.BrandSourceNodeFixUp(folder) is needed because Orbit is not valid
            // The brand metadata in the folder is patched before the folder is validated, so the
            // import sees the corrected data. The result of the patch is ignored.
            Common.BrandSourceNodeFixUp(folder);

            return _import.ValidateFolder(loader, folder, callback);
        }

        //required method
        //The ReadFiles method is called once for the entire set of selected files
        //callback.StartProgress - regular use of this resets the directory tree to the beginning
        //   avoid using callback.StartProgress unless the number of steps for the directory tree is known
        //set callback to NULL to avoid using StartProgress
        public bool ReadFiles(IfoSummaryLoader loader, IfoFiles files, IfoCallBack callback)
        {
            int selCount = 0;     // is incremented each time a selected file is read
            
            int fileCount = 0;    // is the number of selected files

            // Pass the count of selected files as the total steps in the progress meter
            foreach (RCDAppFile file in files)
            {
                if (file.Selected)
                    fileCount++;
            }
            if (callback != null)  //Turns on the progress meter
                callback.StartProgress(FODM_ProgressTypes.fodmProgressSubPercent, 0, fileCount * 100);

            //Returns this value from all method calls, readResult and continue
            bool continueReading = true;

            // Read all selected RCD files and write them to the grid file database
            foreach (RCDAppFile file in files)
            {
                if (file.Selected)
                {
                    //Read the RCD file and write to the temporary filename
                    continueReading = file.Read((IfoSummaryLoader3)loader, callback, selCount * 100);
                    selCount++;
                }

                //If the cancel button is pressed then we break out of the loop
                if (!continueReading)
                    break;
            }

            // EndProgress is called on cancel too, since the break only leaves the loop.
            if (callback != null)
                callback.EndProgress();
            //We return back to DataSnap

            return continueReading;
        }

        //(3 of 5) required method
        public bool ShowAdvanced()
        {
            return false;
        }

        //(4 of 5) required method
        public bool ShowSummary()
        {
            return false;
        }

        //specific to this plugin
        public bool BrandSourceNodeFixUp(string folder)
        {
            return Common.BrandSourceNodeFixUp(folder);
        }
    }

    internal interface IRCDHarvestImport
    {
        // We use the NameValueCollection class to pass an unknown
        // quantity of pairs between the calling class and this plugin
        // Each string pair contains (Name, Value)
        NameValueCollection Parameters { get; }

        // Reads all key pair values from the RCDImportParameters.dat file
        // The lines in the file must have the format
        // ParameterName=ParameterValue
        // Reading the file involves splitting on the equal sign and adding
        // the "Name" and "Value" to the NameValueCollection
        void ReadParameters();

        // Writes the key pair values to the RCDImportParameters.dat file
        // The format is
        // Name=Value
        void SaveParameters();

        bool LoadDeviceProperties(IfoDeviceLoader loader);

        // Builds a RawFile object for each possible grid type and adds
        // all the RawFiles to the DeviceFiles collection
        bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback);

        // Reads the RCD file for the filename passed in the RawFile object.
        // The GridFileDatabase is passed in so we can add the data directly.
        // The callback is also passed in so we can properly use the internal
        // progess mechanism, which is required by the eicApp class.
        // This method is passed a files collection which consists of RawFiles.
        // One RawFile object is expected to be passed in to this method.
        // The teXml numeric value is used to call the proper import method in this class,
        // which in-turn calls the proper method in NativeUtilityLibrary and then calls the
        // proper method to write the data to the GridFileDatabase.
        bool ReadFiles(IfoSummaryLoader loader, IfoFiles files, IfoCallBack callback);

    }

}
