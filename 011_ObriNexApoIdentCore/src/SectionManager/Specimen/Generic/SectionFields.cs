/*
 * SectionFields pairs one section descriptor with the generic field instances built for it, in
 * descriptor order.
 */
using Obrinex.GuiExtensions.GuiDescrptions;
using System.Collections.Generic;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public sealed class SectionFields
    {
        public Section Descriptor { get; }
        public List<IGenericField> Fields { get; } = new List<IGenericField>();

        public SectionFields(Section descriptor)
        {
            this.Descriptor = descriptor;
        }
    }
}
