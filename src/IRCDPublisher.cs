using TorraNor.COM.FODM;
using TorraNor.COM.UOM;

namespace TorraNor.FODDs.RCDPublisherInterfaces
{
    /// <summary>
    /// An exporter that eicWriter picks by firmware: it publishes resources and prescriptions,
    /// writes them to the card with Export, and reports in Response.
    /// </summary>
    public interface IRCDPublisher
    {
        bool ExportBoundaries { get; set; }
        bool PreserveGuidance { get; set; }
        string Response { get; }
        bool PublishRCDResources(IfoSummary3 summary, FODM_PublishFlags eFlags, IfoSyncFactory oSync, IfoCallBack callback);
        bool PublishRCDRxs(IfoSummary3 summary, FODM_PublishFlags eFlags, IfoSyncFactory oSync, ImpsUOMValue gridSize, IfoCallBack callback);
        bool Export();
    }
}
