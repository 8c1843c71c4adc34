/*
 * Pairs a Section with an EquipmentElement in one object whose two public fields are set from the
 * constructor.
 */
using JohnDeere.EquipmentInterface.RCD.ImportData;

namespace TorraNor.FODDs.eicSub2404
{
    class SectionMeter
    {
        public Section Section;
        public EquipmentElement Element;

        public SectionMeter(Section section, EquipmentElement element)
        {
            Section = section;
            Element = element;
        }

    }
}
