/*
 * Publishes a summary to an output path through an RCD publisher, keeping its options as a
 * property set that is stored in the current user's registry. The constructor loads Firmware,
 * ExportBoundaries, PreserveGuidance and the grid size from the registry, and uses fixed defaults
 * when the key is absent. Callers set OutputPath, and optionally SyncFactory and CallBack, before
 * publishing. Every Publish and PublishResources overload funnels into the three-argument Publish.
 * That method saves the current choices back to the registry, picks a publisher by firmware text,
 * publishes, exports, and keeps the publisher's response in ResultXML.
 */
using System;
using System.Globalization;

namespace TorraNor.FODDs.eicSub2404
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    using TorraNor.COM.FODM;
    using TorraNor.COM.UOM;

    using TorraNor.FODDs.RCDPublisherInterfaces;

    [Guid("2BC14C8F-5221-4c24-908D-03E51D10CAD8")]
    [ProgId("eicSub2404.eicWriter")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Serializable]
    public class eicWriter : IfoPublisher, IfoSyncFODD, _eicWriter
    {
        /// <summary>
        /// Host progress sink, which may be null. The Callback wrapper tolerates that by answering
        /// Progress with true and skipping start and end calls.
        /// </summary>
        private IfoCallBack m_oCallback;
        private string m_sLanguage = "";
        private string m_sName = "EIC FODD";
        private string m_sVersion = "2.0.0";
        private string m_sContext = "";

        /// <summary>
        /// Passed unchanged to the publisher's constructor. It stays empty unless set before
        /// Publish.
        /// </summary>
        private string m_sOutputPath = "";
        /// <summary>
        /// Stays empty until a Publish reaches the end of its try block. It then holds the
        /// publisher's Response, even when the publish returned false.
        /// </summary>
        private string m_sResultXML = "";

        /// <summary>
        /// Never assigned in this class, so AvailableChannels and FilenameTemplate return null.
        /// </summary>
        private IfoProperty m_oAvailableChannels = null;
		private IfoProperty m_oFilenameTemplate = null;
		private ImpsUOMValue m_oGridSize = null;
		private IfoProperties m_oProperties = null;

        /// <summary>
        /// Publish creates it when null, with AppName "None". A factory assigned through
        /// SyncFactory is used as given.
        /// </summary>
        private IfoSyncFactory m_oSyncFactory = null;

        public eicWriter()
        {
            // The property set must exist before the registry reads below, because each setting
            // becomes a named property in it.
            m_oProperties = (IfoProperties)Common.CreateObject("FODM.foProperties");

            // Opened read-only. It is null until some Publish has created the key, and then each
            // setting below keeps its hard-coded default.
            var cuSettings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\VB And VBA Program Settings\FODM\TorraNorGS2\RxExport");

            string sFirmware = "GS2 3.3 (2010 Summer Bundle)";
            if (cuSettings != null)
            {
                sFirmware = (string)cuSettings.GetValue("Firmware", "GS2 3.3 (2010 Summer Bundle)");
            }
            // The stored value becomes the current value even if it is not one of the listed
            // choices. Publish throws when the value contains none of the three firmware prefixes
            // it tests.
            IfoProperty oProp = m_oProperties.Create("Firmware", "GS2 Firmware", sFirmware);
            oProp.Values.Add("GS2 3.3 (2010 Summer Bundle)");
            oProp.Values.Add("GS2 3.1 (2009 Summer Bundle)");
            oProp.Values.Add("GS2 2.0 (2008 Winter Bundle)");

            string sExportBoundaries = "True";
            if (cuSettings != null)
            {
                // Publish writes these settings as strings, so the cast holds. Publish later
                // parses them with Convert.ToBoolean, so stored text other than True or False
                // makes it fail.
                sExportBoundaries = (string)cuSettings.GetValue("ExportBoundaries", "True");
            }
            oProp = m_oProperties.Create("ExportBoundaries", "Export Boundaries", sExportBoundaries);
            oProp.Values.Add("True");
            oProp.Values.Add("False");

            string sPreserveGuidance = "True";
            if (cuSettings != null)
            {
                sPreserveGuidance = (string)cuSettings.GetValue("PreserveGuidance", "True");
            }
            oProp = m_oProperties.Create("PreserveGuidance", "Preserve Guidance", sPreserveGuidance);
            oProp.Values.Add("True");
            oProp.Values.Add("False");

            ImpsUOMFactory oUOMFactory = (ImpsUOMFactory)Common.CreateObject("mpsUOMEngine.mpsUOMFactory");
            if (cuSettings == null)
            {
                // With no key, the grid size is 30 in unit code 513, with the second unit argument
                // 0.
                m_oGridSize = (ImpsUOMValue)oUOMFactory.GetUOMValueEx((MPS_UOM_Units)513, (MPS_UOM_Units)0, 30);
            }
            else
            {
                // The unit code is read from the string Publish saved and converted to an int. The
                // size is parsed with invariant culture to match how Publish writes it, so "30.5"
                // reads back as 30.5 in any locale.
                m_oGridSize = (ImpsUOMValue)oUOMFactory.GetUOMValueEx((MPS_UOM_Units)System.Convert.ToInt32(cuSettings.GetValue("GridSizeUnit", ((MPS_UOM_Units)513))),
                    (MPS_UOM_Units)0, System.Convert.ToDouble(cuSettings.GetValue("GridSize", "30"), NumberFormatInfo.InvariantInfo));

                cuSettings.Close();
            }
            // A size of exactly 100 becomes 30 in whatever unit was loaded. For example, a stored
            // GridSize of "100" yields 30.
            if (m_oGridSize.Value == 100) m_oGridSize.Value = 30;
        }

        public IfoSyncFactory SyncFactory
        {
            get { return m_oSyncFactory; }
            set { m_oSyncFactory = value; }
        }
        public string Language
        {
            set { m_sLanguage = value; }
            get { return m_sLanguage; }
        }
        public string Name
        {
            get { return m_sName; }
        }
        public string Version
        {
            get { return m_sVersion; }
        }
        public string Context
        {
            set { m_sContext = value; }
            get { return m_sContext; }
        }
        public IfoCallBack CallBack
        {
            set { m_oCallback = value; }
            get { return m_oCallback; }
        }

        /// <summary>
        /// Returns the same object Publish uses, so changing its Value or Unit changes what the
        /// next Rx publish uses and saves.
        /// </summary>
        public ImpsUOMValue GridSize
        {
            get { return m_oGridSize; }
        }

        public IfoProperty FilenameTemplate
        {
            get { return m_oFilenameTemplate; }
        }

        public IfoProperties Properties
        {
            get { return m_oProperties; }
        }

        public string OutputPath
        {
            set { m_sOutputPath = value; }
            get
            { return m_sOutputPath; }
        }

        public string ResultXML
        {
            get { return m_sResultXML; }
        }

        /// <summary>
        /// Both shorter overloads publish with no flags: the first through PublishResources, with
        /// fpmALL, the second with the mask it is given.
        /// </summary>
        public bool Publish(IfoSummary3 oSummary)
        {
            return PublishResources(oSummary);
        }

        public bool Publish(IfoSummary3 oSummary, FODM_PublishMasks eMask)
        {
            return Publish(oSummary, eMask, 0);
        }

        /// <summary>
        /// Any exception inside, including an unrecognized firmware, is rethrown as "Publish failed
        /// unexpectedly" with the original as its inner exception.
        /// </summary>
        public bool Publish(IfoSummary3 oSummary, FODM_PublishMasks eMask, FODM_PublishFlags eFlags)
        {
            bool bResult = false;
            try
            {
                // A fresh wrapper on each call, so progress totals start at 0 for every publish.
                Callback oCallBack = new Callback(m_oCallback);

                IfoProperty oProp = m_oProperties["Firmware"];
                IfoRegions oRegions = oSummary.Regions;

                if (m_oSyncFactory == null)
                {
                    m_oSyncFactory = (IfoSyncFactory)Common.CreateObject("FODM.foSyncFactory");
                    m_oSyncFactory.AppName = "None";
                }


                // CreateSubKey opens or creates the key, so a later instance's constructor finds
                // these values. They are saved before publishing and persist even if publishing
                // fails.
                var cuSettings = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\VB And VBA Program Settings\FODM\TorraNorGS2\RxExport");
                cuSettings.SetValue("Firmware", m_oProperties["Firmware"].Value, Microsoft.Win32.RegistryValueKind.String);
                cuSettings.SetValue("ExportBoundaries", m_oProperties["ExportBoundaries"].Value, Microsoft.Win32.RegistryValueKind.String);
                cuSettings.SetValue("PreserveGuidance", m_oProperties["PreserveGuidance"].Value, Microsoft.Win32.RegistryValueKind.String);
                // The grid size is saved only when every bit of fpmRx is set in the mask.
                if ((eMask & FODM_PublishMasks.fpmRx) == FODM_PublishMasks.fpmRx)
                {
                    cuSettings.SetValue("GridSizeUnit", ((int)m_oGridSize.Unit).ToString(), Microsoft.Win32.RegistryValueKind.String);
                    cuSettings.SetValue("GridSize", m_oGridSize.Value.ToString(CultureInfo.InvariantCulture), Microsoft.Win32.RegistryValueKind.String);
                }
                cuSettings.Close();

                IRCDPublisher oPublisher = null;
                // Matching is a substring test on upper-cased text, so casing and extra words
                // around the prefix do not matter.
                if (oProp.Value.ToUpper().Contains("GS2 3.3"))
                {
                    oPublisher = new RCDResourcesExport(m_sOutputPath);
                }
                else if (oProp.Value.ToUpper().Contains("GS2 3.1"))
                {
                    oPublisher =  new RCDResourcesExport(m_sOutputPath);
                }
                else if (oProp.Value.ToUpper().Contains("GS2 2.0"))
                {
                    oPublisher = new RCDResourcesExport(m_sOutputPath);
                }
                else
                {
                    throw new Exception("Firmware selection is not recognized: " + oProp.Value);
                }

                // Convert.ToBoolean accepts True or False in any case. Other text throws a
                // FormatException, which the catch below wraps.
                oPublisher.ExportBoundaries = System.Convert.ToBoolean(m_oProperties["ExportBoundaries"].Value);
                oPublisher.PreserveGuidance = System.Convert.ToBoolean(m_oProperties["PreserveGuidance"].Value);

                // This uses the same mask test as the save step. Rx publishing takes the grid
                // size, while resource publishing does not.
                if ((eMask & FODM_PublishMasks.fpmRx) == FODM_PublishMasks.fpmRx)
                {
                    bResult = oPublisher.PublishRCDRxs(oSummary, eFlags, m_oSyncFactory, m_oGridSize, oCallBack);
                }
                else
                {
                    bResult = oPublisher.PublishRCDResources(oSummary, eFlags, m_oSyncFactory, oCallBack);
                }

                // Export runs only after a successful publish step. A false from either step is
                // returned without an exception.
                if (bResult)
                {
                    bResult = oPublisher.Export();
                }

                m_sResultXML = oPublisher.Response;
            }
            catch (Exception ex)
            {
                throw new Exception("Publish failed unexpectedly", ex);
            }

            return bResult;
        }

        public bool PublishResources(IfoSummary3 oResources)
        {
            return PublishResources(oResources, 0);
        }
        public bool PublishResources(IfoSummary3 oResources, FODM_PublishFlags eFlags)
        {
            return Publish(oResources, FODM_PublishMasks.fpmALL, eFlags);
        }

        public bool PublishRxs(IfoSummary3 oResources)
        {
            return true;
        }
        
        public bool PublishRxs(IfoSummary3 oResources, FODM_PublishFlags eFlags)
        {
            return true;
        }

        public bool PreviewRxs(IfoSummary3 oResources)
        {
            return true;
        }

        public bool PreviewRxs(IfoSummary3 oResources, FODM_PublishFlags eFlags)
        {
            return true;
        }

        public string BuildRxFilename(IfoSummary3 oSummary, string sDomainKey, string sTaskKey, FODM_RxTypes eRxType, string sResourceKey)
        {
            return "";
        }

        public bool ValidateRxFilename(string sFileName)
        {
            return true;
        }

        public IfoProperty AvailableChannels
        {
            get { return m_oAvailableChannels; }
        }
    }

    internal class Callback : IfoCallBack
    {
        private IfoCallBack _callback = null;
        /// <summary>
        /// Running total. Each Increment adds to it and reports the total, not the step; starting
        /// from 0, Increment() then Increment(2.5) report 1 and then 3.5.
        /// </summary>
        private double _progress = 0;
        public Callback(IfoCallBack callback)
        {
            _callback = callback;
        }

        //IfoCallBack
        public bool Increment()
        {
            _progress++;
            return Progress(_progress);

        }

        public bool Increment(double increment)
        {
            _progress += increment;
            return Progress(_progress);
        }

        public void EndProgress()
        {
            if (_callback != null)
            {
                _callback.EndProgress();
            }
        }

        /// <summary>
        /// With no host sink this always reports true.
        /// </summary>
        public bool Progress(double dValue)
        {
            if (_callback != null)
            {
                return _callback.Progress(dValue);
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// This is forwarded without resetting _progress, so increments after a second
        /// StartProgress continue from the earlier total.
        /// </summary>
        public void StartProgress(FODM_ProgressTypes eType, double dMin, double dMax)
        {
            if (_callback != null)
            {
                _callback.StartProgress(eType, dMin, dMax);
            }
        }



    }
}
