/*
 * Location search criteria sent as a data contract; every member is a public field, and the flags
 * are nullable bools, so an unset flag stays null instead of false. NearestSearch and LocationRank
 * come from the locations models.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.Models.Api.LocationsModels;

namespace Telneria.Models.Api.Filters {
    [DataContract]
    public class LocationFilter {
        [DataMember]
        public List < String > categoryGuids;
        [DataMember]
        public String genericName;
        [DataMember]
        public String guid;
        [DataMember]
        public List < String > guids;
        [DataMember]
        public bool ? hideUnregistered;
        [DataMember]
        public NearestSearch nearestSearch;
        [DataMember]
        public LocationRank rank;
        [DataMember]
        public List < String > typeGuids;
        [DataMember]
        public bool ? withActiveContract;
        [DataMember]
        public bool ? withDevice;
        [DataMember]
        public String withEquipment;

    }
}
