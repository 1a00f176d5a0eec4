/*
 * Collects the email of a new owner during pairing and validates it before handing it to the
 * association process, which then moves past the change-owner step. Setting the error text also
 * refreshes HasEmailError for the view. OwnerChanged tells the process whether to skip the
 * trial-plan lookup. ChangeOwner sends a location transfer to the API.
 */
using System;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.ViewModels.AssociationProcess
{
    public class ChangeOwnerViewModel : BaseViewModel, IResultHandler<string>
    {
        /// <summary>
        /// Compared against the tag passed to Next and Previous by both association flows.
        /// </summary>
        public static string TAG = "ChangeOwnerViewModel";
        string _email;
        string _emailError;
        bool _showOtherForm;

        public ChangeOwnerViewModel(AssociationProcessViewModel Process)
        {
            this.Process = Process;
        }

        public string OwnerEmail { get; set; }
        public AssociationProcessViewModel Process { get; set; }
        public string Email
        {
            get => _email;
            set => SetValue(ref _email, value);
        }

        public bool HasEmailError => !string.IsNullOrEmpty(EmailError);

        public string EmailError
        {
            get => _emailError;
            set
            {
                // HasEmailError is computed from EmailError, so its change is raised here by hand
                // after each set.
                SetValue(ref _emailError, value);
                OnPropertyChanged(nameof(HasEmailError));
            }
        }

        public bool ShowOtherForm
        {
            get
            {
                return _showOtherForm;
            }
            set
            {
                _showOtherForm = value;
                // Switching between forms clears any email error left over from the other form.
                EmailError = null;

                OnPropertyChanged(nameof(ShowOtherForm));
            }
        }

        public bool OwnerChanged { get; set; }

        public async Task SetResult(string result)
        {
            OwnerEmail = result;
            // The email is stored before Next is called, so the process can read it through
            // GetResult while handling the step.
            await Process.Next(TAG);
        }

        public string GetResult()
        {
            return OwnerEmail;
        }

        internal async void SaveEmail()
        {
            EmailError = null;
            if (!CommonHelper.BIsValidEmail(Email))
            {
                EmailError = TranslationHelper.Translate("registration_wrong_email");
                return;
            }

            if (Authenticator.Get().LoggedUser.email.Equals(Email))
            {
                EmailError = TranslationHelper.Translate("location_detail_unable_send_email");
                return;
            }

            await SetResult(Email);
        }

        internal async Task<ApiResponse<LocationsTransfer>> ChangeOwner(LocationsTransfer ltr)
        {
            // The transfer is sent with a PUT to the location transfer endpoint, using the
            // transfer's own guid.
            return await ApiRepository.PutLocationTransfer(ltr.guid, ltr);
        }
    }
}
