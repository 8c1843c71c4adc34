/*
 * Registers this component's publisher entry and four FODD entries with the host through COM, and
 * creates their objects on request. The eicDescriptions constructor fills _items with one
 * eicDescription per entry, each holding a lookup key, the ProgID to instantiate and a Context
 * string. The two indexers, InstantiatePublisher and InstantiateFODD all find an entry through
 * Item; the two Instantiate methods then create the object by ProgID and hand it the entry's
 * Context. The remaining properties describe the collection itself, and eicDescription is the
 * record each entry is stored as.
 */
using System;
using System.Collections;
using TorraNor.COM;
using TorraNor.COM.FODM;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TorraNor.FODDs.eicSub2404
{
	/// <summary>
	/// Summary description for eicDescriptions.
	/// </summary>
    [Serializable]
    [ProgId("eicSub2404.eicDescriptions")]
    [Guid("0E54AC2B-09C1-4230-9811-457C37D87752")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class eicDescriptions : TorraNor.COM.FODM.IfoFODDDescriptions, TorraNor.COM.FODM.IfoFODDDescriptions2, _eicDescriptions
	{
        /// <summary>
        /// Holds entries in insertion order, which is also the order used by numeric lookup and by
        /// GetEnumerator.
        /// </summary>
        System.Collections.ArrayList _items = new System.Collections.ArrayList();

        #region IfoFODDDescriptions1 Members

        IfoFODDDescription TorraNor.COM.FODM.IfoFODDDescriptions.this[object vKey]
        {
            get
            {
                // Both interface indexers route to the same Item lookup and return the same
                // eicDescription instance.
                return this.Item(vKey);
            }
        }
        IfoFODDDescription2 TorraNor.COM.FODM.IfoFODDDescriptions2.this[object vKey]
        {
            get
            {
                return this.Item(vKey);
            }
        }

        /// <summary>
        /// Comparing the Type objects checks whether vKey is exactly a string. A string is matched
        /// against Key with a case-sensitive comparison and returns the first match or null;
        /// anything else is converted to a zero-based position. So "GS2App" and the integer 3 both
        /// give the application entry, but the string "3" is searched as a key and gives null. A
        /// null vKey throws, as does a position outside the list.
        /// </summary>
        private eicDescription Item(object vKey)
        {
            if (object.ReferenceEquals(vKey.GetType(), "xxx".GetType()))
            {
                string sKey = vKey.ToString();
                foreach (eicDescription item in _items)
                {
                    if (item.Key.Equals(sKey))
                    {
                        return item;
                    }
                }
                return null;
            }
            else
            {
                return (eicDescription)_items[Convert.ToInt32(vKey)];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return (IEnumerator)_items.GetEnumerator();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Any description is accepted and true is always returned, but Item casts entries to
        /// eicDescription, so an item of another class makes any later lookup that reaches it
        /// throw.
        /// </summary>
        public bool Add(TorraNor.COM.FODM.IfoFODDDescription oItem)
        {
            _items.Add(oItem);
            return true;
        }
        #endregion
        #region IfoFODDDescription1 Members

        /// <summary>
        /// The default names this collection class; the setter only changes the reported value, not
        /// which objects are created.
        /// </summary>
        private string _progID = "eicSub2404.eicDescriptions";
        public string ProgID
        {
            get
            {
                return _progID;
            }

            set
            {
                _progID = value;
            }
        }

        public string Version
        {
            get
            {
                // The version is read from the assembly on every call; the setter has no effect.
                System.Reflection.Assembly _asm = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName _asmName = _asm.GetName();
                Version ver = _asmName.Version;
                return ver.ToString();
            }
            set
            {
                //nothing to save. stop warning
            }
        }
        private string _name = "Deere GS2";
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private string _description = "Deere GS2 Data";
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }
        private string _language = "EN";
        public string Language
        {
            get
            {
                return _language;
            }

            set
            {
                _language = value;
            }
        }


        private bool _canAbout = false;
        public bool CanAbout
        {
            get
            {
                return _canAbout;
            }
            set
            {
                _canAbout = value;
            }
        }

        /// <summary>
        /// About and Configure do nothing and return false, which matches CanAbout and CanConfigure
        /// starting as false.
        /// </summary>
        public bool About()
        {
            return false;
        }

        private bool _canConfigure = false;
        public bool CanConfigure
        {
            get
            {
                return _canConfigure;
            }
            set
            {
                _canConfigure = value;
            }
        }

        public bool Configure(string sKey)
        {
            return false;
        }


        private bool _isInitialized = false;
        public object IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            set
            {
                _isInitialized = true;
            }
        }

        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Unlike InstantiateFODD, creation errors are not caught here, so an unregistered ProgID
        /// throws to the caller; an unknown string key returns null.
        /// </summary>
        public IfoPublisher InstantiatePublisher(object vKey)
        {
            eicDescription item = Item(vKey);
            if (item != null)
            {
                IfoPublisher Publisher = (TorraNor.COM.FODM.IfoPublisher)this.CreateObject(item.ProgID);
                // Context is set after creation because it is what tells apart objects that share
                // a ProgID.
                Publisher.Context = item.Context;
                return Publisher;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Any failure, whether an out-of-range position, a failed creation or an object that is
        /// not an IfoFODD, is written to debug output and null is returned; an unknown string key
        /// also yields null.
        /// </summary>
        public IfoFODD InstantiateFODD(object vKey)
        {
            IfoFODD FODD = null;
            try
            {
                eicDescription item = Item(vKey);
                if (item != null)
                {
                    FODD = (IfoFODD)this.CreateObject(item.ProgID);
                    FODD.Context = item.Context;
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return FODD;
        }

        public eicDescriptions()
        {
            // The publisher entry is the only one with IsPublisher true; it leaves Context and
            // Description at their empty defaults.
            eicDescription Desc = new eicDescription();
            Desc.Key = "GS2Publisher";
            Desc.ProgID = "eicSub2404.eicWriter";
            Desc.Name = "Deere GS2 Publisher";
            Desc.IsPublisher = true;
            Desc.IsFODD = false;
            Desc.DataFilter = FODM_DataFilters.foeDataFilterPoint;
            _items.Add(Desc);

            Desc = new TorraNor.FODDs.eicSub2404.eicDescription();
            Desc.Key = "GS2GrainYield";
            Desc.ProgID = "eicSub2404.eicYield";
            Desc.Name = "Deere GS2 Grain Yield";
            Desc.CanConfigure = false;
            // The filter flags are combined with |, so this entry carries both the Compatible and
            // Summaries flags, while the application entry pairs Compatible with Regions.
            Desc.DataFilter = FODM_DataFilters.foeDataFilterCompatible | FODM_DataFilters.foeDataFilterSummaries;
            Desc.Description = "Grain yield data from GS2 files";
            Desc.Context = "Grain";
            Desc.IsFODD = true;
            Desc.IsPublisher = false;
            _items.Add(Desc);

            Desc = new TorraNor.FODDs.eicSub2404.eicDescription();
            Desc.Key = "GS2CottonYield";
            // Grain and cotton use the same ProgID; the Context values "Grain" and "Cotton" are
            // what distinguish them once the object is created.
            Desc.ProgID = "eicSub2404.eicYield";
            Desc.Name = "Deere GS2 Cotton Yield";
            Desc.CanConfigure = false;
            Desc.DataFilter = FODM_DataFilters.foeDataFilterCompatible | FODM_DataFilters.foeDataFilterSummaries;
            Desc.Description = "Cotton yield data from GS2 files";
            Desc.Context = "Cotton";
            Desc.IsFODD = true;
            Desc.IsPublisher = false;
            _items.Add(Desc);

            Desc = new TorraNor.FODDs.eicSub2404.eicDescription();
            Desc.Key = "GS2App";
            Desc.ProgID = "eicSub2404.eicApp";
            Desc.Name = "Deere GS2 Application";
            Desc.CanConfigure = false;
            Desc.DataFilter = FODM_DataFilters.foeDataFilterCompatible | FODM_DataFilters.foeDataFilterRegions;
            Desc.Description = "Application data from GS2 files";
            Desc.Context = "";
            Desc.IsFODD = true;
            Desc.IsPublisher = false;
            _items.Add(Desc);


            Desc = new TorraNor.FODDs.eicSub2404.eicDescription();
            Desc.Key = "GS2SetupReader";
            Desc.ProgID = "eicSub2404.eicSetupReader";
            Desc.Name = "Deere GS2 Setup Reader";
            Desc.CanConfigure = false;
            Desc.DataFilter = FODM_DataFilters.foeDataFilterPoint;
            Desc.Description = "Setup data from GS2 files";
            Desc.Context = "";
            Desc.IsFODD = true;
            Desc.IsPublisher = false;
            _items.Add(Desc);
        }

        /// <summary>
        /// Creates through Common.CreateObject, which throws for an unregistered ProgID.
        /// </summary>
        private object CreateObject(string ProgID)
        {
            return Common.CreateObject(ProgID);
        } 
        #endregion
    }
    /// <summary>
    /// A settable record for one entry. Only Key, ProgID and Context decide which entry is found,
    /// what is created and how it is set up; the other fields are reported as they are set. IsFODD
    /// and IsPublisher are typed object for COM but store a bool, so assigning anything other than
    /// a boxed bool throws an InvalidCastException.
    /// </summary>
    [Serializable]
    [ProgId("eicSub2404.eicDescription")]
    [Guid("09493561-61FF-4842-B674-A07D35A46AA8")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class eicDescription : TorraNor.COM.FODM.IfoFODDDescription, TorraNor.COM.FODM.IfoFODDDescription2 , _eicDescription
    {
        private string m_sKey = "";
        public string Key
        {
            get
            {
                return m_sKey;
            }
            set
            {
                m_sKey = value;
            }
        }
        private string _name = "EIC FODD";
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private string m_sContext = "";
        private string _progID = "eicSub2404.eicDescription";

        private string _description = "";
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        private TorraNor.COM.FODM.FODM_DataFilters m_eDataFilter;


        public TorraNor.COM.FODM.FODM_DataFilters DataFilter
        {
            get
            {
                return m_eDataFilter;
            }
            set
            {
                m_eDataFilter = value;
            }
        }


        public string ProgID
        {
            get
            {
                return _progID;
            }
            set
            {
                _progID = value;
            }
        }
        public string Context
        {
            get
            {
                return m_sContext;
            }
            set
            {
                m_sContext = value;
            }
        }

        private bool _canConfigure;

        public bool CanConfigure
        {
            get
            {
                return _canConfigure;
            }
            set
            {
                _canConfigure = value;
            }
        }
        private bool m_bIsFODD = false ;
        public object IsFODD
        {
            get
            {
                return m_bIsFODD;
            }
            set
            {
                m_bIsFODD = (bool)value;
            }
        }
        private bool m_bIsPublisher = false;
        public object IsPublisher
        {
            get
            {
                return m_bIsPublisher;
            }
            set
            {
                m_bIsPublisher = (bool)value;
            }
        }
    }
}
