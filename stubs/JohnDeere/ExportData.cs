// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// The setup model (clients, farms, fields, crops, products, equipment, tasks) and the export root.
// The same classes describe the setup of a log on the reading side (ConfigBlock.Setup).
using System;
using System.Collections;
using System.Collections.Generic;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD.Common;
using JohnDeere.EquipmentInterface.SpatialCatalog;
using JohnDeere.RepresentationSystem;

namespace JohnDeere.EquipmentInterface.RCD.ExportData
{
    // What Engine.Export writes: the card's setup and the per-field catalogs.
    public class RcdExportModelRoot : EicDataModelRoot
    {
        public Setup Setup { get; set; }
        public List<FieldImportExportCatalog> FieldImportExportCatalogs { get; } = new List<FieldImportExportCatalog>();
        public List<FieldExportCatalog> FieldExportCatalogs { get; } = new List<FieldExportCatalog>();
    }

    public class Setup
    {
        public FileSchemaVersion FileSchemaVersion { get; set; }
        public List<Client> Clients { get; } = new List<Client>();
        public List<Farm> Farms { get; } = new List<Farm>();
        public List<Field> Fields { get; } = new List<Field>();
        public List<Brand> Brands { get; } = new List<Brand>();
        public List<Crop> Crops { get; } = new List<Crop>();
        public List<CropVariety> CropVarieties { get; } = new List<CropVariety>();
        public List<Fertilizer> Fertilizers { get; } = new List<Fertilizer>();
        public List<FertilizerType> FertilizerTypes { get; } = new List<FertilizerType>();
        public List<Chemical> Chemicals { get; } = new List<Chemical>();
        public List<ChemicalType> ChemicalTypes { get; } = new List<ChemicalType>();
        public List<ProductMix> ProductMixes { get; } = new List<ProductMix>();
        public List<Operator> Operators { get; } = new List<Operator>();
        public List<Machine> Machines { get; } = new List<Machine>();
        public List<MachineType> MachineTypes { get; } = new List<MachineType>();
        public List<Implement> Implements { get; } = new List<Implement>();
        public List<ImplementType> ImplementTypes { get; } = new List<ImplementType>();
        public List<Task> Tasks { get; } = new List<Task>();
        public List<UserDefinedType> UserDefinedTypes { get; } = new List<UserDefinedType>();
        public List<NamedFlagType> FlagTypes { get; } = new List<NamedFlagType>();

        // ValidationMessage items: a field without a farm, a farm without a client, a variety without a crop.
        public ArrayList Validate()
        {
            ArrayList messages = new ArrayList();
            foreach (Farm farm in Farms)
                if (farm.Client == null) messages.Add(new ValidationMessage("Farm without client: " + farm.Name, farm));
            foreach (Field field in Fields)
                if (field.Farm == null) messages.Add(new ValidationMessage("Field without farm: " + field.Name, field));
            foreach (CropVariety variety in CropVarieties)
                if (variety.Crop == null) messages.Add(new ValidationMessage("Variety without crop: " + variety.Name, variety));
            return messages;
        }
    }

    public class Client : DefinedEntity
    {
        public Client() { }

        public Client(string name, Guid erid, DateTime lastModified, Guid sourceNode, bool active)
        {
            Name = name;
            Erid = erid;
            LastModified = lastModified;
            SourceNode = sourceNode;
            Active = active;
        }
    }

    public class Farm : DefinedEntity
    {
        public Farm() { }

        public Farm(string name, Guid erid, DateTime lastModified, Guid sourceNode, bool active, Client client)
        {
            Name = name;
            Erid = erid;
            LastModified = lastModified;
            SourceNode = sourceNode;
            Active = active;
            Client = client;
        }

        public Client Client { get; set; }
    }

    public class Field : DefinedEntity
    {
        public Field() { }

        public Field(string name, Guid erid, DateTime lastModified, Guid sourceNode, VariableNumber area, bool active, Farm farm)
        {
            Name = name;
            Erid = erid;
            LastModified = lastModified;
            SourceNode = sourceNode;
            Area = area;
            Active = active;
            Farm = farm;
        }

        public VariableNumber Area { get; set; }
        public Farm Farm { get; set; }
    }

    public class Brand : DefinedEntity
    {
    }

    public class Crop : DefinedEntity
    {
        public int Id { get; set; }
        public int LegacyCropTag { get; set; }
        public VariableNumber CropWeight { get; set; }
        public VariableNumber StandardPayableMoisture { get; set; }
        public List<CropVariety> CropVarieties { get; } = new List<CropVariety>();
    }

    // Anything a log operation can apply or plant.
    public class CropInput : DefinedEntity
    {
    }

    // A crop input that can go into a product mix.
    public class CropInputComponent : CropInput
    {
    }

    public class CropVariety : CropInputComponent
    {
        public Crop Crop { get; set; }
        public Brand Brand { get; set; }
    }

    public class FertilizerType : DefinedEntity
    {
    }

    public class Fertilizer : CropInputComponent
    {
        public MaterialClassification MaterialClassification { get; set; }
        public FertilizerType FertilizerType { get; set; }
    }

    public class ChemicalType : DefinedEntity
    {
    }

    public class Chemical : CropInputComponent
    {
        public MaterialClassification MaterialClassification { get; set; }
        public ChemicalType ChemicalType { get; set; }
    }

    public class Carrier
    {
        public Carrier(CropInputComponent product, VariableNumber solutionRate)
        {
            Product = product;
            SolutionRate = solutionRate;
        }

        public CropInputComponent Product { get; private set; }
        public VariableNumber SolutionRate { get; private set; }
    }

    public class ProductMixComponent
    {
        public ProductMixComponent(CropInputComponent product, VariableNumber solutionRate)
        {
            Product = product;
            SolutionRate = solutionRate;
        }

        public CropInputComponent Product { get; private set; }
        public VariableNumber SolutionRate { get; private set; }
    }

    public class ProductMix : CropInput
    {
        public MaterialClassification MaterialClass { get; set; }
        public bool Locked { get; set; }
        public VariableNumber SolutionRate { get; set; }
        public Carrier Carrier { get; set; }
        public List<ProductMixComponent> ProductMixComponents { get; } = new List<ProductMixComponent>();
    }

    public class Operator : DefinedEntity
    {
        public string OperatorLicense { get; set; } = "";
    }

    public class Equipment : DefinedEntity
    {
        public string SerialNumber { get; set; } = "";
    }

    public class ImplementType : DefinedEntity
    {
        public int ReferenceId { get; set; }
    }

    public class MachineType : DefinedEntity
    {
        public int ReferenceId { get; set; }
        public List<ImplementType> CompatibleImplementTypes { get; } = new List<ImplementType>();
    }

    public class Machine : Equipment
    {
        public MachineType MachineType { get; set; }
    }

    public class Implement : Equipment
    {
        public ImplementType ImplementType { get; set; }
    }

    public class Operation
    {
        public DefinedTypeValue OperationClass { get; set; }
    }

    public class Task : DefinedEntity
    {
        public List<Operation> Operations { get; } = new List<Operation>();
    }

    public class UserDefinedType : DefinedEntity
    {
    }

    public class NamedFlagType : DefinedEntity
    {
    }
}
