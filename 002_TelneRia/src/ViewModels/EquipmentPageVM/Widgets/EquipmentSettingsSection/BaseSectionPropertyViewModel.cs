/*
 * Base view model for one editable property of an equipment settings section. It keeps the
 * SectionItem it was loaded from, exposes bindable name, editing and in-progress state, and sends
 * the request that item's action describes. LoadSection must run before SendData, because SendData
 * reads Item.Action. Subclasses supply the request body through CreateContent for PUT and POST and
 * through CreatePatch for PATCH; DELETE sends no body. The file also defines an exception whose
 * message names a widget type together with a section item's guid and layout.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection
{
    public abstract class BaseSectionPropertyViewModel : StatedUiElement
    {
        /// <summary>
        /// Set by LoadSection; SendData reads its Action for the url, destination and method.
        /// </summary>
        protected SectionItem Item;
        
        protected bool _editable;

        protected bool _changing;
        protected string _changingLabelText;

        protected string _name;

        protected abstract HttpContent CreateContent();
        protected abstract JsonPatch CreatePatch();

        public string Name
        {
            get => _name;
            set => SetValue(ref _name, value);
        }
        
        public string ChangingLabelText
        {
            get => _changingLabelText;
            set => SetValue(ref _changingLabelText, value);
        }

        public bool Changing
        {
            get => _changing;
            set => SetValue(ref _changing, value);
        }

        public bool Editable
        {
            get => _editable;
            set => SetValue(ref _editable, value);
        }

        /// <summary>
        /// Returns false without sending anything when the destination isn't RESTAPI or the method
        /// isn't one of the four handled. Otherwise it returns true exactly when the response
        /// carries no Error.
        /// </summary>
        public async Task<bool> SendData()
        {
            var url = UriGenerator.UrlFromRestApiPath(Item.Action.Url);

            if (Item.Action.Destination != SectionItemAction.RequestDestination.RESTAPI) return false;

            ApiResponse<object> response;
            if (Item.Action.Method == SectionItemAction.RequestMethod.PUT)
                response = await Put(url);
            else if (Item.Action.Method == SectionItemAction.RequestMethod.POST)
                response = await Post(url);
            else if (Item.Action.Method == SectionItemAction.RequestMethod.PATCH)
                response = await Patch(url);
            else if (Item.Action.Method == SectionItemAction.RequestMethod.DELETE)
                response = await Delete(url);
            else
                return false;

            return response.Error == null;
        }

        private async Task<ApiResponse<object>> Post(string url) =>
            await ApiRepository.GenericPost<object>(url, CreateContent());

        private async Task<ApiResponse<object>> Put(string url) =>
            await ApiRepository.GenericPut<object>(url, CreateContent());
        private async Task<ApiResponse<object>> Patch(string url) =>
            await ApiRepository.GenericPatch<object>(url, CreatePatch());

        private async Task<ApiResponse<object>> Delete(string url) =>
            await ApiRepository.GenericDelete<object>(url);

        public virtual void LoadSection(SectionItem item)
        {
            // Once an item is loaded, this skips the reload unless the in-progress state would
            // flip: it returns when Changing already equals item.UpdateInfo != null. For example,
            // with Changing false, a new item with null UpdateInfo is ignored, while one with
            // UpdateInfo set replaces Item and turns Changing on.
            if (Item != null && ((!Changing || item.UpdateInfo != null) && (Changing || item.UpdateInfo == null)))
                return;
            Item = item;
            Changing = item.UpdateInfo != null;
            // ToUpper here follows the current culture's casing rules.
            Name = item.Name.ToUpper();
        }

        protected BaseSectionPropertyViewModel() { }
    }

    public class WrongSectionWidgetException : System.Exception
    {
        public WrongSectionWidgetException(ContentView widget, SectionItem sectionItem) : base(
            $"Widget {widget.GetType()} is not suitable for property {sectionItem.Guid} which is {sectionItem.GetLayout()}") { }
    }
}
