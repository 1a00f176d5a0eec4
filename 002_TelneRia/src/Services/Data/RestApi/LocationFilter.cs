using System.Collections.Generic;
using Telneria.Models.Api;

namespace Telneria.Services.Data.RestApi
{
    /// <summary>
    /// The query of a location list (UriGenerator.GetLocationsUrl): only the fields set are sent.
    /// It is declared in this namespace because every caller imports it (LocationMapViewModel and
    /// ProductivityViewModel import no model namespace for it), and because in UriGenerator,
    /// which also imports Models.Api.Filters (the stored search, also named LocationFilter), an
    /// enclosing namespace's type wins over imported ones.
    /// </summary>
    public class LocationFilter
    {
        public class Map
        {
            public List<string> categories { get; set; }
            public List<string> types { get; set; }
            public bool? hideUnregistered { get; set; }
            public string filterGuid { get; set; }
            public int? offset { get; set; }
            public int? limit { get; set; }
            public string genericName { get; set; }
            public double? latitude { get; set; }
            public double? longitude { get; set; }
            /// <summary>km, sent only with both coordinates.</summary>
            public int? radius { get; set; }
            public Sort sort { get; set; }
            public bool? withDevice { get; set; }
            public bool? withActiveContract { get; set; }
            /// <summary>A comparison with the equipment count, e.g. "&gt;0".</summary>
            public string withEquipment { get; set; }
            public string partialEquipmentCode { get; set; }
            public string partialEquipmentModelName { get; set; }
            public List<string> companyComponentModelGuids { get; set; }

            // Not sent: which owners the list's caller compares the locations with.
            public string MasterOwnerGuid { get; set; }
            public string LoggedUserOwnerGuid { get; set; }
            public string DeviceOwnerGuid { get; set; }
        }
    }
}
