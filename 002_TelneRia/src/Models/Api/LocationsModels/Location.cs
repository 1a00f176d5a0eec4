using System.Runtime.Serialization;

namespace Telneria.Models.Api.LocationsModels
{
    /// <summary>
    /// A location (a customer's site) with what the lists show about it: who services it, its
    /// equipment counts and, when asked for, its sales ranking.
    /// </summary>
    [DataContract]
    public class Location
    {
        public Location()
        {
        }

        public Location(LocationCore core)
        {
            this.core = core;
        }

        [DataMember]
        public LocationCore core { get; set; }

        [DataMember]
        public LocationHierarchies hierarchies { get; set; }

        /// <summary>Only when the list was asked for "sales".</summary>
        [DataMember]
        public LocationSales sales { get; set; }

        [DataMember]
        public LocationStatistics statistics { get; set; }

        public bool HasAlarms => statistics != null && statistics.activeAlarms > 0;

        public bool hasTechnician() => hierarchies?.technician != null;
    }

    /// <summary>The companies above the location's owner; technician services the location.</summary>
    [DataContract]
    public class LocationHierarchies
    {
        [DataMember]
        public CompanyRef technician { get; set; }
    }

    [DataContract]
    public class CompanyRef
    {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string name { get; set; }
    }

    /// <summary>Sales over the ranked period: total units, and rank from 0 to 1 (negative: no data).</summary>
    [DataContract]
    public class LocationSales
    {
        [DataMember]
        public double total { get; set; }

        [DataMember]
        public double rank { get; set; }
    }

    [DataContract]
    public class LocationStatistics
    {
        [DataMember]
        public int installedEquipment { get; set; }

        [DataMember]
        public int equipmentWithDevice { get; set; }

        [DataMember]
        public int activeAlarms { get; set; }
    }
}
