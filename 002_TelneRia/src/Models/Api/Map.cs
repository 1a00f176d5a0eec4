/*
 * Holds the optional criteria of a user filter as nullable members nested in UserFilter.Map, where
 * null means a criterion was not given. Instances are either created empty and filled through the
 * setters, or filled in one call through the constructor whose parameters all default to null.
 */
using System.Collections.Generic;

namespace Telneria.Models.Api {
    public class UserFilter {

        public class Map {

            public Map() {
            }

            /// <summary>
            /// Every parameter is optional, yet a bare new Map() binds to the parameterless
            /// constructor, because C# prefers the overload that needs no default arguments; this
            /// one runs once any argument is passed.
            /// </summary>
            public Map(bool? enabled = null, bool? exactMatch = null, string filterGuid = null, List<string> guids = null, string key = null, int? limit = null, string notification = null, int? offset = null, List<string> roleIn = null, List<string> roleOut = null, Sort sort = null, string target = null) {
                this.enabled = enabled;
                this.exactMatch = exactMatch;
                this.filterGuid = filterGuid;
                this.guids = guids;
                this.key = key;
                this.limit = limit;
                this.notification = notification;
                this.offset = offset;
                this.roleIn = roleIn;
                this.roleOut = roleOut;
                this.sort = sort;
                this.target = target;
            }

            public bool? enabled { get; set; }
            public bool? exactMatch { get; set; }
            public string filterGuid { get; set; }
            public List<string> guids { get; set; }
            public string key { get; set; }
            public int? limit { get; set; }
            public string notification { get; set; }
            public int? offset { get; set; }
            public List<string> roleIn { get; set; }
            public List<string> roleOut { get; set; }
            public Sort sort { get; set; }
            public string target { get; set; }

        }
    }
}
