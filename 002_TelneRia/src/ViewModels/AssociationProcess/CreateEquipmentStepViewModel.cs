/*
 * Backs the form that creates an equipment record, or reuses one found by search, and hands the
 * result back to the equipment step before navigating back one page. The constructor fills the
 * type list from the equipment step's models grouped by type, then selects the first type, which
 * fills the model list. Customer-oriented companies create by name or pick an existing equipment.
 * Other companies search by code with SearchEquipment, then create with a manufacturer code
 * (manufacturers and technical centers) or with a customer code. All three creation methods
 * require Key, take the model at the selected index and install at
 * EquipmentStepViewModel.LocationCore; on success they add the equipment, go back and set the
 * location and the result.
 */
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using System;
using Xamarin.Forms;
using Telneria.Helpers;
using System.Net;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Telneria.ViewModels.AssociationProcess
{
    internal class CreateEquipmentStepViewModel : BaseViewModel
    {
        private string customerCodeError;
        /// <summary>
        /// Public backing fields, also changed through the notifying properties below.
        /// </summary>
        public int equipmentModelsListSelected;
        public int equipmentTypesListSelected;
        private Equipment existingEquipment;
        public bool hasError;
        private bool isSpinnerContainerVisible;

        public string error = string.Empty;

        private string key = "";

        /// <summary>
        /// Reused across searches; key and exactMatch are overwritten on each SearchEquipment call.
        /// </summary>
        private readonly EquipmentFilter.Map filter = new EquipmentFilter.Map();

        private string keyError;
        /// <summary>
        /// Raises no change notification; it only serves as a guard against re-entering
        /// CreateEquipment.
        /// </summary>
        public Boolean IsClickEnabled { get; set; } = true;
        public bool refreshing;

        /// <summary>
        /// Sent together with Key when a Code is built from it.
        /// </summary>
        public bool codeScanned { get; set; } = true;

        private string customerCode = "";
        
        public CreateEquipmentStepViewModel(EquipmentStepViewModel equipmentStepViewModel)
        {
            this.EquipmentStepViewModel = equipmentStepViewModel;

            CreateEquipmentCommand = new Command(CreateEquipment);

            this.EquipmentTypesList = new ObservableCollection<EquipmentModel>();
            this.EquipmentModelsList = new ObservableCollection<EquipmentModel>();

            // The spinner container starts visible only for customer-oriented companies;
            // SearchEquipment changes it later.
            IsSpinnerContainerVisible = Authenticator.Get().LoggedUser.company.IsCustomerOriented();

            // The order matters: the types must exist before selecting index 0 fills the models.
            // With no groups, the selection returns early and both lists stay empty.
            BuildEquipmentTypeList();
            SetEquipmentTypeSelected(0);
        }

        public ObservableCollection<EquipmentModel> EquipmentTypesList { get; set; }
        public ObservableCollection<EquipmentModel> EquipmentModelsList { get; set; }

        public Command CreateEquipmentCommand { get; set; }

        public EquipmentStepViewModel EquipmentStepViewModel { get; set; }

        public bool customerCodeScanned { get; set; }

        public string Error
        {
            get => error;
            set
            {
                this.SetValue(ref error, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError { get => !string.IsNullOrEmpty(error); }


        public bool IsRefreshing
        {
            get => refreshing;
            set => this.SetValue(ref refreshing, value);
        }

        public bool IsSerchByCodeOrScanContainerVisible
        {
            // This and IsNameEntryContainerVisible are exact opposites, so only one of the two
            // containers is shown.
            get => !Authenticator.Get().LoggedUser.company.IsCustomerOriented();
        }

        public bool IsNameEntryContainerVisible
        {
            get => Authenticator.Get().LoggedUser.company.IsCustomerOriented();
        }

        public bool IsSpinnerContainerVisible
        {
            get => isSpinnerContainerVisible;
            set => this.SetValue(ref isSpinnerContainerVisible, value);
        }

        public bool IsEquipmentFoundContainerVisible
        {
            get => ExistingEquipment != null;
        }

        public Equipment ExistingEquipment
        {
            get => existingEquipment;
            set
            {
                this.SetValue(ref existingEquipment, value);

                // The spinner is raised as well because the found-equipment container and the
                // creation spinner are toggled together.
                OnPropertyChanged(nameof(IsEquipmentFoundContainerVisible));
                OnPropertyChanged(nameof(IsSpinnerContainerVisible));
            }
        }

        public String Key
        {
            get => key;
            set => this.SetValue(ref key, value);
        }

        public String CustomerCode
        {
            get => customerCode;
            set => this.SetValue(ref customerCode, value);
        }

        public string KeyError
        {
            get => keyError;
            set
            {
                this.SetValue(ref keyError, value);
                OnPropertyChanged(nameof(HasKeyError));
            }
        }

        public bool HasKeyError { get => !string.IsNullOrEmpty(keyError); }

        public int EquipmentTypesListSelected
        {
            get => equipmentTypesListSelected;
            set
            {
                equipmentTypesListSelected = value;
                OnPropertyChanged(nameof(EquipmentTypesListSelected));
            }
        }
        public int EquipmentModelsListSelected
        {
            get => equipmentModelsListSelected;
            set
            {
                equipmentModelsListSelected = value;
                OnPropertyChanged(nameof(EquipmentModelsListSelected));
            }
        }

        /// <summary>
        /// These are shown only with more than one entry. With exactly one entry, index 0 is used
        /// without a choice by the user.
        /// </summary>
        public bool EquipmentTypesListVisible { get => EquipmentTypesList != null && EquipmentTypesList.Count > 1; }
        public bool EquipmentModelsListVisible { get => EquipmentModelsList != null && EquipmentModelsList.Count > 1; }

        /// <summary>
        /// True for technical centers as well as for manufacturers.
        /// </summary>
        public bool IsManufacturer { get => Authenticator.Get().LoggedUser.company.IsManufacturer() || Authenticator.Get().LoggedUser.company.IsTechnicalCenter(); } 

        private async void CreateEquipment()
        {
            if (!IsClickEnabled)
                return;

            // Set back to true only after the selected path has finished awaiting, so taps during
            // a request are ignored.
            IsClickEnabled = false;

            //Lock location refreshing when we create an equipment because the newly created equipment is not linked to a plant
            if (this.EquipmentStepViewModel.Process is AssociationProcessViewModel.BaseProcess && ((AssociationProcessViewModel.BaseProcess)this.EquipmentStepViewModel.Process).Parent.LocationStepViewModel != null)
            {
                ((AssociationProcessViewModel.BaseProcess)this.EquipmentStepViewModel.Process).Parent.LocationStepViewModel.IsAllRefreshing = true;
            }
            else if (this.EquipmentStepViewModel.Process is AssociationProcessViewModel.AssociationProcessSC4Direct && ((AssociationProcessViewModel.AssociationProcessSC4Direct)this.EquipmentStepViewModel.Process).Parent.LocationStepViewModel != null)
            {
                ((AssociationProcessViewModel.AssociationProcessSC4Direct)this.EquipmentStepViewModel.Process).Parent.LocationStepViewModel.IsAllRefreshing = true;
            }

            if (Authenticator.Get().LoggedUser.company.IsCustomerOriented())
            {
                if(ExistingEquipment == null)
                    await BaseCreateEquipment();
                else
                {
                    // An existing equipment is reused: its plant location and core go to the
                    // equipment step without any API call.
                    this.EquipmentStepViewModel.LocationCore = ExistingEquipment.equipmentInstallation.plant.location;

                    this.EquipmentStepViewModel.SetResult(ExistingEquipment.core);

                    App.NavigationService.GoBack(1, true);
                }
            }
            else
            {
                await CreateEquipmentForNotCustomerOriented();
            }
            IsClickEnabled = true;
        }

        private async Task BaseCreateEquipment()
        {
            KeyError = null;

            // Key is required. An empty Key sets KeyError and returns before any request, leaving
            // IsRefreshing unchanged.
            if (string.IsNullOrEmpty(Key))
            {
                KeyError = TranslationHelper.Translate("generic_mandatory_field");
                return;
            }

            IsRefreshing = true;

            // The model guid comes from EquipmentModelsList at the selected index, and the
            // installation uses the equipment step's current LocationCore guid.
            var resp = await ApiRepository.CreateEquipment(new EquipmentCreation
            {
                name = Key,
                modelGuid = EquipmentModelsList[EquipmentModelsListSelected].guid,
                firstInstallation = EquipmentInstallationCreation.From(this.EquipmentStepViewModel.LocationCore.guid),
            });

            // A null Response means failure. IsRefreshing is reset only here, because on success
            // the page is left.
            if (resp.Response == null)
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
            }
            else
            {
                this.EquipmentStepViewModel.AddEquipment(resp.Response);

                // Navigation back finishes before the location and the result are set on the
                // equipment step.
                await App.NavigationService.GoBack(1, true);

                this.EquipmentStepViewModel.LocationCore = resp.Response.equipmentInstallation.plant.location;

                await this.EquipmentStepViewModel.SetResult(resp.Response.core);
            }
        }

        private async Task CreateEquipmentWithManufacturerCode()
        {
            KeyError = null;

            if (string.IsNullOrEmpty(Key))
            {
                KeyError = TranslationHelper.Translate("generic_mandatory_field");
                return;
            }

            IsRefreshing = true;

            var equipmentCreation = new EquipmentCreation
            {
                manufacturerCode = new Code(Key, codeScanned),
                modelGuid = EquipmentModelsList[EquipmentModelsListSelected].guid,
                firstInstallation = EquipmentInstallationCreation.From(this.EquipmentStepViewModel.LocationCore.guid),
            };

            // A customer code is added only when one was entered, with its own scanned flag.
            if (!string.IsNullOrEmpty(CustomerCode))
            {
                equipmentCreation.customerCode = new Code(CustomerCode, customerCodeScanned);
            }

            var resp = await ApiRepository.CreateEquipment(equipmentCreation);


            if (resp.Response == null)
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
            }
            else
            {
                this.EquipmentStepViewModel.AddEquipment(resp.Response);

                await App.NavigationService.GoBack(1, true);

                this.EquipmentStepViewModel.LocationCore = resp.Response.equipmentInstallation.plant.location;

                await this.EquipmentStepViewModel.SetResult(resp.Response.core);
            }
        }

        private async Task CreateEquipmentWithCode()
        {
            KeyError = null;

            if (string.IsNullOrEmpty(Key))
            {
                KeyError = TranslationHelper.Translate("generic_mandatory_field");
                return;
            }

            IsRefreshing = true;

            var resp = await ApiRepository.CreateEquipment(new EquipmentCreation
            {
                customerCode = new Code(Key, codeScanned),
                modelGuid = EquipmentModelsList[EquipmentModelsListSelected].guid,
                firstInstallation = EquipmentInstallationCreation.From(this.EquipmentStepViewModel.LocationCore.guid),
            });

            if (resp.Response == null)
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
            }
            else
            {
                this.EquipmentStepViewModel.AddEquipment(resp.Response);

                await App.NavigationService.GoBack(1, true);

                this.EquipmentStepViewModel.LocationCore = resp.Response.equipmentInstallation.plant.location;

                await this.EquipmentStepViewModel.SetResult(resp.Response.core);
            }
        }

        private async Task CreateEquipmentForNotCustomerOriented()
        {
            // A found equipment takes precedence over creating one. With no match and an empty
            // Key, nothing happens and no KeyError is shown.
            if (ExistingEquipment != null)
            {
                App.NavigationService.GoBack(1, true);

                this.EquipmentStepViewModel.LocationCore = ExistingEquipment.equipmentInstallation.plant.location;

                this.EquipmentStepViewModel.SetResult(ExistingEquipment.core);
            } 
            else if (!string.IsNullOrEmpty(Key))
            {
                var comp = Authenticator.Get().LoggedUser.company;
                // Manufacturers and technical centers create with a manufacturer code; every other
                // non-customer-oriented company uses a customer code.
                if(comp.IsManufacturer() || comp.IsTechnicalCenter())
                {
                    await CreateEquipmentWithManufacturerCode();
                }
                else
                {
                    await CreateEquipmentWithCode();
                }
            }
        }

        public async void SearchEquipment()
        {
            // Clears the previous match and hides the spinner so stale results are not shown while
            // the new search runs.
            ExistingEquipment = null;

            IsSpinnerContainerVisible = false;

            IsRefreshing = true;

            // Key is URL-encoded and the search asks for an exact match.
            this.filter.key = WebUtility.UrlEncode(Key);
            this.filter.exactMatch = true;

            var equipmentResp = await ApiRepository.GetEquipment(this.filter);

            if (equipmentResp.Error != null)
            {
                Error = TranslationHelper.Translate("generic_error");
                IsRefreshing = false;
            }
            else
            {
                // Only exactly one match counts as existing. With zero or several matches, none is
                // kept and the creation spinner is shown when Key has non-blank text; for example,
                // "  " keeps it hidden.
                if (equipmentResp.Response.count == 1)
                {
                    ExistingEquipment = equipmentResp.Response.list[0];

                    IsSpinnerContainerVisible = false;
                }
                else
                {
                    ExistingEquipment = null;

                    IsSpinnerContainerVisible = (Key != null && !Key.Trim().Equals(""));
                }
                

                IsRefreshing = false;
            }
        }

        public void SetEquipmentTypeSelected(int selected)
        {
            // An index outside modelsGroupByType is ignored, leaving the lists and the selection
            // unchanged.
            if (selected < 0 || selected >= this.EquipmentStepViewModel.modelsGroupByType.Count)
                return;

            // The model list is refilled in place so the bound collection raises its own change
            // events.
            this.EquipmentModelsList.Clear();

            foreach(var model in this.EquipmentStepViewModel.modelsGroupByType[selected].Value)
            {
                this.EquipmentModelsList.Add(model);
            }

            // Both visibility properties depend on list counts, so they are re-raised after the
            // refill.
            OnPropertyChanged("EquipmentTypesListVisible");
            OnPropertyChanged("EquipmentModelsListVisible");

            EquipmentTypesListSelected = selected;
            // Model selection is reset to the first item because the previous index may not exist
            // in the new list.
            EquipmentModelsListSelected = 0;
        }

        public void BuildEquipmentTypeList()
        {
            // The types are added in the same order as modelsGroupByType, so a type-list index
            // maps straight to the group index used by SetEquipmentTypeSelected.
            foreach (var item in this.EquipmentStepViewModel.modelsGroupByType)
            {
                this.EquipmentTypesList.Add(item.Key);
            }
        }
    }
}
