// Stand-in for the host program's synchronisation keys (ProgID FODM.foSyncFactory), written from the callers in
// src/. It pairs the host's keys (app keys) with the keys written to the card (FODD keys), per category. Items
// created since the last Commit are dropped by Rollback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorraNor.COM.FODM
{
    [ComVisible(true)]
    [ProgId("FODM.foSyncFactory")]
    public class foSyncFactory : IfoSyncFactory
    {
        readonly List<foSyncItem> _items = new List<foSyncItem>();
        int _committed;

        public string AppName { get; set; }
        public string SyncName { get; set; }
        public string Scope { get; set; }
        public bool CreateGUIDs { get; set; }

        public IfoSyncItems get_SyncItems(FODM_SyncCategories category)
        {
            return new foSyncItems(_items.Where(i => i.Category == category).ToList());
        }

        // An empty FODD key gets a new GUID when CreateGUIDs is set.
        public IfoSyncItem CreateSyncItem(FODM_SyncCategories category, string appKey, string foddKey, int option1, int option2)
        {
            if (string.IsNullOrEmpty(foddKey) && CreateGUIDs) foddKey = Guid.NewGuid().ToString();
            foSyncItem item = new foSyncItem(category, appKey, foddKey);
            _items.Add(item);
            return item;
        }

        public void Commit() { _committed = _items.Count; }
        public void Rollback() { _items.RemoveRange(_committed, _items.Count - _committed); }
    }

    public class foSyncItems : IfoSyncItems
    {
        readonly List<foSyncItem> _items;
        internal foSyncItems(List<foSyncItem> items) { _items = items; }
        public IfoSyncItems get_ItemsByAppKey(string appKey)
        {
            return new foSyncItems(_items.Where(i => string.Equals(i.AppKey, appKey, StringComparison.OrdinalIgnoreCase)).ToList());
        }
        public IfoSyncItem FirstItem { get { return _items.Count > 0 ? _items[0] : null; } }
    }

    public class foSyncItem : IfoSyncItem
    {
        internal foSyncItem(FODM_SyncCategories category, string appKey, string foddKey)
        {
            Category = category; AppKey = appKey; FODDKey = foddKey;
        }
        public FODM_SyncCategories Category { get; private set; }
        public string AppKey { get; private set; }
        public string FODDKey { get; private set; }
    }
}
