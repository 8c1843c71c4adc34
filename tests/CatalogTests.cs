/*
 * Checks that the component catalog, created by name through Common.CreateObject, holds five
 * entries and builds the expected publisher and readers by key and by position. The two yield
 * readers share one class and differ only in Context.
 */
using TorraNor.COM.FODM;
using TorraNor.FODDs.eicSub2404;
using Xunit;

namespace eicSub2404.Tests
{
    public class CatalogTests
    {
        [Fact]
        public void CatalogCreatesEachComponentByKeyAndByIndex()
        {
            eicDescriptions catalog = (eicDescriptions)Common.CreateObject("eicSub2404.eicDescriptions");
            Assert.Equal(5, catalog.Count);

            Assert.IsType<eicWriter>(catalog.InstantiatePublisher("GS2Publisher"));
            IfoFODD grain = catalog.InstantiateFODD("GS2GrainYield");
            IfoFODD cotton = catalog.InstantiateFODD(2);
            Assert.IsType<eicYield>(grain);
            Assert.Equal("Grain", grain.Context);
            Assert.IsType<eicYield>(cotton);
            Assert.Equal("Cotton", cotton.Context);
            Assert.IsType<eicApp>(catalog.InstantiateFODD(3));
            Assert.IsType<eicSetupReader>(catalog.InstantiateFODD("GS2SetupReader"));
            // An unknown key gives null rather than an exception.
            Assert.Null(catalog.InstantiateFODD("NoSuchKey"));
        }
    }
}
