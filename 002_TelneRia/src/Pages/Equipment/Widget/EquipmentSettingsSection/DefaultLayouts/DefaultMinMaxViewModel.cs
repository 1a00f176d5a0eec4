/*
 * Holds a min/max pair and its unit of measure for one section item and turns edits back into a
 * request body. LoadSection reads the first two data values into Min and Max, sets Editable and,
 * while an update is in progress, fills ChangingLabelText. CreateContent and CreatePatch send the
 * same two values, either as a JSON object keyed by the action's parameter names or as a JSON
 * patch.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using static Telneria.Models.Api.EquipmentModels.EquipmentSections.SectionItemAction;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts
{
    // ReSharper disable once InconsistentNaming
    public sealed class DefaultMinMaxViewModel : BaseSectionPropertyViewModel
    {
        /// <summary>
        /// Kept as raw strings, so numeric values are passed through without parsing or range
        /// checks.
        /// </summary>
        private string _min;
        private string _max;
        private string _unitOfMeasurement;

        public string Min
        {
            get => _min;
            set
            {
                _min = value;
                OnPropertyChanged(nameof(Min));
            }
        }

        public string Max
        {
            get => _max;
            set
            {
                _max = value;
                OnPropertyChanged(nameof(Max));
            }
        }

        public string UnitOfMeasurement
        {
            get => _unitOfMeasurement;
            set
            {
                _unitOfMeasurement = value;
                OnPropertyChanged(nameof(UnitOfMeasurement));
            }
        }

        /// <summary>
        /// The constructor loads the item right away, so all properties are filled as soon as it is
        /// built.
        /// </summary>
        public DefaultMinMaxViewModel([NotNull] SectionItem sectionItem) => LoadSection(sectionItem);

        public override void LoadSection(SectionItem sectionItem)
        {
            base.LoadSection(sectionItem);

            // If Values is null, each `Values?[i].Type is ...` test gets null and fails, so
            // Editable becomes false instead of throwing.
            Editable = sectionItem.Action?.Destination == RequestDestination.RESTAPI
             && (sectionItem.Data.Values?[0].Type is DataType.EDITABLE_NUMBER or DataType.EDITABLE_TEXT)
                && (sectionItem.Data.Values?[1].Type is DataType.EDITABLE_NUMBER or DataType.EDITABLE_TEXT)
                && sectionItem.UpdateInfo == null;


            // The `?.` skips the whole chain when Values is null, so `??` yields empty strings.
            Min = sectionItem.Data.Values?[0].Value.Value ?? string.Empty;
            Max = sectionItem.Data.Values?[1].Value.Value ?? string.Empty;

            // The unit is read only from the first value and then shown for both bounds.
            UnitOfMeasurement = sectionItem.Data.Values?[0].Value.AdditionalData.UnitOfMeasure ?? string.Empty;


            // The layout takes the first five update values as {0} to {4}, so string.Format throws
            // a FormatException if the layout uses a higher index.
            if (Changing)
            {
                var layout = StringHelper.DeHTMLize(sectionItem.UpdateInfo.UpdatingDescriptionLayout);
                ChangingLabelText = string.Format(layout,
                    new object[]
                    {
                        sectionItem.UpdateInfo.Values[0],
                        sectionItem.UpdateInfo.Values[1],
                        sectionItem.UpdateInfo.Values[2],
                        sectionItem.UpdateInfo.Values[3],
                        sectionItem.UpdateInfo.Values[4]
                    });
            }
        }

        /// <summary>
        /// Sends Min under the first parameter name of the action and Max under the second, for
        /// example {"min": "2", "max": "8"}.
        /// </summary>
        protected override HttpContent CreateContent()
        {
            // Min and Max follow the order of ParamsToSet; a repeated name makes the initializer
            // throw ArgumentException.
            var configs = new Dictionary<string, object>
            {
                { Item.Action.ParamsToSet[0], Min },
                { Item.Action.ParamsToSet[1], Max }
            };

            return new StringContent(JsonConvert.SerializeObject(configs));
        }

        protected override JsonPatch CreatePatch()
        {
            // The op and path of the first configured operation go with Min and those of the
            // second with Max, so the order of the action's operations decides which bound each
            // path gets.
            return new JsonPatch
            {
                list = new List<JsonPatchValue>
                {
                    new()
                    {
                        op    = Item.Action.PatchOperations[0].op,
                        path  = Item.Action.PatchOperations[0].path,
                        value = Min
                    },

                    new()
                    {
                        op    = Item.Action.PatchOperations[1].op,
                        path  = Item.Action.PatchOperations[1].path,
                        value = Max
                    }
                }
            };
        }
    }
}
