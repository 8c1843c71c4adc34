// Stand-in for the equipment-interface engine (namespaces JohnDeere.*), written from its callers in src/.
// The writing side of the "GreenStar 2" provider.
using System;

namespace JohnDeere.EquipmentInterface.RCD
{
    public partial class RcdProvider
    {
        // Writes an RcdExportModelRoot: setup.fds and the field catalogs.
        public override void Export(EicDataModelRoot root, bool overwrite)
        {
            throw new NotImplementedException();
        }
    }
}
