// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Engine, providers and target streams. It does not rebuild the real engine's filters.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using JohnDeere.EquipmentInterface.Components;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD;

namespace JohnDeere.EquipmentInterface
{
    public class Engine
    {
        static readonly Engine _instance = new Engine();
        readonly Dictionary<string, Provider> _providers = new Dictionary<string, Provider>(StringComparer.OrdinalIgnoreCase);

        public static Engine Instance { get { return _instance; } }

        public string ProviderPath { get; set; }

        public void Initialize()
        {
            if (_providers.Count > 0) return;
            Provider rcd = new RcdProvider();
            _providers.Add(rcd.Name, rcd);
        }

        Provider Find(string providerName)
        {
            Provider provider;
            if (providerName == null || !_providers.TryGetValue(providerName, out provider))
                throw new ArgumentException("Unknown provider: " + providerName);
            return provider;
        }

        // Name -> provider id (Guid string) of each provider that supports the operation.
        public NameValueCollection GetAvailableProviders(OperationType operation)
        {
            NameValueCollection result = new NameValueCollection();
            foreach (Provider p in _providers.Values)
                if ((p.Operations & operation) != 0) result.Add(p.Name, p.Id.ToString());
            return result;
        }

        // The provider's own collection: callers set values in it and hand it back.
        public NameValueCollection GetProviderProperties(string providerName)
        {
            return Find(providerName).Properties;
        }

        public void SetProviderProperties(string providerName, NameValueCollection properties)
        {
            Provider p = Find(providerName);
            if (!ReferenceEquals(p.Properties, properties))
                foreach (string key in properties.Keys) p.Properties.Set(key, properties.Get(key));
        }

        public TargetStreams GetAvailableStreams(string providerName)
        {
            return Find(providerName).GetStreams();
        }

        public void Export(string providerName, EicDataModelRoot root, bool overwrite)
        {
            Find(providerName).Export(root, overwrite);
        }
    }

    // Root of what a provider reads or writes.
    public abstract class EicDataModelRoot
    {
    }

    // One readable item on the card (a log file).
    public class TargetStream
    {
        public TargetStream(Provider provider, string name, string displayName, DateTime fileDate, long fileSize)
        {
            Provider = provider;
            Name = name;
            DisplayName = displayName;
            FileDate = fileDate;
            FileSize = fileSize;
        }

        public Provider Provider { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public DateTime FileDate { get; private set; }
        public long FileSize { get; private set; }

        public EicDataModelRoot Import(NameValueCollection parameters)
        {
            return Provider.Import(this, parameters);
        }
    }

    public class TargetStreams : List<TargetStream>
    {
    }
}

namespace JohnDeere.EquipmentInterface.Components
{
    // A card format the engine can read or write.
    public abstract class Provider
    {
        protected Provider(string name, Guid id, OperationType operations)
        {
            Name = name;
            Id = id;
            Operations = operations;
            Properties = new NameValueCollection();
            Properties.Set("CardPath", "");
        }

        public string Name { get; private set; }
        public Guid Id { get; private set; }
        public OperationType Operations { get; private set; }
        public NameValueCollection Properties { get; private set; }

        public abstract TargetStreams GetStreams();
        public abstract EicDataModelRoot Import(TargetStream stream, NameValueCollection parameters);
        public abstract void Export(EicDataModelRoot root, bool overwrite);
    }
}

namespace JohnDeere.EquipmentInterface.RCD
{
    // The "GreenStar 2" card provider: reads and writes <CardPath>/RCD (see stubs/README.md).
    public partial class RcdProvider : Provider
    {
        public RcdProvider()
            : base("GreenStar 2", new Guid("0F8B7A34-5C2E-4D61-9A0B-2E6C1D7F4B10"), OperationType.Harvest | OperationType.ExportOperation)
        {
        }

        public string CardPath { get { return Properties.Get("CardPath") ?? ""; } }

        // One stream per <CardPath>/RCD/*.fdl log.
        public override TargetStreams GetStreams()
        {
            throw new NotImplementedException();
        }

        // Reads the .fdl log and its .fdd points into an RcdImportModelRoot.
        public override EicDataModelRoot Import(TargetStream stream, NameValueCollection parameters)
        {
            throw new NotImplementedException();
        }
    }
}
