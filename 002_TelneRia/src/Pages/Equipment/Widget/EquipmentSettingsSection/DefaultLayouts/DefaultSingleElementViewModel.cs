/*
 * Presents one section item that holds a single value with a unit, and turns an edit of that value
 * into a request. LoadSection sets the shown value, the unit, whether editing is allowed and the
 * label shown during an update. CreateContent and CreatePatch build the outgoing body from Value
 * and the Item action held by the base class.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Telneria.Annotations;
using Newtonsoft.Json;
using Xamarin.Forms;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts
{
    public sealed class DefaultSingleElementViewModel : BaseSectionPropertyViewModel
    {
        private string _value;
        private string _unitOfMeasurement;

        public string Value
        {
            get { return _value; }
            set { _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string UnitOfMeasurement
        {
            get { return _unitOfMeasurement; }
            set
            {
                _unitOfMeasurement = value;
                OnPropertyChanged(nameof(UnitOfMeasurement));
            }
        }
        
        public DefaultSingleElementViewModel([NotNull] SectionItem sectionItem)
        {
            LoadSection(sectionItem);
        }

        public override void LoadSection(SectionItem sectionItem)
        {
            base.LoadSection(sectionItem);
            // A missing value shows as "-" and a missing unit as an empty string.
            Value = sectionItem.Data.Value?.Value ?? "-";
            UnitOfMeasurement = sectionItem.Data.Value?.AdditionalData.UnitOfMeasure ?? String.Empty;
            
            // Editing is allowed only when all three hold: the action goes to the REST API, the
            // data type is editable text or number, and no update is pending.
            Editable = sectionItem.Action?.Destination == SectionItemAction.RequestDestination.RESTAPI
                       && sectionItem.Data.Type is DataType.EDITABLE_TEXT or DataType.EDITABLE_NUMBER
                       && sectionItem.UpdateInfo == null;

            // When the base class reports a change in progress, UpdateInfo is assumed to be
            // present and to hold at least two values. For example, a layout of "{0} to {1}" with
            // values "20" and "25" gives "20 to 25".
            if (Changing)
            {
                ChangingLabelText = String.Format(sectionItem.UpdateInfo!.UpdatingDescriptionLayout,
                                                  sectionItem.UpdateInfo.Values[0],
                                                  sectionItem.UpdateInfo.Values[1]);
            }
        }

        protected override HttpContent? CreateContent()
        {
            // The body is a JSON object with one key, the first of ParamsToSet. For example,
            // "temp" with Value "21" gives {"temp":"21"}.
            Dictionary<string, object?> configs = new()
                                                     {
                                                         { Item.Action!.ParamsToSet[0], Value }
                                                     };
            
            return new StringContent(JsonConvert.SerializeObject(configs));
        }
        
        protected override JsonPatch CreatePatch()
        {
            // Only the first patch operation is sent, with its value replaced by the current
            // Value.
            JsonPatchValue json = Item.Action!.PatchOperations[0];
            json.value = Value;
            return new JsonPatch()
                       {
                           list = new List<JsonPatchValue>()
                                  {
                                      json
                                  }
                       };
        }
    }
}
