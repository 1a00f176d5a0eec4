/*
 * Describes an equipment model as the API sends it: category, type, manufacturer, image
 * references, sales unit and custom overrides. Image chooses which picture to show and HasImage
 * tells whether any real picture exists, using the same conditions. SalesUnitOfMeasureShort
 * shortens the sales unit. isOtherCategory compares categoryGuid with a fixed constant, and
 * EquipmentCore and Equipment use that result to choose labels and hide subtitles.
 */
using System.Runtime.Serialization;
using Telneria.Services.Data.RestApi;

namespace Telneria.Models.Api.EquipmentModels
{
    [DataContract]
    public class EquipmentModel
    {
        /// <summary>
        /// Copies every argument unchanged; coffeeMachine is nullable, so an unknown value stays
        /// distinct from false.
        /// </summary>
        public EquipmentModel(string category, string categoryGuid, string categoryImage, bool? coffeeMachine, bool dummy, bool generic, string guid, string manufacturerName, string name, string saleUnitOfMeasure, string type, bool typeGeneric, string typeGuid, string typeImage, string customImageGuid, string customName, string customGuid)
        {
            this.category = category;
            this.categoryGuid = categoryGuid;
            this.categoryImage = categoryImage;
            this.coffeeMachine = coffeeMachine;
            this.dummy = dummy;
            this.generic = generic;
            this.guid = guid;
            this.manufacturerName = manufacturerName;
            this.name = name;
            this.saleUnitOfMeasure = saleUnitOfMeasure;
            this.type = type;
            this.typeGeneric = typeGeneric;
            this.typeGuid = typeGuid;
            this.typeImage = typeImage;
            this.customImageGuid = customImageGuid;
            this.customName = customName;
            this.customGuid = customGuid;
        }

        public EquipmentModel()
        {
        }

        [DataMember]
        public string category { get; set; }

        [DataMember]
        public string categoryGuid { get; set; }

        [DataMember]
        public string categoryImage { get; set; }

        [DataMember]
        public bool? coffeeMachine { get; set; }

        [DataMember]
        public bool dummy { get; set; }

        [DataMember]
        public bool generic { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string manufacturerName { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string saleUnitOfMeasure { get; set; } 

        [DataMember]
        public string type { get; set; }

        [DataMember]
        public bool typeGeneric { get; set; }

        [DataMember]
        public string typeGuid { get; set; }

        [DataMember]
        public string typeImage { get; set; }

        [DataMember]
        public string customImageGuid { get; set; }

        [DataMember]
        public string customName { get; set; }

        [DataMember]
        public string customGuid { get; set; }

        public string Image {
            get {
                // The fixed icon name is returned only when typeImage is null or whitespace and
                // there is no custom image GUID.
                if ((this.typeImage == null || this.typeImage.Trim() == "") && this.customImageGuid == null)
                    return "generic_equipment_icon";

                // A custom image GUID takes priority over typeImage and is turned into a media URI
                // by ApiRepository; an empty but non-null GUID still takes this path.
                if (this.customImageGuid != null)
                    return ApiRepository.GetMediaUri(this.customImageGuid);

                return this.typeImage;
            }
        }

        public bool HasImage {
            // Exact negation of the fallback condition in Image, so this is true whenever Image
            // returns something other than the fixed icon name.
            get => (this.typeImage != null && this.typeImage.Trim() != "") || this.customImageGuid != null;
        }

        public static string OTHER_CATEGORY_GUID = "37d9c8e8-1b4f-11ea-b1da-941882820f48";

        public string SalesUnitOfMeasureShort {
            // Same mapping as EquipmentCategory.SalesUnitOfMeasure: exactly "LITRE" gives "L",
            // anything else, null included, gives "#".
            get => saleUnitOfMeasure == "LITRE" ? "L" : "#";
        }

        internal bool isOtherCategory()
        {
            // Ordinal, case-sensitive comparison against the current value of OTHER_CATEGORY_GUID;
            // a null categoryGuid throws, so models must carry a category GUID before labels are
            // built.
            return this.categoryGuid.Equals(OTHER_CATEGORY_GUID);
        }


    }
}
