// Stand-in for the host program's logged regions (what foSummaryLoader.GetRegion hands out), written from the
// callers in src/. A region keeps the uses of machines, operators, products, containers and sensors and the sites
// (logged points) added to it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    public class foRegions : foList<IfoRegion>, IfoRegions { }

    [ComVisible(true)]
    public class foExtent : IfoExtent
    {
        double _minLat = double.MaxValue, _maxLat = double.MinValue, _minLon = double.MaxValue, _maxLon = double.MinValue;
        bool IsEmpty { get { return _minLat > _maxLat; } }
        public double MinLat { get { return IsEmpty ? 0 : _minLat; } }
        public double MaxLat { get { return IsEmpty ? 0 : _maxLat; } }
        public double MinLon { get { return IsEmpty ? 0 : _minLon; } }
        public double MaxLon { get { return IsEmpty ? 0 : _maxLon; } }
        // Seconds since 1970-01-01; NaN until a time is added.
        public double MinUTC { get; private set; } = double.NaN;
        public double MaxUTC { get; private set; } = double.NaN;

        public void AddLonLat(double lon, double lat)
        {
            _minLat = Math.Min(_minLat, lat); _maxLat = Math.Max(_maxLat, lat);
            _minLon = Math.Min(_minLon, lon); _maxLon = Math.Max(_maxLon, lon);
        }

        public void AddUTC(double utc)
        {
            if (double.IsNaN(MinUTC) || utc < MinUTC) MinUTC = utc;
            if (double.IsNaN(MaxUTC) || utc > MaxUTC) MaxUTC = utc;
        }

        public void AddTime(DateTime time) { AddUTC((time - new DateTime(1970, 1, 1)).TotalSeconds); }
    }

    // One logged point: a copy of the values it was given and of the region's sensor-use values at that moment.
    public class foSite
    {
        public double X, Y, UTC, Heading;
        public FODM_MappableStates State;
        public bool IsWorking;
        public ImpsUOMValue[] Values;
        public ImpsUOMValue[] SensorValues;
    }

    [ComVisible(true)]
    public class foRegion : IfoRegion
    {
        internal readonly foList<IfoMachineUse> _machineUses = new foList<IfoMachineUse>();
        internal readonly foList<IfoOperatorUse> _operatorUses = new foList<IfoOperatorUse>();
        internal readonly foList<IfoProductUse> _productUses = new foList<IfoProductUse>();
        internal readonly foList<IfoContainerUse> _containerUses = new foList<IfoContainerUse>();
        internal readonly foList<IfoSensorUse3> _sensorUses = new foList<IfoSensorUse3>();
        internal readonly foList<foComponentUse> _componentUses = new foList<foComponentUse>();
        internal readonly List<foContainerProductUse> _links = new List<foContainerProductUse>();
        readonly foExtent _extent = new foExtent();
        readonly foProperties _userProperties = new foProperties();

        internal foRegion(string key, int regionType, IfoDomain domain, string taskName)
        {
            Key = key; RegionType = regionType; Domain = domain; TaskName = taskName; Sites = new List<foSite>();
        }
        public string Key { get; private set; }
        public int RegionType { get; private set; }
        public IfoDomain Domain { get; private set; }
        public string TaskName { get; private set; }
        public string Notes { get; set; }
        public IfoExtent Extent { get { return _extent; } }
        public IfoProperties UserProperties { get { return _userProperties; } }
        public IfoList<IfoMachineUse> MachineUses { get { return _machineUses; } }
        public IfoList<IfoOperatorUse> OperatorUses { get { return _operatorUses; } }
        public IfoList<IfoProductUse> ProductUses { get { return _productUses; } }
        public IfoList<IfoContainerUse> ContainerUses { get { return _containerUses; } }
        public IfoList<IfoSensorUse3> SensorUses { get { return _sensorUses; } }
        public IfoList<foComponentUse> ComponentUses { get { return _componentUses; } }
        public IList<foContainerProductUse> ContainerProductUses { get { return _links; } }
        public List<foSite> Sites { get; private set; }
    }

    [ComVisible(true)]
    public class foRegionLoader : IfoRegionLoader
    {
        readonly foRegion _region;
        internal foRegionLoader(foRegion region) { _region = region; }
        public IfoRegion Region { get { return _region; } }

        // Adds uses of every component, container and sensor of the machine, keyed by machine key + part path (a
        // sensor: + sensor key), in the order they were added to the machine. Null when the machine is already used here.
        public IfoMachineUse AddMachineUse(IfoMachine machine, object implement, string notes, bool isPrimary)
        {
            foMachine m = (foMachine)machine;
            if (_region._machineUses.Add(m.Key, new foMachineUse(m)) == null) return null;
            foreach (foComponent c in m.Components) _region._componentUses.Add(m.Key + c.Path, new foComponentUse(m.Key + c.Path, c));
            foreach (foContainer c in m.Containers) _region._containerUses.Add(m.Key + c.Path, new foContainerUse(c));
            foreach (foSensor s in m.Sensors)
            {
                ImpsUOMValue v = new mpsUOMValue(s.Value.Unit, s.Value.Value);
                foSensorUse use = new foSensorUse(s, _region._componentUses[m.Key + s.Component.Path], v);
                _region._sensorUses.Add(m.Key + s.Key, use);
                foContainer c = s.Container as foContainer;
                foContainerUse cu = c == null ? null : (foContainerUse)_region._containerUses[m.Key + c.Path];
                if (cu != null) cu._sensorUses.Add(m.Key + s.Key, use);
            }
            return _region._machineUses[m.Key];
        }

        public IfoOperatorUse AddOperatorUse(IfoOperator oper, ImpsUOMValue value)
        {
            return _region._operatorUses.Add(oper == null ? "" : oper.Key, new foOperatorUse(oper, value));
        }

        public IfoProductUse AddProductUse(IfoProduct product)
        {
            return _region._productUses.Add(product == null ? "" : product.Key, new foProductUse(product));
        }

        public IfoContainerProductUse LinkProductToContainer(IfoProductUse productUse, IfoContainerUse containerUse, double ratio)
        {
            foContainerProductUse link = new foContainerProductUse(productUse, containerUse, ratio);
            _region._links.Add(link);
            return link;
        }

        public void SetComponentUseEngaged(string key, bool engaged)
        {
            foComponentUse use = _region._componentUses[key];
            if (use != null) use.Engaged = engaged;
        }

        public void AddFCDSite(double x, double y, double utc, FODM_MappableStates state, bool isWorking, double heading,
            ImpsUOMValue value1, ImpsUOMValue value2, ImpsUOMValue value3, ImpsUOMValue value4)
        {
            List<ImpsUOMValue> sensors = new List<ImpsUOMValue>();
            foreach (IfoSensorUse3 su in _region._sensorUses) sensors.Add(Copy(su.Value));
            _region.Sites.Add(new foSite
            {
                X = x, Y = y, UTC = utc, State = state, IsWorking = isWorking, Heading = heading,
                Values = new[] { Copy(value1), Copy(value2), Copy(value3), Copy(value4) }, SensorValues = sensors.ToArray()
            });
            ((foExtent)_region.Extent).AddLonLat(x, y);
        }

        public void Update() { }

        static ImpsUOMValue Copy(ImpsUOMValue v) { return v == null ? null : new mpsUOMValue(v.Unit, v.Value); }
    }

    public class foMachineUse : IfoMachineUse
    {
        internal foMachineUse(IfoMachine machine) { Machine = machine; }
        public IfoMachine Machine { get; private set; }
    }

    public class foOperatorUse : IfoOperatorUse
    {
        internal foOperatorUse(IfoOperator oper, ImpsUOMValue value) { Operator = oper; Value = value; }
        public IfoOperator Operator { get; private set; }
        public ImpsUOMValue Value { get; private set; }
    }

    public class foProductUse : IfoProductUse
    {
        internal foProductUse(IfoProduct product) { Product = product; }
        public IfoProduct Product { get; private set; }
    }

    public class foContainerProductUse : IfoContainerProductUse
    {
        internal foContainerProductUse(IfoProductUse productUse, IfoContainerUse containerUse, double ratio)
        {
            ProductUse = productUse; ContainerUse = containerUse; Ratio = ratio;
        }
        public IfoProductUse ProductUse { get; private set; }
        public IfoContainerUse ContainerUse { get; private set; }
        public double Ratio { get; private set; }
    }

    public class foComponentUse : IfoComponentUse
    {
        internal foComponentUse(string key, foComponent component) { Key = key; Component = component; Engaged = true; }
        public string Key { get; private set; }
        public foComponent Component { get; private set; }
        public bool Engaged { get; set; }
    }

    public class foContainerUse : IfoContainerUse
    {
        internal readonly foList<IfoSensorUse3> _sensorUses = new foList<IfoSensorUse3>();
        internal foContainerUse(IfoContainer container) { Container = container; }
        public IfoContainer Container { get; private set; }
        public IfoList<IfoSensorUse3> SensorUses { get { return _sensorUses; } }
    }

    public class foSensorUse : IfoSensorUse3
    {
        internal foSensorUse(IfoSensor sensor, IfoComponentUse componentUse, ImpsUOMValue value)
        {
            Sensor = sensor; ComponentUse = componentUse; Value = value;
        }
        public IfoSensor Sensor { get; private set; }
        public IfoComponentUse ComponentUse { get; private set; }
        public ImpsUOMValue Value { get; private set; }
    }
}
