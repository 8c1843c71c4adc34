/*
 * Builds an export for a provider of the equipment-interface engine from an IfoSummary3. Clients,
 * farms, fields with boundaries, crops with varieties, fertilizers, chemicals, product mixes,
 * operators, machines, implements and tasks become entries in one shared Setup. Prescriptions
 * become raster layers in per-field catalogs attached to one export root. Callers construct it
 * with an output path, call PublishRCDResources or PublishRCDRxs (which runs the former first),
 * then call Export to hand the root to the engine, and read Response last. Fixed type tables are
 * built before the resource lists because later steps find types by name and find ingredients,
 * fields and varieties by GUID among entities already added. Every step reports counts, warnings
 * and errors as elements of one XML response rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.SpatialCatalog;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.RepresentationSystem;
using JohnDeere.SpatialII.DefaultImplementation;
using JohnDeere.UnitSystem;
using JohnDeere.Utilities;

namespace TorraNor.FODDs.eicSub2404
{
    /// <summary>
    /// One instance holds the state of a single export. The Setup and export root grow as the
    /// publish methods run, the domain and guidance maps link the steps together, and the response
    /// writer stays open until Response is read. No member resets this state, so a second publish
    /// call on the same instance adds to the same collections.
    /// </summary>
    class RCDResourcesExport : TorraNor.FODDs.RCDPublisherInterfaces.IRCDPublisher
    {
        /// <summary>
        /// Set only by SetProviderName, from the GUID string the engine lists beside the matched
        /// provider name; it keeps its default value when no provider matches.
        /// </summary>
        Guid _providerGuid;
        /// <summary>
        /// Handed in and configured by PublishRCDResources on each call. GetSyncKey falls back to a
        /// fixed Guid string while this is still null, and AddDomains commits or rolls it back at
        /// the end of its pass.
        /// </summary>
        IfoSyncFactory _syncFactory;
        /// <summary>
        /// Created in the constructor from a COM ProgID. It converts between the summary's unit
        /// codes and the engine's unit names for crop weights, mix rates and prescription units.
        /// </summary>
        ImpsUOMFactory _UOMFactory;
        /// <summary>
        /// Writes the response XML into _builder. The root element opened in CreateResponseWriter
        /// stays open until the Response getter ends the document.
        /// </summary>
        XmlWriter _response;
        StringBuilder _builder;
        /// <summary>
        /// Maps crop or commodity names to legacy crop IDs; AddCrops treats any result that is not
        /// above zero as no match.
        /// </summary>
        gsCrops _gsCrops;
        /// <summary>
        /// Maps a summary domain key to the Erid string of the client, farm or field made from it.
        /// AddDomains reads a parent's entry to attach a child, and Export walks all entries to
        /// restore guidance.
        /// </summary>
        NameValueCollection _domains;
        /// <summary>
        /// Guidance line nodes read before the engine export, keyed by the GUID of the exported
        /// field or crop zone, so that WriteGuidanceLines can put them back afterwards.
        /// </summary>
        Dictionary<Guid, XmlNodeList> _guidanceLines;

        /// <summary>
        /// Engine singleton taken in the constructor; every later engine call relies on it being
        /// set there.
        /// </summary>
        private JohnDeere.EquipmentInterface.Engine eic = null;

        /// <summary>
        /// Default provider name, kept when SetProviderName finds no match. It is also given to the
        /// sync factory as its sync name.
        /// </summary>
        private string _providerName = "Greenstar 2";
        /// <summary>
        /// Card folder given to the constructor; guidance files are looked up under its RCD
        /// subfolder.
        /// </summary>
        private string _outputPath = "";
        /// <summary>
        /// When false, CreateField adds no boundary catalogs and Export skips restoring guidance
        /// lines.
        /// </summary>
        private bool _exportBoundaries = true;
        /// <summary>
        /// When false, AddDomains reads no guidance lines and Export writes none back.
        /// </summary>
        private bool _preserveGuidance = true;

        /// <summary>
        /// Provider properties fetched from the engine by provider name, with CardPath set to the
        /// output folder; Export pushes them back to the engine before exporting.
        /// </summary>
        NameValueCollection _properties = null;
        /// <summary>
        /// Stamped as SourceNode on every entity, boundary and layer this class creates.
        /// </summary>
        private static Guid _sourceNode = new Guid("32F934B5-780D-44bf-8007-26DC0AD8E91E");
        /// <summary>
        /// Receives the Setup in Export, boundary catalogs from CreateField and prescription
        /// catalogs from ExportOneRx; Export hands the whole root to the engine.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.RcdExportModelRoot _exportRoot = new JohnDeere.EquipmentInterface.RCD.ExportData.RcdExportModelRoot();
        /// <summary>
        /// Shared target of every Create and Add method. All Find methods search its lists, so a
        /// lookup only sees what earlier steps have added.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Setup _setup = new JohnDeere.EquipmentInterface.RCD.ExportData.Setup();
        /// <summary>
        /// Cache of prescription catalogs, one per field Erid, filled by FindFieldExportCatalog so
        /// that several prescriptions on one field share a catalog.
        /// </summary>
        private ArrayList _catalogs = null;

        /// <summary>
        /// Prepares the engine and all working objects. The other members assume the engine branch
        /// ran, since the factories, collections and response writer are created only inside it.
        /// </summary>
        public RCDResourcesExport(string outputPath)
        {
            _outputPath = outputPath;

            try
            {
                //Get the current library path
                Assembly thisExe;
                // The executing assembly's folder serves both as the process working directory and
                // as the engine's provider path.
                thisExe = Assembly.GetExecutingAssembly();

                string myDir = Path.GetDirectoryName(thisExe.Location);
                // Environment.CurrentDirectory is process-wide, so this changes relative path
                // resolution for the whole process, not just for this class.
                if (Directory.Exists(myDir))
                {
                    Environment.CurrentDirectory = myDir;
                }

                //Initialize the communication engine,
                //Points to the Providers folder where all the providers will be placed,
                eic = JohnDeere.EquipmentInterface.Engine.Instance;

                if (eic != null)
                {
                    // ProviderPath is set before Initialize so the engine loads its providers from
                    // this assembly's folder.
                    eic.ProviderPath = myDir;
                    eic.Initialize();

                    // Runs after Initialize, because it asks the engine for the available export
                    // providers. It also runs before GetProviderProperties, which needs the chosen
                    // name.
                    SetProviderName();

                    // CreateDirectory does nothing when the folder already exists, and it creates
                    // any missing parent folders.
                    Directory.CreateDirectory(outputPath);

                    _properties = eic.GetProviderProperties(_providerName);
                    // CardPath tells the provider where to write. ReadGuidanceLines and
                    // WriteGuidanceLines use the same folder.
                    _properties.Set("CardPath", outputPath);

                    // The UOM factory is a COM object created by ProgID; the cast throws if the
                    // created object does not implement the interface.
                    _UOMFactory = (ImpsUOMFactory)Common.CreateObject("mpsUOMEngine.mpsUOMFactory");
                    _catalogs = new ArrayList();
                    _gsCrops = new gsCrops();
                    _guidanceLines = new Dictionary<Guid, XmlNodeList>();
                    _domains = new NameValueCollection();

                    // Opens the response document and its root element so that every later step
                    // can append to it.
                    CreateResponseWriter();
                }
            }
            catch (Exception)
            { //Failed to initialize eic
                // Rethrows with the original stack trace; a failure here leaves no usable
                // instance.
                throw;
            }
        }
        /// <summary>
        /// Checked when used, so a change takes effect for any work done after it is set.
        /// </summary>
        public bool ExportBoundaries
        {
            get { return _exportBoundaries; }
            set { _exportBoundaries = value; }
        }
        /// <summary>
        /// Guidance is read in AddDomains whenever this is true, but Export writes it back only
        /// when ExportBoundaries is also true.
        /// </summary>
        public bool PreserveGuidance
        {
            get { return _preserveGuidance; }
            set { _preserveGuidance = value; }
        }
        /// <summary>
        /// Ends the document, flushes and returns the text. WriteEndDocument closes every element
        /// still open, including the root, so read this only after all publish and export calls.
        /// </summary>
        public string Response
        {
            get
            {
                // Any element left open by an interrupted step is closed here too, so the returned
                // XML stays well formed.
                _response.WriteEndDocument();
                _response.Flush();
                return _builder.ToString();
            }
        }

        /// <summary>
        /// A failure is reported as an Error element in the response, naming the step, and
        /// returns false.
        /// </summary>
        public bool Export()
        {
            // Holds the name of the current step so the error element can say where the failure
            // happened, for example "Export.Properties".
            string ctx = "";
            try
            {
                ctx = ".Setup";
                // Attaching the Setup here includes every entity the publish methods added, so
                // Export must run after them.
                _exportRoot.Setup = _setup;
                // Validation messages are read but do not stop the export; only an exception does.
                ArrayList errors = _setup.Validate();
                if (errors.Count == 1)
                {
                    ValidationMessage error = errors[0] as ValidationMessage;
                }
                else if (errors.Count > 1)
                {
                    for (int ix = 0; ix < errors.Count; ix++)
                    {
                        ValidationMessage error = errors[ix] as ValidationMessage;
                    }
                }
                //Make an export
                ctx = ".Properties";
                // Pushes the properties, including CardPath, back to the engine before the export
                // uses them.
                eic.SetProviderProperties(_providerName, _properties);


                ctx = ".Export";
                // Passes the whole export root, with its Setup, boundary catalogs and prescription
                // catalogs, to the provider chosen in the constructor.
                eic.Export(_providerName, _exportRoot, true);

                // Each value is the Erid string of an exported client, farm or field. Only field
                // and crop-zone Erids have guidance entries, so the others find nothing in
                // WriteGuidanceLines.
                foreach (string domainKey in _domains.Keys)
                {
                    string folder = _domains.Get(domainKey);
                    // Guidance is written only after the engine export, into the field catalog
                    // files that exist once the export has finished.
                    if (this._exportBoundaries && _preserveGuidance)
                        WriteGuidanceLines(folder);
                }
            }
            catch (Exception eb)
            {
                // Example: an exception in the engine call gives "Export.Export: " plus the
                // message and stack trace in one Error element, and the method returns false.
                string where = "Export" + ctx;
                _response.WriteElementString("Error", where + ": " + eb.Message + "\n" + eb.StackTrace.ToString());
                return false;
            }
            return true;
        }

        #region IRCDPublisher Members

        /// <summary>
        /// Publishes all resources first, then turns each prescription into layers. It returns true
        /// whenever resources were published, however many prescriptions succeeded.
        /// </summary>
        public bool PublishRCDRxs(IfoSummary3 summary, FODM_PublishFlags eFlags, IfoSyncFactory oSync,
                                  ImpsUOMValue gridSize, IfoCallBack callback)
        {
            bool returnValue = false;
            int prescriptionCount = 0;

            // PublishRCDResources returns true whenever it returns normally, so the Prescriptions
            // element is written on every such call.
            if (PublishRCDResources(summary, eFlags, oSync, callback))
            {
                _response.WriteStartElement("Prescriptions");

                try
                {
                    bool cont = true;

                    //Export the domains
                    callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_COUNTABLE, 0, summary.Rxs.Count);

                    // Counts the prescriptions visited, starting at 1, so progress reaches
                    // summary.Rxs.Count on the last one.
                    int rxCount = 0;
                    foreach (IfoRx rx in summary.Rxs)
                    {
                        // A false reply from the callback ends the loop. Prescriptions already
                        // exported stay in the root.
                        cont = callback.Progress(++rxCount);
                        if (cont)
                        {
                            // ExportOneRx reports its own failures as warnings and returns false,
                            // so one bad prescription does not stop the loop.
                            if (ExportOneRx(summary, rx, gridSize, callback))
                            {
                                prescriptionCount++;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only an exception that escapes ExportOneRx lands here, and it ends the loop
                    // for all remaining prescriptions.
                    _response.WriteElementString("Error", ex.Message);
                }

                callback.EndProgress();

                returnValue = true;
                // Closes the Prescriptions element even after an error, so the response stays well
                // formed.
                _response.WriteEndElement();
            }

            return returnValue;
        }
        /// <summary>
        /// Fills the shared Setup from the summary in a fixed order and reports each step's counts.
        /// Failures are written as Error elements, and the method returns true.
        /// </summary>
        public bool PublishRCDResources(IfoSummary3 summary, FODM_PublishFlags eFlags, IfoSyncFactory oSync,
                                        IfoCallBack callback)
        {
            // StartTime records when resource publishing began, using the local clock.
            _response.WriteStartElement("Resources");
            _response.WriteStartElement("StartTime");
            _response.WriteValue(DateTime.Now);
            _response.WriteEndElement();

            // The sync factory must be in place before AddDomains and the Add methods, which call
            // GetSyncKey to give GUID-less items a key. Its sync name and GUID creation are set
            // here, before any item is created.
            _syncFactory = oSync;
            _syncFactory.SyncName = _providerName;
            _syncFactory.CreateGUIDs = true;

            try
            {
                // Fourteen segments, one for each step after the first; each Progress call passes
                // the number of steps completed so far.
                callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_SEGMENTED, 0, 14);
                // Implement types come first because CreateMachineTypes links each machine type to
                // implement types found by name, and FindImplementType returns null while that
                // list is empty.
                CreateImplementTypes();
                callback.Progress(1);
                CreateMachineTypes();
                callback.Progress(2);
                CreateTillageType();
                callback.Progress(3);
                CreateUserDefinedTypes();
                callback.Progress(4);
                // Chemical and fertilizer types must exist before AddChemicals, AddWater and
                // AddFertilizers look them up by name.
                CreateChemicalTypes();
                callback.Progress(5);
                CreateFertilizerTypes();
                callback.Progress(6);
                CreateFlags();
                callback.Progress(7);
                // Domains run after the type tables and before crops and products. Their sync keys
                // are committed or rolled back at the end of AddDomains.
                AddDomains(summary);
                callback.Progress(8);
                // Crops, fertilizers and chemicals are added before AddProductMixes, because mix
                // ingredients are resolved by GUID through FindComponent, which searches
                // chemicals, fertilizers and crop varieties.
                AddCrops(summary);
                callback.Progress(9);
                AddFertilizers(summary);
                callback.Progress(10);
                AddChemicals(summary);
                callback.Progress(11);
                AddProductMixes(summary);
                callback.Progress(12);
                AddOperators(summary);
                callback.Progress(13);
                // Machines come after CreateMachineTypes and CreateImplementTypes because each
                // machine or implement takes its type by name from those lists.
                AddMachines(summary);
                callback.Progress(14);
                AddTasks(summary);
                callback.EndProgress();
            }
            catch (Exception ex)
            {
                // An exception here skips the remaining steps; entities already added stay in the
                // Setup.
                _response.WriteElementString("Error", ex.Message);
            }

            // Closes the Resources element opened at the start, whether or not a step failed.
            _response.WriteEndElement();
            return true;
        }

        #endregion
        /// <summary>
        /// Exports the client and farms, if there are fields with the farm, exports those and their boundaries
        /// if no boundaries are available, the field name and location is exported 
        /// </summary>
        /// <param name="oResources"></param>
        /// <returns></returns>
        private bool AddDomains(IfoSummary3 oResources)
        {
            // These counters feed the summary lines written in the finally block, which run even
            // when the loop fails part-way.
            int growerCount = 0;
            int farmCount = 0;
            int fieldCount = 0;
            int cropZoneCount = 0;

            try
            {
                // Scope is set once, before the loop, for the sync keys created for domains.
                _syncFactory.Scope = "Clients";
                // Parents must come before their children in the Domains list. A farm, field or
                // crop zone is attached by reading its parent's Erid from _domains, and a parent
                // not yet recorded gives a warning instead.
                foreach (IfoDomain domain in oResources.Domains)
                {
                    string id = "";
                    try {
                        // A domain without a GUID gets one from the sync tables, keyed by its
                        // summary key. The GUID is stored back on the domain, so later lookups by
                        // GUID, such as in ExportOneRx, find the same value.
                        if (domain.GUID == null || domain.GUID.Length == 0)
                        {
                            domain.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_CLIENTS, domain.Key);
                        }

                        // Parsing here makes a malformed GUID fail before anything is created; the
                        // exception is caught below as a warning for this domain only.
                        Guid guid = new Guid(domain.GUID);
                        if (domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_CLIENT)
                        {
                            //Create the client
                            JohnDeere.EquipmentInterface.RCD.ExportData.Client client = CreateClient(domain);
                            if (client != null)
                            {
                                // Records the client's Erid so that its farms can find it.
                                _domains.Add(domain.Key, client.Erid.ToString());
                                growerCount++;
                            }
                        }
                        else if (domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_FARM)
                        { //  Create the farm for this client
                            // A farm's parent is its client; the farm is skipped with a warning
                            // when that client was not exported.
                            string clientErid = _domains.Get(domain.Parent.Key);
                            if (!string.IsNullOrEmpty(clientErid))
                            {
                                JohnDeere.EquipmentInterface.RCD.ExportData.Farm farm = CreateFarm(clientErid, domain);
                                if (farm != null)
                                {
                                    _domains.Add(domain.Key, farm.Erid.ToString());
                                    farmCount++;
                                }
                            }
                            else
                            {
                                //This farm does not have a valid client exported to the card, Log a warning and skip it.
                                AddResponseElement("Warning", "Farm without client", domain);
                            }
                        }
                        else if (domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_FIELD)
                        { //  Create the field for this farm and boundary info for the field.
                            string farmErid = _domains.Get(domain.Parent.Key);
                            if (!string.IsNullOrEmpty(farmErid))
                            {
                                // A field gets its own boundary or, failing that, the first
                                // crop-zone boundary found by GetFieldBoundaryWKT.
                                JohnDeere.EquipmentInterface.RCD.ExportData.Field field = CreateField(farmErid, domain, false, GetFieldBoundaryWKT(oResources, domain));
                                if (field != null)
                                {
                                    _domains.Add(domain.Key, field.Erid.ToString());
                                    // A field's guidance is read from the folder named after the
                                    // field's own GUID.
                                    if (_preserveGuidance)
                                        ReadGuidanceLines(domain.GUID, domain.GUID);
                                    fieldCount++;
                                }
                            }
                            else
                            {
                                //This field does not have a valid farm, log a warning and skip it
                                AddResponseElement("Warning", "Field without farm", domain);
                            }
                        }
                        else if (domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_CROPZONE)
                        { //  Create the field for this farm if there are more than one cropzone and boundary info for the field.
                            // A crop zone becomes a field of its own only when its field has more
                            // than one crop zone. With one or none, the field itself already
                            // stands for it.
                            if (CropZoneCount(oResources, domain.Parent) > 1)
                            {
                                // The crop zone's grandparent is the farm, so the new field hangs
                                // directly under the farm.
                                string farmErid = _domains.Get(domain.Parent.Parent.Key);
                                if (!string.IsNullOrEmpty(farmErid))
                                {
                                    // The name combines the field and crop-zone names. An empty
                                    // crop-zone boundary falls back to the field's boundary inside
                                    // CreateField.
                                    JohnDeere.EquipmentInterface.RCD.ExportData.Field field = CreateField(farmErid, domain, true, domain.BoundaryWKT);
                                    if (field != null)
                                    {
                                        _domains.Add(domain.Key, field.Erid.ToString());
                                        // Looks for guidance in the crop zone's own folder first
                                        // and, only if nothing was stored from there, in its
                                        // field's folder. Both results are stored under the crop
                                        // zone's GUID.
                                        if (_preserveGuidance && !ReadGuidanceLines( domain.GUID, domain.GUID ))
                                            ReadGuidanceLines(domain.GUID, domain.Parent.GUID);
                                        cropZoneCount++;
                                    }
                                }
                                else
                                {
                                    //This field does not have a valid farm, log a warning and skip it
                                    AddResponseElement("Warning", "Cropzone without field", domain);
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one domain is reported, and the loop goes on with the next
                        // domain.
                        AddResponseElement("Warning", "Unexpected Domain Error: " + ex.Message, domain);
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when the iteration itself fails, for example while reading the
                // Domains collection.
                AddResponseElement("Warning", "Unexpected Domain Error: " + ex.Message, "Occured in outer loop");
            }
            finally   //Just to report back how many domains written to the card.  This will be called no matter what happens.
            {
                try
                {
                    // Picks singular or plural wording: a count of 1 gives "1 grower was written
                    // to the card", any other count gives "N growers were written to the card".
                    _response.WriteElementString("Export", growerCount + " grower" + ((growerCount == 1) ? " was" : "s were") + " written to the card");
                    _response.WriteElementString("Export", farmCount + " farm" + ((farmCount == 1) ? " was" : "s were") + " written to the card");
                    _response.WriteElementString("Export", fieldCount + " field" + ((fieldCount == 1) ? " was" : "s were") + " written to the card");
                    _response.WriteElementString("Export", cropZoneCount + " cropzone" + ((cropZoneCount == 1) ? " was" : "s were") + " written to the card");
                }
                catch { };

                // When the sync application name is "None" (any case), the sync factory is rolled
                // back; otherwise it is committed. This runs whether or not the loop failed.
                if (_syncFactory.AppName.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    _syncFactory.Rollback();
                }
                else
                {
                    _syncFactory.Commit();
                }
            }

            return true;
        }
        /// <summary>
        /// Counts crop zones whose parent key equals the given field's key by scanning every
        /// domain. It is called once per crop zone, so the cost grows with the square of the domain
        /// count. On failure it returns 0 with a warning, which keeps the crop zone from becoming a
        /// field.
        /// </summary>
        private int CropZoneCount(IfoSummary3 oResources, IfoDomain field)
        {
            try
            {
                int count = 0;
                foreach (IfoDomain domain in oResources.Domains)
                {
                    if (domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_CROPZONE)
                    {
                        if (domain.Parent.Key == field.Key)
                            count++;
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "CropZoneCount Failed: " + ex.Message, field);
                return 0;
            }
        }

        /// <summary>
        /// Returns the field's own boundary text if it has one. Otherwise it returns the first
        /// non-empty boundary among its crop zones, in list order, or else an empty string. An
        /// error also gives an empty string, with a warning.
        /// </summary>
        private string GetFieldBoundaryWKT(IfoSummary3 oResources, IfoDomain field)
        {
            try
            {
                string boundaryWTK = "";
                if (!String.IsNullOrEmpty(field.BoundaryWKT))
                {
                    boundaryWTK = field.BoundaryWKT;
                }
                else
                {
                    foreach (IfoDomain domain in oResources.Domains)
                    {
                        if (domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_CROPZONE)
                        {
                            if (domain.Parent.Key == field.Key)
                            {
                                if (!String.IsNullOrEmpty(domain.BoundaryWKT))
                                {
                                    boundaryWTK = domain.BoundaryWKT;
                                    break;
                                }
                            }
                        }
                    }
                }
                return boundaryWTK;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "GetBoundaryWKT failed: " + ex.Message, field);
                return "";
            }
        }

        /// <summary>
        /// Creates a client from a client domain and adds it to the Setup. On failure it returns
        /// null with a warning, so the caller counts only clients that were made.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Client CreateClient(IfoDomain foClient)
        {
            try
            {
                string name = foClient.Name;
                name = name.Substring(0, name.Length > 20 ? 20 : name.Length);

                // The Erid is the domain's GUID, so later lookups by domain GUID or Erid string
                // reach the same client.
                JohnDeere.EquipmentInterface.RCD.ExportData.Client client = new JohnDeere.EquipmentInterface.RCD.ExportData.Client(foClient.Name,
                                                                                                                                   new Guid(foClient.GUID),
                                                                                                                                   DateTime.Now,
                                                                                                                                   _sourceNode, true);
                _setup.Clients.Add(client);

                return client;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Create grower error: " + ex.Message, foClient);
                return null;
            }
        }
        /// <summary>
        /// Finds a client in the Setup by its Erid given as a Guid string. No match gives null; a
        /// malformed string gives a warning and null.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Client FindClient(string erid)
        {
            try
            {
                Guid desiredErid = new Guid(erid);

                foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Client client in _setup.Clients)
                {
                    if (client.Erid.Equals(desiredErid))
                    {
                        return client;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Create client error: " + ex.Message, erid);
                return null;
            }
        }
        /// <summary>
        /// Creates a farm under the client with the given Erid string and adds it to the Setup. A
        /// client that cannot be found is passed on as null.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Farm CreateFarm(string erid, IfoDomain foFarm)
        {
            try
            {
                string name = foFarm.Name;
                name = name.Substring(0, name.Length > 20 ? 20 : name.Length);

                JohnDeere.EquipmentInterface.RCD.ExportData.Client client = FindClient(erid);

                JohnDeere.EquipmentInterface.RCD.ExportData.Farm farm = new JohnDeere.EquipmentInterface.RCD.ExportData.Farm( foFarm.Name, 
                                                                                                                                new Guid(foFarm.GUID), 
                                                                                                                                DateTime.Now,
                                                                                                                                _sourceNode, true, client);
                _setup.Farms.Add(farm);

                return farm;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Create farm error: " + ex.Message, foFarm);
                return null;
            }
        }
        /// <summary>
        /// Compares Erid strings case-insensitively. Guid.ToString gives lowercase hex, and the
        /// keys come from Erid.ToString in AddDomains, so the formats agree. No match returns null.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Farm FindFarm(string erid)
        {
            try
            {
                foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Farm farm in _setup.Farms)
                {
                    if (farm.Erid.ToString().Equals(erid, StringComparison.OrdinalIgnoreCase))
                    {
                        return farm;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Find farm error: " + ex.Message, erid);
                return null;
            }
        }
        /// <summary>
        /// Creates a field under the farm with the given Erid string, sized and named from the
        /// domain. When boundaries are exported, it also adds a boundary catalog with its own small
        /// Setup. The field is returned even when a later step throws, since it is already in the
        /// Setup by then.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Field CreateField(string erid, IfoDomain foField, bool includeCZName, string boundaryWKT)
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.Field field = null;
            try
            {
                // Area falls back in order: the domain's reported area, its measured area, then
                // the parent's reported and measured areas. Example: reported 0 and measured 40.5
                // give 40.5 acres; if all four are 0, the size is 0.
                double area = foField.ReportedArea.Value;
                if (area == 0) area = foField.MeasuredArea.Value;
                if (area == 0) area = foField.Parent.ReportedArea.Value;
                if (area == 0) area = foField.Parent.MeasuredArea.Value;

                VariableNumber size = new VariableNumber("vrReportedFieldArea",
                                                         new BaseNumber(area,
                                                                        UnitSystemManager.Instance.UnitOfMeasures["ac"]));

                // Example with includeCZName: field "Home Place" and crop zone "Soybean Zone" give
                // "Home Place Soybean Zone", which is then cut to 20 characters, "Home Place
                // Soybean Z".
                string name = "";
                if (includeCZName)
                {
                    name = foField.Parent.Name + " " + foField.Name;
                }
                else
                {
                    if (foField.DomainType == FODM_DomainTypes.FODM_DOMAIN_FIELD)
                    {
                        name = foField.Name;
                    }
                    else
                    {
                        name = foField.Parent.Name;
                    }
                }
                // Names are limited to 20 characters; shorter names are kept whole.
                name = name.Substring(0, name.Length > 20 ? 20 : name.Length);

                // A farm that cannot be found is passed on as null.
                JohnDeere.EquipmentInterface.RCD.ExportData.Farm farm = FindFarm(erid);

                field = new JohnDeere.EquipmentInterface.RCD.ExportData.Field( name, 
                                                                               new Guid(foField.GUID), 
                                                                               DateTime.Now,
                                                                               _sourceNode, size, true, farm);
                _setup.Fields.Add(field);

                if (_exportBoundaries)
                {
                    // An empty boundary falls back to the parent's boundary text: the farm's for a
                    // field, the field's for a crop zone. A null result becomes an empty string
                    // before decoding.
                    if ((boundaryWKT == null) || (boundaryWKT.Equals("")))
                    {
                        boundaryWKT = foField.Parent.BoundaryWKT; //copied because boundaryWKT is passed by value
                    }
                    if (boundaryWKT == null) boundaryWKT = "";
                    // CreateBoundary returns null on failure, and the catalog then carries no
                    // boundary.
                    JohnDeere.EquipmentInterface.SpatialCatalog.Boundary boundary = CreateBoundary(boundaryWKT);

                    // Each field with boundaries gets its own import-export catalog, keyed by the
                    // field's Erid.
                    FieldImportExportCatalog fieldCatalog = new FieldImportExportCatalog(field.Erid);
                    fieldCatalog.Boundary = boundary;
                    //Need to add the full setup to make the catalog valid.
                    //Otherwise EIC will not ulimately import into Service Essentials.
                    JohnDeere.EquipmentInterface.RCD.ExportData.Setup fieldSetup = new JohnDeere.EquipmentInterface.RCD.ExportData.Setup();
                    fieldSetup.FileSchemaVersion
                        = new JohnDeere.EquipmentInterface.RCD.Common.FileSchemaVersion(new FileSchemaContentVersion(2, 0));
                    // The client and farm are reached through the field's Farm reference, which
                    // was set from the farm found above.
                    fieldSetup.Clients.Add(field.Farm.Client);
                    fieldSetup.Farms.Add(field.Farm);
                    fieldSetup.Fields.Add(field);
                    fieldCatalog.Setup = fieldSetup;
                    // Added to the root right away, so boundary catalogs go out even for fields
                    // that get no prescription.
                    _exportRoot.FieldImportExportCatalogs.Add(fieldCatalog);
                }
            }
            catch (Exception ex)
            {
                // The warning names the domain; the field object, if it was created, is still
                // returned.
                AddResponseElement("Warning", "Error creating field: " + ex.Message, foField);
            }

            return field;
        }
        /// <summary>
        /// Finds an exported field by Erid. ExportOneRx calls it with domain GUIDs, which
        /// AddDomains made equal to field Erids. A malformed GUID gives a warning and null.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Field FindField(string erid)
        {
            try
            {
                Guid desiredErid = new Guid(erid);

                foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Field field in _setup.Fields)
                {
                    if ((field.Erid.Equals(desiredErid)))
                    {
                        return field;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Find field error: " + ex.Message, erid);
                return null;
            }
        }
        /// <summary>
        /// Returns the cached prescription catalog for a field Erid, creating and caching one on
        /// first request. The root receives it only later, once a prescription adds layers to it.
        /// </summary>
        private FieldExportCatalog FindFieldExportCatalog(Guid erid)
        {
            try
            {
                foreach (FieldExportCatalog fieldCatalog in _catalogs)
                {
                    if (fieldCatalog.FieldRef.Equals(erid))
                    {
                        return fieldCatalog;
                    }
                }
                FieldExportCatalog catalog = new FieldExportCatalog(erid);
                _catalogs.Add(catalog);
                return catalog;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Find field catalog error: " + ex.Message, erid.ToString());
                return null;
            }
        }

        /// <summary>
        /// Decodes boundary text into a polygon boundary with one exterior ring and its holes. Each
        /// ring is a shape in a polygon layer with its attribute values set. Any failure returns
        /// null with a warning.
        /// </summary>
        private Boundary CreateBoundary(string boundaryWkt)
        {
            string where = "";
            try {
                // The decoder and factory are COM objects created by ProgID; any failure in
                // creating or using them is caught below.
                IfoWKTDecoder wkt = (IfoWKTDecoder)Common.CreateObject("FODM.foWKT");
                IfoFactory factory = Common.CreateObject("FODM.foFactory") as IfoFactory;
                // The factory's AddLandBridges output, not the raw text, is decoded, so the rings
                // counted below are those of the processed geometry.
                wkt.WKT = factory.AddLandBridges( boundaryWkt );

                IfoExtent extent = wkt.Extent();
                // The MBR arguments run north, south, east, west: maximum latitude, minimum
                // latitude, maximum longitude, minimum longitude, all in degrees.
                MBR extents = new MBR("vrLatitude", "arcdeg", "arcdeg", extent.MaxLat, extent.MinLat, extent.MaxLon,
                                      extent.MinLon);

                //Instantiate a boundary, which is a collection of rings
                Boundary boundary = new Boundary(Guid.NewGuid(), DateTime.Now,
                                                 _sourceNode, GeometryType.GeometryTypePOLYGON,
                                                 "Boundary", extents);

                //Set the initial boundary layer
                UnitOfMeasure deg = UnitSystemManager.Instance.UnitOfMeasures["arcdeg"];
                // Both axes of the layer use degrees, matching the decoded coordinates.
                DefPolygonShapeLayer layer = new DefPolygonShapeLayer(deg, deg);

                //Assign the boundary layer and add all the attributes you need all in one shot
                boundary.BoundaryLayer = layer;
                // The five attributes are added to the layer once. Each shape takes the values
                // assigned after its NewShape call and before its ring is added.
                boundary.BoundaryType = layer.AddSpatialValueInt32();
                boundary.BoundaryNameId = layer.AddSpatialValueInt32();
                boundary.ParentBoundaryId = layer.AddSpatialICValueInt32();
                boundary.HeadlandLookupId = layer.AddSpatialICValueInt32();
                boundary.SignalType = layer.AddSpatialICValueInt32();

                int exteriorRingCount = wkt.ExteriorRingCount;
                // Only the first exterior ring is used, so a multi-polygon contributes just its
                // first polygon and that polygon's holes.
                for (int i = 0; i < 1 && i < exteriorRingCount; i++)
                {
                    IShape shape = boundary.BoundaryLayer.NewShape();
                    // The exterior ring gets boundary type 0 and name id 0, with parent and
                    // headland ids of 255.
                    boundary.BoundaryType.Value = 0;
                    boundary.BoundaryNameId.Value = 0;
                    boundary.ParentBoundaryId.Value = 255;
                    boundary.HeadlandLookupId.Value = 255;
                    boundary.SignalType.Value = 5131; //ssNoEstimate
                    AddRing(shape, wkt.ExteriorRingVertices(i));

                    // Interior ring counts are kept per exterior ring, so this reads the holes of
                    // ring i only.
                    int interiorRingCount = wkt.InteriorRingCount[i];
                    if (interiorRingCount > 0)
                    {
                        // Holes are numbered from 1, while the decoder's interior ring index
                        // starts at 0, hence j - 1 below. Example: two holes get name ids 1 and 2
                        // and are read from interior rings 0 and 1.
                        for (int j = 1; j <= interiorRingCount; j++)
                        {
                            shape = boundary.BoundaryLayer.NewShape();

                            // Holes get boundary type 2 and their own name id j.
                            boundary.BoundaryType.Value = 2;
                            boundary.BoundaryNameId.Value = j;
                            boundary.ParentBoundaryId.Value = 255;
                            boundary.HeadlandLookupId.Value = 255;
                            boundary.SignalType.Value = 5131; //ssNoEstimate
                            AddRing(shape, wkt.InteriorRingVertices(i, j - 1));

                            // Each hole is described as "Hole n", not passable and without a
                            // driven headland, and is registered under the same id as its shape's
                            // BoundaryNameId.
                            BoundaryAttributes attr = new BoundaryAttributes();
                            attr.Id = j;
                            attr.Name = "Hole " + j;
                            attr.Passable = false;
                            attr.UseDrivenHeadLand = false;
                            boundary.NameIdPairs.Add(j, attr);
                        }
                    }
                }
                return boundary;
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Create boundary error: " + ex.Message, where);
                return null;
            }
        }
        /// <summary>
        /// Adds one ring as a new part of the shape, from a flat array of coordinate pairs.
        /// Example: [a, b, c, d] gives the points (a, b) and (c, d). Each value is cast straight to
        /// double, so the array must hold doubles.
        /// </summary>
        private void AddRing(IShape shape, Array vertices)
        {
            IPart part = shape.NewPart();
            // Steps two values per point; an odd-length array fails on the last GetValue(i + 1).
            for (int i = 0; i < vertices.Length; i += 2)
            {
                IPoint point = part.NewPoint();
                point.SetXY((double)vertices.GetValue(i), (double)vertices.GetValue(i + 1));
            }
        }
        
        /// <summary>
        /// Reads guidance lines from the spatial catalog file in the folder named after folderKey
        /// and stores them under domainKey. Returns true only if the file exists and holds at least
        /// one line. Both keys must be valid GUID strings, or this throws.
        /// </summary>
        private bool ReadGuidanceLines(string domainKey, string folderKey)
        {
            bool returnValue = false;
            Guid guid = new Guid(domainKey);
            Guid folder = new Guid(folderKey);            
            // Example path: outputPath\RCD\<folder guid in lowercase with
            // hyphens>\ImportExport.SpatialCatalog.
            string path = _outputPath + "\\RCD\\" + folder.ToString() + "\\ImportExport.SpatialCatalog";
            if (File.Exists(path))
            {
                XmlNodeList lines = NodeKeeper.ReadLines(path);
                if (lines != null && lines.Count > 0)
                {
                    // Dictionary.Add throws on an existing key. In AddDomains the crop-zone
                    // fallback read runs only when the first read added nothing, so one domain
                    // does not add its key twice.
                    _guidanceLines.Add(guid, lines);
                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes stored guidance lines back into the folder named after the given Erid string.
        /// Nothing is written when no lines are stored or the file does not exist, and failures are
        /// reported as warnings.
        /// </summary>
        private void WriteGuidanceLines(string domainKey)
        {
            try
            {
                Guid guid = new Guid(domainKey);
                XmlNodeList lines;
                // TryGetValue leaves lines null when the key is absent, which covers the client
                // and farm Erids passed in from Export.
                _guidanceLines.TryGetValue(guid, out lines);
                if (lines != null)
                {
                    string path = _outputPath + "\\RCD\\" + guid.ToString() + "\\ImportExport.SpatialCatalog";
                    // Only an existing catalog file is updated; no new file is created.
                    if (File.Exists(path))
                    {
                        NodeKeeper.WriteLines(path, lines);
                    }
                }
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", "Write guidance lines error: " + ex.Message, domainKey);
            }
        }
        /// <summary>
        /// Adds one Crop for each distinct legacy crop ID, and one CropVariety for each seed
        /// product whose SubType equals the crop's key, all under a shared "All Varieties" brand.
        /// Crops without a legacy ID are skipped with a warning.
        /// </summary>
        private void AddCrops(IfoSummary3 summary)
        {
            int cropCount = 0;
            int varietyCount = 0;
            int legacyCropID = 0;

            // The brand has a fixed Erid and is added once per call, before any crop, so every
            // variety can point to it.
            JohnDeere.EquipmentInterface.RCD.ExportData.Brand brand = new JohnDeere.EquipmentInterface.RCD.ExportData.Brand();
            brand.Name = "All Varieties";
            brand.SourceNode = _sourceNode;
            brand.Erid = new Guid("58FD8CA8-030A-4a86-83F1-48582AD99170");
            _setup.Brands.Add(brand);
            try
            {
                // Crop ids are numbered from 1, in the order the crops are created here.
                int cropId = 1;
                foreach (IfoCrop crop in summary.Crops)
                {
                    IfoProduct commodity = null;
                    Debug.WriteLine(crop.Name);
                    // The crop's own name is tried first. Only if it yields no ID above zero are
                    // its commodities tried in order, and the first commodity that maps is used.
                    legacyCropID = _gsCrops.TextToLegacyID(crop.Name);
                    if (!(legacyCropID > 0))
                    {
                        foreach (IfoProduct product in crop.Commodities)
                        {
                            legacyCropID = _gsCrops.TextToLegacyID(product.Name);
                            if (legacyCropID > 0)
                            {
                                commodity = product;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Assume the first product is the best
                        commodity = (IfoProduct)crop.Commodities[1];
                    }
                    // A crop is exported only with a legacy ID above zero, whichever name produced
                    // it.
                    if (legacyCropID > 0)
                    {
                        JohnDeere.EquipmentInterface.RCD.ExportData.Crop eicCrop = null; ;
                        //Add the crop to the export if it does not already exist in the setup
                        eicCrop = FindCropByLegacyID(legacyCropID);
                        if (eicCrop == null)
                        {
                            // Crop weight and payable moisture stay null unless a commodity with a
                            // commodity UOM is found.
                            double catg = 1;
                            ImpsCommodityUOM cUOM;
                            UnitOfMeasure cropWeightUnit = null;
                            VariableNumber standardPayable = null;
                            VariableNumber cropWeight = null;

                            if (commodity != null)
                            {
                                cUOM = commodity.AppUOM as ImpsCommodityUOM;
                                if (cUOM != null)
                                {
                                    // Target Moisture
                                    standardPayable = new VariableNumber("vrStandardPayableMoisture",
                                                                         new BaseNumber(cUOM.TargetMC,
                                                                                        UnitSystemManager.Instance.
                                                                                            UnitOfMeasures["prcnt"]));
                                    // Crop Weight
                                    if (_UOMFactory.GetDomain(cUOM.InventoryUnit) == MPS_UOM_Domains.FODM_UOM_DOMAIN_VOLUME)
                                    {
                                        // An inventory unit of volume with a market unit of mass
                                        // gives a weight per volume. The unit comes from
                                        // GetUOM(market, inventory), translated to an engine unit
                                        // name, and the value is the commodity's MarketFactor.
                                        // Example: a MarketFactor of 56 gives a crop weight of 56
                                        // in that translated unit.
                                        if (_UOMFactory.GetDomain(cUOM.MarketUnit) == MPS_UOM_Domains.FODM_UOM_DOMAIN_MASS)
                                        {
                                            string deereUnit =
                                                _UOMFactory.TorraNorToDeereUOM(
                                                    _UOMFactory.GetUOM(cUOM.MarketUnit, cUOM.InventoryUnit).Unit)
                                                    .ToString();
                                            cropWeightUnit =
                                                UnitSystemManager.Instance.UnitOfMeasures[deereUnit];
                                            // A unit name the engine does not know leaves the crop
                                            // without a weight and writes a warning naming both
                                            // units.
                                            if (cropWeightUnit != null)
                                            {
                                                catg = cUOM.MarketFactor;
                                                cropWeight = new VariableNumber("vrCropWeightVolume",
                                                                                new BaseNumber(catg, cropWeightUnit));
                                            }
                                            else
                                            {
                                                _response.WriteElementString("Warning",
                                                                             crop.Name + ": DeereUOM could not be set -- " +
                                                                             cUOM.InventoryUnit + "/" + cUOM.MarketUnit);
                                            }
                                        }
                                        else if (_UOMFactory.GetDomain(cUOM.MarketUnit) ==
                                                 MPS_UOM_Domains.FODM_UOM_DOMAIN_VOLUME)
                                        {
                                            //A volume market unit is left without a crop weight
                                        }
                                        else if (cUOM.MarketUnit == MPS_UOM_Units.FODM_UOM_UNIT_BALE)
                                        {
                                            // For bales the unit is built the other way round,
                                            // inventory over market, and the value is stored under
                                            // the bale representation.
                                            string deereUnit =
                                                _UOMFactory.TorraNorToDeereUOM(
                                                    _UOMFactory.GetUOM(cUOM.InventoryUnit, cUOM.MarketUnit).Unit)
                                                    .ToString();
                                            cropWeightUnit = UnitSystemManager.Instance.UnitOfMeasures[deereUnit];
                                            catg = cUOM.MarketFactor;
                                            cropWeight = new VariableNumber("vrCropWeightBale",
                                                                            new BaseNumber(catg, cropWeightUnit));
                                        }
                                        else
                                        {
                                            _response.WriteElementString("Warning",
                                                                         crop.Name + ": Market unit is not mass -- " +
                                                                         cUOM.MarketUnit);
                                        }
                                    }
                                    else
                                    {
                                        _response.WriteElementString("Warning",
                                                                     crop.Name + ": Inventory unit is not mass -- " +
                                                                     cUOM.InventoryUnit);
                                    }
                                }
                                else
                                {
                                    _response.WriteElementString("Warning",
                                                                 crop.Name + ": AppUOM is not a commodity UOM");
                                }
                            }
                            // A new crop starts active and carries the current time, its legacy
                            // ID, and the weight and moisture found above.
                            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
                            eicCrop.Id = cropId++;
                            eicCrop.LastModified = DateTime.Now;
                            eicCrop.Name = crop.Name;
                            eicCrop.SourceNode = _sourceNode;
                            eicCrop.Active = true;
                            eicCrop.LegacyCropTag = legacyCropID;
                            eicCrop.CropWeight = cropWeight;
                            eicCrop.StandardPayableMoisture = standardPayable;
                            _setup.Crops.Add(eicCrop);
                            cropCount++;
                        }
                        // Varieties are matched for every crop in the loop, even when its Crop
                        // already existed from an earlier crop with the same legacy ID.
                        foreach (IfoProduct product in summary.Products)
                        {
                            // ProductType is a bit set; any product with the seed bit qualifies,
                            // whatever other bits it has.
                            if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_SEED) != 0)
                            {
                                if (product.SubType != null)
                                {
                                    Debug.WriteLine(product.Name + "\t" + product.SubType);
                                    // SubType holds the key of the crop the seed belongs to and is
                                    // compared case-insensitively.
                                    if (product.SubType.Equals(crop.Key, StringComparison.OrdinalIgnoreCase))
                                    {
                                        JohnDeere.EquipmentInterface.RCD.ExportData.CropVariety variety = new JohnDeere.EquipmentInterface.RCD.ExportData.CropVariety();
                                        variety.SourceNode = _sourceNode;
                                        // A GUID-less product gets a sync key in the resources
                                        // category. The key is stored back on the product, so
                                        // FindVariety and the prescription code find the same
                                        // Erid.
                                        if (product.GUID == null || product.GUID.Length == 0)
                                        {
                                            product.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_RESOURCES, product.Key);
                                        }
                                        variety.Erid = new Guid(product.GUID);
                                        variety.Name = product.Name;
                                        variety.Crop = eicCrop;
                                        variety.Active = true;
                                        variety.Brand = brand;
                                        eicCrop.CropVarieties.Add(variety);
                                        // The variety is listed both under its crop and in the
                                        // Setup's flat list.
                                        _setup.CropVarieties.Add(variety);
                                        varietyCount++;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Writes a warning naming the crop, or a generic one when the name is
                        // empty.
                        if (crop.Name.Length > 0)
                            _response.WriteElementString("Warning", "Crop " + crop.Name + " skipped.");
                        else
                            _response.WriteElementString("Warning", "A crop w/o a name was skipped.");
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "Crop: " + ex.Message);
            }

            // The counts are written after the loop, so they also report partial work when an
            // exception stopped it.
            _response.WriteElementString("Export", cropCount + " crops were written to the card");
            _response.WriteElementString("Export", varietyCount + " varieties were written to the card");
        }
        /// <summary>
        /// Returns the first Crop in the Setup with the given legacy tag, or null.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Crop FindCropByLegacyID(int legacyID)
        {
            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Crop crop in _setup.Crops)
            {
                if (crop.LegacyCropTag == legacyID)
                    return crop;
            }
            return null;
        }
        /// <summary>
        /// Searches every crop's varieties for the Erid. The break leaves only the inner loop, so
        /// later crops are still scanned and a later match replaces an earlier one. A malformed
        /// GUID string throws FormatException to the caller.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.CropVariety FindVariety(string erid)
        {
            Guid desiredErid = new Guid(erid);
            JohnDeere.EquipmentInterface.RCD.ExportData.CropVariety variety = null;

            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Crop crop in _setup.Crops)
            {
                foreach (JohnDeere.EquipmentInterface.RCD.ExportData.CropVariety meAgain in crop.CropVarieties)
                {
                    if (meAgain.Erid.Equals(desiredErid))
                    {
                        variety = meAgain;
                        break;
                    }
                }
            }
            return variety;
        }
        /// <summary>
        /// Adds a Fertilizer for each product with the fertilizer bit and a valid form. Dry, gas
        /// and card forms are classed as dry and liquid as liquid, and both get the "Fertilizer"
        /// type.
        /// </summary>
        private void AddFertilizers(IfoSummary3 summary)
        {
            int fertilizerCount = 0;

            try
            {
                foreach (IfoProduct product in summary.Products)
                {
                    if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_FERTILIZER) != 0)
                    {
                        // Products with an invalid form are skipped without a warning.
                        if (!(product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_INVALID))
                        {
                            JohnDeere.EquipmentInterface.RCD.ExportData.Fertilizer fert = new JohnDeere.EquipmentInterface.RCD.ExportData.Fertilizer();
                            fert.SourceNode = _sourceNode;
                            if (product.GUID == null || product.GUID.Length == 0)
                            {
                                product.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_RESOURCES, product.Key);
                            }
                            fert.Erid = new Guid(product.GUID);
                            fert.Name = product.Name;
                            fert.Active = true;
                            fert.LastModified = DateTime.Now;
                            if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_DRY ||
                                product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_GAS ||
                                product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_CARDS)
                            {
                                fert.MaterialClassification = MaterialClassification.MaterialClassificationDRYCHEMICAL;
                                fert.FertilizerType = FindFertilizerType("Fertilizer");
                            }
                            else if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_LIQUID)
                            {
                                fert.MaterialClassification = MaterialClassification.MaterialClassificationLIQUIDCHEMICAL;
                                fert.FertilizerType = FindFertilizerType("Fertilizer");
                            }
                            else
                            {
                                // Any other form still adds the fertilizer, but without a material
                                // class or fertilizer type.
                                Debug.WriteLine("Unexpected Fertilizer Type");
                            }
                            _setup.Fertilizers.Add(fert);
                            fertilizerCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "Fertilizer: " + ex.Message);
            }
            _response.WriteElementString("Export", fertilizerCount + " fertilizers were written to the card");
        }
        /// <summary>
        /// Finds a fertilizer by Erid. Returns null when there is no match and throws
        /// FormatException for a malformed GUID string.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Fertilizer FindFertilizer(string erid)
        {
            Guid desiredErid = new Guid(erid);
            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Fertilizer fertilizer in _setup.Fertilizers)
            {
                if (fertilizer.Erid.Equals(desiredErid))
                {
                    return fertilizer;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds the fixed Water chemical first. It then adds a Chemical for each named product that
        /// has a valid form and either carries one of the chemical bits or has no type at all. The
        /// chemical type is picked by a fixed priority.
        /// </summary>
        private void AddChemicals(IfoSummary3 summary)
        {
            int chemicalCount = 0;

            try
            {
                // Water is added before the loop so that products named Water can be pointed at it
                // below.
                AddWater();

                foreach (IfoProduct product in summary.Products)
                {
                    Debug.WriteLine("Product: " + product.Name);
                    // Products named Water, in any case, and products with blank names are not
                    // exported as chemicals here.
                    if (!(product.Name.Equals("Water", StringComparison.OrdinalIgnoreCase)) && product.Name.Trim().Length > 0)
                    {
                        // Example: a product with the herbicide bit passes, and one with only the
                        // fertilizer bit fails. A product with both the fertilizer and herbicide
                        // bits becomes both a Fertilizer and a Chemical with the same Erid.
                        if (((int)product.ProductType & ((int)FODM_ProductTypes.FODM_PROD_HERBICIDE
                            | (int)FODM_ProductTypes.FODM_PROD_INSECTICIDE
                            | (int)FODM_ProductTypes.FODM_PROD_FUNGICIDE
                            | (int)FODM_ProductTypes.FODM_PROD_CARRIER
                            | (int)FODM_ProductTypes.FODM_PROD_STABILIZER)) != 0
                            || product.ProductType == FODM_ProductTypes.FODM_PROD_INVALID)
                        {
                            if (!(product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_INVALID))
                            {
                                JohnDeere.EquipmentInterface.RCD.ExportData.Chemical chemical = new JohnDeere.EquipmentInterface.RCD.ExportData.Chemical();
                                chemical.SourceNode = _sourceNode;
                                if (product.GUID == null || product.GUID.Length == 0)
                                {
                                    product.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_RESOURCES, product.Key);
                                }
                                chemical.Erid = new Guid(product.GUID);
                                chemical.Name = product.Name;
                                chemical.Active = true;
                                chemical.LastModified = DateTime.Now;
                                if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_DRY ||
                                    product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_GAS ||
                                    product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_CARDS)
                                {
                                    chemical.MaterialClassification = MaterialClassification.MaterialClassificationDRYCHEMICAL;
                                }
                                else if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_LIQUID)
                                {
                                    chemical.MaterialClassification = MaterialClassification.MaterialClassificationLIQUIDCHEMICAL;
                                }

                                // The first bit set in this order decides the type: fungicide,
                                // herbicide, insecticide, stabilizer (as Additive), mix, carrier.
                                // Example: herbicide plus fungicide bits give Fungicide; a product
                                // whose type is invalid falls through to Herbicide.
                                if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_FUNGICIDE) != 0)
                                {
                                    chemical.ChemicalType = FindChemicalType("Fungicide");
                                }
                                else if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_HERBICIDE) != 0)
                                {
                                    chemical.ChemicalType = FindChemicalType("Herbicide");
                                }
                                else if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_INSECTICIDE) != 0)
                                {
                                    chemical.ChemicalType = FindChemicalType("Insecticide");
                                }
                                else if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_STABILIZER) != 0)
                                {
                                    chemical.ChemicalType = FindChemicalType("Additive");
                                }
                                else if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_MIX) != 0)
                                {
                                    chemical.ChemicalType = FindChemicalType("Product Mix");
                                }
                                else if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_CARRIER) != 0)
                                {
                                    chemical.ChemicalType = FindChemicalType("Carrier");
                                }
                                else
                                {
                                    chemical.ChemicalType = FindChemicalType("Herbicide"); // the best faux choice
                                }

                                _setup.Chemicals.Add(chemical);
                                chemicalCount++;
                            }
                        }
                    }
                    else
                    {
                        // Water and blank-named products get the Water chemical's Erid as their
                        // GUID, so FindComponent resolves them to that chemical when they appear
                        // in a mix or a prescription.
                        product.GUID = "53B03C91-D9E8-4d8e-A6DC-7E7AC43B8E87";
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "Chemical: " + ex.Message);
            }
            _response.WriteElementString("Export", chemicalCount + " chemicals were written to the card");
        }
        /// <summary>
        /// Finds a chemical by Erid. Returns null when absent and throws FormatException for a
        /// malformed GUID string.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.Chemical FindChemical(string erid)
        {
            Guid desiredErid = new Guid(erid);
            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Chemical chemical in _setup.Chemicals)
            {
                if (chemical.Erid.Equals(desiredErid))
                {
                    return chemical;
                }
            }
            return null;
        }
        /// <summary>
        /// Resolves an Erid string to the first matching chemical, then fertilizer, then crop
        /// variety. Because chemicals are searched first, a product exported as both chemical and
        /// fertilizer resolves to its chemical entry.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.CropInputComponent FindComponent(string erid)
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.CropInputComponent component = null;

            if (component == null) component = FindChemical(erid);
            if (component == null) component = FindFertilizer(erid);
            if (component == null) component = FindVariety(erid);

            return component;
        }
        /// <summary>
        /// Adds a ProductMix for each product with the mix bit that has elements, a valid mix unit
        /// and a dry, gas or liquid form, and whose carrier and components all resolve to exported
        /// entities with usable rates. Each failed condition writes a warning naming the product.
        /// </summary>
        private void AddProductMixes(IfoSummary3 summary)
        {
            int mixCount = 0;

            try
            {
                foreach (IfoProduct product in summary.Products)
                {
                    Debug.WriteLine("Product: " + product.Name);
                    if (((int)product.ProductType & (int)FODM_ProductTypes.FODM_PROD_MIX) != 0)
                    {
                        JohnDeere.EquipmentInterface.RCD.ExportData.ProductMix rcdMix = null;

                        // The conditions are checked in order (elements, unit, form), and the
                        // first one that fails writes its warning and skips the mix.
                        if (product.MixElements.Count > 0)
                        {
                            if (product.MixElements.MixQuantity.Unit != MPS_UOM_Units.FODM_UOM_UNIT_INVALID)
                            {
                                // The card form is not accepted for mixes, unlike for fertilizers
                                // and chemicals.
                                if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_DRY ||
                                    product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_GAS)
                                {
                                    rcdMix = new JohnDeere.EquipmentInterface.RCD.ExportData.ProductMix();
                                    rcdMix.MaterialClass = MaterialClassification.MaterialClassificationDRYCHEMICAL;
                                }
                                else if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_LIQUID)
                                {
                                    rcdMix = new JohnDeere.EquipmentInterface.RCD.ExportData.ProductMix();
                                    rcdMix.MaterialClass = MaterialClassification.MaterialClassificationLIQUIDCHEMICAL;
                                }

                                if (rcdMix != null)
                                {
                                    rcdMix.SourceNode = _sourceNode;
                                    // The GUID is filled before the carrier and components are
                                    // checked, so a mix dropped for a bad ingredient still keeps
                                    // its sync key on the product.
                                    if (product.GUID == null || product.GUID.Length == 0)
                                    {
                                        product.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_RESOURCES, product.Key);
                                    }
                                    rcdMix.Erid = new Guid(product.GUID);
                                    rcdMix.Name = product.Name;
                                    rcdMix.Active = true;
                                    rcdMix.LastModified = DateTime.Now;
                                    rcdMix.Locked = false;
                                    // The mix quantity converted to a per-area rate. It is null
                                    // when the conversion fails, and the mix is still added in
                                    // that case.
                                    rcdMix.SolutionRate = GetProductMixSolutionRate(product.ProductForm, product.MixElements.MixQuantity);

                                    bool exportOK = true;
                                    IfoMixElement carrierElement = product.MixElements.Carrier;
                                    if (carrierElement != null)
                                    {
                                        // A carrier that fails stops the components from being
                                        // tried and drops the mix; a missing carrier only writes a
                                        // warning.
                                        exportOK = AddCarrierToMix(rcdMix, product, carrierElement);
                                    }
                                    else
                                    {
                                        AddResponseElement("Warning", "Product mix had no defined carrier", product);
                                    }

                                    if (exportOK)
                                    {
                                        foreach (IfoMixElement element in product.MixElements)  //iterates on the carrier again
                                        {
                                            // Elements are matched to the carrier by key, so the
                                            // carrier is not added a second time as a component.
                                            if (carrierElement == null || !element.Key.Equals(carrierElement.Key))
                                            {
                                                // The &= keeps trying every element, so each failure
                                                // writes its own warning, while a single failure is
                                                // enough to drop the mix.
                                                exportOK &= AddComponentToMix(rcdMix, product, element);
                                            }
                                        }

                                        // Only a mix whose carrier and components all resolved is
                                        // added to the Setup and counted.
                                        if (exportOK)
                                        {
                                            _setup.ProductMixes.Add(rcdMix);
                                            mixCount++;
                                        }
                                    }
                                }
                                else
                                {
                                    //The product mix uses a non-supported form type
                                    AddResponseElement("Warning", "Product mix was not a valid product form", product);
                                }
                            }
                            else
                            {
                                //The product mix has no unit of measure
                                AddResponseElement("Warning", "Product mix has no unit-of-measure", product);
                            }
                        }
                        else
                        {
                            //The product mix has no mix elements
                            AddResponseElement("Warning", "Product mix has no mix elements", product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "ProductMix: " + ex.Message);
            }
            _response.WriteElementString("Export", mixCount + " product mixes were written to the card");
        }
        /// <summary>
        /// Sets the mix carrier from an element whose product is already exported and whose
        /// quantity converts to a rate. Otherwise it returns false with a warning naming the
        /// product and the element.
        /// </summary>
        private bool AddCarrierToMix(JohnDeere.EquipmentInterface.RCD.ExportData.ProductMix rcdMix,
                                     IfoProduct foProduct, IfoMixElement element)
        {
            bool returnValue = false;

            // The element product's GUID must match the Erid of an exported chemical, fertilizer
            // or variety. A null GUID makes the Guid parse throw, which reaches the catch in
            // AddProductMixes and ends its loop.
            JohnDeere.EquipmentInterface.RCD.ExportData.CropInputComponent ingredient = FindComponent(element.Product.GUID);
            if (ingredient != null)
            {
                VariableNumber eicRate = GetProductMixSolutionRate(element);
                if (eicRate != null)
                {
                    JohnDeere.EquipmentInterface.RCD.ExportData.Carrier daCarrier = new JohnDeere.EquipmentInterface.RCD.ExportData.Carrier(ingredient, eicRate);
                    rcdMix.Carrier = daCarrier;
                    returnValue = true;
                }
                else
                {
                    //The ingredient has no unit of measure
                    AddResponseElement("Warning", "Product mix carrier was not a valid product form", foProduct, element);
                }
            }
            else
            {
                //The mix component could not be found
                AddResponseElement("Warning", "Product mix carrier was not previously exported", foProduct, element);
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the same checks as AddCarrierToMix, but appends the element as one more component
        /// instead of setting the carrier.
        /// </summary>
        private bool AddComponentToMix(JohnDeere.EquipmentInterface.RCD.ExportData.ProductMix rcdMix,
                                       IfoProduct foProduct, IfoMixElement element)
        {
            bool returnValue = false;

            JohnDeere.EquipmentInterface.RCD.ExportData.CropInputComponent ingredient = FindComponent(element.Product.GUID);
            if (ingredient != null)
            {
                VariableNumber eicRate = GetProductMixSolutionRate(element);
                if (eicRate != null)
                {
                    JohnDeere.EquipmentInterface.RCD.ExportData.ProductMixComponent comp = new JohnDeere.EquipmentInterface.RCD.ExportData.ProductMixComponent(ingredient, eicRate);
                    rcdMix.ProductMixComponents.Add(comp);
                    returnValue = true;
                }
                else
                {
                    //The ingredient has no unit of measure
                    AddResponseElement("Warning", "Product mix element was not a valid product form or had an unknown unit of measure", foProduct, element);
                }
            }
            else
            {
                //The mix component could not be found
                AddResponseElement("Warning", "Product mix element was not included as a product in the export", foProduct, element);
            }

            return returnValue;
        }

        /// <summary>
        /// Uses the element product's own form, so a liquid element in a dry mix gets a liquid
        /// rate.
        /// </summary>
        private VariableNumber GetProductMixSolutionRate(IfoMixElement element)
        {
            return GetProductMixSolutionRate(element.Product.ProductForm, element.Quantity);
        }
        /// <summary>
        /// Converts a quantity to a per-area value, maps its unit to an engine unit, and wraps it
        /// as a mass rate for dry and gas forms or a liquid rate for liquid. Any other form, an
        /// unknown unit or a conversion error gives null.
        /// </summary>
        private VariableNumber GetProductMixSolutionRate(FODM_ProductForms form, ImpsUOMValue quantity)
        {
            VariableNumber mixRate = null;

            try
            {
                //The instance must be 'mass or volume per acre'.
                ImpsUOMValue mpsUOMValue = _UOMFactory.GetUOMValueEx(quantity.Unit, MPS_UOM_Units.FODM_UOM_UNIT_LENGTH_PER_AREA, quantity.Value);
                // Null here means the converted unit had no engine name, so no rate is made.
                BaseNumber mpsBaseNumber = TorraNorToDeereBaseNumber(mpsUOMValue);
                if (mpsBaseNumber != null)
                {
                    if (form == FODM_ProductForms.FODM_PROD_FORM_DRY ||
                        form == FODM_ProductForms.FODM_PROD_FORM_GAS)
                    {
                        mixRate = new VariableNumber("vrSolutionRateMass", mpsBaseNumber);
                    }
                    else if (form == FODM_ProductForms.FODM_PROD_FORM_LIQUID)
                    {

                        mixRate = new VariableNumber("vrSolutionRateLiquid", mpsBaseNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the debug output; the caller sees null and writes its own
                // warning.
                Debug.WriteLine("Form/unit error: " + form + " / " + quantity.Name + "\n" + ex.Message);
            }
            return mixRate;
        }
        /// <summary>
        /// Adds the Water chemical with a fixed Erid and the "Carrier" type. It runs once per
        /// AddChemicals call, before any product is read.
        /// </summary>
        private void AddWater()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.Chemical chemical = new JohnDeere.EquipmentInterface.RCD.ExportData.Chemical();
            chemical.SourceNode = _sourceNode;
            chemical.Erid = new Guid("{53B03C91-D9E8-4d8e-A6DC-7E7AC43B8E87}");
            chemical.Name = "Water";
            chemical.LastModified = DateTime.Now;
            chemical.Active = true;
            chemical.ChemicalType = FindChemicalType("Carrier");
            _setup.Chemicals.Add(chemical);
        }
        /// <summary>
        /// Adds an Operator for each operator with a non-empty name. Its Erid comes from the
        /// operator's GUID, or from a new sync key in the users category.
        /// </summary>
        private void AddOperators(IfoSummary3 summary)
        {
            int operatorCount = 0;
            try
            {
                foreach (IfoOperator foOperator in summary.Operators)
                {
                    if (foOperator.Name.Length > 0)
                    {
                        if (foOperator.GUID == null || foOperator.GUID.Length == 0)
                        {
                            foOperator.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_USERS, foOperator.Key);
                        }

                        JohnDeere.EquipmentInterface.RCD.ExportData.Operator eicOperator = new JohnDeere.EquipmentInterface.RCD.ExportData.Operator();
                        eicOperator.SourceNode = _sourceNode;
                        eicOperator.Erid = new Guid(foOperator.GUID);
                        eicOperator.Name = foOperator.Name;
                        eicOperator.LastModified = DateTime.Now;
                        eicOperator.Active = true;
                        _setup.Operators.Add(eicOperator);
                        operatorCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "Operator: " + ex.Message);
            }
            _response.WriteElementString("Export", operatorCount + " operators were written to the card");
        }
        /// <summary>
        /// Adds a Machine for each powered, named machine and an Implement for each unpowered one.
        /// Both take their type from the SubType name and fall back to the "Other" type.
        /// </summary>
        private void AddMachines(IfoSummary3 summary)
        {
            int machineCount = 0;
            int implementCount = 0;
            try
            {
                foreach (IfoMachine foMachine in summary.Machines)
                {
                    if (foMachine.Name.Length > 0)
                    {
                        if (foMachine.GUID == null || foMachine.GUID.Length == 0)
                        {
                            // The sync key is taken before the powered check, so machines and
                            // implements share the machines category.
                            foMachine.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_MACHINES, foMachine.Key);
                        }
                        if (foMachine.IsPowered)
                        {
                            JohnDeere.EquipmentInterface.RCD.ExportData.Machine machine = new JohnDeere.EquipmentInterface.RCD.ExportData.Machine();
                            machine.SourceNode = _sourceNode;
                            machine.Erid = new Guid(foMachine.GUID);
                            machine.Name = foMachine.Name;
                            machine.LastModified = DateTime.Now;
                            machine.Active = true;
                            // SubType is matched against the machine-type names
                            // case-insensitively; a null or unknown name gives "Other".
                            machine.MachineType = FindMachineType(foMachine.SubType);
                            _setup.Machines.Add(machine);
                            machineCount++;
                        }
                        else
                        {
                            JohnDeere.EquipmentInterface.RCD.ExportData.Implement implement = new JohnDeere.EquipmentInterface.RCD.ExportData.Implement();
                            implement.SourceNode = _sourceNode;
                            implement.Erid = new Guid(foMachine.GUID);
                            implement.Name = foMachine.Name;
                            implement.LastModified = DateTime.Now;
                            implement.Active = true;
                            // "PT Sprayer" maps to the "Sprayer" implement type, and unknown names
                            // give "Other".
                            implement.ImplementType = FindImplementType(foMachine.SubType);
                            _setup.Implements.Add(implement);
                            implementCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "Machine: " + ex.Message);
            }
            _response.WriteElementString("Export", machineCount + " machines were written to the card");
            _response.WriteElementString("Export", implementCount + " implements were written to the card");
        }
        /// <summary>
        /// Adds a Task for each named task. Its Erid comes from the task's GUID, or from a new sync
        /// key in the task-types category.
        /// </summary>
        private void AddTasks(IfoSummary3 summary)
        {
            int taskCount = 0;
            try
            {
                foreach (IfoTask foTask in summary.Tasks)
                {
                    if (foTask.Name.Length > 0)
                    {
                        if (foTask.GUID == null || foTask.GUID.Length == 0)
                        {
                            foTask.GUID = GetSyncKey(FODM_SyncCategories.FODM_SYNC_TASKTYPES, foTask.Key);
                        }
                        {
                            JohnDeere.EquipmentInterface.RCD.ExportData.Task eicTask = new JohnDeere.EquipmentInterface.RCD.ExportData.Task();
                            eicTask.SourceNode = _sourceNode;
                            eicTask.Erid = new Guid(foTask.GUID);
                            eicTask.Name = foTask.Name;
                            eicTask.LastModified = DateTime.Now;
                            eicTask.Active = true;
                            _setup.Tasks.Add(eicTask);
                            taskCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _response.WriteElementString("Error", "Task: " + ex.Message);
            }
            _response.WriteElementString("Export", taskCount + " tasks were written to the card");
        }
        /// <summary>
        /// Builds the fixed machine types with fixed Erids, each linked by name to its compatible
        /// implement types. Utility Vehicle and Other get no ReferenceId.
        /// </summary>
        private void CreateMachineTypes()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.MachineType MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("D8DCE5B0-CC8D-4C34-AFAC-27D93793BD86");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Combine";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.ReferenceId = (int)MachineTypes.Combine;
            // Each name must match an implement type created earlier. An unmatched name gives the
            // "Other" implement type, and before CreateImplementTypes has run it gives null.
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Belt Pickup"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Corn Head"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Draper"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Platform"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Row Crop"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("574705BC-C7D5-4A07-9501-5515D02268EC");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Cotton Picker";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.ReferenceId = (int)MachineTypes.CottonPicker;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Row Units"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("5758B5FD-F224-4344-BFAE-C219631F1006");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Cotton Stripper";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.ReferenceId = (int)MachineTypes.CottonStripper;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Row Units"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("6CF945EC-9E62-4BCC-A402-41D917BD906C");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Sprayer";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.ReferenceId = (int)MachineTypes.SelfPropelledSprayer;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Boom"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Dry Box"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("82115264-9385-460C-BFBE-177A59445FD9");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Tractor";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.ReferenceId = (int)MachineTypes.Tractor;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Air Cart"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Planter"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Sprayer"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Tillage"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Other"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("A00AC8A0-7F2F-4C5F-B156-DC8982CF9040");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Utility Vehicle";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Boom"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Other"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("502355A9-53FA-4B08-99E6-EC1F5AEFAB31");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "Other";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Other"));
            _setup.MachineTypes.Add(MachineType);

            MachineType = new JohnDeere.EquipmentInterface.RCD.ExportData.MachineType();
            MachineType.Erid = new Guid("99EDF0E0-4ABB-42D3-9798-327439A39C38");
            MachineType.LastModified = DateTime.Now;
            MachineType.Name = "SPFH";
            MachineType.SourceNode = _sourceNode;
            MachineType.Active = true;
            MachineType.ReferenceId = (int)MachineTypes.SelfPropelledForageHarvester;
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Row Dependent"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Row Independent"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Pickup"));
            MachineType.CompatibleImplementTypes.Add(FindImplementType("Platform"));
            _setup.MachineTypes.Add(MachineType);
        }
        /// <summary>
        /// Returns the machine type whose name matches case-insensitively, or else the "Other"
        /// type. It returns null only if no type named "Other" exists.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.MachineType FindMachineType(string machineTypeName)
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.MachineType other = null;

            if (machineTypeName == null)
                machineTypeName = "Other";

            // A match returns at once; otherwise the whole list is scanned, so "Other" is found
            // wherever it sits.
            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.MachineType type in _setup.MachineTypes)
            {
                if (type.Name.Equals(machineTypeName, StringComparison.OrdinalIgnoreCase))
                    return type;
                else if (type.Name.Equals("Other", StringComparison.OrdinalIgnoreCase))
                    other = type;
            }

            return other;
        }
        /// <summary>
        /// Builds the fixed implement types with fixed Erids. Each gets a ReferenceId from the
        /// ImplementTypes enum, except "Other", which is the fallback for FindImplementType.
        /// </summary>
        private void CreateImplementTypes()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("D3C71163-9E1F-44DB-842D-6E91E2936A2E");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Belt Pickup";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.BeltPickup;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("D9D1C11F-35E0-43AF-84AE-696D9EA3C18B");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Corn Head";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.CornHead;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("D649E05F-E784-42E8-AC90-498077D9B5DC");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Draper";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Draper;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("D2B57F21-0410-4A57-91B5-5F81C1189465");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Row Crop";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.RowCrop;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("80B8206E-5094-4A3B-88EA-E2F775F41BA1");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Platform";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Platform;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("E28F2723-B5D8-449A-A0C2-838AA20DD292");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Row Units";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.RowUnits;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("7554E347-51F5-4656-9A00-17ACB231DF83");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Row Dependent";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.RowDependent;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("06BE888A-A8DB-480F-B6CB-196418EEEA68");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Row Independent";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.RowIndependent;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("F2FDE3E1-5E6C-4FC9-94A4-4B99C3E2548E");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Pickup";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Pickup;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("242A1D81-254D-4223-BD76-ABD3C330F2FC");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Boom";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Boom;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("1E187F19-658C-4168-93FA-A1BD4CF86424");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Dry Box";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.DryBox;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("66C0D7AE-A13F-4184-B6C8-FC33FF9CCA54");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Air Cart";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.AirCart;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("DA444C99-A25F-4A8E-99B0-925B4071C601");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Planter";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Planter;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("CD805CAF-9B07-4943-8DDB-4D46FE4A306A");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Tillage";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Tillage;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("F786C5C1-969D-45B6-8719-F2FBA4CE1C53");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Grain Drill";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.GrainDrill;
            _setup.ImplementTypes.Add(ImplementType);

            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("A29FB2E7-C75D-4521-91FA-C9A4311C5F53");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Sprayer";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            ImplementType.ReferenceId = (int)ImplementTypes.Sprayer;
            _setup.ImplementTypes.Add(ImplementType);


            //Other
            ImplementType = new JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType();
            ImplementType.Erid = new Guid("BCB321B9-521D-4761-9E64-F59816A2AB6B");
            ImplementType.LastModified = DateTime.Now;
            ImplementType.Name = "Other";
            ImplementType.SourceNode = _sourceNode;
            ImplementType.Active = true;
            _setup.ImplementTypes.Add(ImplementType);
        }
        /// <summary>
        /// Performs the same lookup as FindMachineType, over implement types, after mapping null to
        /// "Other" and "PT Sprayer" to "Sprayer".
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType FindImplementType(string implementTypeName)
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType other = null;

            if (implementTypeName == null)
                implementTypeName = "Other";

            // Eliminate self-Propelled Sprayers before settling on the closest match in the machinetype list
            if (implementTypeName.Equals("PT Sprayer", StringComparison.OrdinalIgnoreCase))
                implementTypeName = "Sprayer";

            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.ImplementType type in _setup.ImplementTypes)
            {
                if (type.Name.Equals(implementTypeName, StringComparison.OrdinalIgnoreCase))
                    return type;
                else if (type.Name.Equals("Other", StringComparison.OrdinalIgnoreCase))
                    other = type;
            }

            return other;
        }
        /// <summary>
        /// Adds four tillage entries as user-defined types with fixed Erids; CreateUserDefinedTypes
        /// adds to the same list.
        /// </summary>
        private void CreateTillageType()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Primary Tillage";
            UserDefined.Erid = new Guid("{6C55529D-5B4D-4e3e-B986-18CEBF54F4D6}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Secondary Tillage";
            UserDefined.Erid = new Guid("{4E51F08C-5E52-42fb-B1B0-0732207E189A}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Rotary Hoe";
            UserDefined.Erid = new Guid("{DDAF2662-DF39-488d-9A40-2FEC15887CD7}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Row Crop Cultivation";
            UserDefined.Erid = new Guid("{842C34A2-0585-4d3d-B115-33788F0C62E8}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);
        }
        /// <summary>
        /// Adds a fixed list of crops. Each has an id, a legacy crop tag, a crop weight in
        /// kilograms per bushel and a standard payable moisture in percent.
        /// </summary>
        private void CreateSeedType()
        {
            //add the actual seed types

            JohnDeere.EquipmentInterface.RCD.ExportData.Crop eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 2;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Barley";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(21.77,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 2;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(14,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 5;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Canola";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(23.59,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 3;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(10,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 173;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Corn";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(25.4,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 6;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(15,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 175;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Cotton";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(480,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 4;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(6,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 11;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Oats";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(14.51,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 7;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(14,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 16;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Rape Seed";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(23.59,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 8;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(8,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 17;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Rice";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(20.41,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 9;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(14,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 21;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Sorghum (milo)";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(25.4,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 10;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(13,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 174;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Soybeans";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(27.22,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 11;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(13,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 40;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Sunflowers";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(11.33,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 12;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(9,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);

            eicCrop = new JohnDeere.EquipmentInterface.RCD.ExportData.Crop();
            eicCrop.Id = 24;
            eicCrop.LastModified = DateTime.Now;
            eicCrop.Name = "Wheat";
            eicCrop.SourceNode = _sourceNode;
            eicCrop.Active = true;
            eicCrop.CropWeight = new VariableNumber("vrCropWeightVolume",
                                                    new BaseNumber(27.22,
                                                                   UnitSystemManager.Instance.UnitOfMeasures["kg1bu-1"]));
            eicCrop.LegacyCropTag = 6;
            eicCrop.StandardPayableMoisture = new VariableNumber("vrStandardPayableMoisture",
                                                                 new BaseNumber(13,
                                                                                UnitSystemManager.Instance.UnitOfMeasures[
                                                                                    "prcnt"]));
            _setup.Crops.Add(eicCrop);
        }
        /// <summary>
        /// Adds thirteen named user-defined types with fixed Erids, each active and stamped with
        /// the current time.
        /// </summary>
        private void CreateUserDefinedTypes()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "No Till";
            UserDefined.Erid = new Guid("{8AB0C735-DCBB-4495-BDD6-7879FCB7FE6C}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Strip Till";
            UserDefined.Erid = new Guid("{EB1FA803-302B-464b-B133-FDC36B2C5513}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Ridge Till";
            UserDefined.Erid = new Guid("{248D0627-D13A-4f9c-968F-BA9EA8B5E205}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Mulch Till";
            UserDefined.Erid = new Guid("{C9C74920-E920-44ea-B28B-C4C65B9B0CDC}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Reduced Till";
            UserDefined.Erid = new Guid("{F84CE98B-564B-4dc8-98E1-7A2FC3129D0E}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Conventional Till";
            UserDefined.Erid = new Guid("{A0E97081-48CA-4ff5-B4D6-313FD6D849A3}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Truck";
            UserDefined.Erid = new Guid("{5F79968B-5CF7-4029-BFDD-789E36608B9C}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Grain Cart";
            UserDefined.Erid = new Guid("{8BB60273-E533-422D-8709-7A90482B98C9}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Bolly buggy";
            UserDefined.Erid = new Guid("{20E7565C-549E-4a6a-BA94-DD70D4E53C69}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Chopped";
            UserDefined.Erid = new Guid("{936BFAC4-CF82-4f8c-B8CD-7FABB588DCF2}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Spread";
            UserDefined.Erid = new Guid("{03B73715-7D6F-49be-B202-77CB07C5417F}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Chop & Spread";
            UserDefined.Erid = new Guid("{66BB9DF6-1B66-4164-B006-A7F5C234CEEE}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);

            UserDefined = new JohnDeere.EquipmentInterface.RCD.ExportData.UserDefinedType();
            UserDefined.Name = "Windrow";
            UserDefined.Erid = new Guid("{D4765065-FC8E-4787-A222-98F120BFD51C}");
            UserDefined.LastModified = DateTime.Now;
            UserDefined.Active = true;
            UserDefined.SourceNode = _sourceNode;
            _setup.UserDefinedTypes.Add(UserDefined);
        }
        /// <summary>
        /// Adds the eight chemical types that AddChemicals and AddWater look up by name; unlike the
        /// other type lists, these are not marked active here.
        /// </summary>
        private void CreateChemicalTypes()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{3C6CB8E5-3416-40DA-AE1F-E683A028AC0E}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Carrier";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{CDD99744-8A85-4215-8756-215A45A554C8}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Additive";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{7C1D277E-C1B0-4a76-94E1-AC53A630F4B1}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Fungicide";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{E443333A-E60B-4363-87F8-ACC7FCD4ECA5}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Growth Regulator";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{CA0687E8-8C87-4bac-8F65-20B124B82A70}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Herbicide";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{FB436E9C-2B11-43b4-8FE8-A5E69CD4BD44}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Insecticide";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("{077DF20C-74E9-43e4-A9FC-E3C666CAE578}");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Nitrogen Stabilizer";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);

            ChemicalType = new JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType();
            ChemicalType.Erid = new Guid("CF46CD09-793D-468f-AAF2-2A13622325A0");
            ChemicalType.LastModified = DateTime.Now;
            ChemicalType.Name = "Product Mix";
            ChemicalType.SourceNode = _sourceNode;
            _setup.ChemicalTypes.Add(ChemicalType);
        }
        /// <summary>
        /// Looks up a type by name, case-insensitively. It returns null when the type is absent,
        /// which leaves the chemical untyped.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType FindChemicalType(string chemTypeName)
        {
            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.ChemicalType chemicalType in _setup.ChemicalTypes)
            {
                if (chemicalType.Name.Equals(chemTypeName, StringComparison.OrdinalIgnoreCase))
                    return chemicalType;
            }
            return null;
        }
        /// <summary>
        /// Adds the two fertilizer types; AddFertilizers uses only "Fertilizer".
        /// </summary>
        private void CreateFertilizerTypes()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.FertilizerType FertilizerType = new JohnDeere.EquipmentInterface.RCD.ExportData.FertilizerType();
            FertilizerType.Erid = new Guid("fd2bfe9d-51c6-46f4-98ef-d2a02d7859ea");
            FertilizerType.LastModified = DateTime.Now;
            FertilizerType.Name = "Fertilizer";
            FertilizerType.SourceNode = _sourceNode;
            _setup.FertilizerTypes.Add(FertilizerType);

            FertilizerType = new JohnDeere.EquipmentInterface.RCD.ExportData.FertilizerType();
            FertilizerType.Erid = new Guid("eb2be46e-8876-44d4-9a05-5e2e874a8598");
            FertilizerType.LastModified = DateTime.Now;
            FertilizerType.Name = "Manure";
            FertilizerType.SourceNode = _sourceNode;
            _setup.FertilizerTypes.Add(FertilizerType);
        }
        /// <summary>
        /// Looks up a type by name, case-insensitively; returns null when absent.
        /// </summary>
        private JohnDeere.EquipmentInterface.RCD.ExportData.FertilizerType FindFertilizerType(string fertTypeName)
        {
            foreach (JohnDeere.EquipmentInterface.RCD.ExportData.FertilizerType fertilizerType in _setup.FertilizerTypes)
            {
                if (fertilizerType.Name.Equals(fertTypeName, StringComparison.OrdinalIgnoreCase))
                    return fertilizerType;
            }
            return null;
        }
        /// <summary>
        /// Adds two named flag types with fixed Erids.
        /// </summary>
        private void CreateFlags()
        {
            JohnDeere.EquipmentInterface.RCD.ExportData.NamedFlagType FlagType = new JohnDeere.EquipmentInterface.RCD.ExportData.NamedFlagType();
            FlagType.Erid = new Guid("{688C20BB-9609-4590-95C9-649BA65C06DF}");
            FlagType.LastModified = DateTime.Now;
            FlagType.Name = "Rocks";
            FlagType.SourceNode = _sourceNode;
            FlagType.Active = true;
            _setup.FlagTypes.Add(FlagType);

            FlagType = new JohnDeere.EquipmentInterface.RCD.ExportData.NamedFlagType();
            FlagType.Erid = new Guid("{186B9781-04E3-4c8a-A872-FE9FA1493914}");
            FlagType.LastModified = DateTime.Now;
            FlagType.Name = "Weeds";
            FlagType.SourceNode = _sourceNode;
            FlagType.Active = true;
            _setup.FlagTypes.Add(FlagType);
        }

        /// <summary>
        /// Turns one prescription into layers on its field's catalog. Polygon prescriptions are
        /// rasterized first. Each product value then becomes a prescription layer and each other
        /// value a variety locator layer. Returns true only if at least one layer was added, and
        /// failures are written as warnings.
        /// </summary>
        private bool ExportOneRx(IfoSummary3 summary, IfoRx rx, ImpsUOMValue gridSize, IfoCallBack callback)
        {
            bool returnValue = false;
            IfoDomain domain = null;
            int numRateLayers = 0;
            try
            {
                // The prescription names its domain by summary key.
                domain = summary.Domains[rx.DomainKey];
                if (domain != null)
                {
                    // A crop zone exported as its own field is found by its GUID. Otherwise the
                    // lookup falls back to the parent's GUID, the field that stands for it. A GUID
                    // that does not parse gives a warning from FindField and null.
                    JohnDeere.EquipmentInterface.RCD.ExportData.Field field = FindField(domain.GUID);
                    if (field == null)
                        field = FindField(domain.Parent.GUID);

                    if (field != null)
                    {
                        // The catalog is shared by all prescriptions on this field through the
                        // _catalogs cache.
                        FieldExportCatalog fieldCatalog = FindFieldExportCatalog(field.Erid);

                        IfoRxSurface surface;
                        // Surfaces are used as they are; anything else is treated as a polygon
                        // prescription, and the cast throws if it is neither.
                        if (rx is IfoRxSurface)
                        {
                            surface = (IfoRxSurface)rx;
                        }
                        else
                        {
                            // The polygon prescription is cloned with fixed parameters, and the
                            // clone is what gets rasterized.
                            IfoRxPoly tmp = ((IfoRxPoly)rx).Clone(true, 0.00002, 0.000000, Convert.ToInt16(0), true);
                            Debug.WriteLine("GenRx RecordCount:  " + tmp.RecordCount);
                            surface = (IfoRxSurface)Common.CreateObject("FODM.foRxSurface");
                            callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_PERCENTTEXT, 0, 1);
                            // Rasterization uses the caller's gridSize and reports through its own
                            // progress range.
                            surface.Rasterize2((IfoRx)tmp, gridSize, callback, 0);
                            callback.EndProgress();
                        }
                        // One extent, taken from the surface, is shared by every layer built from
                        // it.
                        MBR imps_mbr = new MBR("vrLatitude", "arcdeg", "arcdeg", surface.Extent.MaxLat,
                                               surface.Extent.MinLat, surface.Extent.MaxLon, surface.Extent.MinLon);

                        foreach (IfoRxValue value in surface.Values)
                        {
                            // Product values become prescription layers; every other value type is
                            // treated as a variety locator.
                            if (value.RxType == FODM_RxTypes.FODM_RX_PRODUCT)
                            {
                                JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionDataValue rxDataValue =
                                    CreateAPrescriptionDataValue(summary, value, domain, rx);

                                if (rxDataValue != null)
                                {
                                    callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_PERCENTTEXT, 0, 100);
                                    DefRasterGridLayer raster = CreateDeereRxRaster(callback, rxDataValue, surface, value, domain, rx);
                                    callback.EndProgress();

                                    if (raster != null)
                                    {
                                        JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionLayer rxLayer =
                                            new JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionLayer();
                                        // Each layer gets a new Erid, so repeated exports give
                                        // different layer ids. The layer and its file are named
                                        // after the value.
                                        rxLayer.Erid = Guid.NewGuid();
                                        rxLayer.SourceNode = _sourceNode;
                                        rxLayer.LastModified = DateTime.Now;
                                        rxLayer.Name = value.Name;
                                        rxLayer.GeometryType = GeometryType.GeometryTypeGRID;
                                        rxLayer.FileName = value.Name;
                                        rxLayer.MBR = imps_mbr;
                                        rxLayer.PrescriptionDataValue = rxDataValue;
                                        rxLayer.PrescriptionRasterLayer = raster;

                                        fieldCatalog.PrescriptionLayers.Add(rxLayer);
                                        numRateLayers++;
                                        AddResponseElement("Export", "Prescription exported successfully", domain, rx,
                                                           value);
                                    }
                                }
                            }
                            else
                            {
                                JohnDeere.EquipmentInterface.SpatialCatalog.VarietyDataValue rxDataValue = CreateAVarietyDataValue(summary, value, domain, rx);
                                if (rxDataValue != null)
                                {
                                    callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_PERCENTTEXT, 0, 100);
                                    DefRasterGridLayer vlraster = CreateDeereVLRaster(callback, rxDataValue, surface,
                                                                                      value, domain, rx);
                                    callback.EndProgress();

                                    if (vlraster != null)
                                    {
                                        JohnDeere.EquipmentInterface.SpatialCatalog.VarietyLocatorLayer vLayer =
                                            new JohnDeere.EquipmentInterface.SpatialCatalog.VarietyLocatorLayer();
                                        vLayer.Erid = Guid.NewGuid();
                                        vLayer.FileName = "VarietyLocator";
                                        vLayer.GeometryType = GeometryType.GeometryTypeGRID;
                                        vLayer.VarietyDataValue = rxDataValue;
                                        vLayer.VarietyRasterLayer = vlraster;
                                        vLayer.SourceNode = _sourceNode;
                                        vLayer.LastModified = DateTime.Now;
                                        vLayer.MBR = imps_mbr;
                                        // The catalog holds a single variety locator layer, so a
                                        // later variety value on the same field replaces an
                                        // earlier one.
                                        fieldCatalog.VarietyLocatorLayer = vLayer;
                                        numRateLayers++;
                                        AddResponseElement("Export", "Variety locator layer exported successfully",
                                                           domain, rx, value);
                                    }
                                }
                            }
                        }

                        // The catalog is added to the export only when at least one layer was
                        // built. A second prescription on the same field shares the catalog that
                        // is already there.
                        if (numRateLayers > 0)
                        {
                            if (!_exportRoot.FieldExportCatalogs.Contains(fieldCatalog))
                                _exportRoot.FieldExportCatalogs.Add(fieldCatalog);
                            returnValue = true;
                        }
                    }
                    else
                    {
                        // The domain has no exported field, for example a farm, or a crop zone
                        // whose field failed to export.
                        AddResponseElement("Warning", "Domain was not exported to EIC", domain, rx);
                    }
                }
                else
                {
                    AddResponseElement("Warning", "Domain is missing", domain, rx);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from rasterizing, is written as a warning carrying
                // the domain and prescription keys.
                AddResponseElement("Warning", ex.Message, domain, rx);
            }

            return returnValue;
        }
        /// <summary>
        /// Builds the data value for a product prescription. It links the exported crop input, sets
        /// per-acre source and target units, picks a representation and data plane by product form
        /// and type, and sets the out-of-field and loss-of-GPS rates. Returns null with a warning
        /// when the product is missing or unexported, or when an error occurs.
        /// </summary>
        JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionDataValue CreateAPrescriptionDataValue(IfoSummary3 summary, IfoRxValue value, IfoDomain domain, IfoRx rx)
        {
            JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionDataValue pdv = null;

            try
            {
                if (value.RxType == FODM_RxTypes.FODM_RX_PRODUCT)
                {
                    string representation = "";
                    string datagrid = "";
                    // The value's resource key names the product in the summary's product list.
                    IfoProduct product = summary.Products[value.ResourceKey];
                    if (product != null)
                    {
                        // A product without a GUID was not exported by any Add method, since each
                        // of them fills the GUID of what it exports.
                        if (product.GUID != null && product.GUID.Length > 0)
                        {
                            // Resolves through chemicals, fertilizers and varieties, in that
                            // order.
                            JohnDeere.EquipmentInterface.RCD.ExportData.CropInput daProduct = FindComponent(product.GUID);
                            if (daProduct != null)
                            {
                                pdv = new JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionDataValue();
                                pdv.CropInput = daProduct.Erid;
                                // The units are per acre. For example, a product in "lb" or "lb1ha-1"
                                // becomes "lb1ac-1".
                                pdv.SourceUOM = TorraNorToDeereUOM(product.AppUOM.Numerator) + "1ac-1";
                                pdv.TargetUOM = TorraNorToDeereUOM(product.AppUOM.Numerator) + "1ac-1";
                                // Card form gives seeds control on SeedingCountRate. Dry form
                                // gives seed mass control when the type is exactly seed, else
                                // application mass control, both on DryAppRate. Liquid gives
                                // volume control on LiquidAppRate, and any other form gives mass
                                // control on UnknownAppRate.
                                if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_CARDS)
                                {
                                    representation = "vrSeedRateSeedsControl";
                                    datagrid = "SeedingCountRate";
                                }
                                else if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_DRY)
                                {
                                    // This is exact equality, not a bit test: a dry product with
                                    // the seed bit plus any other bit gets the application mass
                                    // representation.
                                    if (product.ProductType == FODM_ProductTypes.FODM_PROD_SEED)
                                    {
                                        representation = "vrSeedRateMassControl";
                                        datagrid = "DryAppRate";
                                    }
                                    else
                                    {
                                        representation = "vrAppRateMassControl";
                                        datagrid = "DryAppRate";
                                    }
                                }
                                else if (product.ProductForm == FODM_ProductForms.FODM_PROD_FORM_LIQUID)
                                {
                                    representation = "vrAppRateVolumeControl";
                                    datagrid = "LiquidAppRate";
                                }
                                else
                                {
                                    representation = "vrAppRateMassControl";
                                    datagrid = "UnknownAppRate";
                                }

                                pdv.VariableRepresentation = representation;
                                pdv.DataPlaneID = datagrid;
                                // Both fallback rates use the chosen representation and the source
                                // unit: the value's out-of-field value here, and its default value
                                // for the loss-of-GPS rate.
                                pdv.OutOfFieldRate = new VariableNumber(representation,
                                                                        new BaseNumber(value.OutOfFieldValue,
                                                                                       UnitSystemManager.Instance.
                                                                                           UnitOfMeasures[
                                                                                               pdv.SourceUOM]));
                                pdv.LossOfGPSRate = new VariableNumber(representation, new BaseNumber(value.DefaultValue,
                                                                                                      UnitSystemManager.
                                                                                                          Instance.
                                                                                                          UnitOfMeasures[
                                                                                                              pdv.
                                                                                                                  SourceUOM]));
                            }
                            else
                            {
                                AddResponseElement("Warning", "Product was not exported to EIC", domain, rx, value);
                            }
                        }
                        else
                        {
                            AddResponseElement("Warning", "Product was not exported to EIC", domain, rx, value);
                            pdv = null;
                        }
                    }
                    else
                    {
                        AddResponseElement("Warning", "Product was not defined in setup", domain, rx, value);
                        pdv = null;
                    }
                }
                else
                {
                    AddResponseElement("Warning", "Only product Rxs are supported at this time", domain, rx, value);
                    pdv = null;
                }
            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", ex.Message, domain, rx, value);
                pdv = null;
            }

            return pdv;
        }
        /// <summary>
        /// Fills an integer raster grid over the surface extent, one value per cell, then registers
        /// the rate table on the data value and returns the grid.
        /// </summary>
        DefRasterGridLayer CreateDeereRxRaster(IfoCallBack callback, JohnDeere.EquipmentInterface.SpatialCatalog.PrescriptionDataValue pdv, IfoRxSurface surface, IfoRxValue value, IfoDomain domain, IfoRx rx)
        {
            DefRasterGridLayer raster = null;

            // The extent is the surface's latitude and longitude bounds, in degrees.
            DefSpatialExtent extent = new DefSpatialExtent();
            UnitOfMeasure deg = UnitSystemManager.Instance.UnitOfMeasures["arcdeg"];
            extent.South = new BaseNumber(surface.Extent.MinLat,
                                          deg);
            extent.West = new BaseNumber(surface.Extent.MinLon,
                                         deg);
            extent.North = new BaseNumber(surface.Extent.MaxLat,
                                          deg);
            extent.East = new BaseNumber(surface.Extent.MaxLon,
                                         deg);

            int width = surface.NumXCells;
            int height = surface.NumYCells;
            // The grid has the surface's cell counts, NumXCells by NumYCells.
            raster = new DefRasterGridLayer(extent, width, height);
            // The data value's spatial value is the grid's integer attribute, so each assignment
            // below writes the current cell.
            pdv.SpatialValue = raster.AddSpatialValueInt32();
            
            callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_PERCENTTEXT, 0, 100);
            // The table starts from the default value. Each in-field cell stores the integer that
            // LoadRate returns for that cell's value, and the table's entries are registered after
            // the scan.
            Rates rates = new Rates( value.DefaultValue );
            int row = 0;
            // The surface is read as a cursor from its first cell; XIdx, YIdx, IsOutOfField and
            // value.Value are read again at every cell.
            surface.MoveFirst();
            while (!surface.EOF)
            {
                // Progress is reported only when the row index grows. Example: a height of 200 at
                // row 50 reports 25 percent.
                if (surface.YIdx > row)
                {
                    row = surface.YIdx;
                    callback.Progress(row * 100d / height);
                }

                // Selects the grid cell that the next assignment writes to.
                raster.SetCurrentCell(surface.XIdx, surface.YIdx);
                
                // Cells outside the field are set to 255 instead of a looked-up value.
                if (surface.IsOutOfField)
                {
                    ((ISpatialValueInt32)pdv.SpatialValue).Value = 255;
                }
                else
                {
                    ((ISpatialValueInt32)pdv.SpatialValue).Value = (int) rates.LoadRate( value.Value );
                    // A zero result is only noted in the debug output; the cell keeps 0.
                    if (((ISpatialValueInt32)pdv.SpatialValue).Value == 0)
                    {
                        Debug.WriteLine("Zero Value");
                    }
                }

                surface.MoveNext();
            }
            callback.EndProgress();
           
            // Each table entry is registered under its position cast to a byte. The cast keeps the
            // low eight bits, so position 256 would register as 0.
            for (int i = 0; i < rates.Count; i++)
            {
                Debug.WriteLine(rates[i].ToString("f2"));
                pdv.AddRateValue((byte)i, rates[i]);
            }
           
            return raster;
        }
    
        /// <summary>
        /// Builds the lookup for a variety locator, tying each index of the value to the Erid of
        /// the exported variety for the product it names. Indices whose product is missing or not
        /// an exported variety are left out without a warning.
        /// </summary>
        JohnDeere.EquipmentInterface.SpatialCatalog.VarietyDataValue CreateAVarietyDataValue(IfoSummary3 summary, IfoRxValue value, IfoDomain domain, IfoRx rx)
        {

            JohnDeere.EquipmentInterface.SpatialCatalog.VarietyDataValue vdv = null;

            try
            {
                vdv = new JohnDeere.EquipmentInterface.SpatialCatalog.VarietyDataValue();
                vdv.DataPlaneID = "VarietyLocatorLookup";

                // Each entry pairs an index with a product key held in its Value.
                foreach (IfoValue lookupValue in value.Indices)
                {
                    IfoProduct product = summary.Products[lookupValue.Value];
                    if (product != null)
                    {
                        // A product without a GUID makes FindVariety throw, which turns the whole
                        // data value into null with a warning.
                        JohnDeere.EquipmentInterface.RCD.ExportData.CropVariety daVariety = FindVariety(product.GUID);
                        if (daVariety != null)
                        {
                            // The index is cast to a byte, which keeps its low eight bits.
                            vdv.AddCropInputAlias((byte)lookupValue.Index, daVariety.Erid);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AddResponseElement("Warning", ex.Message, domain, rx, value);
                vdv = null;
            }

            return vdv;
        }
        /// <summary>
        /// Walks the grid the same way as CreateDeereRxRaster, but each in-field cell stores the
        /// value cast to an integer, with no rate table.
        /// </summary>
        DefRasterGridLayer CreateDeereVLRaster(IfoCallBack callback, JohnDeere.EquipmentInterface.SpatialCatalog.VarietyDataValue vdv, IfoRxSurface surface, IfoRxValue value, IfoDomain domain, IfoRx rx)
        {
            DefRasterGridLayer raster = null;

            DefSpatialExtent extent = new DefSpatialExtent();
            UnitOfMeasure deg = UnitSystemManager.Instance.UnitOfMeasures["arcdeg"];
            extent.South = new BaseNumber(surface.Extent.MinLat,
                                          deg);
            extent.West = new BaseNumber(surface.Extent.MinLon,
                                         deg);
            extent.North = new BaseNumber(surface.Extent.MaxLat,
                                          deg);
            extent.East = new BaseNumber(surface.Extent.MaxLon,
                                         deg);

            int width = surface.NumXCells;
            int height = surface.NumYCells;
            raster = new DefRasterGridLayer(extent, width, height);
            // The variety data value's spatial value is the grid's integer attribute, written cell
            // by cell below.
            vdv.SpatialValue = raster.AddSpatialValueInt32();
            
            callback.StartProgress(FODM_ProgressTypes.FODM_PROGRESS_PERCENTTEXT, 0, 100);
            Rates rates = new Rates( value.DefaultValue );
            int row = 0;
            surface.MoveFirst();
            while (!surface.EOF)
            {
                if (surface.YIdx > row)
                {
                    row = surface.YIdx;
                    callback.Progress(row * 100d / height);
                }

                raster.SetCurrentCell(surface.XIdx, surface.YIdx);
                
                // Out-of-field cells get 255. In-field cells store value.Value truncated toward
                // zero by the int cast; for example, 3.7 becomes 3.
                if (surface.IsOutOfField)
                {
                    ((ISpatialValueInt32)vdv.SpatialValue).Value = 255;
                }
                else
                {
                    ((ISpatialValueInt32)vdv.SpatialValue).Value = (int)value.Value; 
                }
                surface.MoveNext();
            }
            callback.EndProgress();

            return raster;
        }
    
        /// <summary>
        /// Creates the response writer over a StringBuilder and opens the PublisherResponse root,
        /// which stays open until Response is read.
        /// </summary>
        private void CreateResponseWriter()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // With the declaration omitted, the standalone flag passed to WriteStartDocument does
            // not appear in the output.
            settings.OmitXmlDeclaration = true;
            settings.NewLineOnAttributes = false;

            _builder = new StringBuilder();
            // Output is indented, with attributes kept on the element's line.
            _response = XmlWriter.Create(_builder, settings);

            _response.WriteStartDocument(true);
            _response.WriteStartElement("PublisherResponse");
        }

        private void AddResponseElement(string tag, string text, IfoDomain domain)
        {
            AddResponseElement(tag, text, domain, null, null);
        }
        private void AddResponseElement(string tag, string text, IfoDomain domain, IfoRx rx)
        {
            AddResponseElement(tag, text, domain, rx, null);
        }
        /// <summary>
        /// Writes one element whose attributes trace the domain up through its parents, then adds
        /// the prescription and value keys when they are given. Example: a crop-zone domain gives
        /// CropZoneKey, FieldKey and FarmKey; a field gives FieldKey and FarmKey; a client gives
        /// none.
        /// </summary>
        private void AddResponseElement(string tag, string text, IfoDomain domain, IfoRx rx, IfoRxValue value)
        {
            _response.WriteStartElement(tag);
            // Each step moves to the parent, so the checks must stay in crop zone, field, farm
            // order.
            if (domain != null && domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_CROPZONE)
            {
                _response.WriteAttributeString("CropZoneKey", domain.Key);
                domain = domain.Parent;
            }
            if (domain != null && domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_FIELD)
            {
                _response.WriteAttributeString("FieldKey", domain.Key);
                domain = domain.Parent;
            }
            if (domain != null && domain.DomainType == FODM_DomainTypes.FODM_DOMAIN_FARM)
            {
                _response.WriteAttributeString("FarmKey", domain.Key);
                domain = domain.Parent;
            }
            // DomainKey is the prescription's own domain key, which can differ from the domain
            // passed in.
            if (rx != null)
            {
                _response.WriteAttributeString("RxKey", rx.Key);
                _response.WriteAttributeString("DomainKey", rx.DomainKey);
            }

            if (value != null)
            {
                _response.WriteAttributeString("RxValueKey", value.Key);
                // ProductKey here is the value's resource key.
                _response.WriteAttributeString("ProductKey", value.ResourceKey);
            }

            _response.WriteValue(text);
            _response.WriteEndElement();
        }
        /// <summary>
        /// Used for failures where only a string, such as an Erid or a step label, identifies the
        /// item.
        /// </summary>
        private void AddResponseElement(string tag, string text, string additionalInfo)
        {
            _response.WriteStartElement(tag);
            _response.WriteAttributeString("AdditionalInfo", additionalInfo);
            _response.WriteValue(text);
            _response.WriteEndElement();
        }

        private void AddResponseElement(string tag, string text, IfoProduct product)
        {
            AddResponseElement(tag, text, product, null);
        }
        /// <summary>
        /// Names the product and, for mix failures, the element's product.
        /// </summary>
        private void AddResponseElement(string tag, string text, IfoProduct product, IfoMixElement element)
        {
            _response.WriteStartElement(tag);
            _response.WriteAttributeString("ProductKey", product.Key);
            _response.WriteAttributeString("ProductName", product.Name);
            if (element != null)
            {
                _response.WriteAttributeString("ElementKey", element.Product.Key);
                _response.WriteAttributeString("ElementName", element.Product.Name);
            }
            _response.WriteValue(text);
            _response.WriteEndElement();
        }
    
        /// <summary>
        /// Maps a summary unit code to an engine unit name; prescription units append "1ac-1" to
        /// the result.
        /// </summary>
        private string TorraNorToDeereUOM(MPS_UOM_Units mpsUnit)
        {
            return _UOMFactory.TorraNorToDeereUOM(mpsUnit);
        }
        /// <summary>
        /// Converts a value to a BaseNumber in the matching engine unit. If translation or lookup
        /// throws, it writes to the debug output and returns null.
        /// </summary>
        private BaseNumber TorraNorToDeereBaseNumber(ImpsUOMValue value)
        {
            try
            {
                string deereUnit = _UOMFactory.TorraNorToDeereUOM(value.Unit);
                BaseNumber newBase = new BaseNumber(value.Value, UnitSystemManager.Instance.UnitOfMeasures[deereUnit]);
                return newBase;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("TorraNor to Deere UOM Failed: " + value.Name + " -- " + value.Unit + "\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the sync key for an app key in a category, creating the sync item when none
        /// exists. Without a sync factory it returns the string of a default Guid, the same on
        /// every call.
        /// </summary>
        private string GetSyncKey(FODM_SyncCategories category, string key)
        {
            if (_syncFactory == null)
                return new System.Guid().ToString();

            // FirstItem is null when no item has this app key.
            IfoSyncItem item = _syncFactory.get_SyncItems(category).get_ItemsByAppKey(key).FirstItem;
            if (item == null)
            {
                // New items get the app key and empty or zero other fields; callers store the
                // item's FODDKey as the GUID.
                item = _syncFactory.CreateSyncItem(category, key, "", 0, 0);
            }
            return item.FODDKey;
        }

        /// <summary>
        /// Picks the export provider whose listed name equals the literal below exactly, with a
        /// case-sensitive comparison. If several match, the last one wins; if none match, the
        /// default name stays.
        /// </summary>
        void SetProviderName()
        {
            NameValueCollection availableProviders = null;

            availableProviders =
                eic.GetAvailableProviders(JohnDeere.EquipmentInterface.Domain.OperationType.ExportOperation);
            if (!Equals(availableProviders, null) && availableProviders.Count > 0)
            {
                for (int i = 0; i < availableProviders.Count; i++)
                {
                    string name = availableProviders.GetKey(i);
                    // Each entry pairs a provider name (the key) with its GUID string (the value).
                    string providerGuid = availableProviders.Get(i);
                    Debug.WriteLine(string.Format("{0}, {1}", name, providerGuid));
                    if (name == "GreenStar 2")
                    {
                        _providerName = name;
                        // The GUID string must parse, or the constructor fails and rethrows.
                        _providerGuid = new Guid(providerGuid);
                    }
                }
            }
        }
    }
}
