/*
 * Turns one logged data stream into a file entry that a summary loader can read: the constructor
 * takes farm, field and task names from the stream's comma-separated display name, and marks the
 * file valid only when those are found. Read imports the stream, skips every log block whose
 * operations include a harvest, and passes each remaining block to ReadAsApplied. For each block,
 * ReadAsApplied first builds the machine, operator, region, products and sensors through
 * GetMachine, GetLoadedRegion and the Add* helpers. It then walks every point shape and adds a
 * site with a mappable state. GetMachine stores SectionMeter objects in sensor XREFs, and the
 * per-point loop reads values and recording states back through them. A point counter is passed by
 * reference across blocks to drive the progress callback, and a false result from the callback
 * stops all reading.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;
using System.Globalization;


using JohnDeere.EquipmentInterface;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.RCD.ExportData;
using JohnDeere.EquipmentInterface.RCD.ImportData;
using JohnDeere.EquipmentInterface.Components;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.RepresentationSystem;

using TorraNor.COM.FODM;
using TorraNor.COM.UOM;

using JohnDeere.Utilities;
using JohnDeere.SpatialCatalog.Interfaces;

namespace TorraNor.FODDs.eicSub2404
{
    /// <summary>
    /// Exposed to COM with an auto-dispatch class interface under a fixed ProgId and Guid, so COM
    /// clients can create this object by ProgId and call it late-bound.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId("eicSub2404.RCDAppFile")]
    [Guid("6FA11769-4B95-422b-B0CB-893D3A474EB1")]
    public class RCDAppFile : IfoFile, _RCDAppFile
    {
        #region Private Members
        /// <summary>
        /// Created through COM in the constructor and used for every unit lookup, conversion and
        /// value object in this class, so the class cannot work if that creation fails.
        /// </summary>
        private readonly ImpsUOMFactory _UOMFactory;

        /// <summary>
        /// The source of all data: its Name gives the path, its DisplayName gives farm, field and
        /// task, and Read calls Import on it.
        /// </summary>
        private TargetStream _stream = null;
        /// <summary>
        /// Passed through to the stream's Import call in Read; it is not read anywhere else.
        /// </summary>
        private NameValueCollection _parameters = null;

        /// <summary>
        /// Holds Task, Field, Farm, Date and Size when the constructor accepts the display name;
        /// GetLoadedRegion later reads Farm, Field and Task back from here, so those entries are
        /// expected to exist before Read runs.
        /// </summary>
        private IfoProperties _properties = null;
        /// <summary>
        /// Set to the file name without its folder, the same text as _name.
        /// </summary>
        private string _key = "";
        private string _fullPath = "";
        private string _name = "";
        private string _folder = "";
        private string _extension = "";
        /// <summary>
        /// A new file starts out selected; only the public setter changes this.
        /// </summary>
        private bool _selected = true;
        private object _tag = null;

        /// <summary>
        /// Built from the stream name and used only in the constructor to split out name, folder
        /// and extension.
        /// </summary>
        private FileInfo _fileInfo = null;
        /// <summary>
        /// Becomes true only at the end of the display-name branch in the constructor, after all
        /// five properties are created.
        /// </summary>
        private bool _isValid = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Takes the stream's path pieces and, unless the stream is a harvest log file, takes farm,
        /// field and task names from its display name. The file is valid only in that second case.
        /// </summary>
        public RCDAppFile(TargetStream stream, NameValueCollection parameters)
        {
            // Both COM objects are created before anything reads the stream, so a failure here
            // surfaces as an exception from the constructor itself.
            _UOMFactory = (ImpsUOMFactory)Common.CreateObject("mpsUOMEngine.mpsUOMFactory");

            _stream = stream;
            _parameters = parameters;

            _properties = (IfoProperties)Common.CreateObject("FODM.foProperties");

            // FileInfo only parses the path text here; nothing in this constructor needs the file
            // to exist.
            _fileInfo = new FileInfo(stream.Name);

            _key = _fileInfo.Name;
            _name = _fileInfo.Name;
            _fullPath = stream.Name;
            _folder = _fileInfo.DirectoryName;
            // Lower-cased so extension comparisons ignore case: ".ABC" becomes ".abc".
            _extension = _fileInfo.Extension.ToLower();

            Debug.WriteLine(stream.DisplayName);

            // Streams that the shared helper identifies as harvest log files get no properties and
            // keep _isValid false.
            if (!Common.IsLogFileHarvest(stream.Name))
            {
                // Only the last three comma-separated parts are used, counted from the end. For
                // "A, B, C, D" the task is "D", the field is "C" and the farm is "B", while "A" is
                // ignored; a display name with fewer than three parts leaves the file invalid.
                string[] parts = stream.DisplayName.Split(new char[] { ',' });
                if (parts.Length >= 3)
                {
                    // A last part that contains "Guidance" or "Flag" is not treated as a task, and
                    // the file stays invalid.
                    if (!(parts[parts.Length - 1].Contains("Guidance") || parts[parts.Length - 1].Contains("Flag")))
                    {
                        _properties.Create("Task", "Task", parts[parts.Length - 1].Trim());
                        _properties.Create("Field", "Field", parts[parts.Length - 2].Trim());
                        _properties.Create("Farm", "Farm", parts[parts.Length - 3].Trim());
                        _properties.Create("Date", "Date", stream.FileDate.ToShortDateString());

                        // Adding 512 before dividing by 1024 and truncating with the cast rounds
                        // to the nearest kilobyte: 1536 bytes gives (1536+512)/1024 = 2, shown as
                        // "2kb", and 1500 bytes gives 1.95, shown as "1kb".
                        long size = (long)((Convert.ToDouble(stream.FileSize, NumberFormatInfo.InvariantInfo) + 512) / 1024);
                        _properties.Create("Size", "Size", size.ToString() + "kb");

                        // Set last, so the file is valid only if every property above was created
                        // without throwing.
                        _isValid = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Reports whether the constructor found a usable farm, field and task in the display name.
        /// </summary>
        public bool IsValid { get { return _isValid; } }
        //*------------------------------------------------------------------------------
        #region RCDAppFile Methods:
        public TargetStream Stream { get { return _stream; } }
        //*------------------------------------------------------------------------------
        public NameValueCollection Parameters { get { return _parameters; } }
        //*------------------------------------------------------------------------------
        public bool Read(IfoSummaryLoader3 loader, IfoCallBack callback, int fileIdx)
        {
            // Stays true unless a ReadAsApplied call returns false. Any exception is only written
            // to debug output, so one thrown before any block is read still returns true.
            bool ret = true;
            EicDataModelRoot root = null;

            try
            {
                // Imports the whole stream into a data model using the stored parameters; any root
                // that is not an RcdImportModelRoot is skipped without error.
                root = _stream.Import(_parameters);

                if (root is RcdImportModelRoot)
                {
                    RcdImportModelRoot rcdRoot = root as RcdImportModelRoot;
                    if (null != rcdRoot)
                    {
                        SortedList sortedList = new SortedList();

                        // The task and its operations are only written to debug output; nothing
                        // below uses them.
                        Task task = (Task)rcdRoot.RCDLogFile.LogHeader.Task;
                        Debug.WriteLine(task.Name);
                        foreach (Operation operation in task.Operations)
                        {
                            Debug.WriteLine(operation.OperationClass.ToString());
                        }
                        // Total of shape counts over all blocks, including harvest blocks that are
                        // skipped later. It is the denominator for the progress percentage in
                        // ReadAsApplied.
                        long recordCount = 0;
                        // The points read so far, counted across the blocks like recordCount.
                        long n = 0;
                        // This first pass only sums shape counts, so progress can be scaled before
                        // any block is read.
                        foreach (RCDLogBlock logBlock in rcdRoot.RCDLogFile.LogBlocks)
                        {
                            recordCount += logBlock.ConfigBlock.LogTaskRegion.SpatialLayer.ShapeCount;
                        }
                        // skip log blocks that have a harvest operation
                        foreach (RCDLogBlock logBlock in rcdRoot.RCDLogFile.LogBlocks)
                        {
                            // A block is skipped as soon as any one of its operations reports the
                            // class name "dtiHarvest"; the name is compared as exact text.
                            bool bHarvest = false;
                            LogTaskRegion taskRegion = logBlock.ConfigBlock.LogTaskRegion;
                            foreach (LogOperation logOperation in taskRegion.LogOperations)
                            {
                                if (logOperation.OperationClass.ToString().Equals("dtiHarvest"))
                                {
                                    bHarvest = true;
                                    break;
                                }
                            }
                            if (!bHarvest)
                            {
                                // n is passed by reference, so the point counter and the progress
                                // value carry on from one block to the next and do not restart at
                                // zero.
                                ret = ReadAsApplied(callback, fileIdx, recordCount, loader, logBlock, ref n);
                            }
                            // Stops at the first block whose read returns false, which happens
                            // when the progress callback asks to stop.
                            if (!ret)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            return ret;
        }
        //--------------------------------------------------------------------------------------------------------
        private bool ReadAsApplied(IfoCallBack callback, int fileIdx, long recordCount, IfoSummaryLoader3 loader, RCDLogBlock logBlock, ref long n)
        {
            // Only the progress callback sets this to false; that ends the shape loop and is
            // returned to Read.
            bool ret = true;
            FODM_MappableStates mappableStates = FODM_MappableStates.FODM_MS_On;
            bool rowsOn = true;
            double utc = 0.0, latitude = 0.0, longitude = 0.0;
            short heading = 0;

            // The four value objects are created once per block and reloaded for every point
            // before AddFCDSite. Distance and elevation take their units from the layer below, and
            // width takes its unit from the machine.
            ImpsUOMValue uomSpeed = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_km, MPS_UOM_Units.MPS_UOM_NONE);
            ImpsUOMValue uomWidth = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_ft, MPS_UOM_Units.MPS_UOM_NONE);
            ImpsUOMValue uomDistance = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_ft, MPS_UOM_Units.MPS_UOM_NONE);
            ImpsUOMValue uomElevation = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_m, MPS_UOM_Units.MPS_UOM_NONE);
            IfoDomain foFarm = null;
            IfoDomain foField = null;

            // Reference time for turning each shape's time into a count of seconds since 1970.
            DateTime dt1970 = new DateTime(1970, 1, 1);

            try
            {
                LogTaskRegion taskRegion = logBlock.ConfigBlock.LogTaskRegion;

                // Builds a new machine and a new operator entry for this block; both helpers
                // return null if anything inside them throws.
                IfoMachine regionMachine = GetMachine(loader, logBlock);
                IfoOperator regionOperator = GetOperator(loader, logBlock);

                // Sets foFarm and foField through ref and returns the region loader that receives
                // every site below.
                IfoRegionLoader regionLoader = GetLoadedRegion(loader, logBlock, ref foFarm, ref foField, taskRegion);

                AddUserPropertiesToRegion(taskRegion, regionLoader);

                // Machine before operator: AddMachineToRegion links products to the containers
                // that the region already holds, and both calls do nothing when the region already
                // has a machine or operator from an earlier block.
                AddMachineToRegion(loader, regionMachine, regionLoader);

                AddOperatorToRegion(loader, regionOperator, regionLoader);

                // interval is in milliseconds, convert it to seconds
                double interval = Convert.ToDouble(taskRegion.LogInterval.SourceValue) / 1000.0;

                // Converts the layer's own distance and elevation unit ids to the factory's units,
                // so the raw source values below are loaded with the right units.
                MPS_UOM_Units uomTargetDistance = _UOMFactory.DeereUOMToTorraNor(taskRegion.SpatialLayer.Distance.SourceUnitOfMeasure.DomainID);
                MPS_UOM_Units uomTargetElevation = _UOMFactory.DeereUOMToTorraNor(taskRegion.SpatialLayer.Elevation.SourceUnitOfMeasure.DomainID);

                // Puts the shape cursor back at the start so that MoveToNextShape begins at the
                // first point.
                taskRegion.SpatialLayer.ResetShapeCursor();

                // Runs once per point shape until the shapes run out or ret turns false.
                while (taskRegion.SpatialLayer.MoveToNextShape() && ret)
                {
                    #region Update Callback
                    if (null != callback)
                    {
                        // Post-increment checks the old count, so the callback fires on the 1st,
                        // 101st, 201st point and so on. With fileIdx 0, recordCount 1000 and n now
                        // 101, the long math gives 101*100/1000 = 10, and the remainder is dropped
                        // before fileIdx is added.
                        if ((n++ % 100) == 0)
                        {
                            double progress = fileIdx + n * 100 / recordCount;
                            Debug.WriteLine("Progress: " + progress);
                            // The callback's answer becomes ret; false ends this loop and, through
                            // Read, every later block.
                            ret = callback.Progress(progress);
                        }
                    }
                    #endregion

                    #region FODM_MappableStates
                    // Every point starts as On; the checks further down may downgrade it.
                    mappableStates = FODM_MappableStates.FODM_MS_On;
                    double width = 0.0;

                    int states = 0;
                    // Counts the sections that are recording at this point; rowsOn depends on this
                    // count.
                    int masterOn = 0;

                    // Sensor uses come from the sensors that GetMachine created. Each one
                    // refreshes its value from the current spatial record and sets its component's
                    // engaged state.
                    foreach (IfoSensorUse3 su in regionLoader.Region.SensorUses)
                    {
                        states++;

                        // The XREF was set to a SectionMeter in GetMachine or
                        // AddSectionComponents, so this cast relies on those sensors being the
                        // ones in the region.
                        EquipmentElement sensorElement = ((SectionMeter)su.Sensor.XREF).Element;

                        ISpatialValueRepresentationNumber vrSensor = (ISpatialValueRepresentationNumber)sensorElement.VRColumn.SpatialValue;
                        // Reads the current row's value from the element's column and writes it
                        // into the sensor use's value.
                        su.Value.Value = (double)vrSensor.Value.SourceValue;

                        Section section = ((SectionMeter)su.Sensor.XREF).Section;
                        // Master sensors of meters with several sections carry a null section.
                        // They skip the state check and count toward neither masterOn nor
                        // engagement; their slave sensors do both.
                        if (null != section)
                        {
                            if (null != section.RecordingState.SpatialValue)
                            {
                                if (null != section.RecordingState.SpatialValue.ValueType)
                                {
                                    // A section counts as on only when its recording state's value
                                    // type prints exactly "dtiRecordingStatusOn".
                                    bool on = section.RecordingState.SpatialValue.ValueType.ToString() == "dtiRecordingStatusOn";
                                    regionLoader.SetComponentUseEngaged(su.ComponentUse.Key, on);
                                    if (on) masterOn++;
                                }
                                else
                                {
                                    // A recording state with no value type disengages the
                                    // component. When the spatial value itself is null, neither
                                    // branch runs and the engaged state is left as it was.
                                    regionLoader.SetComponentUseEngaged(su.ComponentUse.Key, false);
                                }
                            }
                        }
                    }
                    // True when at least one section is recording. With no sensor uses, or none
                    // on, the point becomes NotMappable below.
                    rowsOn = masterOn > 0;
                    #endregion

                    #region Get SpatialValues
                    // Time as seconds since 1970, as a double with fractions; for example, one
                    // minute past 00:00 on 1 Jan 1970 gives 60.0.
                    TimeSpan ts = taskRegion.SpatialLayer.Time.Subtract(dt1970);
                    utc = ts.TotalSeconds;

                    // Y is read as latitude and X as longitude, both taken as target values.
                    IPointShape pointShape = (IPointShape)taskRegion.SpatialLayer.CurrentShape;
                    latitude = pointShape.Y.TargetValue;
                    longitude = pointShape.X.TargetValue;
                    // The heading is cast to short, which drops any fractional degrees.
                    heading = (short)taskRegion.SpatialLayer.SpatialValueHeading.Number.TargetValue;

                    // The width is the machine's full span, the same for every point of the block,
                    // rather than the width of the sections that are on.
                    double width1 = regionMachine.MaxWidth.Value;
                    #endregion

                    #region Load ImpsUnitedValues
                    // The interval in seconds is what gets loaded into the speed value; the
                    // mappable checks below divide distance by it.
                    uomSpeed.LoadValue(interval, MPS_UOM_Units.MPS_UOM_km, MPS_UOM_Units.MPS_UOM_NONE);
                    uomDistance.LoadValue(taskRegion.SpatialLayer.Distance.SourceValue, uomTargetDistance, MPS_UOM_Units.MPS_UOM_NONE);
                    uomElevation.LoadValue(taskRegion.SpatialLayer.Elevation.SourceValue, uomTargetElevation, MPS_UOM_Units.MPS_UOM_NONE);

                    // Loaded in the machine's own width unit, which GetBaseMachine set to inches.
                    uomWidth.LoadValue(width1, regionMachine.MaxWidth.Unit, MPS_UOM_Units.MPS_UOM_NONE);
                    #endregion

                    #region Mappable States
                    // The first matching test wins. For example, rowsOn true, speed 1.0, distance
                    // 30 and width 480 gives 30/1 = 30, which is not over 600, so the point stays
                    // On; a distance of 8 makes it OutsideLimits instead. Each test compares the
                    // raw Value in that object's own unit.
                    if (!rowsOn)
                    {
                        mappableStates = FODM_MappableStates.FODM_MS_NotMappable;
                    }
                    else if (uomSpeed.Value == 0)
                    {
                        mappableStates = FODM_MappableStates.FODM_MS_OutsideLimits;
                    }
                    else if (uomDistance.Value < 12 || uomWidth.Value < 12)
                    {
                        mappableStates = FODM_MappableStates.FODM_MS_OutsideLimits;
                    }
                    else if (((uomDistance.Value / uomSpeed.Value > 600)))
                    {
                        mappableStates = FODM_MappableStates.FODM_MS_Outlier;
                    }
                    #endregion

                    // Longitude is passed before latitude. The same reused value objects go to the
                    // loader for every site.
                    regionLoader.AddFCDSite(longitude, latitude, utc, mappableStates, rowsOn, heading, uomSpeed, uomDistance, uomWidth, uomElevation);

                    // Called after each site so that the loader processes the point before the
                    // value objects are reloaded for the next one.
                    regionLoader.Update();
                }

                // Adds the time of the last point read to the region's extent; if the layer has no
                // shapes, utc is still 0.0 here.
                regionLoader.Region.Extent.AddUTC(utc);
            }
            catch (Exception e)
            {
                // Exceptions end this block's read. They are only logged, and ret keeps its value,
                // so Read goes on to the next block.
                Debug.WriteLine(e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                Debug.WriteLine("Done with region");
            }

            return ret;
        }

        //--------------------------------------------------------------------------------------------------------
        private IfoRegionLoader GetLoadedRegion(IfoSummaryLoader3 loader, RCDLogBlock logBlock, ref IfoDomain foFarm, ref IfoDomain foField, LogTaskRegion taskRegion)
        {
            // Reset so that a setup without fields leaves the region with no field domain.
            foField = null;
            Setup setup = logBlock.ConfigBlock.Setup;

            // Farms are registered only when the Fields collection exists, since both loops sit
            // inside this check.
            if (null != setup.Fields)
            {
                foreach (Farm farm in setup.Farms)
                {
                    // Each farm is keyed by its Erid; foFarm ends up holding the last farm added.
                    foFarm = loader.AddDomain(farm.Erid.ToString(), farm.Name, FODM_DomainTypes.FODM_DT_Farm, "", "");
                }

                foreach (Field field in setup.Fields)
                {
                    // Each field is keyed by its Erid and points to its farm through the farm's
                    // Erid, which is why farms are registered first.
                    foField = loader.AddDomain(field.Erid.ToString(), field.Name, FODM_DomainTypes.FODM_DT_Field, field.Farm.Erid.ToString(), "");
                    if (null != foField)
                    {
                        // The boundary text is read from the file at this file's full path, looked
                        // up by the field's Erid.
                        foField.BoundaryWKT = eicSetupReader.ReadBoundary(field.Erid, _fullPath);
                    }
                }

                // Whatever the loop left in foField, the region is always tied to the first
                // field's domain, fetched back from the summary by key.
                if (setup.Fields.Count > 0)
                {
                    Field field = setup.Fields[0];

                    foField = loader.Summary.Domains[field.Erid.ToString()];
                }
            }

            // Farm and Field come from the display name parsed in the constructor, not from the
            // setup above.
            loader.UpdateDeviceProperty("Farm", Properties["Farm"].Value);
            loader.UpdateDeviceProperty("Field", Properties["Field"].Value);

            // Each operation that has a crop overwrites Commodity, so the last such operation
            // wins.
            foreach (LogOperation logOp in taskRegion.LogOperations)
            {
                if ((DefinedEntity)logOp.Crop != (DefinedEntity)null)
                {
                    loader.UpdateDeviceProperty("Commodity", logOp.Crop.Name);
                }
            }
            // The region key is the task region id, so blocks that share an id get the same
            // region. The Task property from the display name is passed as its name.
            IfoRegionLoader regionLoader = loader.GetRegion(taskRegion.TaskRegionId.ToString(), 1, foField, Properties["Task"].Value);

            Debug.WriteLine(regionLoader.Region.Key + "    " + loader.Summary.Regions.Count.ToString());

            regionLoader.Region.Notes = taskRegion.Comment;
            // Adds the task region's timestamp to the extent; ReadAsApplied adds the last point
            // time after the shape loop.
            regionLoader.Region.Extent.AddTime(taskRegion.TimeStamp);

            return regionLoader;
        }
        //--------------------------------------------------------------------------------------------------------
        private static void AddUserPropertiesToRegion(LogTaskRegion taskRegion, IfoRegionLoader regionLoader)
        {
            regionLoader.Region.UserProperties.Create("GrowthStage", "Growth Stage", taskRegion.GrowthStage);

            foreach (TaskMeasurement measurement in taskRegion.TaskMeasurements)
            {
                Meter meter = measurement.Meter;
                EquipmentElement element = meter.MeasuredElement;
                // Same priority as GetBestMeterElement: measured first, then metered, then target
                // element.
                if (null == element) element = meter.MeteredElement;
                if (null == element) element = meter.TargetElement;
                if (null != element)
                {
                    // The property id is the representation's DomainID without its first two
                    // characters.
                    string id = element.Representation.DomainID.Substring(2);
                    string name = element.Representation.Name;
                    // Stays "n/a" when the column's spatial value is none of the three types
                    // checked below.
                    string value = "n/a";
                    try
                    {
                        if (null != element.VRColumn)
                        {
                            if (element.VRColumn.SpatialValue is ISpatialValueRepresentationNumber)
                            {
                                ISpatialValueRepresentationNumber vr = (ISpatialValueRepresentationNumber)element.VRColumn.SpatialValue;
                                value = vr.Value.ToString();
                            }
                            else if (element.VRColumn.SpatialValue is ISpatialValueUomNumber)
                            {
                                ISpatialValueUomNumber vr = (ISpatialValueUomNumber)element.VRColumn.SpatialValue;
                                value = vr.ToString();
                            }
                            else if (element.VRColumn.SpatialValue is ISpatialValueDefinedType)
                            {
                                ISpatialValueDefinedType vr = (ISpatialValueDefinedType)element.VRColumn.SpatialValue;
                                value = vr.Value.ToString();
                            }
                        }
                        else
                        {
                            // Without a column, the element's own spatial value is cast to a
                            // defined type. A failing cast or null value throws into the catch
                            // below, so no property is created for that measurement.
                            ISpatialValueDefinedType st = (ISpatialValueDefinedType)element.SpatialValue;
                            // Drops the first three characters of the value's text; a value then
                            // beginning with "WindDirection" keeps only what follows those 13
                            // characters.
                            value = st.Value.ToString().Substring(3);
                            if (value.StartsWith("WindDirection"))
                                value = value.Substring(13);
                        }

                        // Placed inside the try, so a failure while reading the value skips only
                        // this one measurement.
                        regionLoader.Region.UserProperties.Create(id, name, value);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.Message + "\r" + e.StackTrace);
                    }
                }
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private void AddOperatorToRegion(IfoSummaryLoader3 loader, IfoOperator regionOperator, IfoRegionLoader regionLoader)
        {
            // Adds the operator only if the region has none yet. The time-per-distance value is
            // created with a km numerator and no value loaded.
            if (regionLoader.Region.OperatorUses.Count == 0)
            {
                ImpsUOMValue timePerDistance = _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_km, MPS_UOM_Units.MPS_UOM_NONE);
                regionLoader.AddOperatorUse(regionOperator, timePerDistance);
            }
            else
            {
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private void AddMachineToRegion(IfoSummaryLoader3 loader, IfoMachine machine, IfoRegionLoader regionLoader)
        {
            // Acts only while the region has no machine use. It adds the machine, then, for each
            // container use, creates the product from the container's log operation and links it.
            if (regionLoader.Region.MachineUses.Count == 0)
            {
                regionLoader.AddMachineUse(machine, null, "", true);
                IfoProduct product;

                foreach (IfoContainerUse containerUse in regionLoader.Region.ContainerUses)
                {
                    product = null;

                    ImpsUOMValue productFlow = null;
                    if (containerUse.SensorUses.Count > 0)
                    {
                        // When the container has sensor uses, the value of the one at index 1 is
                        // passed on; its numerator unit sets the product's unit in GetUnits.
                        productFlow = containerUse.SensorUses[1].Value;
                    }
                    // GetMachine sets XREF to the log operation only for containers of operations
                    // with at most one rate meter; otherwise it is null here and this container is
                    // skipped.
                    LogOperation logOp = (LogOperation)containerUse.Container.XREF;
                    if (null != logOp)
                    {
                        Debug.WriteLine(logOp.OperationClass.ToString());
                        product = AddProduct(loader, logOp.Product, productFlow);

                        if (null != product)
                        {
                            // A plain product is linked to the container with ratio 1.0. The
                            // region's existing product use for that key is reused, so a product
                            // shared by containers gets only one use.
                            if (product.ProductType != FODM_ProductTypes.FODM_PT_Mix)
                            {
                                IfoProductUse productUse = regionLoader.Region.ProductUses[product.Key];
                                if (null == productUse)
                                {
                                    productUse = regionLoader.AddProductUse(product);
                                }

                                if (null != productUse)
                                {
                                    IfoContainerProductUse containerProductUse = regionLoader.LinkProductToContainer(productUse, containerUse, 1.0);
                                }
                            }
                            else
                            {
                                // The container's capacity is set to 0, in the numerator unit of
                                // the mix quantity.
                                containerUse.Container.Capacity.LoadValue(0, product.MixElements.MixQuantity.Numerator, MPS_UOM_Units.MPS_UOM_NONE);

                                foreach (IfoMixElement element in product.MixElements)
                                {
                                    // Each mix element's share is its quantity in its product's
                                    // application unit divided by the mix quantity, plus 0.00001.
                                    // A 90 gal carrier in a 100 gal mix gives 0.9 + 0.00001 =
                                    // 0.90001.
                                    double ratio = element.Quantity.Convert(element.Product.AppUOM.Numerator, 1.0, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE) / product.MixElements.MixQuantity.Value + 0.00001;
                                    IfoProductUse productUse = regionLoader.Region.ProductUses[element.Product.Key];
                                    if (null == productUse)
                                    {
                                        productUse = regionLoader.AddProductUse(element.Product);
                                    }

                                    if (null != productUse)
                                    {
                                        IfoContainerProductUse containerProductUse = regionLoader.LinkProductToContainer(productUse, containerUse, ratio);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private EquipmentElement GetBestMeterElement(Meter meter)
        {
            // Measured element first, then metered, then target; null only when all three are
            // null.
            EquipmentElement element = meter.MeasuredElement;
            if (null == element) element = meter.MeteredElement;
            if (null == element) element = meter.TargetElement;

            return element;
        }
        //--------------------------------------------------------------------------------------------------------
        private ImpsUOMValue GetBestMeterUOM(Meter meter)
        {
            // Null when the meter has no element or the chosen element has no column.
            EquipmentElement element = GetBestMeterElement(meter);
            if (null != element)
            {
                return GetElementUOM(element);
            }

            return null;
        }
        //--------------------------------------------------------------------------------------------------------
        private ImpsUOMValue GetElementUOM(EquipmentElement element)
        {
            if (null != element && null != element.VRColumn)
            {
                // Builds a value object with value 0.0 from the column's source unit id, so only
                // its units matter to callers.
                return _UOMFactory.DeereUOMToTorraNorUOMValue(element.VRColumn.SourceUnitOfMeasureDomainId, 0.0);
            }

            return null;
        }
        //--------------------------------------------------------------------------------------------------------
        private bool IsMeterRate(Meter meter)
        {
            // A unit with a denominator, meaning an amount per something, counts as a rate. A
            // plain unit, or no unit at all, does not.
            ImpsUOMValue uomValue = GetBestMeterUOM(meter);
            if (null != uomValue)
            {
                return uomValue.Denominator != MPS_UOM_Units.MPS_UOM_NONE;
            }

            return false;
        }
        //--------------------------------------------------------------------------------------------------------
        private void GetComponentPosition(LogOperation log, out double outWidth, out double outLatOff, out double outInlOff)
        {
            // Finds the lateral span, in inches, of all sections under the operation's rate
            // meters. Sections at -60 and 60 with width 120 give min -120 and max 120, so latOff
            // is 0 and width is 240.
            double minLatOff = double.MaxValue;
            double maxLatOff = double.MinValue;
            // Every offset and width in this class is converted to this inch unit before it is
            // compared or stored.
            ImpsUOM offUOM = _UOMFactory.DeereUOMToTorraNorUOM("in");

            foreach (Meter m in log.Meters)
            {
                if (IsMeterRate(m))
                {
                    foreach (Section s in m.Sections)
                    {
                        double latOff = _UOMFactory.DeereUOMToTorraNorUOMValue(s.LateralOffset.SourceUnitOfMeasure.DomainID, s.LateralOffset.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);
                        double width = _UOMFactory.DeereUOMToTorraNorUOMValue(s.Width.SourceUnitOfMeasure.DomainID, s.Width.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);

                        double min = latOff - width / 2.0;
                        if (min < minLatOff) minLatOff = min;

                        double max = latOff + width / 2.0;
                        if (max > maxLatOff) maxLatOff = max;
                    }
                }
            }

            // When no rate meter has sections, the bounds stay at their starting extremes. Width
            // then becomes MinValue - MaxValue, which overflows to negative infinity, and
            // GetMachine detects this with IsInfinity.
            outLatOff = (maxLatOff + minLatOff) / 2.0;
            outWidth = maxLatOff - minLatOff;
            outInlOff = 0.0;
        }
        //--------------------------------------------------------------------------------------------------------
        private void GetMeterPosition(Meter m, out double outWidth, out double outLatOff, out double outInlOff)
        {
            // Same span calculation as GetComponentPosition but for one meter; a non-rate meter
            // leaves the same infinite width.
            double minLatOff = double.MaxValue;
            double maxLatOff = double.MinValue;
            ImpsUOM offUOM = _UOMFactory.DeereUOMToTorraNorUOM("in");

            if (IsMeterRate(m))
            {
                foreach (Section s in m.Sections)
                {
                    double latOff = _UOMFactory.DeereUOMToTorraNorUOMValue(s.LateralOffset.SourceUnitOfMeasure.DomainID, s.LateralOffset.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);
                    double width = _UOMFactory.DeereUOMToTorraNorUOMValue(s.Width.SourceUnitOfMeasure.DomainID, s.Width.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);

                    double min = latOff - width / 2.0;
                    if (min < minLatOff) minLatOff = min;

                    double max = latOff + width / 2.0;
                    if (max > maxLatOff) maxLatOff = max;
                }
            }

            outLatOff = (maxLatOff + minLatOff) / 2.0;
            outWidth = maxLatOff - minLatOff;
            outInlOff = 0.0;
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoOperator GetOperator(IfoSummaryLoader loader, RCDLogBlock logBlock)
        {
            // Finds an existing operator by name, or adds one keyed by its Erid with a LicenseID
            // property under a new GUID key. It then writes the license into that property.
            try
            {
                LogTaskRegion taskRegion = logBlock.ConfigBlock.LogTaskRegion;

                IfoOperator regionOperator = null;
                IfoProperty property = null;

                foreach (IfoOperator op in loader.Summary.Operators)
                {
                    // The match is on name only, so two operators with the same name share one
                    // entry.
                    if (op.Name == taskRegion.Operator.Name)
                    {
                        regionOperator = op;
                        break;
                    }
                }

                if (null == regionOperator)
                {
                    regionOperator = loader.AddOperator(taskRegion.Operator.Erid.ToString(), taskRegion.Operator.Name.ToString(), taskRegion.Operator.Name.ToString());
                    // The property key is a fresh GUID, so it is found again below by its name
                    // "LicenseID" and not by key.
                    property = loader.Summary.Properties.Create(System.Guid.NewGuid().ToString(), "LicenseID", "LicenseID");
                    regionOperator.Properties.Add(property);
                }

                foreach (IfoProperty p in regionOperator.Properties)
                {
                    if (p.Name == "LicenseID")
                    {
                        property = p;
                        break;
                    }
                }

                // If an operator matched by name has no LicenseID property, property is null here,
                // the lookup throws, and the method returns null.
                regionOperator.Properties[property.Key].Value = taskRegion.Operator.OperatorLicense;

                return regionOperator;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message + "\n" + e.StackTrace);
                return null;
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoMachine GetMachine(IfoSummaryLoader loader, RCDLogBlock logBlock)
        {
            // Builds a new machine sized to every section of the block, then adds one component
            // and one container per log operation, plus sensors for each rate meter. The
            // SectionMeter XREFs it sets are what ReadAsApplied reads for every point.
            try
            {
                LogTaskRegion taskRegion = logBlock.ConfigBlock.LogTaskRegion;
                ImpsUOM offUOM = _UOMFactory.DeereUOMToTorraNorUOM("in");

                // Starting at 0 keeps lateral offset 0 inside the span: sections covering 10 to
                // 250 inches give min 0 and max 250, a width of 250.
                double minLatOff = 0.0;
                double maxLatOff = 0.0;
                double inlineOff = 0.0;

                GetMachineLimits(logBlock, offUOM, ref minLatOff, ref maxLatOff, ref inlineOff);

                IfoMachine machine = GetBaseMachine(loader, offUOM, minLatOff, maxLatOff, inlineOff);

                // With more than one seeding operation, a shared "Seeding" component and a
                // "Hoppers" container group them under the machine; the component spans the full
                // width at offset 0.
                int seedCount = GetSeedingOperationCount(taskRegion);
                IfoComponent seederComponent = null;
                IfoContainer seederContainer = null;
                if (seedCount > 1)
                {
                    seederComponent =
                        loader.AddComponent(machine,
                                "Seeding",
                                "Seeding",
                                "",
                                offUOM,
                                0.0,
                                maxLatOff - minLatOff,
                                0.0,
                                0.0,
                                FODM_SourceModes.FODM_SM_SourceData,
                                FODM_SourceModes.FODM_SM_NoSourceData);
                    seederContainer = loader.AddContainer(machine, "Hoppers", "Seed Hoppers", "", _UOMFactory.GetUOMValue2(MPS_UOM_Units.MPS_UOM_NONE));
                }

                int n = 0;
                foreach (LogOperation logOperation in taskRegion.LogOperations)
                {
                    n++;
                    Debug.WriteLine(logOperation.OperationClass.ToString());

                    // in terms of inches
                    double width = 0.0;
                    double latOff = 0.0;
                    double inlOff = 0.0;

                    // Position and width of the operation's rate sections in inches; the width is
                    // infinite when it has none.
                    GetComponentPosition(logOperation, out width, out latOff, out inlOff);

                    IfoComponentParent componentParent = null;
                    if (logOperation.OperationClass.ToString() == "dtiSeeding")
                    {
                        // Seeding operations hang under the shared seeding component when one
                        // exists; every other operation hangs directly on the machine.
                        componentParent = seederComponent == null ? (IfoComponentParent)machine : (IfoComponentParent)seederComponent;
                    }
                    else
                    {
                        componentParent = (IfoComponentParent)machine;
                    }
                    FODM_SourceModes widthMode = FODM_SourceModes.FODM_SM_SourceData;
                    // An infinite width from GetComponentPosition falls back to the machine's full
                    // width and is marked as a default instead of source data.
                    if (Double.IsInfinity(width))
                    {
                        width = machine.MaxWidth.Value;
                        widthMode = FODM_SourceModes.FODM_SM_Default;
                    }

                    // The key joins the operation class name and id so it is unique per operation;
                    // the display name drops the first three characters of the class name.
                    IfoComponent component = loader.AddComponent(componentParent,
                                logOperation.OperationClass.ToString() + logOperation.Id.ToString(),
                                logOperation.OperationClass.ToString().Substring(3),
                                "",
                                offUOM,
                                latOff,
                                width,
                                inlOff,
                                0.0,
                                widthMode,
                                FODM_SourceModes.FODM_SM_NoSourceData);

                    if (null != component)
                    {
                        IfoContainerParent containerParent = null;
                        if (logOperation.OperationClass.ToString() == "dtiSeeding")
                        {
                            containerParent = seederContainer == null ? (IfoContainerParent)machine : (IfoContainerParent)seederContainer;
                        }
                        else
                        {
                            containerParent = (IfoContainerParent)machine;
                        }

                        IfoContainer container = loader.AddContainer(containerParent, "Container" + logOperation.Id.ToString(), "Container" + logOperation.Id.ToString(), "", _UOMFactory.GetUOMValue2(MPS_UOM_Units.MPS_UOM_NONE));
                        // Counts rate meters first, because the count decides both whether this
                        // container carries the operation and whether GetSubParts makes per-meter
                        // parts.
                        int rateMeterCount = 0;
                        foreach (Meter m in logOperation.Meters)
                        {
                            if (IsMeterRate(m)) rateMeterCount++;
                        }
                        if (!(rateMeterCount > 1))
                        {
                            // With zero or one rate meter, this container is the one
                            // AddMachineToRegion links products to; with more, the per-meter
                            // sub-containers carry the operation instead.
                            container.XREF = logOperation;
                        }
                        else
                        {
                            container.XREF = null;
                        }
                        foreach (Meter meter in logOperation.Meters)
                        {
                            if (IsMeterRate(meter))
                            {
                                EquipmentElement element = GetBestMeterElement(meter);
                                if (null != element)
                                {
                                    IfoComponent subComponent = null;
                                    IfoContainer subContainer = null;

                                    // Returns per-meter sub-parts when there is more than one rate
                                    // meter, or the operation's own component and container
                                    // otherwise.
                                    GetSubParts(loader, offUOM, logOperation, component, container, rateMeterCount, meter, out subComponent, out subContainer);

                                    if (null != element.VRColumn)
                                    {
                                        Debug.WriteLine(element.Representation.DomainID);
                                        string id1 = "";
                                        // Any representation id starting with "vrSeedRate", in any
                                        // case, is stored as the plain id "SeedRate".
                                        if (element.Representation.DomainID.StartsWith("vrSeedRate", StringComparison.OrdinalIgnoreCase))
                                            id1 = "SeedRate";
                                        else
                                            id1 = element.Representation.DomainID;
                                        // Not null here, because the column was checked just
                                        // above.
                                        ImpsUOMValue uom = GetElementUOM(element);
                                        Debug.WriteLine(uom.Name);
                                        IfoSensor sensor = loader.AddSensor(subComponent,
                                            "Sensor" + meter.Id,
                                            "Sensor" + meter.Id,
                                            "",
                                            id1,
                                            uom,
                                            false,
                                            true,
                                            null,
                                            subContainer);

                                        // A single-section meter stores its section directly. A
                                        // meter with several sections gets a master sensor with no
                                        // section plus one slave sensor per section, and
                                        // ReadAsApplied reads recording states only from the
                                        // slaves.
                                        if (meter.Sections.Count == 1)
                                        {
                                            sensor.XREF = new SectionMeter(meter.Sections[0], element);
                                        }
                                        else
                                        {
                                            sensor.XREF = new SectionMeter(null, element);
                                            AddSectionComponents(loader, offUOM, meter, element, subComponent, subContainer, sensor);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return machine;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message + "\n" + e.StackTrace);
                return null;
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private void AddSectionComponents(IfoSummaryLoader loader, ImpsUOM offUOM, Meter meter, EquipmentElement element, IfoComponent subComponent, IfoContainer subContainer, IfoSensor sensor)
        {
            // Adds one component and one slave sensor per section of a multi-section meter, all
            // under the meter's sub-component and sub-container.
            foreach (Section section in meter.Sections)
            {
                // This uses the factory's Convert to inches instead of a value object, but gives
                // the same kind of result as the other span code.
                double latOff = _UOMFactory.Convert(section.LateralOffset.SourceValue, _UOMFactory.DeereUOMToTorraNorUOM(section.LateralOffset.SourceUnitOfMeasure.DomainID), offUOM);
                double width = _UOMFactory.Convert(section.Width.SourceValue, _UOMFactory.DeereUOMToTorraNorUOM(section.Width.SourceUnitOfMeasure.DomainID), offUOM);
                // adjust lat offset to account for machine span
                latOff -= subComponent.Offset.CenterLateralOffset.Value;
                // The lateral offset is relative to the parent's center: a section at 90 inches
                // under a sub-component centered at 60 gets 30.
                IfoComponent compUse = loader.AddComponent(subComponent,
                        "Section" + section.Id.ToString(),
                        "Section" + section.Id.ToString(),
                        "",
                        offUOM,
                        latOff,
                        width,
                        0.0,
                        0.0,
                        FODM_SourceModes.FODM_SM_SourceData,
                        FODM_SourceModes.FODM_SM_NoSourceData);

                if (null != compUse)
                {
                    // The slave sensor is tied to the master sensor and keyed by meter id and
                    // section id, so each section gets its own XREF for recording state.
                    IfoSensor sensorSection = loader.AddSlaveSensor(compUse, 
                            "Sensor" + meter.Id + ":" + section.Id.ToString(),
                            "Sensor" + meter.Id + ":" + section.Id.ToString(),
                            "", 
                            sensor, 
                            subContainer);
                    sensorSection.XREF = new SectionMeter(section, element);
                }
            }            
        }
        //--------------------------------------------------------------------------------------------------------
        private void GetSubParts(IfoSummaryLoader loader, ImpsUOM offUOM, LogOperation logOperation, IfoComponent component, IfoContainer container, int meterCount, Meter meter, out IfoComponent subComponent, out IfoContainer subContainer)
        {
            // With more than one rate meter, each meter gets its own sub-component, positioned
            // relative to the operation's component, and its own sub-container that carries the
            // operation in XREF. With one meter, the operation's own parts are returned as they
            // are.
            if (meterCount > 1)
            {
                double latOff = 0.0;
                double width = 0.0;
                double inlOff = 0.0;
                GetMeterPosition(meter, out width, out latOff, out inlOff);
                // adjust lat offset to account for machine span
                latOff -= component.Offset.CenterLateralOffset.Value;
                subComponent = loader.AddComponent(component,
                        logOperation.OperationClass.ToString() + ":" + logOperation.Id.ToString() + ":" + meter.Id.ToString(),
                        logOperation.OperationClass.ToString().Substring(3),
                        "",
                        offUOM,
                        latOff,
                        width,
                        inlOff,
                        0.0,
                        FODM_SourceModes.FODM_SM_SourceData,
                        FODM_SourceModes.FODM_SM_NoSourceData);
                subContainer = loader.AddContainer(container, "Container:" + logOperation.Id.ToString()+":"+meter.Id.ToString(), "Container:" + logOperation.Id.ToString()+":"+meter.Id.ToString(), "", _UOMFactory.GetUOMValue2(MPS_UOM_Units.MPS_UOM_NONE));
                subContainer.XREF = logOperation;
            }
            else
            {
                subComponent = component;
                subContainer = container;
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoMachine GetBaseMachine(IfoSummaryLoader loader, ImpsUOM offUOM, double minLatOff, double maxLatOff, double inlineOff)
        {
            // The key is a new GUID on every call, so each log block gets a separate "Unknown
            // Machine", even when blocks are identical.
            IfoMachine machine = loader.AddMachine(System.Guid.NewGuid().ToString(), "Unknown Machine", "Unknown Machine", true, _UOMFactory.GetUOMValue(MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE), offUOM, 0.0, 0.0, inlineOff, 0.0);
            // Maximum width is the full lateral span in inches; ReadAsApplied uses it as the width
            // of every site.
            machine.MaxWidth.LoadValue(maxLatOff - minLatOff, offUOM.Unit, MPS_UOM_Units.MPS_UOM_NONE);
            machine.Offset.Initialize(offUOM.Unit, 0.0, inlineOff, 0.0, maxLatOff - minLatOff);

            return machine;
        }
        //--------------------------------------------------------------------------------------------------------
        private void GetMachineLimits(RCDLogBlock logBlock, ImpsUOM offUOM, ref double minLatOff, ref double maxLatOff, ref double inlineOff)
        {
            // Widens the caller's min and max lateral bounds over every section of every equipment
            // configuration, and sets the inline offset.
            foreach (EquipmentConfiguration equipConfig in logBlock.ConfigBlock.EquipmentConfigurations)
            {
                Debug.WriteLine("EquipmentConfiguration");
                if (null != equipConfig.NavigationReference)
                {
                    inlineOff = _UOMFactory.DeereUOMToTorraNorUOMValue(equipConfig.NavigationReference.InlineOffset.SourceUnitOfMeasure.DomainID, equipConfig.NavigationReference.InlineOffset.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);
                    // The inline offset is halved and negated: 100 inches becomes -50. When
                    // several configurations have a navigation reference, the last one wins.
                    inlineOff = -inlineOff / 2.0;
                }

                foreach (Section section in equipConfig.Sections)
                {
                    double latOff = _UOMFactory.DeereUOMToTorraNorUOMValue(section.LateralOffset.SourceUnitOfMeasure.DomainID, section.LateralOffset.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);
                    double width = _UOMFactory.DeereUOMToTorraNorUOMValue(section.Width.SourceUnitOfMeasure.DomainID, section.Width.SourceValue).Convert(offUOM.Unit, 1, MPS_UOM_Units.MPS_UOM_NONE, MPS_UOM_Units.MPS_UOM_NONE);

                    double min = latOff - width / 2.0;
                    if (min < minLatOff) minLatOff = min;

                    double max = latOff + width / 2.0;
                    if (max > maxLatOff) maxLatOff = max;
                    Debug.WriteLine(String.Format("{0:F2} {1:F2} -- {2:F2} {3:F2}", latOff, width, minLatOff, maxLatOff));
                }
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private static int GetSeedingOperationCount(LogTaskRegion taskRegion)
        {
            // Counts operations whose class name is exactly "dtiSeeding"; the inner loops only
            // write debug output.
            int seedCount = 0;
            foreach (LogOperation logOperation in taskRegion.LogOperations)
            {
                if (logOperation.OperationClass.ToString() == "dtiSeeding")
                {
                    foreach (Meter meter in logOperation.Meters)
                    {
                        foreach (Section section in meter.Sections)
                        {
                            Debug.WriteLine(section.Id +", "+section.ReferringMeters.Count);
                        }
                    }
                    ++seedCount;
                }
            }
            return seedCount;
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoProduct AddProduct(IfoSummaryLoader3 loader, CropInput cropInput, ImpsUOMValue sensorValue)
        {
            // Chooses a builder by the input's runtime type. An unknown type, or any exception,
            // gives null, which makes AddMachineToRegion skip linking.
            try
            {
                if (cropInput is Chemical)
                {
                    return AddChemical(loader, cropInput, sensorValue);
                }
                else if (cropInput is Fertilizer)
                {
                    return AddFertilizer(loader, cropInput, sensorValue);
                }
                else if (cropInput is ProductMix)
                {
                    return AddProductMix(loader, cropInput, sensorValue);
                }
                else if (cropInput is CropVariety)
                {
                    return AddVariety(loader, cropInput, sensorValue);
                }

                return null;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return null;
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoProduct AddChemical(IfoSummaryLoader3 loader, CropInput cropInput, ImpsUOMValue sensorValue)
        {
            // Products are keyed by Erid, so an input that is already in the summary is returned
            // unchanged.
            IfoProduct product = loader.Summary.Products[cropInput.Erid.ToString()];

            if (null == product)
            {
                Chemical chemical = (Chemical)cropInput;
                product = loader.AddProductEx(chemical.Erid.ToString(), chemical.Name, "", _UOMFactory.GetUOM2(GetUnits(chemical.MaterialClassification, sensorValue)), FODM_ProductTypes.FODM_PT_Pesticide, GetForm(chemical.MaterialClassification), null);
                // The product's GUID is set to its key, which is the Erid text.
                product.GUID = product.Key;
            }

            return product;
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoProduct AddFertilizer(IfoSummaryLoader3 loader, CropInput cropInput, ImpsUOMValue sensorValue)
        {
            IfoProduct product = loader.Summary.Products[cropInput.Erid.ToString()];

            if (null == product)
            {
                Fertilizer fertilizer = (Fertilizer)cropInput;
                product = loader.AddProductEx(fertilizer.Erid.ToString(), fertilizer.Name, "", _UOMFactory.GetUOM2(GetUnits(fertilizer.MaterialClassification, sensorValue)), FODM_ProductTypes.FODM_PT_Fertilizer, GetForm(fertilizer.MaterialClassification), null);
                product.GUID = product.Key;
            }

            return product;
        }
        //--------------------------------------------------------------------------------------------------------
        private MPS_UOM_Units GetUnits(MaterialClassification materialClass, ImpsUOMValue sensorValue)
        {
            // Without a sensor value, the unit follows the material class: solid gives lb, water
            // gives gal, gas gives ft3, anything else gives none. With one, the sensor's numerator
            // unit is used whatever the class.
            if (null == sensorValue)
            {
                switch (materialClass)
                {
                    case MaterialClassification.Solid:
                        return MPS_UOM_Units.MPS_UOM_lb;
                    case MaterialClassification.Water:
                        return MPS_UOM_Units.MPS_UOM_gal;
                    case MaterialClassification.Gas:
                        return MPS_UOM_Units.MPS_UOM_ft3;
                    default:
                        return MPS_UOM_Units.MPS_UOM_NONE;
                }
            }

            return sensorValue.Numerator;
        }
        //--------------------------------------------------------------------------------------------------------
        private FODM_ProductForms GetForm(MaterialClassification materialClass)
        {
            // Gas, and any class not listed, maps to an undefined form.
            switch (materialClass)
            {
                case MaterialClassification.Solid:
                    return FODM_ProductForms.FODM_PF_Solid;
                case MaterialClassification.Water:
                    return FODM_ProductForms.FODM_PF_Liquid;
                default:
                    return FODM_ProductForms.FODM_PF_Undefined;
            }
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoProduct AddProductMix(IfoSummaryLoader3 loader, CropInput cropInput, ImpsUOMValue sensorValue)
        {
            // Builds the mix product plus one element for the carrier and one for each component,
            // adding each as its own product through AddProduct.
            IfoProduct product = loader.Summary.Products[cropInput.Erid.ToString()];

            if (null == product)
            {
                ProductMix productMix = (ProductMix)cropInput;
                // the Mix is a carrier with its components treated individually, plus the Mix as a whole
                product = loader.AddProductEx(productMix.Erid.ToString(), productMix.Name.Length == 0 ? "Product Mix" : productMix.Name, "", _UOMFactory.GetUOM2(MPS_UOM_Units.MPS_UOM_gal), FODM_ProductTypes.FODM_PT_Mix, FODM_ProductForms.FODM_PF_Liquid, SolutionRateToQuantity(productMix.SolutionRate));
                product.GUID = product.Key;

                // The carrier's own solution rate is both the value used to choose its product's
                // units and its quantity in the mix.
                ImpsUOMValue carrierFlowRate = SolutionRateToQuantity(productMix.Carrier.SolutionRate);
                IfoProduct carrierProduct = AddProduct(loader, productMix.Carrier.Product, carrierFlowRate);
                IfoMixElement carrierElement = product.MixElements.Create(carrierProduct, carrierFlowRate);
                product.MixElements.Carrier = carrierElement;

                // Components are added only when the mix is new; a mix already in the summary is
                // returned with whatever elements it had.
                foreach (ProductMixComponent component in productMix.ProductMixComponents)
                {
                    System.Diagnostics.Debug.WriteLine("MixElement: " + component.Product.Name + " in " + component.SolutionRate.TargetValue.ToString("N2") + " " + component.SolutionRate.TargetUnitLabel);
                    ImpsUOMValue componentMixRate = SolutionRateToQuantity(component.SolutionRate);
                    IfoProduct componentProduct = AddProduct(loader, component.Product, componentMixRate);
                    IfoMixElement componentElement = product.MixElements.Create(componentProduct, componentMixRate);
                }
            }

            return product;
        }
        //--------------------------------------------------------------------------------------------------------
        private ImpsUOMValue SolutionRateToQuantity(VariableNumber rate)
        {
            // Keeps only the numerator unit of the rate's source unit, with the source value: 5 of
            // some unit per area becomes a quantity of 5 in that unit.
            MPS_UOM_Units units = _UOMFactory.DeereUOMToTorraNorUOM(rate.SourceUnitOfMeasure.DomainID).Numerator;
            ImpsUOMValue value = _UOMFactory.GetUOMValue3(units, rate.SourceValue);

            return value;
        }
        //--------------------------------------------------------------------------------------------------------
        private IfoProduct AddVariety(IfoSummaryLoader3 loader, CropInput cropInput, ImpsUOMValue sensorValue)
        {
            IfoProduct product = loader.Summary.Products[cropInput.Erid.ToString()];

            // update new products only
            if (null == product)
            {
                CropVariety variety = (CropVariety)cropInput;
                Crop crop = variety.Crop;

                // The crop is keyed "crp" plus its id; the product's SubType below uses the same
                // key.
                IfoCrop foCrop = loader.AddCrop("crp" + crop.Id, crop.Name, crop.Name);

                // The defaults are seed counted in kernels with a granular form.
                FODM_ProductTypes productType = FODM_ProductTypes.FODM_PT_Seed;
                FODM_ProductForms productForm = FODM_ProductForms.FODM_PF_Granular;
                ImpsUOM uom = _UOMFactory.GetUOM2(MPS_UOM_Units.MPS_UOM_kernel);

                if (null != sensorValue)
                {
                    // A sensor value measured as a volume switches the product to pounds with a
                    // solid form.
                    if (sensorValue.Domain == MPS_UOM_Domains.MPS_UOM_DOMAIN_VOLUME)
                    {
                        productType = FODM_ProductTypes.FODM_PT_Seed;
                        productForm = FODM_ProductForms.FODM_PF_Solid;
                        uom = _UOMFactory.GetUOM2(MPS_UOM_Units.MPS_UOM_lb);
                    }
                }

                product = loader.AddProductEx(variety.Erid.ToString(), variety.Name, "", uom, productType, productForm, null);
                product.GUID = product.Key;
                product.SubType = "crp" + crop.Id;
            }

            return product;
        }
        //--------------------------------------------------------------------------------------------------------
        #endregion

        //*------------------------------------------------------------------------------
        #region IfoFile Properties:
        public string Key { get { return _key; } }
        //*------------------------------------------------------------------------------
        public string FullPath { get { return _fullPath; } }
        //*------------------------------------------------------------------------------
        public string Folder { get { return _folder; } }
        //*------------------------------------------------------------------------------
        public string Name { get { return _name; } }
        //*------------------------------------------------------------------------------
        public string Extension { get { return _extension; } }
        //*------------------------------------------------------------------------------

        public Boolean Cartesian { get { return false; } }
        /// <summary>
        /// Coordinates are given as geographic latitude and longitude, not Cartesian, under EPSG
        /// code 4326, which is WGS 84.
        /// </summary>
        public String ProjectionCode { get { return "4326"; } }
        //*------------------------------------------------------------------------------
        public IfoProperties Properties { get { return _properties; } }
        //*------------------------------------------------------------------------------
        public bool Selected { get { return _selected; } set { _selected = value; } }
        //*------------------------------------------------------------------------------
        public Object Tag { get { return _tag; } set { _tag = value; } }
        //*------------------------------------------------------------------------------
        #endregion

    }
}
