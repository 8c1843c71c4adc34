// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// Engine, providers and target streams. It does not rebuild the real engine's filters.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using JohnDeere.EquipmentInterface.Components;
using JohnDeere.EquipmentInterface.Domain;
using JohnDeere.EquipmentInterface.RCD;
using JohnDeere.EquipmentInterface.RCD.ImportData;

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

        // A fresh collection holding the provider's own setting (CardPath); each caller adds its settings to it
        // and hands it back, so two callers never share one collection.
        public NameValueCollection GetProviderProperties(string providerName)
        {
            NameValueCollection result = new NameValueCollection();
            result.Set("CardPath", Find(providerName).Properties.Get("CardPath"));
            return result;
        }

        // The provider keeps a copy: CardPath and the import settings pass through (the filters are not applied).
        public void SetProviderProperties(string providerName, NameValueCollection properties)
        {
            Find(providerName).Properties = new NameValueCollection(properties);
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
        public NameValueCollection Properties { get; internal set; }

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

        // One stream per <CardPath>/RCD/*.fdl log that loads as XML, in name order.
        public override TargetStreams GetStreams()
        {
            TargetStreams streams = new TargetStreams();
            string rcd = Path.Combine(CardPath, "RCD");
            if (!Directory.Exists(rcd)) return streams;
            string[] files = Directory.GetFiles(rcd, "*.fdl");
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string fdl in files)
            {
                string displayName = LogReader.DisplayName(fdl);
                if (displayName == null) continue;
                string fdd = Path.ChangeExtension(fdl, ".fdd");
                long size = new FileInfo(fdl).Length + (File.Exists(fdd) ? new FileInfo(fdd).Length : 0);
                streams.Add(new TargetStream(this, fdl, displayName, File.GetLastWriteTime(fdl), size));
            }
            return streams;
        }

        // Reads the .fdl log and its .fdd points into an RcdImportModelRoot; the parameters are not applied.
        public override EicDataModelRoot Import(TargetStream stream, NameValueCollection parameters)
        {
            return LogReader.Read(stream.Name);
        }
    }
}
