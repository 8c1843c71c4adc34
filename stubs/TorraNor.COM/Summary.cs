// Stand-in for the host program's records (ProgIDs FODM.foSummaryLoader and FODM.foSummary): domains, products,
// crops, operators, tasks and machines with their components, containers and sensors. Written from the callers in
// src/. Plain storage: Add... returns the new object, or null when the key is already there.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    [ComVisible(true)]
    [ProgId("FODM.foSummary")]
    public class foSummary : IfoSummary3
    {
        internal readonly foList<IfoDomain> _domains = new foList<IfoDomain>();
        internal readonly foList<IfoProduct> _products = new foList<IfoProduct>();
        internal readonly foList<IfoCrop> _crops = new foList<IfoCrop>();
        internal readonly foList<IfoMachine> _machines = new foList<IfoMachine>();
        internal readonly foList<IfoOperator> _operators = new foList<IfoOperator>();
        internal readonly foList<IfoTask> _tasks = new foList<IfoTask>();
        internal readonly foRegions _regions = new foRegions();
        readonly foProperties _properties = new foProperties();
        readonly foRxs _rxs = new foRxs();

        public IfoList<IfoDomain> Domains { get { return _domains; } }
        public IfoList<IfoProduct> Products { get { return _products; } }
        public IfoList<IfoCrop> Crops { get { return _crops; } }
        public IfoList<IfoMachine> Machines { get { return _machines; } }
        public IfoList<IfoOperator> Operators { get { return _operators; } }
        public IfoList<IfoTask> Tasks { get { return _tasks; } }
        public IfoProperties Properties { get { return _properties; } }
        public IfoRegions Regions { get { return _regions; } }
        public IfoRxs Rxs { get { return _rxs; } }
    }

    [ComVisible(true)]
    [ProgId("FODM.foSummaryLoader")]
    public class foSummaryLoader : IfoSummaryLoader3
    {
        readonly foSummary _summary = new foSummary();
        readonly foProperties _deviceProperties = new foProperties();

        public IfoSummary3 Summary { get { return _summary; } }
        // What the readers reported through UpdateDeviceProperty (for the host).
        public IfoProperties DeviceProperties { get { return _deviceProperties; } }

        public IfoDomain AddDomain(string key, string name, FODM_DomainTypes type, string parentKey, string description)
        {
            return AddDomainEx(key, name, type, parentKey, description, "");
        }

        public IfoDomain AddDomainEx(string key, string name, FODM_DomainTypes type, string parentKey, string description, string notes)
        {
            return _summary._domains.Add(key, new foDomain(_summary, key, name, type, parentKey));
        }

        public IfoProduct AddProductEx(string key, string name, string description, ImpsUOM appUOM, FODM_ProductTypes type,
            FODM_ProductForms form, ImpsUOMValue mixQuantity)
        {
            return _summary._products.Add(key, new foProduct(key, name, appUOM, type, form, mixQuantity));
        }

        public IfoCrop AddCrop(string key, string name, string description) { return _summary._crops.Add(key, new foCrop(key, name)); }

        public bool AddCommodityToCrop(string cropKey, string productKey)
        {
            foCrop crop = _summary._crops[cropKey] as foCrop;
            IfoProduct product = _summary._products[productKey];
            return crop != null && product != null && crop._commodities.Add(productKey, product) != null;
        }

        public IfoTask AddTask(string key, string name, string description) { return _summary._tasks.Add(key, new foTask(key, name)); }

        public IfoOperator AddOperator(string key, string name, string description)
        {
            return _summary._operators.Add(key, new foOperator(key, name));
        }

        public IfoMachine AddMachine(string key, string name, string description, bool isPowered, ImpsUOMValue maxWidth = null,
            ImpsUOM offsetUOM = null, double lateralOffset = 0, double width = 0, double inlineOffset = 0, double verticalOffset = 0)
        {
            foMachine m = new foMachine(key, name, isPowered, maxWidth ?? new mpsUOMValue(offsetUOM == null ? 0 : offsetUOM.Unit, width),
                new foOffset(offsetUOM, lateralOffset, width, inlineOffset, verticalOffset));
            return _summary._machines.Add(key, m);
        }

        public IfoComponent AddComponent(IfoComponentParent parent, string key, string name, string description, ImpsUOM offsetUOM,
            double lateralOffset, double width, double inlineOffset, double verticalOffset, FODM_SourceModes widthMode, FODM_SourceModes offsetMode)
        {
            foComponent c = new foComponent(foMachine.Of(parent), parent, key, name, new foOffset(offsetUOM, lateralOffset, width, inlineOffset, verticalOffset));
            return c.Machine._components.Add(c.Path, c);
        }

        public IfoContainer AddContainer(IfoContainerParent parent, string key, string name, string description, ImpsUOMValue capacity)
        {
            foContainer c = new foContainer(foMachine.Of(parent), parent, key, name, capacity);
            return c.Machine._containers.Add(c.Path, c);
        }

        public IfoSensor AddSensor(IfoComponent component, string key, string name, string description, string id, ImpsUOMValue value,
            bool isMaster, bool isEnabled, object tag, IfoContainer container)
        {
            foComponent c = (foComponent)component;
            return c.Machine._sensors.Add(key, new foSensor(c, key, name, id, value, null, container));
        }

        public IfoSensor AddSlaveSensor(IfoComponent component, string key, string name, string description, IfoSensor master, IfoContainer container)
        {
            foComponent c = (foComponent)component;
            foSensor s = (foSensor)master;
            return c.Machine._sensors.Add(key, new foSensor(c, key, name, s.Id, s.Value, s, container));
        }

        public void UpdateDeviceProperty(string key, string value)
        {
            IfoProperty p = _deviceProperties[key] ?? _deviceProperties.Create(key, key, value);
            p.Value = value;
        }

        public IfoRegionLoader GetRegion(string key, int regionType, IfoDomain domain, string taskName)
        {
            foRegion region = (foRegion)_summary._regions[key];
            if (region == null) region = (foRegion)_summary._regions.Add(key, new foRegion(key, regionType, domain, taskName));
            return new foRegionLoader(region);
        }
    }

    [ComVisible(true)]
    public class foDomain : IfoDomain
    {
        readonly foSummary _summary;
        readonly string _parentKey;
        internal foDomain(foSummary summary, string key, string name, FODM_DomainTypes type, string parentKey)
        {
            _summary = summary; Key = key; Name = name; DomainType = type; _parentKey = parentKey;
            ReportedArea = new mpsUOMValue((MPS_UOM_Units)0x301, 0);
            MeasuredArea = new mpsUOMValue((MPS_UOM_Units)0x301, 0);
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string GUID { get; set; }
        public FODM_DomainTypes DomainType { get; private set; }
        public IfoDomain Parent { get { return string.IsNullOrEmpty(_parentKey) ? null : _summary._domains[_parentKey]; } }
        public string BoundaryWKT { get; set; }
        // Areas are kept in acres; a value loaded in other units is converted.
        public ImpsUOMValue ReportedArea { get; private set; }
        public ImpsUOMValue MeasuredArea { get; private set; }
    }

    [ComVisible(true)]
    public class foProduct : IfoProduct
    {
        internal foProduct(string key, string name, ImpsUOM appUOM, FODM_ProductTypes type, FODM_ProductForms form, ImpsUOMValue mixQuantity)
        {
            Key = key; Name = name; AppUOM = appUOM; ProductType = type; ProductForm = form;
            MixElements = new foMixElements(mixQuantity ?? new mpsUOMValue(0, 0));
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string GUID { get; set; }
        public string SubType { get; set; }
        public FODM_ProductTypes ProductType { get; private set; }
        public FODM_ProductForms ProductForm { get; private set; }
        public ImpsUOM AppUOM { get; private set; }
        public IfoMixElements MixElements { get; private set; }
        public ImpsUOMValue DefaultRate { get; private set; }

        public void AssignUnits(ImpsUOM rateUOM, ImpsUOMValue defaultRate, ImpsUOM rateUOM2, ImpsUOMValue defaultRate2)
        {
            DefaultRate = defaultRate;
        }
    }

    [ComVisible(true)]
    public class foMixElements : foList<IfoMixElement>, IfoMixElements
    {
        internal foMixElements(ImpsUOMValue mixQuantity) { MixQuantity = mixQuantity; }
        public ImpsUOMValue MixQuantity { get; private set; }
        public IfoMixElement Carrier { get; set; }
        public IfoMixElement Create(IfoProduct product, ImpsUOMValue quantity)
        {
            string key = product == null ? Guid.NewGuid().ToString() : product.Key;
            return Add(key, new foMixElement(key, product, quantity));
        }
    }

    [ComVisible(true)]
    public class foMixElement : IfoMixElement
    {
        internal foMixElement(string key, IfoProduct product, ImpsUOMValue quantity) { Key = key; Product = product; Quantity = quantity; }
        public string Key { get; private set; }
        public IfoProduct Product { get; private set; }
        public ImpsUOMValue Quantity { get; private set; }
    }

    [ComVisible(true)]
    public class foCrop : IfoCrop
    {
        internal readonly foList<IfoProduct> _commodities = new foList<IfoProduct>();
        readonly foProperties _properties = new foProperties();
        internal foCrop(string key, string name) { Key = key; Name = name; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public IfoProperties Properties { get { return _properties; } }
        public IfoList<IfoProduct> Commodities { get { return _commodities; } }
    }

    [ComVisible(true)]
    public class foOperator : IfoOperator
    {
        readonly foProperties _properties = new foProperties();
        internal foOperator(string key, string name) { Key = key; Name = name; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string GUID { get; set; }
        public IfoProperties Properties { get { return _properties; } }
    }

    [ComVisible(true)]
    public class foTask : IfoTask
    {
        internal foTask(string key, string name) { Key = key; Name = name; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string GUID { get; set; }
    }

    [ComVisible(true)]
    public class foOffset : IfoOffset
    {
        internal foOffset(ImpsUOM uom, double lateralOffset, double width, double inlineOffset, double verticalOffset)
        {
            Initialize(uom == null ? 0 : uom.Unit, lateralOffset, inlineOffset, verticalOffset, width);
        }
        public ImpsUOMValue CenterLateralOffset { get; private set; }
        public ImpsUOMValue InlineOffset { get; private set; }
        public ImpsUOMValue VerticalOffset { get; private set; }
        public ImpsUOMValue Width { get; private set; }
        public void Initialize(MPS_UOM_Units unit, double lateralOffset, double inlineOffset, double verticalOffset, double width)
        {
            CenterLateralOffset = new mpsUOMValue(unit, lateralOffset);
            InlineOffset = new mpsUOMValue(unit, inlineOffset);
            VerticalOffset = new mpsUOMValue(unit, verticalOffset);
            Width = new mpsUOMValue(unit, width);
        }
    }

    // A machine keeps its components, containers and sensors in the order added. Components and containers form a
    // tree (a parent is the machine, a component or a container) and a key is unique among one parent's children;
    // their Path (parent's path + "|" + key, just the key under the machine) is unique per machine. Sensor keys are
    // unique per machine.
    [ComVisible(true)]
    public class foMachine : IfoMachine
    {
        internal readonly foList<foComponent> _components = new foList<foComponent>();
        internal readonly foList<foContainer> _containers = new foList<foContainer>();
        internal readonly foList<foSensor> _sensors = new foList<foSensor>();

        internal foMachine(string key, string name, bool isPowered, ImpsUOMValue maxWidth, IfoOffset offset)
        {
            Key = key; Name = name; IsPowered = isPowered; MaxWidth = maxWidth; Offset = offset;
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string GUID { get; set; }
        public string SubType { get; set; }
        public bool IsPowered { get; private set; }
        public ImpsUOMValue MaxWidth { get; private set; }
        public IfoOffset Offset { get; private set; }
        public IEnumerable<foComponent> Components { get { return _components; } }
        public IEnumerable<foContainer> Containers { get { return _containers; } }
        public IEnumerable<foSensor> Sensors { get { return _sensors; } }

        internal static string PathOf(object parent, string key)
        {
            string parentPath = parent is foComponent ? ((foComponent)parent).Path : parent is foContainer ? ((foContainer)parent).Path : null;
            return parentPath == null ? key : parentPath + "|" + key;
        }

        internal static foMachine Of(object parent)
        {
            if (parent is foMachine) return (foMachine)parent;
            if (parent is foComponent) return ((foComponent)parent).Machine;
            if (parent is foContainer) return ((foContainer)parent).Machine;
            throw new ArgumentException("parent is not a machine, component or container of this host");
        }
    }

    [ComVisible(true)]
    public class foComponent : IfoComponent
    {
        internal foComponent(foMachine machine, object parent, string key, string name, IfoOffset offset)
        {
            Machine = machine; Parent = parent; Key = key; Path = foMachine.PathOf(parent, key); Name = name; Offset = offset;
        }
        public foMachine Machine { get; private set; }
        public object Parent { get; private set; }
        public string Path { get; private set; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public IfoOffset Offset { get; private set; }
    }

    [ComVisible(true)]
    public class foContainer : IfoContainer
    {
        internal foContainer(foMachine machine, object parent, string key, string name, ImpsUOMValue capacity)
        {
            Machine = machine; Parent = parent; Key = key; Path = foMachine.PathOf(parent, key); Name = name; Capacity = capacity ?? new mpsUOMValue(0, 0);
        }
        public foMachine Machine { get; private set; }
        public object Parent { get; private set; }
        public string Path { get; private set; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public object XREF { get; set; }
        public ImpsUOMValue Capacity { get; private set; }
    }

    [ComVisible(true)]
    public class foSensor : IfoSensor
    {
        internal foSensor(foComponent component, string key, string name, string id, ImpsUOMValue value, foSensor master, IfoContainer container)
        {
            Component = component; Key = key; Name = name; Id = id; Value = value ?? new mpsUOMValue(0, 0); Master = master; Container = container;
        }
        public foComponent Component { get; private set; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }
        // The unit (and starting value) the sensor reports in.
        public ImpsUOMValue Value { get; private set; }
        public foSensor Master { get; private set; }
        public IfoContainer Container { get; private set; }
        public object XREF { get; set; }
    }
}
