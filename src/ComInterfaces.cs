/*
 * The Host examples call these members through the plug-in's classes. They use
 * BrandSourceNodeFixUp in Fixup, the setup reader in Read, Guidance, Publish and Rx, and RxReaders
 * with its conversions in Rx. _eicWriter pairs each publish call with an overload that takes a
 * mask or flags. The three RCD file interfaces declare the same four members.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using TorraNor.COM.FODM;
using JohnDeere.EquipmentInterface;

namespace TorraNor.FODDs.eicSub2404
{
    // The COM class interfaces of the plug-in's classes. Each declares the class's own public
    // members that the host's interfaces do not already carry.

    [ComVisible(true)]
    public interface _eicDescriptions
    {
        bool Add(IfoFODDDescription oItem);
        bool CanAbout { get; set; }
        bool About();
        bool CanConfigure { get; set; }
        bool Configure(string sKey);
        /// <summary>
        /// IsInitialized is typed as object rather than bool, so callers have to cast it.
        /// </summary>
        object IsInitialized { get; set; }
        bool Initialize();
    }

    /// <summary>
    /// An empty interface means the class adds no public members beyond the host's interfaces.
    /// </summary>
    [ComVisible(true)]
    public interface _eicDescription
    {
    }

    [ComVisible(true)]
    public interface _eicYield
    {
    }

    [ComVisible(true)]
    public interface _eicApp
    {
        /// <summary>
        /// Host's Fixup passes the card folder here and prints the result.
        /// </summary>
        bool BrandSourceNodeFixUp(string folder);
    }

    [ComVisible(true)]
    public interface _eicSetupReader
    {
        /// <summary>
        /// Host treats a null result as no setup read; it passes a path of the form
        /// card\RCD\setup.fds.
        /// </summary>
        IfoSummary3 ReadSetupFile(string filename);
        bool ReadSetupIntoLoader(IfoSummaryLoader3 loader, string filename);
        /// <summary>
        /// Host reads the prescription layers through this property after ReadSetupFile has been
        /// called on the same reader.
        /// </summary>
        eicRxReaders RxReaders { get; }
        bool CopyGuidanceLines(string fromFolder, string toFolder);
        bool GuidanceLinesExist(string folder);
        bool MapExists(string folder);
    }

    [ComVisible(true)]
    public interface _eicWriter
    {
        bool Publish(IfoSummary3 oSummary);
        bool Publish(IfoSummary3 oSummary, FODM_PublishMasks eMask);
        bool PublishResources(IfoSummary3 oResources);
        bool PublishResources(IfoSummary3 oResources, FODM_PublishFlags eFlags);
        bool PublishRxs(IfoSummary3 oResources);
        bool PublishRxs(IfoSummary3 oResources, FODM_PublishFlags eFlags);
        bool PreviewRxs(IfoSummary3 oResources);
        bool PreviewRxs(IfoSummary3 oResources, FODM_PublishFlags eFlags);
        string BuildRxFilename(IfoSummary3 oSummary, string sDomainKey, string sTaskKey, FODM_RxTypes eRxType, string sResourceKey);
        bool ValidateRxFilename(string sFileName);
        IfoProperty FilenameTemplate { get; }
        IfoProperty AvailableChannels { get; }
    }

    [ComVisible(true)]
    public interface _eicRxReaders
    {
        IEnumerator GetEnumerator();
        int Count { get; }
        IfoCallBack Callback { get; set; }
        int ReadOneCatalog(string eridFolder);
        /// <summary>
        /// The count this returns is printed by Host's Rx as the number of layers converted.
        /// </summary>
        int ConvertToShapefiles();
    }

    [ComVisible(true)]
    public interface _eicRxReader
    {
        string Key { get; }
        string Name { get; }
        string Filename { get; }
        string FullPath { get; }
        string Folder { get; }
        bool ConvertToShapefileInFolder();
        /// <summary>
        /// Host's Rx passes a Shapefiles folder under the card and the layer's Key as the file
        /// name, then opens the resulting .shp file.
        /// </summary>
        bool ConvertToShapefile(string targetFolder, string targetFilename);
    }

    [ComVisible(true)]
    public interface _RCDAppFile
    {
        bool IsValid { get; }
        TargetStream Stream { get; }
        NameValueCollection Parameters { get; }
        /// <summary>
        /// fileIdx identifies which file is being read when the data goes into the loader.
        /// </summary>
        bool Read(IfoSummaryLoader3 loader, IfoCallBack callback, int fileIdx);
    }

    [ComVisible(true)]
    public interface _RCDGrainFile
    {
        bool IsValid { get; }
        TargetStream Stream { get; }
        NameValueCollection Parameters { get; }
        bool Read(IfoSummaryLoader3 loader, IfoCallBack callback, int fileIdx);
    }

    [ComVisible(true)]
    public interface _RCDCottonFile
    {
        bool IsValid { get; }
        TargetStream Stream { get; }
        NameValueCollection Parameters { get; }
        bool Read(IfoSummaryLoader3 loader, IfoCallBack callback, int fileIdx);
    }
}
