/*
 * Holds the identity of a piece of equipment (customer and manufacturer codes, owner, GUID, model
 * and an optional name) and derives display labels from it. Every label falls back in one order:
 * the name when non-empty, then the customer code when it is present and non-empty, then the
 * manufacturer code, through GetNameOrCodeUnindent and GetCodeWithMarks. Equipment with no name
 * and no customer code therefore needs a non-null manufacturerCode. The model-based members need a
 * non-null model with a category GUID.
 */
using Telneria.Helpers;
using System;
using System.Linq;
using System.Runtime.Serialization;


namespace Telneria.Models.Api.EquipmentModels
{
    [DataContract]
    public class EquipmentCore
    {
        public EquipmentCore(Code customerCode, string dataOwnerGuid, string dataOwnerName, string guid, Code manufacturerCode, EquipmentModel model, string name)
        {
            this.customerCode = customerCode;
            this.dataOwnerGuid = dataOwnerGuid;
            this.dataOwnerName = dataOwnerName;
            this.guid = guid;
            this.manufacturerCode = manufacturerCode;
            this.model = model;
            this.name = name;
        }

        public EquipmentCore()
        {
        }

        [DataMember]
        public Code customerCode { get; set; }

        [DataMember]
        public string dataOwnerGuid { get; set; }

        [DataMember]
        public string dataOwnerName { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public Code manufacturerCode { get; set; }

        [DataMember]
        public EquipmentModel model { get; set; }

        [DataMember]
        public string name { get; set; }

        public string DisplayName {
            get => this.GetNameOrCodeUnindent();
        }

        public string BaseDisplayName {
            get {
                // With a name this equals DisplayName; without one, other-category equipment shows
                // just its code, and any other gets the model name, a space and the code, e.g.
                // model "X1" with code "A7" gives "X1 A7".
                return !string.IsNullOrEmpty(this.name) ? this.GetNameOrCodeUnindent() : (this.model.isOtherCategory() ? this.GetCodeWithMarks() : this.model.name + " " + this.GetCodeWithMarks());
            }
        }

        public string TitleAlarmList {
            // Both branches yield the same text as DisplayName: an empty name falls to the code
            // either way, and no model name is prefixed, unlike BaseDisplayName.
            get => string.IsNullOrEmpty(this.name) ? this.GetCodeWithMarks() : this.GetNameOrCodeUnindent();
        }

        public String GetEquipmentDiscoveryTitle
        {
            get => GetNameOrCodeUnknownFilter();
        }

        public bool IsVisibleSubtitle
        {
            get => !String.IsNullOrEmpty(name) && !model.isOtherCategory();
        }

        public String GetEquipmentDiscoverySubtitle
        {
            get
            {
                // Models flagged dummy get an empty subtitle, others the model type; model is read
                // unconditionally, so it must not be null.
                if (model.dummy)
                {
                    return "";
                } else
                {
                    return model.type;
                }
            }
        }

        public String EquipmentTypeImageSource
        {
            // Delegates to EquipmentModel.Image, which may return a fixed icon name, a media URI
            // or typeImage.
            get => model.Image;
        }

        public String GetCodeWithMarks()
        {
            // The customer code wins only when both the Code object and its code text are
            // non-empty; otherwise manufacturerCode is dereferenced, so it must be set.
            if (customerCode != null && !string.IsNullOrEmpty(this.customerCode.code))
                return this.customerCode.code;

            return this.manufacturerCode.code;
        }

        public String GetNameOrCodeUnindent()
        {
            if (!String.IsNullOrEmpty(name))
            {
                return name;
            }

            return GetCodeWithMarks();
            
        }

        /// <summary>
        /// When there is no name and the chosen code text contains "Unknown" (case-sensitive,
        /// anywhere in the text), the model name is shown instead of the code; e.g. code
        /// "Unknown-12" with model name "Cooler" gives "Cooler".
        /// </summary>
        public string GetNameOrCodeUnknownFilter()
        {
            if (!String.IsNullOrEmpty(name))
            {
                return name;
            }
            else if (this.GetCodeWithMarks().Contains("Unknown"))
            {
                return this.model.name;
            }

            return this.GetCodeWithMarks();
        }
    }
}
