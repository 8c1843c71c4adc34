// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// The model a log (.fdl + .fdd) is read into: log file, blocks, config blocks, task regions,
// operations, meters, sections and the columns that carry each point's values.
using System;
using System.Collections.Generic;
using JohnDeere.EquipmentInterface.RCD.ExportData;
using JohnDeere.EquipmentInterface.SpatialLibrary;
using JohnDeere.GISGeneral.Interfaces;
using JohnDeere.RepresentationSystem;

namespace JohnDeere.EquipmentInterface.RCD.ImportData
{
    public class RcdImportModelRoot : EicDataModelRoot
    {
        public RCDLogFile RCDLogFile { get; set; } = new RCDLogFile();
    }

    public class RCDLogFile
    {
        public LogHeader LogHeader { get; set; } = new LogHeader();
        public List<RCDLogBlock> LogBlocks { get; } = new List<RCDLogBlock>();
    }

    public class LogHeader
    {
        public Task Task { get; set; } = new Task();
    }

    public class RCDLogBlock
    {
        public ConfigBlock ConfigBlock { get; set; } = new ConfigBlock();
    }

    public class ConfigBlock
    {
        public Setup Setup { get; set; } = new Setup();
        public LogTaskRegion LogTaskRegion { get; set; } = new LogTaskRegion();
        public List<EquipmentConfiguration> EquipmentConfigurations { get; } = new List<EquipmentConfiguration>();
    }

    // One region of a task; its spatial layer holds the logged points, walked with a cursor.
    public class LogTaskRegion
    {
        public int TaskRegionId { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Comment { get; set; } = "";
        public string GrowthStage { get; set; } = "";
        public VariableNumber LogInterval { get; set; }
        public Operator Operator { get; set; }
        public LogSpatialLayer SpatialLayer { get; set; } = new LogSpatialLayer();
        public List<LogOperation> LogOperations { get; } = new List<LogOperation>();
        public List<TaskMeasurement> TaskMeasurements { get; } = new List<TaskMeasurement>();
    }

    public class LogOperation
    {
        public int Id { get; set; }
        public DefinedTypeValue OperationClass { get; set; }
        public string LoadNumber { get; set; } = "";
        public string ModuleId { get; set; } = "";
        public CropInput Product { get; set; }
        public Crop Crop { get; set; }
        public List<Meter> Meters { get; } = new List<Meter>();
    }

    public class TaskMeasurement
    {
        public Meter Meter { get; set; }
    }

    public class EquipmentConfiguration
    {
        public NavigationReference NavigationReference { get; set; }
        public List<Section> Sections { get; } = new List<Section>();
    }

    public class NavigationReference
    {
        public VariableNumber InlineOffset { get; set; }
    }

    public class Section
    {
        public int Id { get; set; }
        public VariableNumber Width { get; set; }
        public VariableNumber LateralOffset { get; set; }
        public RecordingStateElement RecordingState { get; set; } = new RecordingStateElement();
        public List<Meter> ReferringMeters { get; } = new List<Meter>();
    }

    // A section's on/off state at the current point.
    public class RecordingStateElement
    {
        public ISpatialValueType SpatialValue { get; set; }
    }

    public class Meter
    {
        public int Id { get; set; }
        public MeasuredElement MeasuredElement { get; set; }
        public EquipmentElement MeteredElement { get; set; }
        public EquipmentElement TargetElement { get; set; }
        public List<Section> Sections { get; } = new List<Section>();

        // A meter has rates when its measured element carries a value column.
        public bool HasRates()
        {
            return MeasuredElement != null && (MeasuredElement.VRColumn != null || MeasuredElement.DTColumn != null);
        }
    }

    public class EquipmentElement
    {
        public Representation Representation { get; set; }
        public VariableRepresentationColumn VRColumn { get; set; }
        public DefinedTypeColumn DTColumn { get; set; }
        // The element's value when it has no column (a defined type, e.g. a wind direction).
        public ISpatialValue SpatialValue { get; set; }
    }

    public class MeasuredElement : EquipmentElement
    {
        public double Calibration { get; set; }
        public VariableNumber Turnout { get; set; }
    }

    // A logged column of numbers; SpatialValue holds the value at the current point.
    public class VariableRepresentationColumn
    {
        public string RepresentationDomainId { get; set; } = "";
        public string SourceUnitOfMeasureDomainId { get; set; } = "";
        public ISpatialValue SpatialValue { get; set; }
    }

    // A logged column of defined-type values; SpatialValue holds the value at the current point.
    public class DefinedTypeColumn
    {
        public ISpatialValue SpatialValue { get; set; }
    }
}
