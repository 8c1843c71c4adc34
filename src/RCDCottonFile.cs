/*
 * Reads a cotton-harvest log file from an RCD import stream and loads its points into an FODM
 * summary loader as harvest regions of one cotton picker machine. The constructor checks the
 * stream. For a harvest log it fills the Farm, Field, Task, Date and Size properties and marks the
 * file valid. ReadHarvest later reads Farm, Field and Task back from those properties. Read
 * imports the data model, counts every shape for progress and hands each block with a harvest
 * operation to ReadHarvest, sharing a region-key table and a running point counter across blocks.
 * ReadHarvest sets up the machine through GetMachine, then the domains, product and region, and
 * adds one site per spatial shape.
 */
namespace TorraNor.FODDs.eicSub2404
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using JohnDeere.EquipmentInterface;
    using JohnDeere.EquipmentInterface.Components;
    using JohnDeere.EquipmentInterface.Domain;
    using JohnDeere.EquipmentInterface.RCD.Common;
    using JohnDeere.EquipmentInterface.RCD.ExportData;
    using JohnDeere.EquipmentInterface.RCD.ImportData;
    using JohnDeere.EquipmentInterface.SpatialLibrary;
    using JohnDeere.GISGeneral.Interfaces;
    using JohnDeere.RepresentationSystem;
    using JohnDeere.UnitSystem;
    using TorraNor.COM.FODM;
    using TorraNor.COM.UOM;
    using EIC = JohnDeere.EquipmentInterface.Components;

    /// <summary>
    /// Exposed to COM under a fixed ProgId with an auto-dispatch class interface, so late-bound
    /// callers reach these members through IDispatch.
    /// </summary>
    [ProgId("eicSub2404.RCDCottonFile"), Guid("1B2CD736-7D54-426e-B04C-201B8C0B8599"), ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class RCDCottonFile : IfoFile, _RCDCottonFile
    {
        /// <summary>
        /// Unit-of-measure engine created in the constructor through a COM ProgId; ReadHarvest and
        /// GetMachine take every unit and value object from it.
        /// </summary>
        private ImpsUOMFactory _UOMFactory;
        private TargetStream _stream = null;
        private NameValueCollection _parameters = null;
        private IfoProperties _properties = null;
        /// <summary>
        /// Set to the bare file name rather than the full path, so files with the same name in
        /// different folders get equal keys.
        /// </summary>
        private string _key = "";
        private string _fullPath = "";
        private string _name = "";
        private string _folder = "";
        private string _extension = "";
        /// <summary>
        /// Starts true, so each file is selected until a caller clears it.
        /// </summary>
        private Boolean _selected = true;
        private object _tag = null;
        FileInfo _fileInfo = null;

        /// <summary>
        /// Set only by the constructor, and only when the stream passes all of its harvest-log
        /// checks.
        /// </summary>
        bool _isValid = false;

        internal RCDCottonFile(TargetStream stream, NameValueCollection parameters)
        {
            _UOMFactory = (ImpsUOMFactory)Common.CreateObject("mpsUOMEngine.mpsUOMFactory");

            _stream = stream;
            _parameters = parameters;
            _properties = (IfoProperties)Common.CreateObject("FODM.foProperties");

            _fileInfo = new FileInfo(stream.Name);
            _key = _fileInfo.Name;
            _name = _fileInfo.Name;
            _fullPath = stream.Name;
            _folder = _fileInfo.DirectoryName;
            // Lower-cased so callers can compare extensions without regard to case.
            _extension = _fileInfo.Extension.ToLower();

            Debug.WriteLine(stream.DisplayName);

            // Properties are filled only for streams this check accepts; any other stream keeps an
            // empty property set and IsValid false.
            if (Common.IsLogFileCottonHarvest(stream.Name))
            {
                // The display name is read as comma-separated parts whose last three are farm,
                // field and task. For example 'A, North, Cotton 1' gives Farm 'A', Field 'North'
                // and Task 'Cotton 1' after trimming. Extra leading parts are ignored.
                string[] names = stream.DisplayName.Split(',');

                if (names.Length >= 3)
                {
                    // A last part containing 'Guidance' leaves the stream invalid, with no
                    // properties.
                    if (!names[names.Length - 1].Contains("Guidance"))
                    {
                        _properties.Create("Task", "Task", names[names.Length - 1].Trim());
                        _properties.Create("Field", "Field", names[names.Length - 2].Trim());
                        _properties.Create("Farm", "Farm", names[names.Length - 3].Trim());
                        _properties.Create("Date", "Date", stream.FileDate.ToShortDateString());
                        // Rounds the byte count to the nearest kilobyte: 1536 bytes gives
                        // (1536+512)/1024 = 2, while 1535 gives 2047/1024, cut down to 1.
                        long kb = (long)(((System.Convert.ToDouble(stream.FileSize, NumberFormatInfo.InvariantInfo) + 512) / 1024));
                        _properties.Create("Size", "Size", kb.ToString() + "kb");
                        _isValid = true;
                    }
                }
            }
        }

        #region IfoFile implementation

        public bool IsValid
        {
            get { return _isValid; }
        }

        public TargetStream Stream
        {
            get { return _stream; }
        }

        public NameValueCollection Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Returns false only when a ReadHarvest call returns false, which happens when the
        /// progress callback answers false. An exception thrown here is written to debug output,
        /// and the method returns whatever ok held when it was thrown.
        /// </summary>
        public bool Read(IfoSummaryLoader3 loader, IfoCallBack callback, int fileIdx)
        {
            bool ok = true;

            EicDataModelRoot dataModel = null;

            try
            {
                // Import uses the same parameters that ReadHarvest later queries for IgnoreLoads
                // and MergeRegions.
                dataModel = _stream.Import(_parameters);

                // Any other model type is skipped, and Read returns true with nothing loaded.
                if (dataModel is RcdImportModelRoot)
                {
                    RcdImportModelRoot rcdModel = dataModel as RcdImportModelRoot;
                    if (null != rcdModel)
                    {
                        // Maps region keys to region ids across all blocks of this file, so
                        // MergeRegions can send later blocks into a region opened by an earlier
                        // one.
                        SortedList regionKeys = new SortedList();
                        Task task = (Task)rcdModel.RCDLogFile.LogHeader.Task;

                        Debug.WriteLine(task.Name);


                        foreach (Operation operation in task.Operations)
                        {
                            Debug.WriteLine(operation.OperationClass.ToString());
                        }



                        long recordCount = 0;
                        // The points read so far, counted across the blocks like recordCount.
                        long update = 0;

                        // Counts the shapes of every block, harvest or not, as the denominator for
                        // the progress reported to the callback.
                        foreach (RCDLogBlock logBlock in rcdModel.RCDLogFile.LogBlocks)
                        {
                            recordCount += logBlock.ConfigBlock.LogTaskRegion.SpatialLayer.ShapeCount;
                        }

                        foreach (RCDLogBlock logBlock in rcdModel.RCDLogFile.LogBlocks)
                        {
                            // Check if this log block has harvesting data
                            bool ContainsHarvest = false;
                            LogTaskRegion logTaskRegion = logBlock.ConfigBlock.LogTaskRegion;
                            foreach (LogOperation oper in logTaskRegion.LogOperations)
                            {

                                // Compares the operation class by its string form; one matching
                                // operation is enough to read the whole block.
                                if (oper.OperationClass.ToString().Equals("dtiHarvest"))
                                {
                                    ContainsHarvest = true;
                                    break;
                                }
                            }

                            // Proceed to read things if the log block has harvest.
                            if (ContainsHarvest)
                            {

                                ok = ReadHarvest(callback, fileIdx, recordCount, loader, logBlock, regionKeys, ref update);
                            }


                            // Stops at the first block whose reading was cancelled, leaving later
                            // blocks unread.
                            if (!ok)
                            {
                                break;
                            }
                            
                   
                        }
                    }
                }
            }
            catch (Exception ex) { Debug.WriteLine(ex.Message); }

            return ok;
        }

        /// <summary>
        /// Loads one harvest block into a region. Returns the last answer from the progress
        /// callback, or true if the callback was never asked. An exception is written to debug
        /// output and ends the block with the current ok value.
        /// </summary>
        private Boolean ReadHarvest(IfoCallBack callback, int fileIdx, long recordCount, IfoSummaryLoader3 loader, RCDLogBlock logBlock, SortedList regionKeys, ref long update)
        {
            bool ok = true;
            FODM_MappableStates state = FODM_MappableStates.MPS_Mappable_Valid;
            bool harvesting = true;
            double seconds = 0;
            double easting = 0;
            double northing = 0;
            short heading = 0;


            // These holders get per-point values through LoadValue in the shape loop; rateUse and
            // countUse are replaced below by the region's own sensor-use values.
            ImpsUOMValue seconds_uv = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Seconds, MPS_UOM_Units.MPS_UOM_Unitless);
            ImpsUOMValue distance_uv = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_inch, MPS_UOM_Units.MPS_UOM_Unitless);
            ImpsUOMValue area_uv = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_inch, MPS_UOM_Units.MPS_UOM_Unitless);
            ImpsUOMValue elevation_uv = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Foot, MPS_UOM_Units.MPS_UOM_Unitless);
            ImpsUOMValue rateUse = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Weight, MPS_UOM_Units.MPS_UOM_Seconds);
            ImpsUOMValue countUse = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Percent, MPS_UOM_Units.MPS_UOM_Unitless);

            string variety_Name = "";
            string prodName = "";
            string moduleID = "";
            string loadName = "";

            IfoDomain dom1 = null;
            IfoDomain dom2 = null;
            Crop crop = null;
            CropVariety variety = null;
            IfoProduct prod = null;

            // Epoch used to turn each shape's time into seconds for AddFCDSite.
            DateTime unixTime = new DateTime(1970, 1, 1);



            try
            {
                IfoMachine machine = GetMachine((IfoSummaryLoader)loader);

                Setup setup = logBlock.ConfigBlock.Setup;
                LogTaskRegion logTaskRegion = logBlock.ConfigBlock.LogTaskRegion;


                Debug.WriteLine("FieldCount: " + setup.Fields.Count);


                double calibration = 0;
                double turnout = 0;
                string serialNumber = "N/A";


                // Uses the first machine's serial number, or its name when the serial is empty;
                // with no machines it stays 'N/A'.
                if (setup.Machines.Count > 0)
                    serialNumber = (setup.Machines[0].SerialNumber.Length > 0) ? setup.Machines[0].SerialNumber : setup.Machines[0].Name;


                // Each operation overwrites the module and load values taken here, so with several
                // operations the last one supplies them. Variety and calibration come from the
                // last operation that carries them.
                foreach (LogOperation logOperation in logTaskRegion.LogOperations)
                {
                    if (!ok)
                    {
                        break;
                    }

                    moduleID = logOperation.ModuleId;
                    loadName = logOperation.LoadNumber;

                    if (logOperation.Product is Chemical)
                    {
                    }
                    else if (logOperation.Product is Fertilizer)
                    {
                    }
                    else if (logOperation.Product is CropVariety)
                    {
                        variety = (CropVariety)logOperation.Product;
                        variety_Name = variety.Name;

                        crop = variety.Crop;
                        prodName = crop.Name;

                        // Products are keyed as 'com' plus the crop id, so each crop is added to
                        // the summary once and found again by later blocks.
                        prod = loader.Summary.Products["com" + crop.Id.ToString()];
                        if (prod == null)
                        {
                            // The commodity unit is weight per boll. The crop weight is converted
                            // into it, and a missing standard payable moisture becomes 1.
                            ImpsCommodityUOM uom = _UOMFactory.GetCommodityUOM(MPS_UOM_Units.MPS_UOM_Weight,
                                MPS_UOM_Units.MPS_UOM_boll, // unit of measure for commodity, in this case cotton boll
                                _UOMFactory.Convert(crop.CropWeight.SourceValue, _UOMFactory.GetUOM(_UOMFactory.DeereUOMToTorraNor(crop.CropWeight.SourceUnitOfMeasure.DomainID), 0),
                                _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_Weight, MPS_UOM_Units.MPS_UOM_boll)),
                                crop.StandardPayableMoisture == null ? 1 : crop.StandardPayableMoisture.SourceValue,
                                false,
                                false);


                            uom.CalcAsTurnout = true; // Flip setting to calculate turnout instead of moisture

                            // Added as a solid commodity under the same key the lookup above used.
                            prod = loader.AddProductEx("com" + crop.Id.ToString(), crop.Name, "",
                                uom,
                                FODM_ProductTypes.MPS_Commodity,
                                FODM_ProductForms.MPS_Solid, // Make the product a commodity
                                null);
                        }
                    }




                    foreach (Meter meter in logOperation.Meters)
                    {
                        if (meter.MeasuredElement != null && meter.MeasuredElement.VRColumn != null)
                        {
                            MeasuredElement me = (MeasuredElement)meter.MeasuredElement;
                            // Only the yield-mass column gives calibration and turnout; if several
                            // meters have it, the last one wins.
                            if (me.VRColumn.RepresentationDomainId == "vrYieldMass")
                            {
                                calibration = me.Calibration;
                                turnout = me.Turnout.SourceValue;
                            }


                        }
                    }

                    // A negative calibration is clamped to 0 before it is reported as a device
                    // property.
                    if (calibration < 0) calibration = 0;
                    if (turnout < 0) turnout = 37; // Make sure we don't over-estimate the turnout.
                }

                dom1 = null;
                // Farm domains are added before the field domains, which name their farm's Erid as
                // parent.
                if (logBlock.ConfigBlock.Setup.Fields != null)
                {
                    foreach (Farm farm in logBlock.ConfigBlock.Setup.Farms)
                    {
                        dom2 = loader.AddDomain(farm.Erid.ToString(), farm.Name, FODM_DomainTypes.MPS_Domain_GrowerFarm,
                                            "", "");
                    }
                    foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Field field in logBlock.ConfigBlock.Setup.Fields)
                    {
                        dom1 = loader.AddDomain(field.Erid.ToString(), field.Name, FODM_DomainTypes.MPS_Domain_Field,
                                            field.Farm.Erid.ToString(), "");
                    }

                    // The region is tied to the first field's domain, fetched back from the
                    // summary by Erid. With no fields, dom1 stays null.
                    if (logBlock.ConfigBlock.Setup.Fields.Count > 0)
                    {
                        JohnDeere.EquipmentInterface.RCD.ExportData.Field field = (JohnDeere.EquipmentInterface.RCD.ExportData.Field)logBlock.ConfigBlock.Setup.Fields[0];
                        dom1 = loader.Summary.Domains[field.Erid.ToString()];
                    }

                }





                // With no load number, the variety name stands in as load name for both the device
                // property and the region key.
                if (loadName.Length == 0) loadName = variety_Name;

                // Farm and Field come from the properties the constructor parsed out of the
                // display name, not from the setup's domains.
                loader.UpdateDeviceProperty("SerialNumber", serialNumber);
                loader.UpdateDeviceProperty("Farm", Properties["Farm"].Value);
                loader.UpdateDeviceProperty("Field", Properties["Field"].Value);
                loader.UpdateDeviceProperty("Commodity", prodName);
                loader.UpdateDeviceProperty("Variety", variety_Name);
                // N0 formats with no decimals and with group separators, so 1234.6 shows as 1,235
                // in the current culture's style.
                loader.UpdateDeviceProperty("Calibration", calibration.ToString("N0"));
                loader.UpdateDeviceProperty("TurnOut", turnout.ToString("N0"));
                loader.UpdateDeviceProperty("Module", moduleID);
                loader.UpdateDeviceProperty("Load", loadName);
                loader.UpdateDeviceProperty("LoadVar", (variety_Name.Length > 0) ? variety_Name : loadName);


                // IgnoreLoads is applied after the device properties are set, so the Load property
                // keeps the name while the region key drops it. Both IgnoreLoads and MergeRegions
                // must be present in the parameters. NameValueCollection.Get returns null for a
                // missing key, and the Equals call then throws, ending this block through the
                // catch.
                if (_parameters.Get("IgnoreLoads").Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    loadName = "";
                }

                // Example: stream 'a.dat', farm 'F1', field 'N', product 'Cotton', variety 'V' and
                // load '3' give 'a.dat|F1|N|Cotton|V|3'. Blocks with equal keys are the ones
                // MergeRegions joins.
                string regionKey = _stream.Name + "|" + Properties["Farm"].Value + "|" + Properties["Field"].Value + "|" + prodName + "|" + variety_Name + "|" + loadName;
                string regionId = "";



                // With merging, the first block seen for a key fixes the region id from its own
                // TaskRegionId, and later blocks with that key reuse it. Without merging, every
                // block uses its own TaskRegionId.
                if (_parameters.Get("MergeRegions").Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    regionId = (string)regionKeys[regionKey];
                    if (regionId == null)
                    {
                        regionId = logTaskRegion.TaskRegionId.ToString();
                        regionKeys.Add(regionKey, regionId);
                    }
                }
                else
                {
                    regionId = logTaskRegion.TaskRegionId.ToString();
                }

                Debug.WriteLine(regionKey);

                IfoRegionLoader rgn = loader.GetRegion(regionId, 1 /*TM_App_Harvest */, dom1,
                                                Properties["Task"].Value);

                Debug.WriteLine(loader.Summary.Regions.Count.ToString());


                // A region with no machine uses gets the machine, the product and the link from
                // that product to container use 1. A region that already has machine uses is
                // treated as set up by an earlier block and only has its sensor uses looked up.
                if (rgn.Region.MachineUses.Count == 0)
                {
                    rgn.AddMachineUse(machine, null, "", true);

                    // Sensor uses are keyed by machine id plus sensor path, matching 'GS2Picker'
                    // with the '/CottonFlow' and '/Turnout' sensors added in GetMachine.
                    rateUse = rgn.Region.SensorUses["GS2Picker/CottonFlow"].Value;
                    countUse = rgn.Region.SensorUses["GS2Picker/Turnout"].Value;

                    IfoProductUse pu1 = rgn.AddProductUse(prod);

                    IfoContainerUse basket = rgn.Region.ContainerUses[(object)1];
                    rgn.LinkProductToContainer(pu1, basket, 1);
                }
                else
                {
                    rateUse = rgn.Region.SensorUses["GS2Picker/CottonFlow"].Value;
                    countUse = rgn.Region.SensorUses["GS2Picker/Turnout"].Value;
                }

                // Turnout is set once per block and does not change from point to point.
                countUse.Value = turnout;


                // Rewinds the shape cursor so iteration begins at the first shape of this block.
                logTaskRegion.SpatialLayer.ResetShapeCursor();

                // Each shape yields one site. A false progress answer still lets the current shape
                // be added, then ends the loop.
                while (logTaskRegion.SpatialLayer.MoveToNextShape() && ok)
                {

                    if ((callback != null) && (update++ % 100 == 0))
                    {
                        // Integer arithmetic: with fileIdx 0, update 201 and recordCount 1000,
                        // progress is 201*100/1000 = 20. recordCount and update both count
                        // across all blocks, so progress goes on from block to block; a zero
                        // recordCount throws and ends reading through the catch.
                        double progress = (fileIdx + update * 100 / recordCount);
                        Debug.WriteLine("Progress: " + progress.ToString());
                        ok = callback.Progress(progress);
                    }


                    // State is reset for each shape, then may become sensor-not-good or not-worked
                    // below.
                    state = FODM_MappableStates.MPS_Mappable_Valid;
                    double harvestingWidth = 0;
                    // Width sums every section that has meters and a typed recording value,
                    // whether recording is on or off. Each width is divided by 10 and later loaded
                    // as centimetres. The harvesting flag takes the status of the last such
                    // section, and an untyped value sets it false. If no section qualifies, the
                    // flag keeps the previous shape's value, which starts as true.
                    foreach (EquipmentConfiguration eq in logBlock.ConfigBlock.EquipmentConfigurations)
                    {
                        foreach (JohnDeere.EquipmentInterface.RCD.ImportData.Section s in eq.Sections)
                        {
                            if (s.ReferringMeters.Count > 0)
                            {
                                if (s.RecordingState.SpatialValue != null)
                                {
                                    if (((ISpatialValueType)s.RecordingState.SpatialValue).ValueType != null)
                                    {
                                        harvesting = ((ISpatialValueType)s.RecordingState.SpatialValue).ValueType.ToString() == "dtiRecordingStatusOn";
                                        harvestingWidth += s.Width.SourceValue / 10;
                                    }
                                    else
                                    {
                                        harvesting = false;
                                    }
                                }
                            }
                        }
                    }

                    foreach (LogOperation logOperation in logTaskRegion.LogOperations)
                    {

                        foreach (Meter meter in logOperation.Meters)
                        {
                            if (meter.HasRates())
                            {
                                // Only a yield-mass rate column feeds the flow sensor, in
                                // kilograms per second. A missing value loads 0 and flags the
                                // point's sensor as not good.
                                if (meter.MeasuredElement.VRColumn != null && meter.MeasuredElement.VRColumn.SpatialValue != null)
                                {
                                    JohnDeere.EquipmentInterface.RCD.ImportData.VariableRepresentationColumn vr = meter.MeasuredElement.VRColumn;
                                    ISpatialValueRepresentationNumber number = (ISpatialValueRepresentationNumber)vr.SpatialValue;
                                    if (vr.RepresentationDomainId.Equals("vrYieldMass"))
                                    {
                                        if (null != number.Value)
                                        {
                                            rateUse.LoadValue(number.Value.SourceValue, MPS_UOM_Units.MPS_UOM_Kilogram, MPS_UOM_Units.MPS_UOM_Seconds);
                                        }
                                        else
                                        {
                                            rateUse.LoadValue(0, MPS_UOM_Units.MPS_UOM_Kilogram, MPS_UOM_Units.MPS_UOM_Seconds);
                                            state = FODM_MappableStates.MPS_Mappable_FlgSensorNG;
                                        }
                                    }

                                }
                                else if (meter.MeasuredElement.DTColumn != null && meter.MeasuredElement.DTColumn.SpatialValue != null)
                                {
                                    ISpatialValueRepresentationNumber number = (ISpatialValueRepresentationNumber)meter.MeasuredElement.DTColumn.SpatialValue;
                                    if (null != number.Value)
                                    {

                                    }
                                }
                            }
                        }
                    }


                    // Seconds from the unixTime epoch to the current shape's time.
                    seconds = (logTaskRegion.SpatialLayer.Time.Subtract(unixTime)).TotalSeconds;

                    IPointShape point = (IPointShape)logTaskRegion.SpatialLayer.CurrentShape;
                    easting = point.X.TargetValue;
                    northing = point.Y.TargetValue;
                    // The cast to short drops any fraction of the heading.
                    heading = (short)logTaskRegion.SpatialLayer.SpatialValueHeading.Number.TargetValue;

                    seconds_uv.LoadValue(1, MPS_UOM_Units.MPS_UOM_Seconds, 0); // Always 1 for each shape
                    // Distance is loaded in centimetres and elevation in metres, both from the
                    // layer's source values.
                    distance_uv.LoadValue(logTaskRegion.SpatialLayer.Distance.SourceValue, MPS_UOM_Units.MPS_UOM_Centimeter, MPS_UOM_Units.MPS_UOM_Unitless);
                    elevation_uv.LoadValue(logTaskRegion.SpatialLayer.Elevation.SourceValue, MPS_UOM_Units.MPS_UOM_Meter, MPS_UOM_Units.MPS_UOM_Unitless);
                    area_uv.LoadValue(harvestingWidth, MPS_UOM_Units.MPS_UOM_Centimeter, MPS_UOM_Units.MPS_UOM_Unitless);

                    // Not-worked overrides a sensor-not-good state set above.
                    if (!harvesting) state = FODM_MappableStates.MPS_Mappable_NotWorked;


                    // Update runs after every single site, not once per block.
                    rgn.AddFCDSite(easting, northing, seconds, state, harvesting, heading, seconds_uv, distance_uv, area_uv, elevation_uv);
                    rgn.Update();
                }
            }
            catch (Exception ex) { Debug.WriteLine(ex.Message + "\n" + ex.StackTrace); }

            return ok;
        }

        /// <summary>
        /// Returns the GS2Picker machine. When AddMachine returns null, the machine is looked up by
        /// that key in the summary and nothing else is added.
        /// </summary>
        private IfoMachine GetMachine(IfoSummaryLoader loader)
        {
            IfoMachine machine = loader.AddMachine("GS2Picker", "GS2 Picker", "GS2 Picker", true, null, _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_Foot, MPS_UOM_Units.MPS_UOM_Unitless), 0, 0, -7, -12);
            if (machine != null)
            {
                // The container is passed to the flow sensor, so mass flow is tied to the basket;
                // the turnout sensor gets none.
                IfoContainer container = loader.AddContainer(machine, "/Basket", "Basket", "Basket", _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Weight, MPS_UOM_Units.MPS_UOM_Unitless));
                IfoComponent component = loader.AddComponent(machine, "/Picker", "Picker", "Picker", _UOMFactory.GetUOM(MPS_UOM_Units.MPS_UOM_Foot, MPS_UOM_Units.MPS_UOM_Unitless), 0, 0, -5, 0, FODM_SourceModes.MPS_ManualSet, FODM_SourceModes.MPS_ManualSet);
                // Sensor paths here, under machine id 'GS2Picker', form the keys ReadHarvest uses
                // to find the region's sensor uses.
                IfoSensor sensor2 = loader.AddSensor(component, "/CottonFlow", "CottonFlow", "Mass Flow Rate", "CottonFlow", _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Weight, MPS_UOM_Units.MPS_UOM_Seconds), false, true, null, container);
                IfoSensor sensor3 = loader.AddSensor(component, "/Turnout", "Turnout", "Turnout sensor", "Turnout", _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_Percent, MPS_UOM_Units.MPS_UOM_Unitless), false, true, null, null);

                return machine;
            }
            else
            {
                machine = loader.Summary.Machines["GS2Picker"];
                return machine;
            }

        }
        #endregion

        #region IfoFile2 implementation
        public string Key
        {
            get { return _key; }
        }

        public string FullPath
        {
            get { return _fullPath; }
        }

        public string Folder
        {
            get { return _folder; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Extension
        {
            get { return _extension; }
        }

        /// <summary>
        /// Reports the coordinates as not Cartesian, with a fixed projection code below.
        /// </summary>
        public bool Cartesian
        {
            get { return false; }
        }

        public string ProjectionCode
        {
            get { return "4326"; }
        }

        public IfoProperties Properties
        {
            get { return _properties; }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        #endregion
    }
}
