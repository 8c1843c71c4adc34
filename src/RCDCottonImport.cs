/*
 * Imports cotton harvest data through the same engine and provider as the application import, and
 * adds saved options and a reading step. The constructor starts the engine and loads the provider
 * properties, then ReadParameters overlays MergeRegions and IgnoreLoads from the current user's
 * registry, and SaveParameters writes those two back. ValidateFolder sets the card folder and
 * turns each valid stream into an RCDCottonFile on the loader's device. LoadDeviceProperties
 * declares the device properties and file-list columns, and ReadFiles reads the selected files
 * into a summary loader while reporting progress. All of these share the _parameters collection,
 * so the constructor must have succeeded first.
 */
using System;
using Microsoft.Win32;
using JohnDeere.EquipmentInterface;
using JohnDeere.EquipmentInterface.RCD.ImportData;
using JohnDeere.EquipmentInterface.SpatialLibrary;
using JohnDeere.GISGeneral;
using JohnDeere.UnitSystem;
using JohnDeere.SpatialCatalog;
using System.Windows.Forms;
using TorraNor.COM;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;

namespace TorraNor.FODDs.eicSub2404
{
    class RCDCottonImport : IRCDHarvestImport 
    {
        Engine eic = null;
        System.Collections.Specialized.NameValueCollection _parameters = null;
        TargetStreams _streams = null;
        private string _providerName = "GreenStar 2";

        
        public RCDCottonImport()
        {
            try
            {
                System.Reflection.Assembly _asm = System.Reflection.Assembly.GetExecutingAssembly();
                String path = System.IO.Path.GetDirectoryName(_asm.Location);
                if (System.IO.Directory.Exists(path))
                {
                    System.Environment.CurrentDirectory = path;
                }
                eic = Engine.Instance;
                if (eic != null)
                {
                    eic.ProviderPath = path;
                    eic.Initialize();

                    _parameters = eic.GetProviderProperties(_providerName);
                    // ReadParameters writes into the collection returned by GetProviderProperties,
                    // so it can only run after that call; if the engine is null, it is skipped and
                    // _parameters stays null.
                    ReadParameters();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        private void GetAvailableProviders()
        {
            string prov = "";

            System.Collections.Specialized.NameValueCollection Providers = null;
            Providers = eic.GetAvailableProviders(JohnDeere.EquipmentInterface.Domain.OperationType.Harvest);
            if (!object.Equals(Providers, null) && Providers.Count > 0)
            {
                for (int i = 0; i < Providers.Count; i++)
                {
                    string key = Providers.GetKey(i);
                    string name = Providers.Get(i);
                    prov += String.Format("{0}, {1}\r\n", key, name);
                }
            }
        }

        public System.Collections.Specialized.NameValueCollection Parameters
        {
            get
            {
                return _parameters ;
            }
        }

        public void ReadParameters()
        {
            RegistryKey keyRoot = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = keyRoot.CreateSubKey("Software\\VB And VBA Program Settings\\FODM\\TorraNorGS2\\CottonImport");
            // Missing registry values fall back to the string "true", so on a first run both
            // options are on; the values are kept as strings in the collection.
            _parameters.Set("MergeRegions",key.GetValue("MergeRegions","true").ToString());
            _parameters.Set("IgnoreLoads", key.GetValue("IgnoreLoads", "true").ToString());
            key.Close();
    }

        public void SaveParameters()
        {
            RegistryKey keyRoot = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = keyRoot.CreateSubKey("Software\\VB And VBA Program Settings\\FODM\\TorraNorGS2\\CottonImport");
            // Values are saved as strings, the form ReadParameters reads back; if either name were
            // absent from the collection, Get would return null and SetValue would throw.
            key.SetValue("MergeRegions", _parameters.Get("MergeRegions"));
            key.SetValue("IgnoreLoads", _parameters.Get("IgnoreLoads"));
            key.Close();
        }

        /// <summary>
        /// Points the provider at the chosen card folder, then adds one file per stream that
        /// RCDCottonFile accepts as valid. It returns false when the engine throws, so an
        /// unreadable folder is not taken for an empty one.
        /// </summary>
        public bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback)
        {
            try
            {
                _parameters.Set("CardPath", folder);
                eic.SetProviderProperties(_providerName,_parameters);

                _streams = eic.GetAvailableStreams(_providerName);
                if (_streams != null)
                {
                    foreach (TargetStream stream in _streams)
                    {
                        // The empty finally catches nothing, so an exception from one
                        // RCDCottonFile still leaves the loop and reaches the outer catch, which
                        // returns false.
                        try
                        {

                            RCDCottonFile File = new RCDCottonFile(stream,_parameters);
                            if (File.IsValid) loader.Device.Files.Add(File);
                        }
                        finally
                        {

                        }
                    }            
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        public bool LoadDeviceProperties(IfoDeviceLoader loader)
        {
            // Every device property starts with an empty value; the file columns below get widths
            // from 70 to 120 and are all top aligned.
            loader.AddDeviceProperty("SerialNumber", "SerialNumber", "");
            loader.AddDeviceProperty("Commodity", "Commodity", "");
            loader.AddDeviceProperty("Farm", "Farm", "");
            loader.AddDeviceProperty("Field", "Field", "");
            loader.AddDeviceProperty("Variety", "Variety", "");
            loader.AddDeviceProperty("Calibration", "Calibration", "");
            loader.AddDeviceProperty("TurnOut", "TurnOut", "");
            loader.AddDeviceProperty("Load", "Load", "");
            loader.AddDeviceProperty("Module", "Module", "");
            loader.AddDeviceProperty("LoadVar", "LoadVar", "");


            loader.AddFilesProperty("Farm", "Farm", 100, FODM_ColumnAlignments.foeFODcaTop, true);
            loader.AddFilesProperty ("Field", "Field", 120, FODM_ColumnAlignments.foeFODcaTop, true);
            loader.AddFilesProperty ("Crop", "Crop", 70, FODM_ColumnAlignments.foeFODcaTop, true);
            loader.AddFilesProperty ("Task", "Task", 70, FODM_ColumnAlignments.foeFODcaTop, true);
            loader.AddFilesProperty("Date", "Date", 80, FODM_ColumnAlignments.foeFODcaTop, true);
            loader.AddFilesProperty("Size", "Size", 70, FODM_ColumnAlignments.foeFODcaTop, true);
            return true;
        }

        public bool ReadFiles(IfoSummaryLoader loader, IfoFiles files, IfoCallBack callback)
        {
            int j = 0;
            int total = 0;
            // This first pass only counts selected files, so the progress range can be sized at
            // 100 units each before any reading starts; every element of files must be an
            // RCDCottonFile, or the foreach cast throws.
            foreach (RCDCottonFile File in files)
            {
                if (File.Selected) total++;
            }
            if (callback != null)callback.StartProgress(FODM_ProgressTypes.foeProgressDataLoad, 0.0, total * 100);
            bool loadOK = true;
            foreach (RCDCottonFile File in files)
            {

                if (File.Selected)
                {
                    // j counts only selected files, so each read gets its own 100-unit slice: with
                    // three selected files the range is 0 to 300 and the second selected file
                    // starts at 100. The loader must also implement IfoSummaryLoader3, or this
                    // cast throws.
                    loadOK = File.Read((IfoSummaryLoader3)loader,callback, j * 100);
                    j++;
                }
                // Reading stops at the first file whose Read returns false, and that false is
                // returned; unselected files leave loadOK unchanged, so with nothing selected the
                // method returns true.
                if (!loadOK)
                {
                    break;
                }
            }
            if (callback != null) callback.EndProgress();

            return loadOK;
        }

    }
}
