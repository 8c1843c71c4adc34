/*
 * Keeps an ordered list of readers with unique keys, built from spatial catalog files, and runs
 * their shapefile conversion under one progress callback. ReadOneCatalog loads a folder's catalog
 * and passes each PrescriptionLayer element to Create. Create adds a reader only when no listed
 * reader has the same key, so calling ReadOneCatalog on several folders merges them and the first
 * layer seen wins. ConvertToShapefiles then converts the readers in insertion order.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Collections;
using System.IO;
using System.Diagnostics;


using TorraNor.COM.FODM;

namespace TorraNor.FODDs.eicSub2404
{
    /// <summary>
    /// Summary description for eicRxReaders.
    /// </summary>
	[Serializable]
	[ProgId("eicSub2404.eicRxReaders")]
    [Guid("0ED9F28C-DCBC-4246-BEDD-C4CE600890E4")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class eicRxReaders : _eicRxReaders
	{
		#region Variables
        /// <summary>
        /// Readers in insertion order; Create keeps their keys unique.
        /// </summary>
        private ArrayList _items = new ArrayList();
        private IfoCallBack _callback = null;
		#endregion

		#region Constructors
		public eicRxReaders()
		{
		}
		#endregion

		#region Properties
        /// <summary>
        /// A string argument returns the first reader whose Key matches, or null when none does;
        /// any other argument is converted to an int and used as a list position, which throws when
        /// out of range.
        /// </summary>
        private eicRxReader this[ object vKey ] 
		{
			get
			{
                if ( vKey.GetType().Equals( "xxx".GetType() ) )
                {
                    String keyname = vKey.ToString();

                    foreach ( eicRxReader reader in _items )
                    {
                        if ( reader.Key.Equals( keyname ) ) return reader;
                    }

                    return null;
                }
				else
				{ 
					return (eicRxReader)_items[ Convert.ToInt32(vKey) ]; 
                }
			}
		}
		#endregion

        #region Methods
        #region MVBA
        /// <summary>
        /// Provides Support For The MVBA For Each Command.
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        #region _eicRxReaders Members
        public int Count { get { return _items.Count; } }
        public IfoCallBack Callback { get { return _callback; } set { _callback = value; } }
        /// <summary>
        /// Returns how many new readers were added; a folder without the catalog file gives 0, and
        /// layers whose key is already present are skipped without being counted.
        /// </summary>
        public int ReadOneCatalog(string eridFolder)
        {
            int count = 0;
            String filename = eridFolder + "\\ExportOnly.SpatialCatalog";

            if (File.Exists(filename))
            {
                XmlDocument catalogDocument = new XmlDocument();
                // With no resolver, external resources referenced by the catalog are not fetched
                // while loading.
                catalogDocument.XmlResolver = null;
                using (StreamReader reader = new StreamReader(filename))
                    catalogDocument.Load(reader);
                XmlNodeList prescriptions = catalogDocument.GetElementsByTagName("PrescriptionLayer");

                foreach (XmlNode prescription in prescriptions)
                {
                    Debug.WriteLine(prescription.InnerXml);
                    Debug.WriteLine(prescription.OuterXml);
                    if (this.Create(eridFolder, prescription) != null)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        public int ConvertToShapefiles()
        {
            int index = 0;

            // The bar spans 100 units per reader, matching the offset each reader derives from its
            // index.
            if ( _callback!=null ) _callback.StartProgress( FODM_ProgressTypes.PT_Percentage, 0, Count * 100 );

            foreach (eicRxReader reader in _items)
            {
                reader.ConvertToShapefileWithProgress(reader.Folder, reader.Filename, _callback, index++); 
            }
            
            if ( _callback!=null )_callback.EndProgress();
            
            // The result counts readers processed, not successful conversions, because each
            // reader's false result is ignored.
            return index; 
        }
        #endregion
        #endregion
        #region Other Methods
        internal eicRxReader Create( string eridFolder, XmlNode prescription )
        {
            eicRxReader newreader = new eicRxReader( eridFolder, prescription );

            // The reader is built first to learn its key, so a malformed layer throws here before
            // any duplicate check; when the key is already listed, the earlier reader stays and
            // null is returned.
            if (this[newreader.Key] == null)
            {
                _items.Add(newreader);
                return newreader;
            }
            return null;
        }
        #endregion
		#endregion

	}
}
