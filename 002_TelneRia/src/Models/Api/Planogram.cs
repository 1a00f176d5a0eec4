using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Telneria.Helpers;

namespace Telneria.Models.Api
{
    /// <summary>
    /// Which recipe each selection of each dispenser of an equipment pours. Patches address the
    /// lists by position ("/dispensers/1/selections/2/recipe/guid").
    /// </summary>
    [DataContract]
    public class Planogram
    {
        [DataMember]
        public List<Dispenser> dispensers { get; set; } = new List<Dispenser>();

        public bool HasFlowmetersBar => dispensers != null && dispensers.Any(d => d.type == Dispenser.Type.FLOWMETERS_BAR);
    }

    [DataContract]
    public class Dispenser
    {
        public enum Type
        {
            TOWER,
            FLOWMETERS_BAR
        }

        /// <summary>Zero-based.</summary>
        [DataMember]
        public int index { get; set; }

        [DataMember]
        public Type type { get; set; }

        [DataMember]
        public List<Selection> selections { get; set; } = new List<Selection>();

        public bool IsTower => type == Type.TOWER;

        public string prettyStringDispenserType() =>
            TranslationHelper.Translate(IsTower ? "generic_tower" : "generic_flowmeters_bar");
    }

    /// <summary>One tap of a dispenser; recipe is null while nothing is assigned.</summary>
    [DataContract]
    public class Selection
    {
        /// <summary>Zero-based.</summary>
        [DataMember]
        public int column { get; set; }

        [DataMember]
        public Recipe recipe { get; set; }
    }
}
