using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Runtime.InteropServices;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.RCD.ExportData;
using JohnDeere.EquipmentInterface.RCD.ImportData;

using JohnDeere.EquipmentInterface.Domain;

using JohnDeere.GISGeneral.Interfaces;

using JohnDeere.RepresentationSystem;

using JohnDeere.EquipmentInterface;

using TorraNor.COM.FODM;
using TorraNor.COM.UOM;

using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace TorraNor.FODDs.eicSub2404
{
    /// <summary>
    /// The RCDGrainFile class defines a object that implements methods corresponding to the required defined of that interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId("eicSub2404.RCDGrainFile"), Guid("4A5F8DDB-CF40-4c28-AA8D-398CD354438F")]
    public class RCDGrainFile: IfoFile, _RCDGrainFile
    {
        #region member variables

        //Additional implementation specific member variables:
        ImpsUOMFactory _UOMFactory;
        TargetStream _stream = null;
        NameValueCollection _parameters = null;
        IfoProperties _properties = null;
        string _key = "";
        string _fullPath = "";
        string _name = "";
        string _folder = "";
        string _extension = "";
        bool _selected = true;
        object _tag = null;

        FileInfo _fileInfo = null;
        bool _isValid = false;
        #endregion

        /// <summary>
        /// RCDGrainFile Constructor
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="parameters"></param>
        internal RCDGrainFile(TargetStream stream, System.Collections.Specialized.NameValueCollection parameters)
        {          
            _UOMFactory = (ImpsUOMFactory)(Common.CreateObject("mpsUOMEngine.mpsUOMFactory"));
            _stream = stream;
            _parameters = parameters;

            _properties = (IfoProperties)(Common.CreateObject("FODM.foProperties"));

            _fileInfo = new FileInfo(stream.Name);
            _key = _fileInfo.Name;
            _name = _fileInfo.Name;
            _fullPath = stream.Name;
            _folder = _fileInfo.DirectoryName;
            // The extension is lower-cased so comparisons do not depend on case.
            _extension = _fileInfo.Extension.ToLower();

            //Get properties - derives from TargetStream.StreamDetails
            Trace.WriteLine(stream.DisplayName);

            //Check if this is a recognized RC3 type
            if (Common.IsLogFileGrainHarvest(stream.Name))
            {
                // The display name holds comma-separated parts ending in Farm, Field and Task.
                string[] names = stream.DisplayName.Split(',');
                //Sometimes the filename is modified to include VARREG, which modifies the .display name.
                //Ensure that we have the right split, even with this modification.
                //THIS MUST CONTAIN TASK NAME - Linked to foAssignmentSummaryLoader
                if (names.Length >= 3)
                {
                    // The parts are read from the end, so extra leading comma-separated parts do
                    // not shift Task, Field and Farm. A last part containing "Guidance" leaves the
                    // file invalid, with no Farm, Field or Task properties.
                    if (!names[names.Length-1].Contains("Guidance") )
                    {
                        //These are name by number ID's - Farm, Field, and Task. These are NOT the actual 
                        //farm and field names in Ag Management Solutions.

                        _properties.Create("Task", "Task", names[names.Length - 1].Trim());
                        _properties.Create("Field", "Field", names[names.Length - 2].Trim());
                        _properties.Create("Farm", "Farm", names[names.Length - 3].Trim());

                        // The date uses the current culture's short date format.
                        _properties.Create("Date", "Date", stream.FileDate.ToShortDateString());
                        
                        // Rounds the byte count to the nearest kilobyte because the cast to long
                        // truncates. For example, 1536 bytes gives (1536 + 512) / 1024 = 2.0, so
                        // "2kb", while 1535 bytes gives 2047 / 1024 = 1.99, so "1kb".
                        long size = (long)((Convert.ToDouble(stream.FileSize,System.Globalization.NumberFormatInfo.InvariantInfo) + 512) / 1024);
                        _properties.Create("Size", "Size", size.ToString() + "kb");

                        _isValid = true;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if a TargetStream can possibly contain data that can be propriete as a RCDGrainFile class.
        /// </summary>
        /// <returns>True if the input can be a RCDGrainFile.</returns>
        public bool IsValid 
        { 
            get 
            { 
                // True only when the constructor found a grain-harvest log whose display name has
                // Farm, Field and Task parts.
                return _isValid; 
            }
        }

        /// <summary>
        /// Accesses the input stream.
        /// </summary>
        public TargetStream Stream { get { return _stream; } }

        /// <summary>
        /// Accesses the settings list.
        /// </summary>
        public NameValueCollection Parameters { get { return _parameters; } }

        /// <summary>
        /// Import information from the input stream into the data loader.
        /// </summary>
        /// <param name="loader">The data loader where the imported data should be written.<see cref="IfoSummaryLoader3"/></param>
        /// <param name="callback">The IfoCallBack object used to report back progress and cancel signals.<see cref="IfoCallBack"/></param>
        /// <param name="fileIdx">An offset to be applied when reporting progress.</param>
        /// <returns></returns>
        public bool Read(IfoSummaryLoader3 loader, IfoCallBack callback, int fileIdx)
        {
            bool resume = true;
            EicDataModelRoot root = null;
            try
            {
                root = _stream.Import(_parameters);

                // A root of any other type loads nothing and still returns true.
                if (root is RcdImportModelRoot) //For Region Harvest records
                {
                    RcdImportModelRoot rcdRoot = root as RcdImportModelRoot;

                    if (null != rcdRoot)
                    {
                        // Shared across all blocks of this file so MergeRegions can find regions
                        // already created.
                        System.Collections.SortedList regionKeys = new System.Collections.SortedList();

                        Task logTask = rcdRoot.RCDLogFile.LogHeader.Task;
                        Debug.WriteLine(logTask.Name);

                        foreach (Operation oper in logTask.Operations)
                        {
                            Debug.WriteLine(oper.OperationClass.ToString());
                        }

                        //Determine the record count for progress calculation
                        long recordCount = 0;
                        // The points read so far, counted across the blocks like recordCount.
                        Int64 recordNum = 0;
                        // This total is the denominator for progress and includes blocks that are
                        // not harvest blocks.
                        foreach (RCDLogBlock logBlock in rcdRoot.RCDLogFile.LogBlocks)
                        {
                            recordCount += logBlock.ConfigBlock.LogTaskRegion.SpatialLayer.ShapeCount;
                        }

                        //A region can have multiple logged events: multiple products (chemicals + carrier 
                        //(oil? water?), etc, etc - dump out all block contents into their own regions)
                        //NOTE: Originally, we were directed to combine the regions with a matching
                        //commodity_erid:farm_erid:field_erid:load_number + produce_name into one region
                        //regardless of the sensor data. This can be toggled at import (new SS). The 
                        //default will remain combining it all on the same data.
                        foreach (RCDLogBlock logBlock in rcdRoot.RCDLogFile.LogBlocks)
                        {
                            //Only add this information if it is a grain harvest log.
                            //This is determined at the LogTaskRegion    <LogOperation OperationClass=".dtiHarvest"
                            //A region can contain multpile OperationClass tags
                            //Operation Classes: dtiHarvest, dtiApplyProduct, dtiPlantVariety, 
                            bool isGrainHarvest = false;
                            LogTaskRegion logTaskRegion = logBlock.ConfigBlock.LogTaskRegion;
                            foreach (LogOperation lOper in logTaskRegion.LogOperations)
                            {
                                // An operation class is matched by its name text. Any dtiHarvest
                                // operation in a region makes the whole block a harvest block.
                                if (lOper.OperationClass.ToString().Equals("dtiHarvest"))
                                {
                                    isGrainHarvest = true;
                                    break;
                                }
                            }

                            if (isGrainHarvest)
                            {
                                // resume is overwritten per block, and a cancel from one block
                                // stops the remaining blocks.
                                resume = ReadHarvest(callback, fileIdx, recordCount, loader, logBlock, regionKeys, ref recordNum);
                            }

                            if (!resume)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the import, and Read still returns the last resume value, so a
                // failure is not reported as a cancel.
                Debug.WriteLine(ex.Message);
            }
            return resume;
        }

        private bool ReadHarvest(IfoCallBack callback, int fileIdx, long recordCount, IfoSummaryLoader3 loader, RCDLogBlock logBlock, System.Collections.SortedList regionKeys, ref Int64 recordNum)
        {
            bool resume = true;
            FODM_MappableStates mappableStates = (FODM_MappableStates)(FODM_MappableStates.smsMappableState_OK);
            bool isHarvesting = true;

            double seconds = 0;
            double longitude = 0;
            double latitude = 0;
            double heading = 0;
            ImpsUOMValue gridSize = _UOMFactory.GetUOMValue(MPS_UOM_Units.Time, MPS_UOM_Units.EnglishNone);
            ImpsUOMValue speed = _UOMFactory.GetUOMValue(MPS_UOM_Units.LinearVelocity, MPS_UOM_Units.EnglishNone);
            ImpsUOMValue travelUsed = _UOMFactory.GetUOMValue(MPS_UOM_Units.LinearVelocity, MPS_UOM_Units.EnglishNone);
            ImpsUOMValue altUsed = _UOMFactory.GetUOMValue(MPS_UOM_Units.MassFlowDensity, MPS_UOM_Units.EnglishNone);
            ImpsUOMValue grainFlow = _UOMFactory.GetUOMValue((MPS_UOM_Units.CommodityMass), ((MPS_UOM_Units.Time)));
            ImpsUOMValue moisture = _UOMFactory.GetUOMValue((MPS_UOM_Units.Ratio), (MPS_UOM_Units.EnglishNone));
            string variety = "";
            string commodity = "";
            string load = "";

            IfoDomain farm = null;
            IfoDomain field = null;
            Crop logCommodity = null;
            CropVariety logVariety = null;
            IfoProduct logProduct = null;

            DateTime epoch = new DateTime(1970, 1, 1);
            try
            {
                //Find the equipment in setup
                Setup setup = logBlock.ConfigBlock.Setup;
                // Only the first machine in the setup is used; with none, GetMachine falls back to
                // a generic combine.
                IfoMachine machine = GetMachine((IfoSummaryLoader)loader, setup.Machines.Count>0 ? (Machine)setup.Machines[0] : null);

                //Get task region
                LogTaskRegion logTaskRegion = logBlock.ConfigBlock.LogTaskRegion;

                //Get grain calibration for region
                double calibration = 0.0;
                double calibration_m = 0.0;
                string serialNumber = "N/A";
                // The serial number falls back to the machine name when it is empty, and to "N/A"
                // when there is no machine.
                if (setup.Machines.Count > 0)
                    serialNumber = ((Equipment)setup.Machines[0]).SerialNumber.Length > 0 ? ((Equipment)setup.Machines[0]).SerialNumber : ((Equipment)setup.Machines[0]).Name;

                string grower = "";
                if (setup.Clients.Count > 0)
                    grower = ((Client)setup.Clients[0]).Name;

                //Check for load number, and get calibration
                foreach (LogOperation lOper in logTaskRegion.LogOperations)
                {
                    if (!resume)
                    {
                        break;
                    }

                    // Each operation overwrites load, so the last operation's load number is the
                    // one kept. Calibration likewise keeps the last matching meter across all
                    // operations.
                    load = lOper.LoadNumber;
                    Debug.WriteLine("LoadNumber: " + load);
                    if (lOper.Product is Chemical)
                    {
                    }
                    else if (lOper.Product is Fertilizer)
                    {
                    }
                    else if (lOper.Product is CropVariety)
                    {
                        logVariety = (CropVariety)lOper.Product;
                        
                        variety = logVariety.Name;
                        logCommodity = logVariety.Crop;
                        commodity = logCommodity.Name;


                        // Products are keyed as "com" plus the crop Id, so each crop is added to
                        // the summary once and later logs reuse it.
                        logProduct = loader.Summary.Products["com" + logCommodity.Id.ToString()];
                        if (logProduct==null)
                        {
                            ImpsCommodityUOM sensorUOM = null;
                            // With no crop weight, the commodity is mass to mass at 1 lb per lb.
                            // Otherwise the crop weight, converted to mass per alternate volume,
                            // sets the commodity unit. Either way a missing payable moisture
                            // defaults to 1.
                            if (logCommodity.CropWeight == null)
                                sensorUOM = _UOMFactory.GetCommodityUOM(MPS_UOM_Units.CommodityMass, MPS_UOM_Units.CommodityMass, 
                                    _UOMFactory.Convert(1, _UOMFactory.GetUOM(_UOMFactory.DeereUOMToTorraNor("lb1lb-1"), MPS_UOM_Units.EnglishNone), _UOMFactory.GetUOM(MPS_UOM_Units.CommodityMass,MPS_UOM_Units.CommodityMass))
                                    , logCommodity.StandardPayableMoisture==null?1:logCommodity.StandardPayableMoisture.SourceValue, true, false);
                            else
                                sensorUOM = _UOMFactory.GetCommodityUOM(MPS_UOM_Units.CommodityMass, MPS_UOM_Units.CommodityVolumeAlternate, 
                                    _UOMFactory.Convert(logCommodity.CropWeight.SourceValue, _UOMFactory.GetUOM(_UOMFactory.DeereUOMToTorraNor(logCommodity.CropWeight.SourceUnitOfMeasure.DomainID), MPS_UOM_Units.EnglishNone), _UOMFactory.GetUOM(MPS_UOM_Units.CommodityMass,MPS_UOM_Units.CommodityVolumeAlternate))
                                    , logCommodity.StandardPayableMoisture==null?1:logCommodity.StandardPayableMoisture.SourceValue, true, false);

                            logProduct = loader.AddProductEx("com" + logCommodity.Id.ToString(), logCommodity.Name, "", (ImpsUOM)sensorUOM, FODM_ProductTypes.smsProductType_Commodity, FODM_ProductForms.smsProductForm_ByBulk, null);
                        }
                    }

                    foreach (Meter meter in lOper.Meters)
                    {
                        if (meter.MeasuredElement != null && meter.MeasuredElement.VRColumn != null)
                        {
                            MeasuredElement operMeasure = meter.MeasuredElement;
                            if (operMeasure.VRColumn.RepresentationDomainId == "vrYieldWetMass")
                                calibration = operMeasure.Calibration;
                            else if (operMeasure.VRColumn.RepresentationDomainId == "vrHarvestMoisture")
                                calibration_m = operMeasure.Calibration;
                        }
                    }

                    // Negative calibrations are clamped to 0 before they are reported.
                    if (calibration < 0)
                        calibration = 0;

                    if (calibration_m < 0)
                        calibration_m = 0;
                }

                //Find the farm and field
                field = null;
                if (logBlock.ConfigBlock.Setup.Fields != null)
                {
                    foreach (Farm logFarm in logBlock.ConfigBlock.Setup.Farms)
                    {
                        // Every farm is added, and farm keeps only the last one.
                        farm = loader.AddDomain(logFarm.Erid.ToString(), logFarm.Name, FODM_DomainTypes.smsDomainFarm, "", "");
                    }

                    foreach (JohnDeere.EquipmentInterface.RCD.ExportData.Field logField in logBlock.ConfigBlock.Setup.Fields)
                    {
                        // Each field is added under its own farm's Erid.
                        field = loader.AddDomain(logField.Erid.ToString(), logField.Name, FODM_DomainTypes.smsDomainField, logField.Farm.Erid.ToString(), "");
                    }

                    if(logBlock.ConfigBlock.Setup.Fields.Count>0)
                    {
                        JohnDeere.EquipmentInterface.RCD.ExportData.Field logField = logBlock.ConfigBlock.Setup.Fields[0];
                        // The field used for the region is always the first listed field, looked
                        // up from the summary, and not the last one added in the loop above.
                        field = loader.Summary.Domains[logField.Erid.ToString()];
                    }
                }

                // "IgnoreLoads" and "MergeRegions" must both be in the parameters. Get returns
                // null for a missing key, the Equals call then throws, and the catch below ends
                // this block before any point is loaded.
                if(_parameters.Get("IgnoreLoads").Equals("true",StringComparison.OrdinalIgnoreCase))
                {
                    load = "";
                }
                else
                {
                    // An empty load number falls back to the variety name, which keeps loads of
                    // different varieties apart.
                    if (load.Length == 0)
                        load = variety;
                }


                loader.UpdateDeviceProperty("SerialNumber", serialNumber);
                loader.UpdateDeviceProperty("Grower", grower);
                // These properties exist only when the constructor accepted the display name, so
                // reading them on an invalid file fails inside the catch.
                loader.UpdateDeviceProperty("Farm", Properties["Farm"].Value);
                loader.UpdateDeviceProperty("Field", Properties["Field"].Value);
                loader.UpdateDeviceProperty("Commodity", commodity);
                loader.UpdateDeviceProperty("Variety", variety);

                // "N0" rounds to a whole number with the current culture's group separators. For
                // example, 12345.6 becomes "12,346" in en-US.
                loader.UpdateDeviceProperty("GrainCalibration", calibration.ToString("N0"));
                loader.UpdateDeviceProperty("MoistureCalibration", calibration_m.ToString("N0"));

                loader.UpdateDeviceProperty("Load", load);
                loader.UpdateDeviceProperty("LoadVar", (variety.Length > 0) ? variety : load);
                loader.UpdateDeviceProperty("Filename", Name);

                string regionKeyData = _stream.Name+"|"+Properties["Farm"].Value+"|"+Properties["Field"].Value+"|"+commodity+"|"+variety+"|"+load;
                string regionKey = "";
                if(_parameters.Get("MergeRegions").Equals("true",StringComparison.OrdinalIgnoreCase))
                {
                    // regionKeys lives for one Read call. Blocks whose farm, field, commodity,
                    // variety and load text match share the TaskRegionId of the first such block.
                    // When blocks are not merged, each block gets its own TaskRegionId.
                    regionKey = (string)regionKeys[regionKeyData];
                    if(regionKey==null)
                    {
                        regionKey = logTaskRegion.TaskRegionId.ToString();
                        regionKeys.Add(regionKeyData, regionKey);
                    }
                }
                else
                {
                    regionKey = logTaskRegion.TaskRegionId.ToString();
                }

                //Get the region loader for this log
                IfoRegionLoader regionLoader = loader.GetRegion(regionKey, 1, field, Properties["Task"].Value);
                
                //Have any steps been completed? If not, setup the region's control values.
                if (regionLoader.Region.MachineUses.Count == 0)
                {
                    // This runs only for the first block that reaches a region. When MergeRegions
                    // joins later blocks into it, they add no machine use or product link, so only
                    // the first block's product is linked.
                    regionLoader.AddMachineUse(machine, null, "", true);

                    //Create the link to the max flow state, for validation
                    grainFlow = regionLoader.Region.SensorUses[1].Value;
                    // Indices 1 and 2 depend on GetMachine adding GrainFlow before GrainMoisture,
                    // and on ContainerUses[1] being the grain tank. Changing that order there
                    // swaps what these refer to. The per-point readings below are loaded into
                    // these region values, not the ones created at the top.
                    moisture = regionLoader.Region.SensorUses[2].Value;

                    //Connect the product to its container
                    IfoProductUse useRecord = regionLoader.AddProductUse(logProduct);
                    IfoContainerUse contUse = regionLoader.Region.ContainerUses[1];
                    regionLoader.LinkProductToContainer(useRecord, contUse, 1);
                }
                else
                {
                    //Create the link to the max flow state, for validation
                    grainFlow = regionLoader.Region.SensorUses[1].Value;
                    moisture = regionLoader.Region.SensorUses[2].Value;
                }

                // The cursor is reset so every shape is read from the first.
                logTaskRegion.SpatialLayer.ResetShapeCursor();
                while (logTaskRegion.SpatialLayer.MoveToNextShape() && resume)
                {
                    if (callback != null)
                    {
                        // Progress is reported on points 0, 100, 200 and so on. The post-increment
                        // means prog is worked out from the already advanced count. A false return
                        // from the callback ends this loop, and Read then stops the remaining
                        // blocks.
                        if (recordNum++ % 100 == 0)
                        {
                            // recordNum * 100 / recordCount is integer division done before
                            // fileIdx is added. With 101 and 1000 it gives 10, not 10.1.
                            // recordCount counts the shapes of every block, not only harvest
                            // blocks, so progress can end below 100 for this file.
                            double prog = (fileIdx) + (recordNum * 100 / recordCount);
                            resume = callback.Progress(prog);
                        }
                    }
                    // The state is reset for each point so a Bad reading does not carry over to
                    // the next one.
                    mappableStates = FODM_MappableStates.smsMappableState_OK;
                    
                    double harvestWidth = 0.0;
                    foreach (EquipmentConfiguration eqConfig in logBlock.ConfigBlock.EquipmentConfigurations)
                    {
                        foreach (Section section in eqConfig.Sections)
                        {
                            if (section.ReferringMeters.Count > 0)
                            {
                                if (section.RecordingState.SpatialValue != null)
                                {
                                    if (((ISpatialValueType)section.RecordingState.SpatialValue).ValueType != null)
                                    {
                                        // The last section with a non-null value type decides
                                        // isHarvesting. A section with no SpatialValue leaves the
                                        // previous point's state in place. Only sections with a
                                        // set value type add to the width; for example, two such
                                        // sections of 300 give 60.
                                        isHarvesting = (((ISpatialValueType)section.RecordingState.SpatialValue).ValueType.ToString()=="dtiRecordingStatusOn");
                                        harvestWidth+=section.Width.SourceValue/10.0;
                                    }
                                    else
                                    {
                                        isHarvesting = false;
                                    }
                                }
                            }
                        }
                    }

                    foreach (LogOperation lOper in logTaskRegion.LogOperations)
                    {
                        foreach (Meter meter in lOper.Meters)
                        {
                            if (meter.HasRates())
                            {
                                if (meter.MeasuredElement.VRColumn!=null && meter.MeasuredElement.VRColumn.SpatialValue != null)
                                {
                                    JohnDeere.EquipmentInterface.RCD.ImportData.VariableRepresentationColumn elementVR = meter.MeasuredElement.VRColumn;
                                    ISpatialValueRepresentationNumber value = (ISpatialValueRepresentationNumber)elementVR.SpatialValue;
                                    if (elementVR.RepresentationDomainId.Equals("vrYieldWetMass"))
                                    {
                                        if (null != value.Value)
                                        {
                                            // A yield or moisture column with no value loads 0 and
                                            // marks the point Bad rather than skipping it.
                                            grainFlow.LoadValue(value.Value.SourceValue, MPS_UOM_Units.Mass, MPS_UOM_Units.Time);
                                        }
                                        else
                                        {
                                            grainFlow.LoadValue(0, MPS_UOM_Units.Mass, MPS_UOM_Units.Time);
                                            mappableStates = FODM_MappableStates.smsMappableState_Bad;
                                        }
                                    }
                                    else if (elementVR.RepresentationDomainId.Equals("vrHarvestMoisture"))
                                    {
                                        if (null != value.Value)
                                        {
                                            moisture.LoadValue(value.Value.SourceValue, MPS_UOM_Units.Ratio, MPS_UOM_Units.EnglishNone);
                                        }
                                        else
                                        {
                                            moisture.LoadValue(0, MPS_UOM_Units.Ratio, MPS_UOM_Units.EnglishNone);
                                            mappableStates = FODM_MappableStates.smsMappableState_Bad;
                                        }
                                    }
                                }
                                else if(meter.MeasuredElement.DTColumn!=null && meter.MeasuredElement.DTColumn.SpatialValue != null)
                                {
                                    ISpatialValueRepresentationNumber value = (ISpatialValueRepresentationNumber)meter.MeasuredElement.DTColumn.SpatialValue;
                                    if (null != value.Value)
                                    {
                                    }
                                }
                            }
                        }
                    }

                    TimeSpan time = logTaskRegion.SpatialLayer.Time.Subtract(epoch);
                    // Seconds since the Unix epoch. The subtraction ignores the DateTime Kind, so
                    // the log's time is taken as it stands.
                    seconds = time.TotalSeconds;
                    IPointShape shp = (IPointShape)logTaskRegion.SpatialLayer.CurrentShape;
                    longitude = shp.X.TargetValue;
                    latitude = shp.Y.TargetValue;
                    // The cast to short drops any fraction of the heading, so 271.8 becomes 271.
                    heading = (short)((ISpatialValueUomNumber)logTaskRegion.SpatialLayer.SpatialValueHeading).Number.TargetValue;

                    // Each point counts as one time unit.
                    gridSize.LoadValue(1, MPS_UOM_Units.Time, MPS_UOM_Units.EnglishNone); //integrate time
                    travelUsed.LoadValue(logTaskRegion.SpatialLayer.Distance.SourceValue, MPS_UOM_Units.Distance, MPS_UOM_Units.EnglishNone);
                    altUsed.LoadValue(logTaskRegion.SpatialLayer.Elevation.SourceValue, MPS_UOM_Units.Elevation, MPS_UOM_Units.EnglishNone);
                    // The summed swath width is loaded into the value named speed, and that is the
                    // slot in which AddFCDSite receives it.
                    speed.LoadValue(harvestWidth, MPS_UOM_Units.Distance, MPS_UOM_Units.EnglishNone);

                    // Not harvesting overrides a Bad state, so such a point is always recorded as
                    // UnableToMap.
                    if(!isHarvesting)
                        mappableStates = FODM_MappableStates.smsMappableState_UnableToMap;

                    regionLoader.AddFCDSite(longitude, latitude, seconds, mappableStates, isHarvesting, heading, gridSize, travelUsed, speed, altUsed);
                    // The region is updated after every point, not once at the end.
                    regionLoader.Update();
                }
            }
            catch (Exception ex)
            {
                // An error ends only this block. The resume value returned is unchanged, so Read
                // goes on to the next block.
                Debug.WriteLine(ex.Message + "\n" + ex.StackTrace);
            }
            return resume;
        }

        private IfoMachine GetMachine(IfoSummaryLoader loader, Machine gsMachine)
        {
            string mID = "";
            IfoMachine machine = null;
            if (gsMachine == null)
            {
                // Without a machine in the setup, every such log shares this one generic combine
                // entry.
                mID = "GS2Combine";
                machine = loader.AddMachine(mID, "GS2 Combine", "GS2 Combine", true, null, _UOMFactory.GetUOM(MPS_UOM_Units.MassFlowDensity, MPS_UOM_Units.EnglishNone), 0, 0, -7, -12);
            }
            else
            {
                // The machine ID is the name, plus " -- " and the serial number when there is one.
                // For example, "Combine" with serial "123" gives "Combine -- 123".
                mID = gsMachine.Name+(gsMachine.SerialNumber.Length > 0 ? " -- " + gsMachine.SerialNumber : "");
                machine = loader.AddMachine(mID,  gsMachine.Name+(gsMachine.SerialNumber.Length > 0 ? " -- " + gsMachine.SerialNumber : ""),
                     gsMachine.Name + (gsMachine.SerialNumber.Length > 0 ? " -- " + gsMachine.SerialNumber : ""), true, null, _UOMFactory.GetUOM(MPS_UOM_Units.MassFlowDensity, MPS_UOM_Units.EnglishNone), 0, 0, -7, -12);
            }

            if (machine != null)
            {
                IfoContainer grainTank = loader.AddContainer((IfoContainerParent)machine, "/GrainTank", "GrainTank", "GrainTank", _UOMFactory.GetUOMValue(MPS_UOM_Units.CommodityMass, MPS_UOM_Units.EnglishNone));//pounds
                IfoComponent thresher = loader.AddComponent((IfoComponentParent)machine, "/Separator", "Separator", "Combine separator", _UOMFactory.GetUOM(MPS_UOM_Units.MassFlowDensity, MPS_UOM_Units.EnglishNone), 0, 0, -5, 0, (FODM_SourceModes)FODM_SourceModes.smsSourceMode_GPS, (FODM_SourceModes)FODM_SourceModes.smsSourceMode_GPS);
                // GrainFlow must be added before GrainMoisture because ReadHarvest reads them as
                // SensorUses[1] and [2].
                IfoSensor gFlow = loader.AddSensor(thresher, "/GrainFlow", "Grain Flow", "Mass Flow Rate", "GrainFlow", _UOMFactory.GetUOMValue(MPS_UOM_Units.CommodityMass, MPS_UOM_Units.Time), false, true, null, grainTank);
                IfoSensor moist = loader.AddSensor(thresher, "/GrainMoisture", "Moisture", "Moisture sensor", "GrainMoisture", _UOMFactory.GetUOMValue(MPS_UOM_Units.Ratio, MPS_UOM_Units.EnglishNone), false, true, null, null);
                return machine;
            }
            else
            {
                // When AddMachine returns null, the existing machine is fetched by the same ID,
                // and its tank, separator and sensors are not added again.
                machine = loader.Summary.Machines[mID];
                return machine;
            }
        }
        /// <summary>
        /// Stores the value of the file's key (normally the name) as a string.
        /// </summary>
        public string Key { get { return _key; } }

        /// <summary>
        /// Stores the value of the file's fully qualified name as a string.
        /// </summary>
        public string FullPath { get { return _fullPath; } }

        /// <summary>
        /// Stores the value of the file's folder as a string.
        /// </summary>
        public string Folder { get { return _folder; } }

        /// <summary>
        /// Stores the file's name as a string.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Store the file name's extension as a string.
        /// </summary>
        public string Extension { get { return _extension; } }

        /// <summary>
        /// Stores a Boolean value that is false if the file's projection is a projected cartesian system and true otherwise.
        /// </summary>
        public bool Cartesian { get { return false; } }

        /// <summary>
        /// Returns a string value containing an EPSG code that can be used to indentify the geographic coordinate system in which the output geometry and geography objects are to be created.
        /// </summary>
        public string ProjectionCode { get { return "4326"; } /* **WGS84</datum><spheroid>WGS84 Ellipsoid**/ }

        /// <summary>
        /// Stores a IfoProperties object that exposes a list of user visible key-value pairs that contain supplemental information about the file. Optional.
        /// </summary>
        public IfoProperties Properties { get { return _properties; } }

        /// <summary>
        /// Stores a Boolean value that is false if the user has excluded this file from processing, and true otherwise. Defaults to true.
        /// </summary>
        public bool Selected { get { return _selected; } set { _selected = value; } }

        /// <summary>
        /// Place holder.
        /// </summary>
        public object Tag { get { return _tag; } set { _tag = value; } }
    }
}
