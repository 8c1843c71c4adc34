/*
 * Imports harvest grain data through a singleton equipment-interface engine, using the "GreenStar
 * 2" provider. The constructor makes the assembly's folder the current directory, initializes the
 * engine from that folder, fetches the provider's property collection and overlays settings stored
 * in the current user's registry. ValidateFolder then puts the chosen card path into those
 * properties, asks the engine for its streams and adds each stream whose RCDGrainFile is valid to
 * the device. ReadFiles later reads the selected files in order, with one shared progress range.
 * The same _parameters collection is used by the engine, every file, and the registry load and
 * save.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using Microsoft.Win32;
using JohnDeere.EquipmentInterface;
using JohnDeere.EquipmentInterface.Domain;

namespace TorraNor.FODDs.eicSub2404 {
  internal class RCDGrainImport : IRCDHarvestImport {
    /// <summary>
    /// Holds the shared engine instance; if Engine.Instance returns null, this stays null and so
    /// does _parameters.
    /// </summary>
    private JohnDeere.EquipmentInterface.Engine eic = null;
    private NameValueCollection _parameters = null;
    private TargetStreams _streams = null;
    /// <summary>
    /// Key used for every provider property get, property set and stream lookup below.
    /// </summary>
    private string _providerName = "GreenStar 2";

    public RCDGrainImport() {
      // Any setup failure is only written to debug output, so the object can still be constructed
      // with eic or _parameters left null.
      try {
        Assembly _assembly = Assembly.GetExecutingAssembly();
        string _folder = Path.GetDirectoryName(_assembly.Location);

        if (Directory.Exists(_folder)) {
          // Makes relative paths in this process resolve against the assembly's folder, which is
          // the same folder given to the engine as its provider path.
          System.Environment.CurrentDirectory = _folder;
        }

        eic = Engine.Instance;

        if (eic != null) {
          eic.ProviderPath = _folder;
          eic.Initialize();
          _parameters = eic.GetProviderProperties(_providerName);
          // ReadParameters writes into the collection returned by the engine, so it must run after
          // GetProviderProperties.
          this.ReadParameters();
        }

      } catch (System.Exception ex) {
        Debug.WriteLine(ex.Message);
      }
    }

    /// <summary>
    /// Walks the harvest providers the engine reports and formats each one as "name, type" on its
    /// own line in a local string.
    /// </summary>
    private void GetAvailableProviders() {
      string _list = "";
      NameValueCollection nvpAvailableProviders = null;
      nvpAvailableProviders = eic.GetAvailableProviders(OperationType.Harvest);

      if (!Object.Equals(nvpAvailableProviders, null) && nvpAvailableProviders.Count > 0) {
        for (int _index = 0; _index < nvpAvailableProviders.Count; _index++) {
          string _name = nvpAvailableProviders.GetKey(_index);
          string _type = nvpAvailableProviders.Get(_index);
          _list = _list + string.Format("{0}, {1}\r\n", _name, _type);
        }
      }
    }

    #region IRCDHarvestImport Members
    public NameValueCollection Parameters {
      get { return _parameters; }
    }

    public void ReadParameters() {
      // CreateSubKey opens the key, or creates it if it is missing. The GetValue defaults apply
      // when a value is absent, so a new user gets StatusOnTransitionDelay "4" and
      // OverrideYieldDelay "14", all stored as strings.
      RegistryKey _regkey = Registry.CurrentUser.CreateSubKey(@"Software\VB And VBA Program Settings\FODM\TorraNorGS2\GrainImport");

      _parameters.Set("UseStatusTransitionFilter", _regkey.GetValue("UseStatusTransitionFilter", "true").ToString());
      _parameters.Set("StatusOnTransitionDelay", _regkey.GetValue("StatusOnTransitionDelay", "4").ToString());
      _parameters.Set("StatusOffTransitionDelay", _regkey.GetValue("StatusOffTransitionDelay", "4").ToString());
      _parameters.Set("OverrideYieldDelay", _regkey.GetValue("OverrideYieldDelay", "14").ToString());
      _parameters.Set("OverrideMoistureDelay", _regkey.GetValue("OverrideMoistureDelay", "14").ToString());
      _parameters.Set("MergeRegions", _regkey.GetValue("MergeRegions", "true").ToString());
      _parameters.Set("IgnoreLoads", _regkey.GetValue("IgnoreLoads", "false").ToString());

      _regkey.Close();
    }

    public void SaveParameters() {
      // Uses the same key path as ReadParameters, so values saved here are the ones read back
      // later.
      RegistryKey _regkey = Registry.CurrentUser.CreateSubKey(@"Software\VB And VBA Program Settings\FODM\TorraNorGS2\GrainImport");

      _regkey.SetValue("UseStatusTransitionFilter", _parameters.Get("UseStatusTransitionFilter"));
      _regkey.SetValue("StatusOnTransitionDelay", _parameters.Get("StatusOnTransitionDelay"));
      _regkey.SetValue("StatusOffTransitionDelay", _parameters.Get("StatusOffTransitionDelay"));
      _regkey.SetValue("OverrideYieldDelay", _parameters.Get("OverrideYieldDelay"));
      _regkey.SetValue("OverrideMoistureDelay", _parameters.Get("OverrideMoistureDelay"));
      _regkey.SetValue("MergeRegions", _parameters.Get("MergeRegions"));
      _regkey.SetValue("IgnoreLoads", _parameters.Get("IgnoreLoads"));

      _regkey.Close();
    }

    public bool LoadDeviceProperties(IfoDeviceLoader loader) {
      // Registers per-file metadata names; each name serves as both key and caption, with an empty
      // default.
      loader.AddDeviceProperty("SerialNumber", "SerialNumber", "");
      loader.AddDeviceProperty("Commodity", "Commodity", "");
      loader.AddDeviceProperty("Grower", "Grower", "");
      loader.AddDeviceProperty("Farm", "Farm", "");
      loader.AddDeviceProperty("Field", "Field", "");
      loader.AddDeviceProperty("Variety", "Variety", "");
      loader.AddDeviceProperty("GrainCalibration", "GrainCalibration", "");
      loader.AddDeviceProperty("MoistureCalibration", "MoistureCalibration", "");
      loader.AddDeviceProperty("Load", "Load", "");
      loader.AddDeviceProperty("LoadVar", "LoadVar", "");
      loader.AddDeviceProperty("Filename", "Filename", "");

      // Defines the file-list columns: name, caption, width, alignment and a flag set to true.
      // Only Size and CropYear are right-aligned.
      loader.AddFilesProperty("Farm", "Farm", 100, FODM_ColumnAlignments.fodmAlignLeft, true);
      loader.AddFilesProperty("Field", "Field", 120, FODM_ColumnAlignments.fodmAlignLeft, true);
      loader.AddFilesProperty("Crop", "Crop", 70, FODM_ColumnAlignments.fodmAlignLeft, true);
      loader.AddFilesProperty("Task", "Task", 70, FODM_ColumnAlignments.fodmAlignLeft, true);
      loader.AddFilesProperty("Date", "Date", 80, FODM_ColumnAlignments.fodmAlignLeft, true);
      loader.AddFilesProperty("Size", "Size", 70, FODM_ColumnAlignments.fodmAlignRight, true);
      loader.AddFilesProperty("CropYear", "CropYear", 70, FODM_ColumnAlignments.fodmAlignRight, true);

      return true;
    }

    public bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback) {
      try {
        // The card path has to be in the collection before SetProviderProperties, so that the
        // engine looks for streams in this folder.
        _parameters.Set("CardPath", folder);

        eic.SetProviderProperties(_providerName, _parameters);
        _streams = eic.GetAvailableStreams(_providerName);

        if (_streams != null) {
          foreach (TargetStream _stream in _streams) {
            try {
              // Each file gets the shared collection. A stream whose file reports IsValid as false
              // is skipped without any message.
              RCDGrainFile _file = new RCDGrainFile(_stream, _parameters);
              if (_file.IsValid)
                loader.Device.Files.Add(_file);
            } finally {
            }
          }
        }
      } catch (System.Exception ex) {
        Debug.WriteLine(ex.Message);
        return false;
      }

      // This returns true even when no files were found; an exception returns false.
      return true;
    }

    public bool ReadFiles(IfoSummaryLoader loader, IfoFiles files, IfoCallBack callback) {
      int _pct = 0;

      // Selected files are counted first to set the progress range: three selected files give a
      // range of 0 to 300, which is 100 units per file.
      int _selected = 0;

      foreach (RCDGrainFile _file in files) {
        if (_file.Selected)
          _selected++;
      }

      if (callback != null)
        callback.StartProgress(FODM_ProgressTypes.fodmProgressDefault, 0.0, (double)(_selected * 100));

      bool _result = true;

      foreach (RCDGrainFile _file in files) {
        if (_file.Selected) {
          // Each file gets a start offset of 100 times its position among the selected files (0,
          // 100, 200). The loader is cast to IfoSummaryLoader3, so a loader that lacks it throws
          // InvalidCastException.
          _result = _file.Read((IfoSummaryLoader3)loader, callback, _pct * 100);
          _pct++;
        }

        // Stops at the first file whose Read returns false and returns that false; later files are
        // not read.
        if (!_result) {
          break;
        }
      }

      // EndProgress runs both after success and after an early stop, but not when a read throws.
      if (callback != null)
        callback.EndProgress();

      return _result;
    }

    #endregion
  }
}
