// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Domain enums, common entity base and schema/validation types.
using System;

namespace JohnDeere.EquipmentInterface.Domain
{
    [Flags]
    public enum OperationType
    {
        Harvest = 1,
        ExportOperation = 2
    }

    // One member, several names (DESIGN.md): names for the same member share a value.
    public enum MaterialClassification
    {
        Unknown = 0,
        Solid = 1,
        MaterialClassificationDRYCHEMICAL = Solid,
        Water = 2,
        MaterialClassificationLIQUIDCHEMICAL = Water,
        Gas = 3
    }

    public enum MachineTypes
    {
        Combine = 1,
        CottonPicker,
        CottonStripper,
        SelfPropelledSprayer,
        Tractor,
        SelfPropelledForageHarvester
    }

    public enum ImplementTypes
    {
        BeltPickup = 1,
        CornHead,
        Draper,
        RowCrop,
        Platform,
        RowUnits,
        RowDependent,
        RowIndependent,
        Pickup,
        Boom,
        DryBox,
        AirCart,
        Planter,
        Tillage,
        GrainDrill,
        Sprayer
    }
}

namespace JohnDeere.EquipmentInterface.RCD.Common
{
    // Base of every named setup entity.
    public class DefinedEntity
    {
        public Guid Erid { get; set; }
        public string Name { get; set; } = "";
        public DateTime LastModified { get; set; }
        public Guid SourceNode { get; set; }
        public bool Active { get; set; }
    }

    public class FileSchemaContentVersion
    {
        public FileSchemaContentVersion(int major, int minor)
        {
        }
    }

    public class FileSchemaVersion
    {
        public FileSchemaVersion(FileSchemaContentVersion content)
        {
        }
    }

    public class ValidationMessage
    {
        public ValidationMessage(string text, object item)
        {
            Text = text;
            Item = item;
        }

        public string Text { get; private set; }
        public object Item { get; private set; }
        public override string ToString() { return Text; }
    }
}
