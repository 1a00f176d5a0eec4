/*
 * Describes server-supplied sections of equipment items as serializable data: a list of items,
 * each with a raw layout text, a request description to run, display values, update information
 * and an optional confirmation dialog. Requests can nest through ValueBasedRequests, and several
 * collections are dictionaries keyed by int. Only SectionItem.GetLayout holds logic, turning the
 * layout text into an enum. SetPointCampaign is a separate flat record in the same namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.EquipmentModels.EquipmentSections
{
    [DataContract]
    public class SectionItemListContent
    {
        [DataMember]
        public SectionContentType ContentType;

        [DataMember]
        public List<SectionItem> Content;

        /// <summary>
        /// ITEMS_LIST is the only declared content type.
        /// </summary>
        public enum SectionContentType
        {
            ITEMS_LIST
        }
    }

    [DataContract]
    public class SectionItem
    {
        /// <summary>
        /// Static fields are not data members, so these fixed identifiers belong to the type and
        /// are never read from or written to the serialized form.
        /// </summary>
        public static readonly string ItemEquipmentName = "0dccdd40-7b3f-46dc-b360-2d4e56e1c415";
        public static readonly string ItemEquipmentCode = "01fa77fe-3c86-42b9-bcde-71ac9a8d553a";
        public static readonly string ItemEquipmentManufacturerCode = "4982f6da-46f3-4179-815b-3c6f68501310";
        public static readonly string ItemEquipmentPlacement = "748ea003-b042-4736-a1ac-4f3e433afa3d";
        public static readonly string ItemEquipmentDelete = "323adc6e-d191-4b0f-9a68-df63e37add07";

        [DataMember]
        public string Name;

        [DataMember]
        public SectionItemType Type;

        [DataMember]
        public string Guid;

        /// <summary>
        /// Kept private as raw text under the key "layout"; callers read it only through GetLayout.
        /// </summary>
        [DataMember(Name = "layout")] private string _layout;

        public enum LayoutType
        {
            COMMAND,
            SINGLE_ELEMENT,
            CURRENT_MIN_MAX,
            MIN_MAX,
            GENERIC_ARRAY,
            UNKNOWN
        }

        /// <summary>
        /// Case-sensitive match of the raw text: "MIN_MAX" gives MIN_MAX, but "min_max", null or
        /// any unknown text gives UNKNOWN instead of throwing.
        /// </summary>
        public LayoutType GetLayout()
        {
            LayoutType type;

            switch (_layout)
            {
                case "COMMAND":
                    type = LayoutType.COMMAND;
                    break;
                case "SINGLE_ELEMENT":
                    type = LayoutType.SINGLE_ELEMENT;
                    break;
                case "CURRENT_MIN_MAX":
                    type = LayoutType.CURRENT_MIN_MAX;
                    break;
                case "MIN_MAX":
                    type = LayoutType.MIN_MAX;
                    break;
                case "GENERIC_ARRAY":
                    type = LayoutType.GENERIC_ARRAY;
                    break;
                default:
                    type = LayoutType.UNKNOWN;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Same text as three of GetLayout's cases; static, so not part of the serialized form.
        /// </summary>
        public static readonly string CommandLayout = "COMMAND";
        public static readonly string SingleElementLayout = "SINGLE_ELEMENT";
        public static readonly string GenericArrayLayout = "GENERIC_ARRAY";

        [DataMember]
        public SectionItemAction Action;

        [DataMember]
        public SectionItemGroupData Data;

        [DataMember]
        public SectionItemUpdatingInfo UpdateInfo;

        [DataMember]
        public WebConfirmationDialog ConfirmationDialog;

        public enum SectionItemType
        {
            SINGLE,
            GROUP,
            COMMAND
        }

        public enum SourceType
        {
            EQUIPMENT,
            PROPERTY_GROUP,
            PROPERTY
        }
    }

    [DataContract]
    public class WebConfirmationDialog
    {
        [DataMember]
        public string Title;

        [DataMember]
        public string Description;
        
        [DataMember]
        public string Question;

        /// <summary>
        /// Options are keyed by int, while Reasons is a plain list of the same option type.
        /// </summary>
        [DataMember]
        public Dictionary<int, WebConfirmationDialogOption> Options;
        
        [DataMember]
        public List<WebConfirmationDialogOption> Reasons;
        
        [DataMember]
        public string YesButton;
        
        [DataMember]
        public string NoButton;
    }

    [DataContract]
    public class WebConfirmationDialogOption
    {
        /// <summary>
        /// Each option pairs display text with a parameter name and value.
        /// </summary>
        [DataMember]
        public string Description;
        
        [DataMember]
        public string ParamName;
        
        [DataMember]
        public string ParamValue;
    }

    [DataContract]
    public class SectionItemUpdatingInfo
    {
        /// <summary>
        /// Int-keyed text values, carried next to a layout text for the updating description.
        /// </summary>
        [DataMember]
        public Dictionary<int, string> Values;

        [DataMember]
        public string UpdatingDescriptionLayout;
    }

    [DataContract]
    public class SectionItemAction
    {
        [DataMember]
        public string Url;

        [DataMember]
        public RequestDestination Destination;

        [DataMember]
        public RequestMethod Method;

        /// <summary>
        /// Serialized as "params"; values are untyped objects, so their shape is set by the
        /// payload.
        /// </summary>
        [DataMember(Name = "params")]
        public Dictionary<string, object> Params;

        /// <summary>
        /// Each entry is another SectionItemAction, so requests can nest to any depth the data
        /// holds.
        /// </summary>
        [DataMember]
        public Dictionary<string, SectionItemAction> ValueBasedRequests;

        [DataMember]
        public Dictionary<int, JsonPatchValue> PatchOperations;

        [DataMember]
        public Dictionary<int, string> ParamsToSet;

        [DataMember]
        public Dictionary<string, string> MapParamNames;

        [DataMember]
        public List<string> UrlParamsToSet;

        public enum RequestMethod
        {
            POST,
            DELETE,
            PUT,
            PATCH
        }

        public enum RequestDestination
        {
            WEB,
            RESTAPI
        }
    }

    [DataContract]
    public class SectionItemGroupData
    {
        [DataMember]
        public string Layout;

        [DataMember]
        public Dictionary<int, SectionItemSingleData> Values;

        [DataMember]
        public SectionItemNumberValue Value;

        /// <summary>
        /// Nullable, so a missing type stays null rather than taking DataType's zero value, unlike
        /// SectionItemSingleData.Type.
        /// </summary>
        [DataMember]
        public DataType? Type;
    }

    [DataContract]
    public class SectionItemSingleData
    {
        /// <summary>
        /// Non-nullable: when absent it keeps DataType's default zero value.
        /// </summary>
        [DataMember]
        public DataType Type;

        [DataMember]
        public string Layout;

        [DataMember]
        public SectionItemNumberValue Value;
    }

    [DataContract]
    public class SectionItemNumberValue
    {
        [DataMember]
        public string Layout;

        /// <summary>
        /// Carried as a string, so no number parsing happens in this type.
        /// </summary>
        [DataMember]
        public string Value;

        [DataMember]
        public SectionItemValueAdditionalData AdditionalData;
    }

    [DataContract]
    public class SectionItemValueAdditionalData
    {
        [DataMember]
        public string Color;

        [DataMember]
        public string UnitOfMeasure;

        [DataMember]
        public WebConfirmationDialog ConfirmationDialog;

        [DataMember]
        public string Reason;

        [DataMember]
        public string ReasonTextColor;

        /// <summary>
        /// Defaults to false when not supplied.
        /// </summary>
        [DataMember]
        public bool CanBeEmpty;
    }

    /// <summary>
    /// Flat record linking a campaign, by GUID and name, to a device by code, GUID and numeric id,
    /// with a status text.
    /// </summary>
    [DataContract]
    public class SetPointCampaign
    {
        [DataMember]
        public string CampaignGuid;

        [DataMember]
        public string CampaignName;

        [DataMember]
        public string DeviceCode;

        [DataMember]
        public string DeviceGuid;

        [DataMember]
        public string Guid;

        [DataMember]
        public int IdDevice;

        [DataMember]
        public string Status;
    }
}
