/*
 * Loads the records of an XML setup file (clients, farms, fields, tasks, operators, machines,
 * implements, crops, seed varieties, fertilizers and chemicals) into a FODM summary loader, and
 * checks or copies guidance lines between field folders. ValidateFolder registers RCD\setup.fds
 * with a device. ReadFiles and ReadSetupFile both pass through ReadSetupIntoLoader, which parses
 * the XML once and hands the document to one Read method per record kind. Each field also gets a
 * boundary WKT and a prescription catalog from a subfolder named by its erid, next to setup.fds.
 * The UOM factory created in the constructor supplies every unit the readers attach, and the same
 * _rxReaders instance receives every field's catalog.
 */
namespace TorraNor.FODDs.eicSub2404
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Xml;
    using TorraNor.COM.FODM;
    using TorraNor.COM.UOM;
    using JohnDeere.EquipmentInterface.Components;
    using JohnDeere.EquipmentInterface.Domain;
    using JohnDeere.EquipmentInterface.SpatialCatalog;
    using TorraNor.COM;
    using System.Runtime.InteropServices;
    using TorraNor.FODDs;
    using System.Text;
    using JohnDeere.EquipmentInterface.SpatialLibrary;

    [ClassInterface(ClassInterfaceType.AutoDispatch), Guid("A6A94C14-4CD3-4dfb-A62E-A0AD4654FE62"), ProgId("eicSub2404.eicSetupReader"), Serializable]
    public class eicSetupReader : IfoFODD, _eicSetupReader
    {
        /// <summary>
        /// The unit factory is created once per instance. The product readers and LoadUOMValue all
        /// draw their units from it, so it must exist before any Read method runs.
        /// </summary>
        private ImpsUOMFactory _UOMFactory;

        private bool _isValid = false;
        private string _name = "GS2 Setup Reader";
        private string _version = "1.0";
        private string _language = "EN";
        private string _context = "Setup";
        private string _syncName = "GS2";
        /// <summary>
        /// These capability flags are never assigned after their initializers, so the matching
        /// read-only properties below always report false.
        /// </summary>
        private bool _multiSelect = false;
        private bool _canAdvanced = false;
        private bool _canSummarize = false;
        private bool _canSelectProducts = false;
        private bool _canSetSensors = false;
        /// <summary>
        /// One ReadOneCatalog call arrives here per field with an erid, across every file this
        /// instance reads, and RxReaders hands out this same object.
        /// </summary>
        private eicRxReaders _rxReaders = null;
        /// <summary>
        /// This is rebuilt on every ReadSetupIntoLoader call from the name table of the newly
        /// loaded document.
        /// </summary>
        private XmlNamespaceManager _nsm = null;

        public eicSetupReader()
        {
            // The factory is created by ProgID through Common.CreateObject and cast to the
            // unit-factory interface that the readers call.
            _UOMFactory = (ImpsUOMFactory)Common.CreateObject("mpsUOMEngine.mpsUOMFactory");
            _rxReaders = new eicRxReaders();
        }

        public string Name { get { return _name; } }
        public string Version
        {
            get
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName assemblyName = assembly.GetName();
                Version ver = assemblyName.Version;
                return ver.ToString();
            }
        }
        public string Language { get { return _language; } set { _language = value; } }
        public bool MultiSelect { get { return _multiSelect; } }
        public bool CanSelectProducts { get { return _canSelectProducts; } }
        public bool CanSetSensors { get { return _canSetSensors; } }
        public bool CanAdvanced { get { return _canAdvanced; } }
        public bool CanSummarize { get { return _canSummarize; } }
        public string Context { get { return _context; } set { _context = value; } }
        public string SyncName { get { return _syncName; } }

        public bool LoadDeviceProperties(IfoDeviceLoader loader)
        {
            // There are no device properties to load, so the method reports success without
            // touching the loader.
            return true;
        }

        public bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback)
        {
            // The folder is valid only if it holds RCD\setup.fds. For example, folder "E:" checks
            // "E:\RCD\setup.fds". The folder is joined with a literal backslash, not Path.Combine.
            if (System.IO.File.Exists(folder + "\\RCD\\setup.fds"))
            {
                // The found file is registered on the device's file list under the name "Setup",
                // with the flag and empty-string arguments passed as given.
                loader.Device.Files.Create("Setup", folder + "\\RCD\\setup.fds", true, false, "");
                _isValid = true;
            }
            else
                _isValid = false;
            // _isValid keeps the most recent folder's result, and a missing file resets it to
            // false.
            return _isValid;
        }

        public bool ReadFiles(IfoSummaryLoader summaryLoader, IfoFiles files, IfoCallBack callback)
        {
            int selectedCount = 0;
            int loadedCount = 0;
            // The reads below need IfoSummaryLoader3 methods. The as-cast gives null instead of
            // throwing when summaryLoader does not implement that interface.
            IfoSummaryLoader3 loader = summaryLoader as IfoSummaryLoader3;
            // This first pass only counts selected files, so the progress range can be set before
            // any reading. Three selected files give a range of 0 to 300.
            foreach (IfoFile iFile in files)
                if (iFile.Selected)
                    selectedCount++;
            if (callback != null)
                callback.StartProgress(FODM_ProgressTypes.FODM_Progress_Percent, 0, selectedCount * 100);

            foreach (IfoFile iFile in files)
            {
                if (!iFile.Selected)
                    continue;
                loadedCount++;
                // Progress advances by 100 before each file is read. With three files it reports
                // 100, 200 and 300, reaching the end as the last file starts rather than when it
                // finishes.
                if (callback != null)
                    callback.Progress(loadedCount * 100);

                // The bool result is discarded, so a file that fails to parse still counts toward
                // loadedCount and the progress bar.
                ReadSetupIntoLoader(loader, iFile.FullPath);
            }
            if (callback != null)
                callback.EndProgress();
            // The result is true whenever at least one file was selected, whatever the individual
            // reads returned. With zero selected files the progress runs empty and the method
            // returns false.
            return (selectedCount > 0);
        }

        public bool ShowAdvanced()
        {
            // No dialog is shown. This matches CanAdvanced being false.
            return false;
        }

        public bool ShowSummary()
        {
            // No summary is shown. This matches CanSummarize being false.
            return false;
        }

        public IfoSummary3 ReadSetupFile(string filename)
        {
            // Each call gets a fresh loader, so the returned summary holds only this file's
            // records. Null means the file was missing or a reader threw.
            IfoSummaryLoader3 summaryLoader = (IfoSummaryLoader3)Common.CreateObject("FODM.foSummaryLoader");
            if (ReadSetupIntoLoader(summaryLoader, filename))
                return summaryLoader.Summary;
            return null;
        }

        public bool ReadSetupIntoLoader(IfoSummaryLoader3 loader, string filename)
        {
            // A missing file returns false without raising, which is the same result as a parse or
            // reader failure.
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, any DTD or external entity the file refers to is not
                    // fetched during Load.
                    xmlDoc.XmlResolver = null;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
                        xmlDoc.Load(sr);
                    _nsm = BuildNameSpaceManager(xmlDoc);
                    // The readers run in this fixed order. Clients come before farms and farms
                    // before fields, so each clientRef or farmRef parent key has already been
                    // offered to the loader. Crops run first, before any fertilizer or chemical
                    // product.
                    ReadCrops(loader, xmlDoc);
                    ReadClients(loader,xmlDoc);
                    ReadFarms(loader,xmlDoc);
                    ReadFields(loader,xmlDoc,filename);
                    ReadTasks(loader,xmlDoc);
                    ReadOperators(loader,xmlDoc);
                    ReadMachines(loader,xmlDoc);
                    ReadFertilizers(loader, xmlDoc);
                    ReadChemicals(loader, xmlDoc);
                    return true;
                }
                catch (System.Exception exc)
                {
                    // Any exception from loading or from a reader ends the read here with false.
                    // Records already added to the loader stay there, and only the stack trace
                    // goes to debug output.
                    Debug.WriteLine(exc.StackTrace.ToString());
                    return false;
                }
            }
            return false;
        }

        public eicRxReaders RxReaders
        {
            get { return _rxReaders; }
        }

        public bool CopyGuidanceLines(string fromFolder, string toFolder)
        {
            bool result = false;
            // Each folder's catalog is ImportExport.SpatialCatalog directly inside it.
            string fromSC = fromFolder + @"\ImportExport.SpatialCatalog";
            string toSC = toFolder + @"\ImportExport.SpatialCatalog";
            // Both catalogs must already exist. The destination catalog is only written into here,
            // never created, so a field without one gets nothing and the method returns false.
            if (System.IO.File.Exists(fromSC) && System.IO.File.Exists(toSC))
            {
                try
                {
                    XmlNodeList lines = NodeKeeper.ReadLines(fromSC);
                    if (lines != null && lines.Count > 0)
                    {
                        // First Copy the *.fdShape curved tracklines from the source field to the destination field
                        foreach (XmlNode curvedTrackNode in lines)
                        {
                            // Only curvedtrackline nodes yield a file name. Other line nodes are
                            // skipped for copying but are still written into the destination by
                            // WriteLines.
                            string fileName = CurvedTrackFileName(curvedTrackNode);
                            if (fileName.Length > 0)
                            {
                                string file = System.IO.Path.Combine(fromFolder, fileName);
                                string dest = System.IO.Path.Combine(toFolder, fileName);
                                // A name such as "..\x.fdShape" resolves outside the source folder
                                // and is skipped. So is any name whose destination would land
                                // outside toFolder. The line itself is still written later.
                                if (!IsInsideFolder(fromFolder, file) || !IsInsideFolder(toFolder, dest))
                                    continue;
                                // An existing shape of the same name is overwritten. A missing
                                // source shape throws, which jumps to the catch, so the
                                // destination catalog is never written and the result is false.
                                System.IO.File.Copy(file, dest, true);
                            }
                        }

                        // Now Copy the Lines to the Destination field
                        NodeKeeper.WriteLines(toSC, lines);
                        // The result is true only once lines were found, every copy succeeded and
                        // the write returned. A null or empty line list leaves it false without
                        // touching the destination.
                        result = true;
                    }
                }
                catch (System.Exception exc)
                { 
                   Debug.WriteLine(exc.Message);
                   Debug.WriteLine(exc.StackTrace.ToString());
                   // Any failure in reading, copying or writing ends here. Shape files copied
                   // before the failure stay in the destination folder.
                   result = false;
                }
            }
            return result;
        }

        public bool GuidanceLinesExist(string folder)
        {
            bool result = false;
            string fromSC = System.IO.Path.Combine(folder, "ImportExport.SpatialCatalog");
            if (System.IO.File.Exists(fromSC))
                result = NodeKeeper.LinesExist(fromSC);
            return result;
        }
        public bool MapExists(string folder)
        {
            string fromSC = System.IO.Path.Combine(folder, "ImportExport.SpatialCatalog");
            // This only checks that the folder's catalog file exists. Its content is not
            // inspected.
            return System.IO.File.Exists(fromSC);
        }


        private static bool IsInsideFolder(string folder, string path)
        {
            // A null or empty folder stands for the current directory.
            string baseFolder = string.IsNullOrEmpty(folder) ? "." : folder;
            // The trailing separator stops prefix matches on sibling names. With folder
            // "C:\Fields\A" the root becomes "C:\Fields\A\", so "C:\Fields\AB\x" is rejected while
            // "C:\Fields\A\x" passes.
            string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." first, so "C:\Fields\A\..\B\x" becomes "C:\Fields\B\x"
            // and fails the test. The comparison ignores case.
            return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private string CurvedTrackFileName(XmlNode curvedTrackNode)
        {
            string fileName = string.Empty;
            // The element name is compared case-insensitively. Any other element returns an empty
            // name, which the caller treats as having no file to copy.
            if (curvedTrackNode.Name.ToLower() == "curvedtrackline")
            {
                // A missing attribute gives the empty default. A value such as "track1.shp"
                // becomes "track1.fdShape", and "track1" gains the extension.
                fileName = (string)Common.XML_ValueFromAttribute("fileName", curvedTrackNode, string.Empty);
                // Ensure the extension is correct 
                if(fileName.Length > 0)
                    fileName = System.IO.Path.ChangeExtension(fileName, "fdShape");
            }
            return fileName;
        }
        private void ReadClients(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            XmlNodeList clients = xmlDoc.GetElementsByTagName("Client");
            foreach (XmlNode client in clients)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", client, new Guid());
                if (erid.ToString().Length > 2)
                {
                    // The erid string serves as both the domain key and its GUID. Clients get an
                    // empty parent key.
                    IfoDomain domain = loader.AddDomainEx(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", client, ""),
                                                FODM_DomainTypes.FODM_DomainType_Client, "", "", "");
                    domain.GUID = erid.ToString();
                }
            }
        }

        private void ReadFarms(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            XmlNodeList farms = xmlDoc.GetElementsByTagName("Farm");
            foreach (XmlNode farm in farms)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", farm, new Guid());
                if (erid.ToString().Length > 2)
                {
                    // The farm's clientRef becomes its parent key, which links it to a client
                    // domain added by ReadClients.
                    Guid clientRef = (Guid)Common.XML_ValueFromAttribute("clientRef", farm, new Guid());
                    IfoDomain domain = loader.AddDomainEx(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", farm, ""),
                                                FODM_DomainTypes.FODM_DomainType_Farm, clientRef.ToString(), "", "");
                    domain.GUID = erid.ToString();
                }
            }
        }

        private void ReadFields(IfoSummaryLoader3 loader, XmlDocument xmlDoc, string filename)
        {
            XmlNodeList fields = xmlDoc.GetElementsByTagName("Field");
            foreach (XmlNode field in fields)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", field, new Guid());
                if (erid.ToString().Length > 2)
                {
                    // farmRef becomes the parent key, which ties the field to a farm added by
                    // ReadFarms.
                    Guid farmRef = (Guid)Common.XML_ValueFromAttribute("farmRef", field, new Guid());
                    IfoDomain domain = loader.AddDomainEx(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", field, ""),
                                                FODM_DomainTypes.FODM_DomainType_Field, farmRef.ToString(), "", "");
                    
                    // When AddDomainEx returns null, area and boundary are skipped, but the
                    // prescription catalog below is still read for this erid.
                    if (domain != null)
                    {
                        // The area comes from the field's Area child. If the search gives null,
                        // LoadUOMValue leaves ReportedArea untouched.
                        LoadUOMValue(domain.ReportedArea, Common.XML_SearchForChild("Area", field));
                        domain.GUID = erid.ToString();
                        // An empty string here means no boundary could be built for the field.
                        domain.BoundaryWKT = (string) ReadBoundary(erid, filename);
                    }
                    // The catalog folder sits beside setup.fds. For "E:\RCD\setup.fds" it is
                    // "E:\RCD\" followed by the field's erid.
                    _rxReaders.ReadOneCatalog(System.IO.Directory.GetParent(filename).ToString() + @"\" + erid.ToString());
                }
            }
        }

        /// <summary>
        /// Builds WKT from the field's boundary shape file. A single ring (0 0),(1 0),(1 1) gives
        /// "POLYGON((0 0,1 0,1 1))", and each further ring follows as ",(...)". Coordinates are
        /// written in the invariant culture's number format. Any failure returns an empty string.
        /// </summary>
        internal static string ReadBoundary(System.Guid erid, string filename)
        {
            try
            {
                // separator holds what precedes the next ring or point. It is empty at first and
                // becomes "," after any point, so every ring after the first, even one in a later
                // shape, is prefixed with a comma.
                string separator= "";
                Boundary boundary = new Boundary();
                // An empty name from GetBoundaryFilename means there is no catalog or no Boundary
                // element, and the method returns "".
                boundary.FileName = GetBoundaryFilename(erid, filename);
                if (boundary.FileName.Length > 0)
                {
                    // The shape file lives in the field's erid folder beside setup.fds, under the
                    // name taken from the catalog.
                    boundary.Fill(System.IO.Directory.GetParent(filename).ToString() + "\\" + erid.ToString() + "\\" + boundary.FileName);
                    Debug.WriteLine("ShapeCount: " + boundary.BoundaryLayer.ShapeCount);
                    if (boundary.BoundaryLayer.ShapeCount > 0)
                    {
                        StringBuilder wkt = new StringBuilder("POLYGON(");
                        boundary.BoundaryLayer.ResetShapeCursor();
                        // Every part of every shape becomes one ring inside a single POLYGON.
                        // Shapes are not split into separate polygons.
                        while (boundary.BoundaryLayer.MoveToNextShape())
                        {
                            JohnDeere.GISGeneral.Interfaces.IShape shape = boundary.BoundaryLayer.CurrentShape;
                            shape.ResetPartCursor();
                            while (shape.MoveToNextPart())
                            {
                                wkt.Append(separator);
                                wkt.Append("(");
                                // The separator is cleared after the opening parenthesis so the
                                // ring's first point gets no leading comma.
                                separator = "";
                                JohnDeere.GISGeneral.Interfaces.IPart part = shape.CurrentPart;
                                part.ResetPointCursor();
                                while (part.MoveToNextPoint())
                                {
                                    JohnDeere.GISGeneral.Interfaces.IPoint iPoint = part.CurrentPoint;
                                    wkt.Append(separator);
                                    // The invariant culture keeps "." as the decimal mark, so 12.5
                                    // is never written as "12,5", which would clash with the
                                    // commas between points.
                                    wkt.Append(iPoint.X.SourceValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    wkt.Append(" ");
                                    wkt.Append(iPoint.Y.SourceValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    separator = ",";
                                }
                                wkt.Append(")");
                            }
                        }
                        wkt.Append(")");
                        return wkt.ToString();
                    }
                    else
                        return "";
                }
                else
                    return "";
            }
            catch (System.Exception exc)
            {
                // Any failure in reading the catalog or the shape file gives "", the same value as
                // a field without a boundary.
                Debug.WriteLine(exc.Message + "\n" + exc.StackTrace);
                return "";
            }
        }

        private static string GetBoundaryFilename(System.Guid erid, string filename)
        {
            // This uses the same per-field catalog path as ReadCatalog: the folder of setup.fds
            // plus the field erid.
            string scFilename = System.IO.Directory.GetParent(filename).ToString() + @"\" + erid.ToString() + @"\ImportExport.SpatialCatalog";
            if (System.IO.File.Exists(scFilename))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(scFilename))
                    xmlDoc.Load(sr);
                XmlNodeList boundaries = xmlDoc.GetElementsByTagName("Boundary");
                // Only the first Boundary element is used. Any further ones are ignored.
                if (boundaries.Count > 0)
                {
                    XmlNode boundary = boundaries[0];
                    Debug.WriteLine(boundary.InnerXml);
                    Debug.WriteLine(boundary.OuterXml);
                    // A missing fileName attribute gives "", which ReadBoundary treats as no
                    // boundary.
                    return (string)Common.XML_ValueFromAttribute("fileName", boundary, @"");
                }
                else
                    return "";
            }
            else
                return "";
        }

        private FieldImportExportCatalog ReadCatalog(System.Guid erid, string filename)
        {
            string scFilename = System.IO.Directory.GetParent(filename).ToString() + @"\" + erid.ToString() + @"\ImportExport.SpatialCatalog";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Loading sits outside the try, so a missing or malformed catalog file throws to the
            // caller. Only deserialization failures return null.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(scFilename))
                xmlDoc.Load(sr);

            FieldImportExportCatalog catalog = new FieldImportExportCatalog(erid);
            try
            {
                System.Xml.XPath.XPathNavigator xNode = xmlDoc.DocumentElement.CreateNavigator();
                // The document element is deserialized as catalog format version 1.3.
                catalog.DeSerialize(xNode, new JohnDeere.Utilities.VersionInfo(1, 3));
                return catalog;
            }
            catch (System.Exception exc)
            {
                Debug.WriteLine(exc.Message + "\n" + exc.StackTrace);
                return null;
            }
        }

        private void ReadTasks(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            // GetElementsByTagName matches Task elements at any depth, in document order. The
            // other readers collect their elements the same way.
            XmlNodeList tasks = xmlDoc.GetElementsByTagName("Task");
            foreach (XmlNode task in tasks)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", task, new Guid());
                if (erid.ToString().Length > 2)
                {
                    IfoTask ifoTask = loader.AddTask(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", task, ""), "");
                    // The loader's returned key is copied into GUID, rather than the erid string
                    // directly.
                    ifoTask.GUID = ifoTask.Key;
                }
            }
        }

        private void ReadOperators(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            XmlNodeList operators = xmlDoc.GetElementsByTagName("Operator");
            foreach (XmlNode iOperator in operators)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", iOperator, new Guid());
                if (erid.ToString().Length > 2)
                {
                    IfoOperator ifoOperator = loader.AddOperator(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", iOperator, ""), "");
                    // As with tasks, GUID mirrors the key the loader assigned.
                    ifoOperator.GUID = ifoOperator.Key;
                }
            }
        }

        private void ReadMachines(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            string typeName = "";
            // This maps a type erid to its display name. Dictionary.Add throws on a repeated erid,
            // which aborts the whole setup read through ReadSetupIntoLoader's catch.
            Dictionary<Guid, String> theMachineTypes = new Dictionary<Guid, String>();
            XmlNodeList machineTypes = xmlDoc.GetElementsByTagName("MachineType");
            foreach (XmlNode machineType in machineTypes)
            {
                theMachineTypes.Add(
                    (Guid)Common.XML_ValueFromAttribute("erid", machineType, new Guid()),
                    (string)Common.XML_ValueFromAttribute("name", machineType, ""));
            }

            XmlNodeList machines = xmlDoc.GetElementsByTagName("Machine");
            foreach (XmlNode machine in machines)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", machine, new Guid());
                if (erid.ToString().Length > 2)
                {
                    // Machine elements pass true as the last argument, and implements below pass
                    // false.
                    IfoMachine ifoMachine = loader.AddMachine(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", machine, ""), "", true);
                    ifoMachine.GUID = ifoMachine.Key;
                    typeName = "";
                    // A machine whose machineTypeRef matches no MachineType erid keeps its SubType
                    // unset.
                    if (theMachineTypes.TryGetValue(
                        (Guid)Common.XML_ValueFromAttribute("machineTypeRef", machine, new Guid()), out typeName))
                    {
                        ifoMachine.SubType = typeName;
                    }
                }
            }

            // The table is cleared and refilled, so implements resolve only against ImplementType
            // names, never machine type names.
            theMachineTypes.Clear();
            // Implements look up implementTypeRef in the table of ImplementType elements.
            machineTypes = xmlDoc.GetElementsByTagName("ImplementType");
            foreach (XmlNode machineType in machineTypes)
            {
                theMachineTypes.Add(
                    (Guid)Common.XML_ValueFromAttribute("erid", machineType, new Guid()),
                    (string)Common.XML_ValueFromAttribute("name", machineType, ""));
            }
            XmlNodeList implements = xmlDoc.GetElementsByTagName("Implement");
            foreach (XmlNode implement in implements)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", implement, new Guid());
                if (erid.ToString().Length > 2)
                {
                    IfoMachine ifoImplement = loader.AddMachine(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", implement, ""), "", false);
                    ifoImplement.GUID = ifoImplement.Key;
                    typeName = "";
                    if (theMachineTypes.TryGetValue(
                        (Guid)Common.XML_ValueFromAttribute("implementTypeRef", implement, new Guid()), out typeName))
                    {
                        ifoImplement.SubType = typeName;
                    }
                }
            }
        }

        private void ReadFertilizers(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            string typeName = "";
            // This is the type erid-to-name table for fertilizers. A repeated erid throws from
            // Add, exactly as in ReadMachines.
            Dictionary<Guid, String> types = new Dictionary<Guid, String>();
            XmlNodeList fertTypes = xmlDoc.GetElementsByTagName("FertilizerType");
            foreach (XmlNode fertType in fertTypes)
            {
                types.Add(
                    (Guid)Common.XML_ValueFromAttribute("erid", fertType, new Guid()),
                    (string)Common.XML_ValueFromAttribute("name", fertType, ""));
            }

            XmlNodeList fertilizers = xmlDoc.GetElementsByTagName("Fertilizer");
            foreach (XmlNode fert in fertilizers)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", fert, new Guid());
                if (erid.ToString().Length > 2)
                {
                    ImpsUOM uom = null;
                    FODM_ProductForms form = FODM_ProductForms.FODM_ProductForm_Unknown;
                    string matterial = (string)Common.XML_ValueFromAttribute("materialClassification", fert, "");
                    // The match is exact and case-sensitive. Any value other than "Liquid" or
                    // "Dry", including a missing attribute, leaves uom null, and the fertilizer is
                    // not added at all.
                    if(matterial.Equals("Liquid"))
                    {
                        form =  FODM_ProductForms.FODM_ProductForm_Liquid;
                        // Liquid products are measured in litres per hectare, paired with
                        // MPS_UOM_Perecnt.
                        uom = _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_LitresPerHectare, MPS_UOM_Units.MPS_UOM_Perecnt);
                    }
                    else if(matterial.Equals("Dry"))
                    {
                        form = FODM_ProductForms.FODM_ProductForm_Dry;
                        // Dry products are measured in kilograms, paired with MPS_UOM_Perecnt.
                        uom = _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_Kilograms, MPS_UOM_Units.MPS_UOM_Perecnt);
                    }
                    if(uom != null)
                    {
                        IfoProduct ifoFert = loader.AddProductEx(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", fert, ""), "",
                                                            uom, FODM_ProductTypes.FODM_ProductType_Fertilizer,
                                                            form, null);
                        ifoFert.GUID = ifoFert.Key;
                        typeName = "";
                        // The lookup reads the attribute named fertillizerTypeRef, spelled as
                        // here. When nothing matches, SubType stays unset.
                        if (types.TryGetValue(
                            (Guid)Common.XML_ValueFromAttribute("fertillizerTypeRef", fert, new Guid()), out typeName))
                        {
                            ifoFert.SubType = typeName;
                        }
                    }
                }
            }
        }

        private void ReadChemicals(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            string typeName = "";
            // This mirrors ReadFertilizers, but with ChemicalType names, the chemicalTypeRef
            // attribute and the Chemical product type.
            Dictionary<Guid, String> types = new Dictionary<Guid, String>();
            XmlNodeList chemTypes = xmlDoc.GetElementsByTagName("ChemicalType");
            foreach (XmlNode chemType in chemTypes)
            {
                types.Add(
                    (Guid)Common.XML_ValueFromAttribute("erid", chemType, new Guid()),
                    (string)Common.XML_ValueFromAttribute("name", chemType, ""));
            }

            XmlNodeList chemicals = xmlDoc.GetElementsByTagName("Chemical");
            foreach (XmlNode chem in chemicals)
            {
                Guid erid = (Guid)Common.XML_ValueFromAttribute("erid", chem,  new Guid());
                if (erid.ToString().Length > 2)
                {
                    ImpsUOM uom = null;
                    FODM_ProductForms form = FODM_ProductForms.FODM_ProductForm_Unknown;
                    string matterial = (string)Common.XML_ValueFromAttribute("materialClassification", chem, "");
                    // The same rules apply as for fertilizers: only an exact "Liquid" or "Dry"
                    // produces a product.
                    if(matterial.Equals("Liquid"))
                    {
                        form =  FODM_ProductForms.FODM_ProductForm_Liquid;
                        uom = _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_LitresPerHectare, MPS_UOM_Units.MPS_UOM_Perecnt);
                    }
                    else if(matterial.Equals("Dry"))
                    {
                        form = FODM_ProductForms.FODM_ProductForm_Dry;
                        uom = _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_Kilograms, MPS_UOM_Units.MPS_UOM_Perecnt);
                    }
                    if(uom != null)
                    {
                        IfoProduct ifoChem = loader.AddProductEx(erid.ToString(), (string)Common.XML_ValueFromAttribute("name", chem, ""), "",
                                                            uom, FODM_ProductTypes.FODM_ProductType_Chemical,
                                                            form, null);
                        ifoChem.GUID = ifoChem.Key;
                        typeName = "";
                        if (types.TryGetValue(
                            (Guid)Common.XML_ValueFromAttribute("chemicalTypeRef", chem, new Guid()), out typeName))
                        {
                            ifoChem.SubType = typeName;
                        }
                    }
                }
            }
        }

        private void ReadCrops(IfoSummaryLoader3 loader, XmlDocument xmlDoc)
        {
            XmlNodeList brands = xmlDoc.GetElementsByTagName("Brand");
            // Brands are keyed by erid as raw text, so a variety's brandRef must match that
            // attribute's exact string, including case and any braces.
            Dictionary<string, String> theBrands = new Dictionary<string, string>();
            foreach(XmlNode brand in brands)
            {
                    theBrands.Add(
                        (string) Common.XML_ValueFromAttribute("erid", brand, ""),
                        (string) Common.XML_ValueFromAttribute("name", brand, ""));
            }
            XmlNodeList crops = xmlDoc.GetElementsByTagName("Crop");
            foreach (XmlNode crop in crops)
            {
                // Crops without a positive id are skipped, along with all their varieties.
                int id = (int)Common.XML_ValueFromAttribute("id", crop, 0);
                if (id > 0)
                {
                    // A new commodity unit is made for each crop, in kilograms against bushels,
                    // with the arguments 56 and 15.5 passed as given.
                    TorraNor.COM.UOM.ImpsUOM uom = _UOMFactory.GetCommodityUOM(MPS_UOM_Units.MPS_UOM_Kilograms,
                        MPS_UOM_Units.MPS_UOM_Bushels, 56, 15.5, true, false) as ImpsUOM;
                    // The commodity product key is "P:" plus the id and the crop key is "C:" plus
                    // the id. For example, id 7 gives "P:7" and "C:7", so the two differ from each
                    // other and from Guid-string keys.
                    IfoProduct grainProduct = loader.AddProductEx("P:" + id.ToString(), (string)Common.XML_ValueFromAttribute("name", crop, ""), "", uom,
                        FODM_ProductTypes.FODM_ProductType_Commodity, FODM_ProductForms.FODM_ProductForm_Dry, null);

                    IfoCrop ifoCrop = loader.AddCrop("C:" + id.ToString(), (string)Common.XML_ValueFromAttribute("name", crop, ""), "");
                    // A crop without a legacyId attribute stores "0" in this property.
                    ifoCrop.Properties.Create("DeereLegacyID", "Deere Legacy ID", (string)Common.XML_ValueFromAttribute("legacyId", crop, "0"));
                    // This links the crop to the grain product just added, so the commodity must
                    // be created first.
                    loader.AddCommodityToCrop(ifoCrop.Key, grainProduct.Key);
                    // Only direct child elements named exactly "CropVariety" are read. The debug
                    // count includes every other child node as well.
                    XmlNodeList varieties = crop.ChildNodes;
                    Debug.WriteLine("Varieties: " + varieties.Count.ToString());
                    foreach (XmlNode variety in varieties)
                    {
                        if (variety.Name.Equals("CropVariety"))
                        {
                            Guid varEring = (Guid)Common.XML_ValueFromAttribute("erid", variety, new Guid());
                            string varName = "";
                            // A brand named "B" and a variety named "V" give "B V". An unknown or
                            // absent brandRef gives just "V".
                            if(theBrands.TryGetValue((string) Common.XML_ValueFromAttribute("brandRef", variety, ""), out varName))
                                    varName +=  " ";
                            varName += (string) Common.XML_ValueFromAttribute("name", variety, "");
                                  
                            // The seed product is keyed by the variety erid, counted in plain
                            // units and given the variable-rate-table form.
                            IfoProduct seedVariety = loader.AddProductEx(varEring.ToString(), varName, "", _UOMFactory.GetUOM2(MPS_UOM_Units.MPS_UOM_Units), FODM_ProductTypes.FODM_ProductType_Seed,
                                FODM_ProductForms.FODM_ProductForms_VariableRateTable, null);
                            seedVariety.GUID = seedVariety.Key;
                            // Both unit pairs use population units with the value 80000, passed as
                            // given.
                            seedVariety.AssignUnits(
                                _UOMFactory.GetUOM2(MPS_UOM_Units.MPS_UOM_Population),
                                _UOMFactory.GetUOMValueEx(MPS_UOM_Units.MPS_UOM_Units, MPS_UOM_Units.MPS_UOM_Population, 80000),
                                _UOMFactory.GetUOM2(MPS_UOM_Units.MPS_UOM_Population),
                                _UOMFactory.GetUOMValueEx(MPS_UOM_Units.MPS_UOM_Units, MPS_UOM_Units.MPS_UOM_Population, 80000));
                            // SubType holds the crop key, such as "C:7", which ties the seed to
                            // its crop.
                            seedVariety.SubType = ifoCrop.Key;
                        }
                    }
                }
            }

        }

        private void LoadUOMValue(ImpsUOMValue uomValue, XmlNode node)
        {
            try
            {
                // A null node leaves uomValue untouched.
                if (node != null)
                {
                    string uom = (string)Common.XML_ValueFromAttribute("sourceUOM", node, "");
                    // A missing value attribute defaults to 0.0. The sourceUOM text is mapped to a
                    // unit enum by the factory before loading.
                    double value = (double)Common.XML_ValueFromAttribute("value", node, (double)0.0);
                    uomValue.LoadValue(value, _UOMFactory.DeereUOMToTorraNor(uom), default(MPS_UOM_Units));
                }
            }
            catch (System.Exception exc)
            {
                // Mapping or load failures are only logged, and the value keeps whatever it held
                // before.
                Debug.WriteLine(exc.Message + "\n" + exc.StackTrace);
            }
        }

        private XmlNamespaceManager BuildNameSpaceManager(XmlDocument xmlDoc)
        {
            // The prefixes attach to this document's own name table, so the manager fits only this
            // document and is rebuilt on every read.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("ns", @"urn:schemas-johndeere-com:RCD:Setup");
            nsmgr.AddNamespace("ns", @"urn:schemas-johndeere-com:RCD:SpatialCatalog:FieldImportExport");
            nsmgr.AddNamespace("bt", @"urn:schemas-johndeere-com:BasicTypes");
            nsmgr.AddNamespace("rcdscbase", @"urn:schemas-johndeere-com:RCD:SpatialCatalog:Base");
            nsmgr.AddNamespace("rcdsetup", @"urn:schemas-johndeere-com:RCD:Setup");
            nsmgr.AddNamespace("rep", @"urn:schemas-johndeere-com:Representation");
            nsmgr.AddNamespace("spatial", @"urn:schemas-johndeere-com:SpatialTypes");
            nsmgr.AddNamespace("unit", @"urn:schemas-johndeere-com:UnitSystem");
            nsmgr.AddNamespace("xsi", @"http://www.w3.org/2001/XMLSchema-instance");
            return (nsmgr);
        }
    }
}
