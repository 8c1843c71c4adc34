// Stand-in for the host program's type library (namespace TorraNor.COM.FODM), written from its callers in src/.
// Only the members src/ uses are declared. Names that src/ spells differently for one member share one value.
using System;
using System.Collections;
using System.Collections.Generic;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    [Flags]
    public enum FODM_DataFilters
    {
        foeDataFilterPoint = 1, foeDataFilterSummaries = 2, foeDataFilterRegions = 4, foeDataFilterCompatible = 8
    }

    public enum FODM_ColumnAlignments { fodmAlignLeft = 0, fodmAlignRight = 1, fodmAlignCenter = 2, foeFODcaTop = 3 }

    public enum FODM_ProgressTypes
    {
        fodmProgressDefault = 0, foeProgressDataLoad = 0,
        FODM_Progress_Percent = 1, PT_Percentage = 1, fodmProgressSubPercent = 1,
        FODM_PROGRESS_PERCENTTEXT = 2, FODM_PROGRESS_COUNTABLE = 3, FODM_PROGRESS_SEGMENTED = 4
    }

    public enum FODM_DomainTypes
    {
        FODM_DOMAIN_CLIENT = 1, FODM_DomainType_Client = 1,
        FODM_DOMAIN_FARM = 2, FODM_DomainType_Farm = 2, FODM_DT_Farm = 2, MPS_Domain_GrowerFarm = 2, smsDomainFarm = 2,
        FODM_DOMAIN_FIELD = 3, FODM_DomainType_Field = 3, FODM_DT_Field = 3, MPS_Domain_Field = 3, smsDomainField = 3,
        FODM_DOMAIN_CROPZONE = 4
    }

    // Flags: the exporter tests bits. A generic chemical (pesticide) publishes as a herbicide.
    [Flags]
    public enum FODM_ProductTypes
    {
        FODM_PROD_INVALID = 0,
        FODM_PROD_SEED = 1, FODM_PT_Seed = 1, FODM_ProductType_Seed = 1,
        FODM_PROD_FERTILIZER = 2, FODM_PT_Fertilizer = 2, FODM_ProductType_Fertilizer = 2,
        FODM_PROD_HERBICIDE = 4, FODM_PT_Pesticide = 4, FODM_ProductType_Chemical = 4,
        FODM_PROD_INSECTICIDE = 8, FODM_PROD_FUNGICIDE = 16, FODM_PROD_CARRIER = 32, FODM_PROD_STABILIZER = 64,
        FODM_PROD_MIX = 128, FODM_PT_Mix = 128,
        FODM_ProductType_Commodity = 256, smsProductType_Commodity = 256, MPS_Commodity = 256
    }

    public enum FODM_ProductForms
    {
        FODM_PROD_FORM_INVALID = 0, FODM_ProductForm_Unknown = 0, FODM_PF_Undefined = 0,
        FODM_PROD_FORM_DRY = 1, FODM_ProductForm_Dry = 1, FODM_PF_Solid = 1, MPS_Solid = 1, smsProductForm_ByBulk = 1,
        FODM_PROD_FORM_LIQUID = 2, FODM_ProductForm_Liquid = 2, FODM_PF_Liquid = 2,
        FODM_PROD_FORM_GAS = 3,
        // counted seed
        FODM_PROD_FORM_CARDS = 4, FODM_ProductForms_VariableRateTable = 4, FODM_PF_Granular = 4
    }

    public enum FODM_MappableStates
    {
        FODM_MS_On = 0, MPS_Mappable_Valid = 0, smsMappableState_OK = 0,
        FODM_MS_OutsideLimits = 1, FODM_MS_Outlier = 2,
        FODM_MS_NotMappable = 3, MPS_Mappable_NotWorked = 3, smsMappableState_UnableToMap = 3,
        smsMappableState_Bad = 4, MPS_Mappable_FlgSensorNG = 4
    }

    public enum FODM_SourceModes
    {
        FODM_SM_NoSourceData = 0, FODM_SM_SourceData = 1, smsSourceMode_GPS = 1, MPS_ManualSet = 2, FODM_SM_Default = 3
    }

    public enum FODM_SyncCategories
    {
        FODM_SYNC_CLIENTS = 1, FODM_SYNC_RESOURCES = 2, FODM_SYNC_MACHINES = 3, FODM_SYNC_USERS = 4, FODM_SYNC_TASKTYPES = 5
    }

    [Flags]
    public enum FODM_PublishMasks { fpmRx = 2, fpmALL = 0xFF }

    [Flags]
    public enum FODM_PublishFlags { }

    public enum FODM_RxTypes { RT_Nominal = 0, FODM_RX_PRODUCT = 1 }

    public enum FODM_CellValueMethods { CVM_Nearest = 0 }

    // A list keyed by string (null for an unknown key) or by a 1-based number, walked in the order added.
    public interface IfoList<T> : IEnumerable<T>
    {
        int Count { get; }
        T this[object vKey] { get; }
    }

    // ---- component catalog (implemented by src/) ----
    public interface IfoFODDDescription
    {
        string Key { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string ProgID { get; set; }
        string Context { get; set; }
        bool CanConfigure { get; set; }
        FODM_DataFilters DataFilter { get; set; }
        object IsFODD { get; set; }
        object IsPublisher { get; set; }
    }

    public interface IfoFODDDescription2 : IfoFODDDescription { }

    public interface IfoFODDDescriptions : IEnumerable
    {
        IfoFODDDescription this[object vKey] { get; }
        int Count { get; }
        string Name { get; set; }
        string Version { get; set; }
        string Description { get; set; }
        string Language { get; set; }
        string ProgID { get; set; }
        IfoPublisher InstantiatePublisher(object vKey);
        IfoFODD InstantiateFODD(object vKey);
    }

    public interface IfoFODDDescriptions2 : IfoFODDDescriptions
    {
        new IfoFODDDescription2 this[object vKey] { get; }
    }

    public interface IfoFODD
    {
        string Name { get; }
        string Version { get; }
        string Language { get; set; }
        string Context { get; set; }
        string SyncName { get; }
        bool MultiSelect { get; }
        bool CanSelectProducts { get; }
        bool CanSetSensors { get; }
        bool CanAdvanced { get; }
        bool CanSummarize { get; }
        bool LoadDeviceProperties(IfoDeviceLoader loader);
        bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback);
        bool ReadFiles(IfoSummaryLoader loader, IfoFiles files, IfoCallBack callback);
        bool ShowAdvanced();
        bool ShowSummary();
    }

    public interface IfoPublisher
    {
        string Name { get; }
        string Version { get; }
        string Language { get; set; }
        string Context { get; set; }
        IfoCallBack CallBack { get; set; }
        string OutputPath { get; set; }
        string ResultXML { get; }
        IfoProperties Properties { get; }
        ImpsUOMValue GridSize { get; }
        bool Publish(IfoSummary3 oSummary, FODM_PublishMasks eMask, FODM_PublishFlags eFlags);
    }

    public interface IfoSyncFODD
    {
        IfoSyncFactory SyncFactory { get; set; }
    }

    public interface IfoCallBack
    {
        void StartProgress(FODM_ProgressTypes eType, double dMin, double dMax);
        bool Progress(double dValue);
        void EndProgress();
    }

    // ---- device and files ----
    public interface IfoDeviceLoader
    {
        IfoDevice Device { get; }
        void AddDeviceProperty(string key, string name, string value);
        void AddFilesProperty(string key, string name, int width, FODM_ColumnAlignments alignment, bool visible);
    }

    public interface IfoDevice
    {
        IfoFiles Files { get; }
    }

    public interface IfoFiles : IEnumerable
    {
        IfoFile Add(IfoFile file);
        IfoFile Create(string key, string fullPath, bool selected, bool cartesian, string projectionCode);
    }

    public interface IfoFile
    {
        string Key { get; }
        string FullPath { get; }
        string Folder { get; }
        string Name { get; }
        string Extension { get; }
        bool Cartesian { get; }
        string ProjectionCode { get; }
        IfoProperties Properties { get; }
        bool Selected { get; set; }
        object Tag { get; set; }
    }

    // ---- properties ----
    public interface IfoProperties : IEnumerable
    {
        IfoProperty this[object vKey] { get; }
        IfoProperty Create(string key, string name, string value);
        IfoProperty Add(IfoProperty property);
    }

    public interface IfoProperty
    {
        string Key { get; }
        string Name { get; }
        string Value { get; set; }
        List<string> Values { get; }
    }

    // ---- summary ----
    public interface IfoSummaryLoader
    {
        IfoSummary3 Summary { get; }
        IfoDomain AddDomain(string key, string name, FODM_DomainTypes type, string parentKey, string description);
        IfoOperator AddOperator(string key, string name, string description);
        IfoMachine AddMachine(string key, string name, string description, bool isPowered, ImpsUOMValue maxWidth = null,
            ImpsUOM offsetUOM = null, double lateralOffset = 0, double width = 0, double inlineOffset = 0, double verticalOffset = 0);
        IfoComponent AddComponent(IfoComponentParent parent, string key, string name, string description, ImpsUOM offsetUOM,
            double lateralOffset, double width, double inlineOffset, double verticalOffset, FODM_SourceModes widthMode, FODM_SourceModes offsetMode);
        IfoContainer AddContainer(IfoContainerParent parent, string key, string name, string description, ImpsUOMValue capacity);
        IfoSensor AddSensor(IfoComponent component, string key, string name, string description, string id, ImpsUOMValue value,
            bool isMaster, bool isEnabled, object tag, IfoContainer container);
        IfoSensor AddSlaveSensor(IfoComponent component, string key, string name, string description, IfoSensor master, IfoContainer container);
        void UpdateDeviceProperty(string key, string value);
        IfoRegionLoader GetRegion(string key, int regionType, IfoDomain domain, string taskName);
    }

    public interface IfoSummaryLoader3 : IfoSummaryLoader
    {
        IfoDomain AddDomainEx(string key, string name, FODM_DomainTypes type, string parentKey, string description, string notes);
        IfoProduct AddProductEx(string key, string name, string description, ImpsUOM appUOM, FODM_ProductTypes type,
            FODM_ProductForms form, ImpsUOMValue mixQuantity);
        IfoCrop AddCrop(string key, string name, string description);
        bool AddCommodityToCrop(string cropKey, string productKey);
        IfoTask AddTask(string key, string name, string description);
    }

    public interface IfoSummary3
    {
        IfoList<IfoDomain> Domains { get; }
        IfoList<IfoProduct> Products { get; }
        IfoList<IfoCrop> Crops { get; }
        IfoList<IfoMachine> Machines { get; }
        IfoList<IfoOperator> Operators { get; }
        IfoList<IfoTask> Tasks { get; }
        IfoProperties Properties { get; }
        IfoRegions Regions { get; }
        IfoRxs Rxs { get; }
    }

    public interface IfoDomain
    {
        string Key { get; }
        string Name { get; }
        string GUID { get; set; }
        FODM_DomainTypes DomainType { get; }
        IfoDomain Parent { get; }
        string BoundaryWKT { get; set; }
        ImpsUOMValue ReportedArea { get; }
        ImpsUOMValue MeasuredArea { get; }
    }

    public interface IfoProduct
    {
        string Key { get; }
        string Name { get; }
        string GUID { get; set; }
        string SubType { get; set; }
        FODM_ProductTypes ProductType { get; }
        FODM_ProductForms ProductForm { get; }
        ImpsUOM AppUOM { get; }
        IfoMixElements MixElements { get; }
        void AssignUnits(ImpsUOM rateUOM, ImpsUOMValue defaultRate, ImpsUOM rateUOM2, ImpsUOMValue defaultRate2);
    }

    public interface IfoMixElements : IfoList<IfoMixElement>
    {
        ImpsUOMValue MixQuantity { get; }
        IfoMixElement Carrier { get; set; }
        IfoMixElement Create(IfoProduct product, ImpsUOMValue quantity);
    }

    public interface IfoMixElement
    {
        string Key { get; }
        IfoProduct Product { get; }
        ImpsUOMValue Quantity { get; }
    }

    public interface IfoCrop
    {
        string Key { get; }
        string Name { get; }
        IfoProperties Properties { get; }
        IfoList<IfoProduct> Commodities { get; }
    }

    public interface IfoOperator
    {
        string Key { get; }
        string Name { get; }
        string GUID { get; set; }
        IfoProperties Properties { get; }
    }

    public interface IfoTask
    {
        string Key { get; }
        string Name { get; }
        string GUID { get; set; }
    }

    // ---- equipment ----
    public interface IfoComponentParent { }
    public interface IfoContainerParent { }

    public interface IfoOffset
    {
        ImpsUOMValue CenterLateralOffset { get; }
        void Initialize(MPS_UOM_Units unit, double lateralOffset, double inlineOffset, double verticalOffset, double width);
    }

    public interface IfoMachine : IfoComponentParent, IfoContainerParent
    {
        string Key { get; }
        string Name { get; }
        string GUID { get; set; }
        string SubType { get; set; }
        bool IsPowered { get; }
        ImpsUOMValue MaxWidth { get; }
        IfoOffset Offset { get; }
    }

    public interface IfoComponent : IfoComponentParent
    {
        IfoOffset Offset { get; }
    }

    public interface IfoContainer : IfoContainerParent
    {
        object XREF { get; set; }
        ImpsUOMValue Capacity { get; }
    }

    public interface IfoSensor
    {
        object XREF { get; set; }
    }

    // ---- regions ----
    public interface IfoRegions : IfoList<IfoRegion> { }

    public interface IfoExtent
    {
        double MinLat { get; }
        double MaxLat { get; }
        double MinLon { get; }
        double MaxLon { get; }
        void AddUTC(double utc);
        void AddTime(DateTime time);
    }

    public interface IfoRegion
    {
        string Key { get; }
        string Notes { get; set; }
        IfoExtent Extent { get; }
        IfoProperties UserProperties { get; }
        IfoList<IfoMachineUse> MachineUses { get; }
        IfoList<IfoOperatorUse> OperatorUses { get; }
        IfoList<IfoProductUse> ProductUses { get; }
        IfoList<IfoContainerUse> ContainerUses { get; }
        IfoList<IfoSensorUse3> SensorUses { get; }
    }

    public interface IfoRegionLoader
    {
        IfoRegion Region { get; }
        IfoMachineUse AddMachineUse(IfoMachine machine, object implement, string notes, bool isPrimary);
        IfoOperatorUse AddOperatorUse(IfoOperator oper, ImpsUOMValue value);
        IfoProductUse AddProductUse(IfoProduct product);
        IfoContainerProductUse LinkProductToContainer(IfoProductUse productUse, IfoContainerUse containerUse, double ratio);
        void SetComponentUseEngaged(string key, bool engaged);
        void AddFCDSite(double x, double y, double utc, FODM_MappableStates state, bool isWorking, double heading,
            ImpsUOMValue value1, ImpsUOMValue value2, ImpsUOMValue value3, ImpsUOMValue value4);
        void Update();
    }

    public interface IfoMachineUse { }
    public interface IfoOperatorUse { }
    public interface IfoProductUse { }
    public interface IfoContainerProductUse { }

    public interface IfoComponentUse
    {
        string Key { get; }
    }

    public interface IfoContainerUse
    {
        IfoContainer Container { get; }
        IfoList<IfoSensorUse3> SensorUses { get; }
    }

    public interface IfoSensorUse3
    {
        IfoSensor Sensor { get; }
        IfoComponentUse ComponentUse { get; }
        ImpsUOMValue Value { get; }
    }

    // ---- prescriptions and GIS ----
    public interface IfoRxs : IfoList<IfoRx>
    {
        IfoRxSurface CreateRxSurface(string key, string name, string domainKey, string description, int numXCells, int numYCells,
            double cellWidth, double cellHeight, double originX, double originY);
    }

    public interface IfoRx
    {
        string Key { get; }
        string DomainKey { get; }
    }

    public interface IfoRxPoly : IfoRx
    {
        int RecordCount { get; }
        IfoRxPoly Clone(bool flag1, double tolerance1, double tolerance2, short option, bool flag2);
    }

    public interface IfoRxSurface : IfoRx
    {
        IfoExtent Extent { get; }
        IfoList<IfoRxValue> Values { get; }
        int NumXCells { get; }
        int NumYCells { get; }
        int XIdx { get; }
        int YIdx { get; }
        bool EOF { get; }
        bool IsOutOfField { get; set; }
        IfoRxValue CreateValue(string key, string name, FODM_RxTypes rxType, string resourceKey, int decimals, MPS_UOM_Units unit,
            double defaultValue, double outOfFieldValue, FODM_CellValueMethods method, bool flag);
        void Initialize();
        void MoveFirst();
        void MoveNext();
        void MoveToCell(int x, int y);
        void Edit();
        void Update();
        void Rasterize2(IfoRx source, ImpsUOMValue gridSize, IfoCallBack callback, int option);
    }

    public interface IfoRxValue
    {
        string Key { get; }
        string Name { get; }
        FODM_RxTypes RxType { get; }
        string ResourceKey { get; }
        double DefaultValue { get; }
        double OutOfFieldValue { get; }
        double Value { get; set; }
        IfoList<IfoValue> Indices { get; }
    }

    public interface IfoValue
    {
        int Index { get; }
        string Value { get; }
    }

    public interface IfoWKTDecoder
    {
        string WKT { get; set; }
        IfoExtent Extent();
        int ExteriorRingCount { get; }
        Array ExteriorRingVertices(int ring);
        int[] InteriorRingCount { get; }
        Array InteriorRingVertices(int ring, int hole);
    }

    public interface IfoFactory
    {
        string AddLandBridges(string wkt);
        void ProjectLLtoXY(double lon1, double lat1, double lon2, double lat2, ref double x, ref double y);
        void ConvertRxToShapefile(string filename, IfoRx rx);
    }

    // ---- synchronisation keys ----
    public interface IfoSyncFactory
    {
        string AppName { get; set; }
        string SyncName { get; set; }
        string Scope { get; set; }
        bool CreateGUIDs { get; set; }
        IfoSyncItems get_SyncItems(FODM_SyncCategories category);
        IfoSyncItem CreateSyncItem(FODM_SyncCategories category, string appKey, string foddKey, int option1, int option2);
        void Commit();
        void Rollback();
    }

    public interface IfoSyncItems
    {
        IfoSyncItems get_ItemsByAppKey(string appKey);
        IfoSyncItem FirstItem { get; }
    }

    public interface IfoSyncItem
    {
        string FODDKey { get; }
    }
}
