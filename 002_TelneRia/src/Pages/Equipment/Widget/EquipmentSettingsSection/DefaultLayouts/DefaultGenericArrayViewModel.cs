/*
 * Holds one settings section that shows a list of values through a format layout and can let the
 * user edit and send them back. LoadSection fills the positional input list from the section
 * values and works out editability and the shown text. StartEditing swaps the text for numbered
 * placeholders. Each SingleInputTextBox row writes its entry through UpdateValue. CreateContent
 * and CreatePatch then pair the inputs, by position, with the action's parameters or patch
 * operations.
 */
using Telneria.Annotations;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Syncfusion.DataSource.Extensions;
using Newtonsoft.Json;
using Xamarin.Forms;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Helpers;
using Telneria.Templates.ValbeVan;
using Telneria.Styles;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts
{
    public sealed class DefaultGenericArrayViewModel : BaseSectionPropertyViewModel
    {
        private string _description;
        private bool _editing;
        private string _buttonText;
        /// <summary>
        /// One entry per section value, in order. Index i is used for placeholder i, parameter i
        /// and patch operation i.
        /// </summary>
        private readonly List<string> _inputValues;

        public string ButtonText
        {
            get => _buttonText;
            set => SetValue(ref _buttonText, value);
        }

        public string Description
        {
            get => _description;
            set => SetValue(ref _description, value);
        }

        public bool Editing
        {
            get => _editing;
            set => SetValue(ref _editing, value);
        }

        public DefaultGenericArrayViewModel([NotNull] SectionItem item)
        {
            // Created before LoadSection runs, because LoadSection writes into it.
            _inputValues = new List<string>();
            
            LoadSection(item);
        }

        public override void LoadSection(SectionItem item)
        {
            base.LoadSection(item);
            // Values are taken in the order of item.Data.Values, so index i matches placeholder
            // {i} in the layout and the "<PARAM i+1>" label. While editing, the entered values stay.
            if (!Editing)
            {
                _inputValues.Clear();
                _inputValues.AddRange(item.Data.Values.Values.Select(val => val.Value.Value));
            }
            // Editable needs a REST API action, every value typed as editable text or number, and
            // no pending update info. The fold starts at true, so an empty value set still counts
            // as all editable. For example, one editable text value plus one read-only value gives
            // false.
            Editable = item.Action?.Destination == SectionItemAction.RequestDestination.RESTAPI &&
                       item.Data.Values.Fold((b, d) => b && d.Value.Type is DataType.EDITABLE_TEXT or DataType.EDITABLE_NUMBER, true) &&
                       item.UpdateInfo == null;
            // Value and unit are joined with no space. With layout "{0} to {1}", values "20" and
            // "30" and unit "C", this gives "20C to 30C".
            Description = string.Format(item.Data.Layout, item.Data.Values.Select(i => i.Value.Value.Value + i.Value.Value.AdditionalData.UnitOfMeasure).ToArray());
            ButtonText = TranslationHelper.Translate("generic_modify");
            
            if (Changing)
            {
                var layout = item.UpdateInfo.UpdatingDescriptionLayout;
                // HTML and slash characters are stripped first so only the plain layout is
                // formatted with the update values.
                layout = StringHelper.RemoveSlashChars(StringHelper.DeHTMLize(layout));
                
                ChangingLabelText = string.Format(layout, item.UpdateInfo.Values.Select(it => it.Value).ToArray());
            }
        }

        /// <summary>
        /// No bounds check is made here. The index comes from the row that raised the update.
        /// </summary>
        public void UpdateValue(int index, string newVal) => _inputValues[index] = newVal;

        public void StartEditing()
        {
            Editing = true;
            ButtonText = TranslationHelper.Translate("generic_save");
            // With two values, layout "{0} to {1}" becomes "<PARAM 1> to <PARAM 2>", matching the
            // row labels.
            Description = string.Format(Item.Data.Layout, Item.Data.Values.Select((_, i) => "<PARAM " + (i + 1) + ">").ToArray());
        }
        
        public void StopEditing()
        {
            Editing = false;
            ButtonText = TranslationHelper.Translate("generic_modify");
            // Only the text is restored from Item. Entered inputs stay in the list until a
            // LoadSection call made while not editing.
            Description = string.Format(Item.Data.Layout, Item.Data.Values.Select(i => i.Value.Value.Value + i.Value.Value.AdditionalData.UnitOfMeasure).ToArray());
        }

        protected override HttpContent CreateContent()
        {
            // Parameter names become JSON keys. ParamsToSet "min","max" with inputs "20","30"
            // gives {"min":"20","max":"30"}. A repeated name makes the Dictionary constructor
            // throw ArgumentException, and more parameters than inputs throw
            // ArgumentOutOfRangeException.
            var dict = new Dictionary<string, object>(Item.Action.ParamsToSet.Select((pts, index) => new KeyValuePair<string, object>(pts.Value, _inputValues[index])));
            return new StringContent(JsonConvert.SerializeObject(dict));
        }

        protected override JsonPatch CreatePatch()
        {
            var ret = new JsonPatch { list = Item.Action.PatchOperations.Select((it, index) =>
            {
                // The operation objects held by Item are changed in place, so they keep the last
                // sent inputs.
                it.Value.value = _inputValues[index];
                return it.Value;
            }).ToList() };
            return ret;
        }
        
        /// <summary>
        /// One input row: a numbered placeholder label, the text box, then the unit label.
        /// </summary>
        public class SingleInputTextBox : ContentView
        {
            public SingleInputTextBox(int index, string value, string um, System.Action<int, string> update)
            {
                var textBox = new GalmevexTextBox
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = value,
                    FontSize = 17,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                // The value is stored only when entry completes, so text typed without completing
                // is not sent.
                textBox.Completed += (_, _) =>
                {
                    update(index, textBox.Text);
                };

                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            Text = "<PARAM " + (index + 1) + ">",
                            FontSize = 15,
                            TextColor = (Color) Application.Current.Resources["Accent"],
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Style = (Style) GeneralDevicesStyle.SharedInstance["ContentStyle.Bold"]
                        },
                        textBox,
                        new Label
                        {
                            Text = um,
                            FontSize = 17,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Style = (Style) GeneralDevicesStyle.SharedInstance["ContentStyle.Bold"]
                        }
                    }
                };
            }
        }
    }
}
