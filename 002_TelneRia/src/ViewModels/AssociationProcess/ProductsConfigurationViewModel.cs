/*
 * Loads the planogram and recipe list of an equipment and sends the recipe chosen for each
 * selection back as a JSON Patch. LoadPlanogram and LoadRecipes each clear Error, show the spinner
 * and return true only when the request succeeds. PatchPlanogram builds one patch operation per
 * selection. On success it advances the process, or goes back one page when no process is set.
 */
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    public class ProductsConfigurationViewModel : BaseViewModel
    {
        public static string TAG = "ProductsConfigurationViewModel";

        public TelemetryDeviceCore Device { get; set; }
        public Planogram Planogram { get; set; }
        public List<Recipe> Recipes { get; set; }
        public IProcess Process { get; set; }
        public EquipmentCore Core { get; set; }

        public bool hasError;
        public bool refreshing;
        public string error = string.Empty;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (device present and PradV4) or
        /// flowmeter bar. With no device, only the planogram decides, so Planogram must be loaded
        /// before this is read.
        /// </summary>
        public bool CanModifyPlanogram => this.Device != null && this.Device.firmware.IsPradV4 || this.Planogram.HasFlowmetersBar;

        public string Error
        {
            get => this.error;
            set
            {
                // HasError is computed from error, so its change is raised by hand after every
                // set.
                this.SetValue(ref this.error, value);
                this.OnPropertyChanged("HasError");
            }
        }

        public bool HasError => !string.IsNullOrEmpty(this.error);

        public bool IsRefreshing
        {
            get => this.refreshing;
            set => this.SetValue(ref this.refreshing, value);
        }

        public ProductsConfigurationViewModel(IProcess process, EquipmentCore core, TelemetryDeviceCore device = null)
        {
            this.Process = process;
            this.Device = device;
            this.Core = core;
        }

        public async Task<bool> LoadPlanogram()
        {
            this.Error = null;
            this.IsRefreshing = true;
            var result = await ApiRepository.GetEquipmentPlanogram(this.Core.guid);

            if (result.Error != null)
            {
                this.Error = "generic_error".Translate();
                this.IsRefreshing = false;
                return false;
            }
            this.IsRefreshing = false;
            this.Planogram = result.Response;

            return true;
        }

        public async Task<bool> LoadRecipes()
        {
            this.Error = null;
            this.IsRefreshing = true;
            var result = await ApiRepository.GetRecipes();

            if (result.Error != null)
            {
                this.Error = "generic_error".Translate();
                this.IsRefreshing = false;
                return false;
            }
            this.IsRefreshing = false;
            // Only the list part of the response is kept.
            this.Recipes = result.Response.list;

            return true;
        }

        /// <summary>
        /// async void: callers cannot await it and learn the outcome only through Error,
        /// IsRefreshing and navigation.
        /// </summary>
        public async void PatchPlanogram(Planogram planogram)
        {
            JsonPatch patchObject = new JsonPatch();
            int dispI = 0;
            int selI = 0;

            // Suppose dispenser 0 has two selections, the first with recipe r1 and the second with
            // none. That yields a replace of /dispensers/0/selections/0/recipe/guid with r1 and a
            // remove of /dispensers/0/selections/1/recipe. Paths use list positions, so the
            // planogram must keep the server's order.
            foreach (var dispense in planogram.dispensers)
            {
                // The selection index restarts at 0 for each dispenser.
                selI = 0;
                foreach (var selection in dispense.selections)
                {
                    if (selection.recipe != null)
                    {
                        patchObject.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/dispensers/" + dispI + "/selections/" + selI + "/recipe/guid", selection.recipe.guid));
                    }
                    else
                    {
                        patchObject.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REMOVE, "/dispensers/" + dispI + "/selections/" + selI + "/recipe", null));
                    }

                    selI++;
                }

                dispI++;
            }

            this.Error = null;
            this.IsRefreshing = true;
            var result = await ApiRepository.PatchEquipmentPlanogram(this.Core.guid, patchObject);

            if (result.Error != null)
            {
                this.Error = "generic_error".Translate();
                this.IsRefreshing = false;
            }
            else
            {
                if (Process != null)
                {
                    await this.Process.Next(TAG);
                }
                else
                {
                    // Without a process there is no next step, so one page is popped instead.
                    App.NavigationService.GoBack(1);
                }

                // The spinner stays on until Next returns.
                this.IsRefreshing = false;
            }
        }
    }
}
