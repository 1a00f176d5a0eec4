/*
 * Runs the multi-page flow that pairs a telemetry device: the outer view model keeps one property
 * per step view model, and each step reports back through Next or Previous with its TAG. When the
 * device step finishes, InitMainProcess picks a nested flow from the device model,
 * AssociationProcessSC4Direct or BaseProcess, and later calls are forwarded to it. Each flow
 * decides the next page from device traits such as Bluetooth, live network status, thermostat or
 * beer model, and from the user's company. Creating a step's view model before its page, and
 * nulling it on back, lets GoBackOrCloseProcess decide between a one-page back and closing the
 * whole modal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Models.Api.Subscriptions;
using Telneria.Pages.AssociationProcess.ChangeOwnerStep;
using Telneria.Pages.AssociationProcess.DeviceStep;
using Telneria.Pages.AssociationProcess.DeviceStep.ConnectionStep;
using Telneria.Pages.AssociationProcess.DeviceStep.Reclaim;
using Telneria.Pages.AssociationProcess.DeviceStep.SC4.SideSelection;
using Telneria.Pages.AssociationProcess.EquipmentStep;
using Telneria.Pages.AssociationProcess.LocationStep;
using Telneria.Pages.AssociationProcess.NetworkStatusStep;
using Telneria.Pages.AssociationProcess.ProductsConfigurationStep;
using Telneria.Pages.AssociationProcess.RecapStep;
using Telneria.Pages.AssociationProcess.TestStep;
using Telneria.Pages.AssociationProcess.ThermostatStep;
using Telneria.Pages.Settings.User.SubscriptionsTrial;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;
using Telneria.ViewModels.AssociationProcess.SC4Direct;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    /// <summary>
    /// Serves as the IProcess that step view models talk to until the device step completes, after
    /// which it forwards most calls to MainProcess while still owning navigation, closing and the
    /// shared step view models.
    /// </summary>
    public class AssociationProcessViewModel : BaseViewModel, IProcess
    {
        /// <summary>
        /// Set by the first NavigateProcess call so that only the opening page is pushed modally
        /// and every later page is pushed inside that modal.
        /// </summary>
        bool _hasModalStarted = false;

        #region ViewModel members
        /// <summary>
        /// View model for SC4 device step page
        /// </summary>
        public DeviceStepViewModel DeviceStepViewModel { get; set; }

        /// <summary>
        /// View model for device configuration step page
        /// </summary>
        public ConnectionStepViewModel ConnectionStepViewModel { get; set; }


        /// <summary>
        /// Created only by the SC4Direct flow when the device reports live network status; it is
        /// nulled again when that step goes back.
        /// </summary>
        public NetworkStatusStepViewModel NetworkStatusStepViewModel { get; set; }

        /// <summary>
        /// View model for location step page
        /// </summary>
        public LocationStepViewModel LocationStepViewModel { get; set; }

        /// <summary>
        /// View model for equipment step page
        /// </summary>
        public EquipmentStepViewModel EquipmentStepViewModel { get; set; }

        /// <summary>
        /// View model for SC4Direct side selection step page
        /// </summary>
        public SideSelectionStepViewModel SideSelectionStepViewModel { get; set; }

        /// <summary>
        /// View model for Overinsight device configuration step page
        /// </summary>
        public ProductsConfigurationViewModel ProductsConfigurationViewModel { get; set; }

        /// <summary>
        /// View model for thermostat configuration step page
        /// </summary>
        public ThermostatStepViewModel ThermostatStepViewModel { get; set; }

        /// <summary>
        /// View model for transfer owner configuration step page
        /// </summary>
        public ChangeOwnerViewModel ChangeOwnerViewModel { get; set; }

        /// <summary>
		/// View model for recap page.
		/// </summary>
		public RecapViewModel RecapViewModel { get; set; }

		/// <summary>
        /// View model for subscription trial page
        /// </summary>
        public SubscriptionTrialViewModel SubscriptionTrialViewModel { get; set; }

		/// <summary>
		/// View model for test step page
		/// </summary>
		public TestStepViewModel TestStepViewModel { get; protected set; }

        #endregion

        /// <summary>
        /// Main process to carry out the pairing of the devices
        /// </summary>
        public IProcess MainProcess { get; set; }

        /// <summary>
        /// Reference to the current step
        /// </summary>
        public Mode mode { get; set; }

        /// <summary>
        /// Is the device empty of location information
        /// </summary>
        public bool IsDeviceUninstalledOrLocationDummy =>
            (DeviceStepViewModel.GetResult().DeviceInstallations.Count == 0 || DeviceStepViewModel.GetResult().Location.type.dummy);

        /// <summary>
        /// Init a new mode process
        /// </summary>
        /// <param name="mode"></param>
        public AssociationProcessViewModel(Mode mode, object data = null)
        {
            this.mode = mode;
            // Chooses the first page from the mode. DEFAULT, RECLAIM and MANUFACTURER each build a
            // fresh DeviceStepViewModel and start navigation to their own page. DEVICE_ON shows no
            // page and seeds the device step with data; because of the "as" cast, data that is not
            // a TelemetryDevice leaves the result null.
            switch (mode)
            {
                case Mode.DEFAULT:
                    InitDeviceTask();
                    break;
                case Mode.DEVICE_ON:
                    DeviceStepViewModel = new DeviceStepViewModel(this);
                    DeviceStepViewModel.SetResult(data as TelemetryDevice);
                    break;
                case Mode.RECLAIM:
                    InitReclaimTask();
                    break;
                case Mode.MANUFACTURER:
                    InitSearchDevice();
                    break;
            }
        }

        /// <summary>
        /// The user chooses to close the process
        /// </summary>
        public async Task CloseProcess()
        {
            // Asks the user to confirm through the current page's alert; answering no leaves the
            // process open and does nothing else.
            if (await App.NavigationService.GetCurrentPage().DisplayAlert(TranslationHelper.Translate("generic_sure_to_exit"), "",
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")),
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no"))))
            {
                // The device connection is closed before the modal is popped, so a Bluetooth
                // session opened by the connection step does not outlive the pages that use it.
                await CloseDeviceConnectionIfNeed();
                await App.NavigationService.PopLastModal();
            }
        }

        /// <summary>
        /// Next step is told to the process.
        /// This can be directed to either the {MainProcess} or the FRONT process.
        /// </summary>
        /// <param name="tag"> Tage of the step</param>
        public async Task Next(string tag, bool animated = true)
        {
            // The device step is the point where the flow is chosen, because the chosen model
            // decides which nested process runs. Every later tag goes to the MainProcess picked
            // here, so Next must be called with the device tag before any other tag.
            if (tag.Equals(DeviceStepViewModel.TAG))
            {
                InitMainProcess();
            }

            await MainProcess.Next(tag, true);
        }

        /// <summary>
        /// Previous step is told to the process.
        /// This can be directed to either the {MainProcess} or the FRONT process.
        /// </summary>
        /// <param name="tag"></param>
        public async Task Previous(string tag)
        {
            // Going back from the device step only drops its view model; MainProcess is not
            // consulted and no navigation happens here.
            if (tag.Equals(DeviceStepViewModel.TAG))
            {
                DeviceStepViewModel = null;
            }
            else
            {
                await MainProcess.Previous(tag);
            }
        }

        /// <summary>
        /// Navigate to a new Page.
        /// Modal the first time.
        /// </summary>
        /// <param name="page"></param>
        public async Task NavigateProcess(Page page)
        {
            // Example: the first call pushes the device page as a modal; the next call pushes,
            // say, the location page onto that modal's stack, so PopLastModal later dismisses both
            // together.
            if (_hasModalStarted == false)
            {
                _hasModalStarted = true;
                await App.NavigationService.NavigateModalAsync(page, true);
            }
            else
                await App.NavigationService.NavigateAsync(page, true);
        }

        /// <summary>
        /// Close de device connection if the step if present
        /// </summary>
        private async Task CloseDeviceConnectionIfNeed()
        {
            // A non-null connection step view model is taken as the sign that a Bluetooth
            // connection may be open. Scanning on the device step is stopped before the device is
            // disconnected.
            if (ConnectionStepViewModel != null)
            {
                DeviceStepViewModel.StopScan();
                await ConnectionStepViewModel.DisconnectDevice();
            }
        }

        /// <summary>
        /// Indica si se debe mostrar prevenir el avance para la operación
        /// de cambio de ownership
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public async Task<bool> MustShowChangeOwner(LocationStepViewModel viewModel)
        {
            // A device that is not transferable never triggers the change-owner step, and the
            // location is not fetched in that case.
            if (DeviceStepViewModel.GetResult().Core.transferable == false)
            {
                return false;
            }

            // The location is fetched from the API to learn whether it already has a technician in
            // its hierarchies.
            ApiResponse<Location> locationResponse = await ApiRepository.GetLocation(viewModel.GetResult().guid);
            bool BContainsTechnician = false;

            // When the location request fails, BContainsTechnician stays false, so the failure
            // does not by itself block the change-owner step.
            if (locationResponse.Error == null)
            {
                BContainsTechnician = locationResponse.Response.hierarchies.technician != null;
            }

            // All four conditions must hold: transfer permission, a customer-oriented company, no
            // technician on the location, and the logged user's company owning the device data.
            // Example: a transferable device whose dataOwnerGuid differs from the user's company
            // guid returns false even when the other three pass.
            return PermissionsService.PermitsTransferEntities && Authenticator.Get().LoggedUser.company.IsCustomerOriented() && BContainsTechnician == false &&
                   Authenticator.Get().LoggedUser.company.guid.Equals(DeviceStepViewModel.GetResult().Core.dataOwnerGuid);
        }

        #region Fetch data
        /// <summary>
        /// Contempla la recuperación de datos sí y sólo sí,  los planes del controlador
        /// que se está pareando son del tipo trial.
        /// </summary>
        /// <returns></returns>
        private async Task<List<ServiceInstance>> FetchServiceInstances()
        {
            // Returns null rather than an empty list in every no-trial case, and the callers test
            // for null to choose between the subscription trial page and the recap page.
            string deviceGuid = DeviceStepViewModel.GetResult().Core.guid;
            List<ServiceInstance> servicesInstances = new List<ServiceInstance>();
            
            var response = await ApiRepository.GetDevicePlans(deviceGuid);

            // An API error is treated the same as having no trial plans, so the flow continues to
            // the recap page.
            if (response.Error != null)
            {
                return null;
            }

            ServiceInstance servicesInstance = response.Response;

            // Se devuelve nulo, ya que el controlador no es gestionable por ningún plan
            if (servicesInstance.planOptions == null)
            {
                return null;
            }

            // p.trial es null, verdadero o falso
            List<PlanOption> result = servicesInstance.planOptions.Where(p => p.trial is true).ToList();

            if (result.Count > 0)
            {
                servicesInstances.Add(servicesInstance);
            }

            return servicesInstances.Count > 0 ? servicesInstances : null;
        }
        #endregion

        #region Navigate
        /// <summary>
        /// If the device can be transferred to the customer, show the ChangeOwnerPage,
        /// otherwise show the recap page.
        /// </summary>
        public async Task GoToChangeOwnerOrRecap()
        {
            // Both pages are pushed through NavigateProcess; the change-owner page later advances
            // with its own TAG, which leads to the subscription trial or recap page.
            if (await MustShowChangeOwner(LocationStepViewModel))
            {
                ChangeOwnerViewModel = new ChangeOwnerViewModel(this);
				await NavigateProcess(new ChangeOwnerStepPage(ChangeOwnerViewModel));
				return;

            }

            RecapViewModel = new RecapViewModel(this);
            await NavigateProcess(new RecapStepPage(RecapViewModel));
        }
        #endregion

        #region Init
        /// <summary>
        /// Init the process based on the selected device.
        /// If the device is instance of SC4DirectModel the SC4BaseProcess will be runned.
        /// </summary>
        public void InitMainProcess()
        {
            // SC4Direct models get their own flow, which has no equipment step and uses side
            // selection instead; every other model uses BaseProcess.
            if (DeviceStepViewModel.Device.Core.model.IsDirect)
            {
                MainProcess = new AssociationProcessSC4Direct(this);
            }
            else
            {
                MainProcess = new BaseProcess(this);
            }
        }

        /// <summary>
        /// Each Init method replaces DeviceStepViewModel with a new instance and pushes the page
        /// for its entry mode; in a new process that push is the modal one.
        /// </summary>
        public async Task InitDeviceTask()
        {
            DeviceStepViewModel = new DeviceStepViewModel(this);
            await NavigateProcess(new DeviceStepPage(DeviceStepViewModel));
        }

        public async Task InitSearchDevice()
        {
            DeviceStepViewModel = new DeviceStepViewModel(this);
            await NavigateProcess(new SearchDeviceStepPage(DeviceStepViewModel));
        }

        public async Task InitReclaimTask()
        {
            DeviceStepViewModel = new DeviceStepViewModel(this);
            await NavigateProcess(new ReclaimStepPage(DeviceStepViewModel));
        }

        /// <summary>
        /// Called by BaseProcess after the device step when the firmware type needs a test; the
        /// test page then advances with TestStepViewModel.Tag.
        /// </summary>
        public async Task InitTestStep()
        {
            TestStepViewModel = new TestStepViewModel(this);
            await NavigateProcess(new TestStepPage(TestStepViewModel));
        }
        #endregion

        private async Task GoBackOrCloseProcess()
        {
            // Called after a step's Previous has nulled its own view model. When none of the
            // checked step view models remains, the user is backing out of the first page, so the
            // close confirmation is shown; otherwise only one page is popped.
            if (DeviceStepViewModel == null &&
                TestStepViewModel == null &&
                ConnectionStepViewModel == null &&
                SideSelectionStepViewModel == null &&
                ProductsConfigurationViewModel == null &&
                ThermostatStepViewModel == null &&
                ChangeOwnerViewModel == null &&
                SubscriptionTrialViewModel == null &&
                RecapViewModel == null)
            {
                await CloseProcess();
            }
            else
            {
                await App.NavigationService.GoBack(1);
            }
        }

        private async Task CloseProcessOrReinit()
        {
            // Reached from the recap step. The device connection is closed and the modal dismissed
            // without asking for confirmation.
            await CloseDeviceConnectionIfNeed();
            await App.NavigationService.PopLastModal();

            // In MANUFACTURER mode a new process is built at once; its constructor pushes a fresh
            // search page as a new modal, because the new instance starts with _hasModalStarted
            // false.
            if(Mode.MANUFACTURER.Equals(mode))
            {
                new AssociationProcessViewModel(mode);
            }
        }

        /// <summary>
        /// Flow for SC4Direct models: device, optional connection, optional network status,
        /// location, side selection, then change owner or recap, optional subscription trial and
        /// recap. It holds no step state itself; every step view model lives on Parent.
        /// </summary>
        public class AssociationProcessSC4Direct : IProcess
        {
            public AssociationProcessSC4Direct(AssociationProcessViewModel parent)
            {
                Parent = parent;
            }

            public AssociationProcessViewModel Parent { get; set; }

            public async Task Next(string tag, bool animated = true)
            {

                if (tag.Equals(DeviceStepViewModel.TAG))
                {
                    await StartDeviceConnectionOrSkipIt();
                }
                else if (tag.Equals(ConnectionStepViewModel.TAG))
                {
                    // Devices with live network status show the network status page between
                    // connection and location; the others go straight to the location step.
                    if (Parent.DeviceStepViewModel.GetResult().Core.HasLiveNetworkStatus())
                    {
                        Parent.NetworkStatusStepViewModel = new NetworkStatusStepViewModel(this.Parent);
                        await Parent.NavigateProcess(new NetworkStatusStep(Parent.NetworkStatusStepViewModel));
                    }
                    else
                    {
                        await StartLocationTask();
                    }
                }
                else if (tag.Equals(NetworkStatusStepViewModel.TAG))
                {
                    await StartLocationTask();
                }
                else if (tag.Equals(LocationStepViewModel.TAG))
                {
                    /*
                        * El modelo SC4Direct no tiene un paso de equipamiento, por lo que está en este método.
                        * Al reemplazar el paso de la vista EquipmentStepPage y añadir el paso para SC4Direct se
                        * evita comprometer la funcionalidad del procesos base.
                        */
                    Parent.SideSelectionStepViewModel = new SideSelectionStepViewModel(Parent, Parent.DeviceStepViewModel.GetResult());

                    // A device with no installations reaches side selection through
                    // NavigateAsyncWithClear instead of NavigateProcess; an installed device
                    // pushes the page on the modal stack as usual.
                    if (Parent.DeviceStepViewModel.GetResult().DeviceInstallations.Count == 0)
                    {
                        await App.NavigationService.NavigateAsyncWithClear(new SideSelectionStepPage(Parent.SideSelectionStepViewModel), true, false);
                    }
                    else
                    {
                        await Parent.NavigateProcess(new SideSelectionStepPage(Parent.SideSelectionStepViewModel));
                    }
                }
                else if (tag.Equals(SideSelectionStepViewModel.TAG))
                {
                    await Parent.GoToChangeOwnerOrRecap();
                }
                else if (tag.Equals(ChangeOwnerViewModel.TAG))
                {
                    List<ServiceInstance> serviceInstances = null;

                    // When the owner was changed, no plans are fetched, serviceInstances stays
                    // null and the flow goes straight to the recap page.
                    if (!Parent.ChangeOwnerViewModel.OwnerChanged)
                    {
                        serviceInstances = await Parent.FetchServiceInstances();
                    }

                    if (serviceInstances != null)
                    {
                        Parent.SubscriptionTrialViewModel = new SubscriptionTrialViewModel(serviceInstances, Parent);
                        await Parent.NavigateProcess(new SubscriptionTrialPage(Parent.SubscriptionTrialViewModel));
                    }
                    else
                    {
                        Parent.RecapViewModel = new RecapViewModel(Parent);
                        await Parent.NavigateProcess(new RecapStepPage(Parent.RecapViewModel));
                    }
                }
                else if (tag.Equals(SubscriptionTrialViewModel.TAG))
                {
                    Parent.RecapViewModel = new RecapViewModel(Parent);
                    await Parent.NavigateProcess(new RecapStepPage(Parent.RecapViewModel));
                }
                else if (tag.Equals(RecapViewModel.TAG))
                {
                    // Recap is the last step: finishing it closes the process and, in MANUFACTURER
                    // mode, reopens the search page.
                    await Parent.CloseProcessOrReinit();
                }
            }

            public async Task Previous(string tag)
            {
                // Each branch drops the view model of the step being left so that
                // GoBackOrCloseProcess sees the right state. The connection step also disconnects
                // the device first, because nulling the view model alone would leave the
                // connection open.
                if (tag.Equals(ConnectionStepViewModel.TAG))
                {
                    await Parent.ConnectionStepViewModel.DisconnectDevice();
                    Parent.ConnectionStepViewModel = null;
                }
				else if (tag.Equals(NetworkStatusStepViewModel.TAG))
				{
					Parent.NetworkStatusStepViewModel = null;
				}
				else if (tag.Equals(LocationStepViewModel.TAG))
                {
                    this.Parent.LocationStepViewModel = null;
                }
                else if (tag.Equals(SideSelectionStepViewModel.TAG))
                {
                    Parent.SideSelectionStepViewModel = null;
                }
                else if (tag.Equals(ChangeOwnerViewModel.TAG))
                {
                    Parent.ChangeOwnerViewModel = null;
                }
                else if (tag.Equals(RecapViewModel.TAG))
                {
                    Parent.RecapViewModel = null;
                }

                await Parent.GoBackOrCloseProcess();
            }

            public async Task CloseProcess()
            {
                await Parent.CloseProcess();
            }

            private async Task StartDeviceConnectionOrSkipIt()
            {
                // Devices without Bluetooth skip the connection step and the network status check,
                // going directly to the location step.
                if (Parent.DeviceStepViewModel.GetResult().Core.hasBluetooth)
                {
                    Parent.ConnectionStepViewModel = new ConnectionStepViewModel(Parent);
                    await Parent.NavigateProcess(new ConnectionStepPage(Parent.ConnectionStepViewModel));
                }
                else
                {
                    await StartLocationTask();
                }
            }

            private async Task StartLocationTask()
            {
                // Unlike BaseProcess, no list of locations is passed here; the location search
                // runs with an empty query before the decision below.
                Parent.LocationStepViewModel = new LocationStepViewModel(this, Parent.DeviceStepViewModel.Device.Core, null);
                await Parent.LocationStepViewModel.SearchLocation(string.Empty, Parent.LocationStepViewModel.getRequestId());

                // The location page is shown only when the device has no installations or its
                // location type is dummy. Otherwise the device's current location is handed to
                // SetResult, and the user never sees the page.
                if (Parent.IsDeviceUninstalledOrLocationDummy)
                {
                    await Parent.NavigateProcess(new LocationStepPage(Parent.LocationStepViewModel));
                }
                else
                {
                    await Parent.LocationStepViewModel.SetResult(Parent.DeviceStepViewModel.GetResult().Location);
                }
            }
        }

        /// <summary>
        /// Flow for all non-SC4Direct models: device, optional test, optional connection and
        /// network status, location, equipment, optional products configuration and thermostat,
        /// then change owner or recap, optional subscription trial and recap.
        /// </summary>
        public class BaseProcess : IProcess
        {
            /// <summary>
            /// Both flags record the manufacturer checks made when the location and equipment steps
            /// start; they are assigned inside the if conditions below.
            /// </summary>
            public bool _isEquipmentStepSkipped = false;
            public bool _isLocationStepSkipped = false;

            public BaseProcess(AssociationProcessViewModel parent)
            {
                Parent = parent;
            }

            public AssociationProcessViewModel Parent { get; set; }

            public async Task Next(string tag, bool animated = true)
            {
                if (tag.Equals(DeviceStepViewModel.TAG))
                {
                    // The test step appears only when TestStepViewModel.ShouldAppear accepts the
                    // device's firmware type guid; otherwise the flow goes to the connection or
                    // location step as if the test had passed.
                    if (TestStepViewModel.ShouldAppear(Parent.DeviceStepViewModel.GetResult().Core.firmware.typeGuid))
                    {
                        await Parent.InitTestStep();
                    }
                    else
                    {
                        await StartDeviceConnectionOrSkipIt();
                    }
                }
                else if (tag == TestStepViewModel.Tag)
                {
                    await StartDeviceConnectionOrSkipIt();
                }
                else if (tag.Equals(ConnectionStepViewModel.TAG))
                {
                    if (Parent.DeviceStepViewModel.GetResult().Core.HasLiveNetworkStatus())
                    {
                        // The network status view model is passed straight to its page here, so
                        // this step's view model is not kept on Parent.
                        await Parent.NavigateProcess(new NetworkStatusStep(new NetworkStatusStepViewModel(this.Parent)));
                    }
                    else
                    {
                        await StartLocationTask();
                    }
                }
                else if (tag.Equals(NetworkStatusStepViewModel.TAG))
                {
                    await StartLocationTask();
                }
                else if (tag.Equals(LocationStepViewModel.TAG))
                {
                    // Builds the equipment already linked to the device from its installations; a
                    // null installation list yields an empty list.
                    List <EquipmentCore> mEquipmentList = new List<EquipmentCore>();
                    if (Parent.DeviceStepViewModel.Device.DeviceInstallations != null)
                    {
                        foreach (var deviceInstallation in Parent.DeviceStepViewModel.Device.DeviceInstallations)
                        {
                            mEquipmentList.Add(deviceInstallation.equipment);
                        }
                    }
                    Parent.EquipmentStepViewModel = new EquipmentStepViewModel(this, Parent.DeviceStepViewModel.GetResult().Core, 
                        Parent.LocationStepViewModel.GetResult(), mEquipmentList);

                    // Equipment models are loaded before the page is pushed, so the page opens
                    // with them available.
                    await Parent.EquipmentStepViewModel.LoadEquipmentModels();

                    // The assignment stores the manufacturer check in _isEquipmentStepSkipped and
                    // branches on it: manufacturers get the create-equipment page, other companies
                    // the equipment selection page.
                    if (_isEquipmentStepSkipped = Authenticator.Get().LoggedUser.company.IsManufacturer())
                    {
                        await Parent.NavigateProcess(new CreateEquipmentStepPage(Parent.EquipmentStepViewModel));
                    }
                    else
                    {
                        await Parent.NavigateProcess(new EquipmentStepPage(Parent.EquipmentStepViewModel));
                    }
                }
                else if (tag.Equals(EquipmentStepViewModel.TAG))
                {
                    // IsAllRefreshing is set on the location step for the length of the branch
                    // choice and navigation below, and is reset once the next page has been
                    // pushed.
                    Parent.LocationStepViewModel.IsAllRefreshing = true;

					// Beer models go through products configuration first; thermostat models
					// otherwise go straight to the thermostat step; all others go to change owner
					// or recap.
					if (Parent.DeviceStepViewModel.GetResult().Core.model.IsSc4Beer)
                    {
                        Parent.ProductsConfigurationViewModel = new ProductsConfigurationViewModel(Parent, 
                            Parent.EquipmentStepViewModel.GetResult(), null);

                        await Parent.NavigateProcess(new ProductsConfigurationStepPage(Parent.ProductsConfigurationViewModel));
                    }
                    else if (Parent.DeviceStepViewModel.GetResult().Core.HasThermostat())
                    {
                        Parent.ThermostatStepViewModel = new ThermostatStepViewModel(Parent);
                        await Parent.NavigateProcess(new ThermostatStepPage(Parent.ThermostatStepViewModel));
                    }
                    else
                    {
                        await Parent.GoToChangeOwnerOrRecap();
                    }

					Parent.LocationStepViewModel.IsAllRefreshing = false;
				}
                else if (tag.Equals(ProductsConfigurationViewModel.TAG))
                {
                    // After products configuration, a device with a thermostat still gets the
                    // thermostat step before change owner or recap.
                    if (Parent.DeviceStepViewModel.GetResult().Core.HasThermostat())
                    {
                        Parent.ThermostatStepViewModel = new ThermostatStepViewModel(Parent);
                        await Parent.NavigateProcess(new ThermostatStepPage(Parent.ThermostatStepViewModel));
                    }
                    else
                    {
                        Parent.GoToChangeOwnerOrRecap();
                    }
                }
                else if (tag.Equals(ThermostatStepViewModel.TAG))
                {
                    Parent.GoToChangeOwnerOrRecap();
                }
                else if (tag.Equals(ChangeOwnerViewModel.TAG))
                {
                    List<ServiceInstance> serviceInstances = null;

                    if (!Parent.ChangeOwnerViewModel.OwnerChanged)
                    {
                        serviceInstances = await Parent.FetchServiceInstances();
                    }

                    if (serviceInstances != null)
                    {
                        Parent.SubscriptionTrialViewModel = new SubscriptionTrialViewModel(serviceInstances, Parent);
                        await Parent.NavigateProcess(new SubscriptionTrialPage(Parent.SubscriptionTrialViewModel));
                    }
                    else
                    {
                        Parent.RecapViewModel = new RecapViewModel(Parent);
                        await Parent.NavigateProcess(new RecapStepPage(Parent.RecapViewModel));
                    }
                }
                else if (tag.Equals(SubscriptionTrialViewModel.TAG))
                {
                    Parent.RecapViewModel = new RecapViewModel(Parent);
                    await Parent.NavigateProcess(new RecapStepPage(Parent.RecapViewModel));
                }
                else if (tag.Equals(RecapViewModel.TAG))
                {
                    await Parent.CloseProcessOrReinit();
                }
            }

            public async Task Previous(string tag)
            {
                // Going back from location also drops the equipment step view model, and going
                // back from the thermostat step calls Clear before dropping its view model.
                if (tag == TestStepViewModel.Tag)
                {
                    Parent.TestStepViewModel = null;
                }
                else if (tag.Equals(ConnectionStepViewModel.TAG))
                {
                    await Parent.ConnectionStepViewModel.DisconnectDevice();
                    Parent.ConnectionStepViewModel = null;
                }
                else if (tag.Equals(LocationStepViewModel.TAG))
                {
                    Parent.LocationStepViewModel = null;
                    Parent.EquipmentStepViewModel = null;
                }
                else if (tag.Equals(EquipmentStepViewModel.TAG))
                {
                    Parent.EquipmentStepViewModel = null;
                }
                else if (tag.Equals(ThermostatStepViewModel.TAG))
                {
                    Parent.ThermostatStepViewModel.Clear();
                    Parent.ThermostatStepViewModel = null;
                }
                else if (tag.Equals(ChangeOwnerViewModel.TAG))
                {
                    Parent.ChangeOwnerViewModel = null;
                }
                else if (tag.Equals(SubscriptionTrialViewModel.TAG))
                {
                    Parent.SubscriptionTrialViewModel = null;
                }
                else if (tag.Equals(RecapViewModel.TAG))
                {
                    Parent.RecapViewModel = null;
                }

                await Parent.GoBackOrCloseProcess();
            }

            public async Task CloseProcess()
            {
                await Parent.CloseProcess();
            }

            #region Codigo de Activado de pasos
            /// <summary>
            /// Same rule as in the SC4Direct flow: only devices with Bluetooth see the connection
            /// page.
            /// </summary>
            private async Task StartDeviceConnectionOrSkipIt()
            {
                if (Parent.DeviceStepViewModel.GetResult().Core.hasBluetooth)
                {
                    Parent.ConnectionStepViewModel = new ConnectionStepViewModel(Parent);
                    await Parent.NavigateProcess(new ConnectionStepPage(Parent.ConnectionStepViewModel));
                }
                else
                {
                    await StartLocationTask();
                }
            }

            private async Task StartLocationTask()
            {
                // The device's current location is passed in as the only entry of the initial
                // list, and after the search it is assigned to Location as well.
                Parent.LocationStepViewModel = new LocationStepViewModel(this, Parent.DeviceStepViewModel.Device.Core, new List<LocationCore>() { Parent.DeviceStepViewModel.GetResult().Location });
                await Parent.LocationStepViewModel.SearchLocation(string.Empty, Parent.LocationStepViewModel.getRequestId());
                Parent.LocationStepViewModel.Location = Parent.DeviceStepViewModel.GetResult().Location;
                // Because "=" binds last, the flag gets the whole "&&" result. Example: a
                // manufacturer whose search returns exactly one location gets it selected
                // automatically and never sees the page; with two locations, or for any other
                // company, the location page is shown.
                if (_isLocationStepSkipped = Authenticator.Get().LoggedUser.company.IsManufacturer() && Parent.LocationStepViewModel.LocationList.Count == 1)
                {
                    Parent.LocationStepViewModel.SetResult(Parent.LocationStepViewModel.LocationList[0].core);
                }
                else
                {
                    await Parent.NavigateProcess(new LocationStepPage(Parent.LocationStepViewModel));
                }
            }

            public async Task<bool> InstallEquipmentInLocation()
            {
                // Places the chosen equipment at the chosen location, stamped with the current
                // local time in ISO 8601 zoned form, with moveLinked set to true.
                var equipmentForm = new EquipmentInstallationCreation()
                {
                    locationGuid = Parent.LocationStepViewModel.GetResult().guid,
                    moveLinked = true,
                    installationDate = DateUtils.ToIso8601Zoned(System.DateTime.Now)
                };

                var response = await ApiRepository.PutEquipmentInstallation(Parent.EquipmentStepViewModel.GetResult().guid, equipmentForm);
                // Only success or failure is reported; the API error itself is not passed to the
                // caller.
                return response.Error == null;
            }

            public async Task<bool> InstallDeviceInEquipment()
            {
                // Installs the device on the chosen equipment with forceReplacement set to true
                // and the current local time; it returns true when the API reports no error.
                var installationForm = new TelemetryDeviceInstallationsCreation()
                {
                    equipmentGuid = Parent.EquipmentStepViewModel.GetResult().guid,
                    forceReplacement = true,
                    installationDate = DateUtils.ToIso8601Zoned(System.DateTime.Now)
                };

                var response = await ApiRepository.PutDeviceInstallation(Parent.DeviceStepViewModel.GetResult().Core.guid, installationForm);

                return response.Error == null;
            }
            #endregion
        }

        /// <summary>
        /// Entry modes read by the constructor switch; MANUFACTURER is also the one mode that
        /// CloseProcessOrReinit restarts after the recap step.
        /// </summary>
        public enum Mode
        {
            DEFAULT,
            DEVICE_ON,
            RECLAIM,
            MANUFACTURER
        }
    }
}
