/*
 * Imports application data from a card folder. The constructor starts the shared engine from this
 * assembly's folder and fetches the provider's property collection. ValidateFolder then writes the
 * chosen folder into that collection, asks the engine for the streams it reports and wraps each
 * one as an RCDAppFile. The constructor must succeed before ValidateFolder is used, because both
 * rely on the eic and _parameters fields it fills.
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
    class RCDAppImport 
    {
        Engine eic = null;
        System.Collections.Specialized.NameValueCollection _parameters = null;
        TargetStreams _streams = null;
        private string _providerName = "GreenStar 2";

        
        public RCDAppImport()
        {
            try
            {
                System.Reflection.Assembly _asm = System.Reflection.Assembly.GetExecutingAssembly();
                String path = System.IO.Path.GetDirectoryName(_asm.Location);
                if (System.IO.Directory.Exists(path))
                {
                    // Changing the current directory affects the whole process and is not undone
                    // after this constructor returns.
                    System.Environment.CurrentDirectory = path;
                }
                eic = Engine.Instance;
                if (eic != null)
                {
                    eic.ProviderPath = path;
                    eic.Initialize();

                    // If Engine.Instance is null or any step throws, the error is only written to
                    // debug output and _parameters stays null, so a later ValidateFolder fails on
                    // _parameters.Set and returns false.
                    _parameters = eic.GetProviderProperties(_providerName);
                    ReadParameters();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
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
            RegistryKey key = keyRoot.CreateSubKey("Software\\VB And VBA Program Settings\\FODM\\TorraNorGS2\\GrainImport");
            key.Close();
    }

        public void SaveParameters()
        {
            RegistryKey keyRoot = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = keyRoot.CreateSubKey("Software\\VB And VBA Program Settings\\FODM\\TorraNorGS2\\GrainImport");
            key.Close();
        }

        /// <summary>
        /// Adds each stream that RCDAppFile reports as valid. Unlike the cotton import, one bad
        /// stream ends the loop. Any failure is logged and returns false.
        /// </summary>
        public bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback)
        {
            try
            {
                // The folder is stored in the shared collection and handed to the engine before
                // streams are requested, so the request runs against provider settings that
                // already include it.
                _parameters.Set("CardPath", folder);
                eic.SetProviderProperties(_providerName,_parameters);

                _streams = eic.GetAvailableStreams(_providerName);
                if (_streams != null)
                {
                    foreach (TargetStream stream in _streams)
                    {
                        // Each RCDAppFile is built from one stream plus the shared _parameters
                        // collection; a stream whose file reports IsValid false is skipped without
                        // error.
                        RCDAppFile File = new RCDAppFile(stream,_parameters);
                        if (File.IsValid) loader.Device.Files.Add(File);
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

    }

}
