/*
 * Groups equipment search criteria in the nested Map class; the outer class has no members of its
 * own. Most criteria are nullable or reference types that stay null until set, so an unset value
 * differs from zero or false. hideDummies is a plain bool defaulting to false, and
 * equipmentsToHide starts as an empty list, never null.
 */
using System;
using System.Collections.Generic;

namespace Telneria.Models.Api.EquipmentModels
{
    public class EquipmentFilter
    {
        public EquipmentFilter()
        {
        }

        public class Map
        {
            public String compatibleWithDevice { get; set; }

            public List<String> equipmentModelGuids { get; set; }

            public List<EquipmentCore> equipmentsToHide = new List<EquipmentCore>();

            public String locationGuid { get; set; }

            public bool? exactMatch { get; set; }

            public String filterGuid { get; set; }

            public List<String> guids { get; set; }

            public String key { get; set; }

            public double? latitude { get; set; }

            public double? longitude { get; set; }

            public int? limit { get; set; }

            public int? offset { get; set; }

            public bool hideDummies { get; set; }

            public int? radius { get; set; }

            public Sort sort { get; set; }

            public String target { get; set; }

            public String DeviceOwnerGuid { get; set; }

            public String LoggedUserOwnerGuid { get; set; }

            public String DestinationLocationOwnerGuid { get; set; }


        }


    }
}
