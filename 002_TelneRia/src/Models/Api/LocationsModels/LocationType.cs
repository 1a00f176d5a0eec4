/*
 * Describes a location type and derives its category: GetLocationCategory builds a new
 * LocationCategory from the type's categoryGuid and category name on each call. Both classes sort
 * by name. LocationCategory treats two categories as equal when their GUIDs match, so categories
 * gathered from many types collapse to one per GUID in a set or with Distinct.
 */
using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.LocationsModels
{
    [DataContract]
    public class LocationType : IComparable<LocationType>
    {
        public LocationType(string category, string categoryGuid, bool dummy, string guid, string name)
        {
            this.category = category;
            this.categoryGuid = categoryGuid;
            this.dummy = dummy;
            this.guid = guid;
            this.name = name;
        }

        public LocationType()
        {
        }

        [DataMember]
        public string category { get; set; }

        [DataMember]
        public string categoryGuid { get; set; }

        [DataMember]
        public bool dummy { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string name { get; set; }

        public int CompareTo(LocationType other)
        {
            // Culture-sensitive name comparison; a null name on this instance throws, while
            // another type whose name is null sorts first.
            return name.CompareTo(other.name);
        }

        public LocationCategory GetLocationCategory()
        {
            return new LocationCategory(categoryGuid, category);
        }
    }

    public class LocationCategory : IComparable<LocationCategory>
    {
        public string name { get; set; }
        public string guid { get; set; }

        public LocationCategory(string guid, string name)
        {
            this.guid = guid;
            this.name = name;
        }


        public int CompareTo(LocationCategory other)
        {
            return name.CompareTo(other.name);
        }

        public override bool Equals(object obj)
        {
            // Only GUIDs are compared, so two categories with different names but the same GUID
            // are equal; a null obj or a null guid throws, and an object of another type fails the
            // cast.
            return guid.Equals(((LocationCategory)obj).guid);
        }

        public override int GetHashCode()
        {
            // Hashes the GUID alone, consistent with Equals, so guid must be non-null before the
            // category goes into a set or dictionary.
            return guid.GetHashCode();
        }
    }
}
