/*
 * Runs the startup flow that ends on the flyout main page. ReclaimDevice sends a stored
 * reclaimed-device record to the API, clears it on success, shows the main page and may start a
 * DEVICE_ON association. With no stored record, it looks for available trial subscriptions across
 * the user's product codes. If it finds any, a trial page opens with this object as its process,
 * which can call back into Next. Auth errors end the flow without navigating.
 */
using Telneria.Interfaces;
using Telneria.Models.Exceptions;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Telneria.Models.Api.Subscriptions;
using Telneria.Services.Data.RestApi;
using Telneria.Pages.Settings.User.SubscriptionsTrial;
using Telneria.ViewModels;
using Telneria.ViewModels.AssociationProcess;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api;

namespace Telneria.Pages.Main
{
    public class MainLoadingViewModel : BaseViewModel, IProcess
    {
        /// <summary>
        /// Only the tag "SubscriptionTrialViewModel" acts, and any other tag does nothing. After a
        /// one-second pause it clears the stack and makes a new flyout page the root. That
        /// navigation task is not awaited.
        /// </summary>
        public async Task Next(string tag, bool animated = true)
        {
            if (tag == "SubscriptionTrialViewModel")
            {
                await Task.Delay(1000);

                App.NavigationService.NavigateAsyncWithClear(new FlyoutMenuPage(), animated, false);
            }
        }

        /// <summary>
        /// Going back from this step is not allowed, so every call throws.
        /// </summary>
        public Task Previous(string tag)
        {
            throw new UnauthorizedProcessStepException(this);
        }

        /// <summary>
        /// Closing counts as finishing the trial step, so it lands on the main page.
        /// </summary>
        public Task CloseProcess()
        {
            return Next("SubscriptionTrialViewModel", true);
        }

        public async Task ReclaimDevice()
        {
            DeviceReclaim deviceReclaim = Services.Data.RestApi.network.Authenticator.Get().GetReclaimedDevice();

            if (deviceReclaim != null)
            {
                var resp = await ApiRepository.ReclaimDevice(deviceReclaim);

                if (resp.Error == null)
                {
                    Services.Data.RestApi.network.Authenticator.Get().RemoveReclaimedDevice();

                    await Task.Delay(1000);

                    await App.NavigationService.NavigateAsyncWithClear(new FlyoutMenuPage(), true, false);

                    // The main page is shown first. The association view model is then created
                    // only if the device has no installations or only dummy equipment. Its
                    // reference is not kept.
                    if (resp.Response.DeviceInstallations.Count == 0 || resp.Response.ConnectedToOnlyDummyEquipments)
                    {
                        new AssociationProcessViewModel(AssociationProcessViewModel.Mode.DEVICE_ON, resp.Response);
                    }
                }
                else
                {
                    // An auth error stops here without navigating. Any other error is retried
                    // after one second until a call succeeds. Each retry rereads the stored record.
                    if (resp.Error.IsAuthError())
                        return;

                    await Task.Delay(1000);
                    await ReclaimDevice();
                }
            }
            else
            {
                // Without a stored record, it looks for trial offers instead. CheckSingleDevice is
                // async void, so ReclaimDevice returns without waiting for it.
                CheckSingleDevice();
            }
        }

        /// <summary>
        /// Returns null on an auth error so the caller stops, an empty list on any other error, and
        /// otherwise one code per subscribed service, with duplicates kept.
        /// </summary>
        private async Task<List<string>> FetchProductCodes()
        {
            var getCheckTrialsResp = await ApiRepository.GetSubscribedServices();

            List<string> productCodes = new List<string>();

            if (getCheckTrialsResp.Error != null)
            {

                if (getCheckTrialsResp.Error.IsAuthError())
                {
                    return null;
                }

                return productCodes;
            }

            productCodes.AddRange(getCheckTrialsResp.Response.Select(sub => sub.productCode));
            return productCodes;
        }

        private async void CheckSingleDevice()
        {

            var productCodes = await FetchProductCodes();

            if (productCodes == null)
                return;

            var servicesInstances = new List<ServiceInstance>();

            // Each code makes one request. Failed requests are skipped and only instances with
            // plan options are kept. For example, codes A and B with 2 and 0 qualifying instances
            // give 2.
            foreach (string prodCode in productCodes)
            {
                var subscribedServicesResponse =
                    await ApiRepository.GetSubscribedServicesByProductCode(new ServiceInstanceFilter()
                    {
                        productCode = prodCode,
                        trialState = ServiceInstanceFilter.TrialState.AVAILABLE
                    });

                if (subscribedServicesResponse.Error == null)
                {
                    servicesInstances.AddRange(subscribedServicesResponse.Response.productInstances.Where(servicesInstance => servicesInstance.planOptions != null));
                }
            }

            // One or more instances open the trial page, and none goes straight to the main page.
            if (servicesInstances.Count > 0)
            {
                var vmTrial = new SubscriptionTrialViewModel(servicesInstances, this);
                App.NavigationService.NavigateAsync(new SubscriptionTrialPage(vmTrial), true);
            }
            else
            {
                await Next("SubscriptionTrialViewModel", true);
            }

        }

    }
}
