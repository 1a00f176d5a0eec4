/*
 * Builds the association process's recap screen from the results held by earlier steps of the view
 * model's process: the active subscription, the associated equipment and, for some device models,
 * a product widget per dispenser. The constructor binds the view model, loads the XAML, then fills
 * the containers it declares. The close, back and payment-modification handlers all go through
 * CommonHelper.ManageDoubleClick and then call into the process object to leave the page.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels.AssociationProcess;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.RecapStep
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecapStepPage : ContentPage
    {
        public RecapViewModel ViewModel { get; set; }

        public RecapStepPage(RecapViewModel recapViewModel)
        {
            // The view model is bound before InitializeComponent so XAML bindings resolve on load,
            // and the Build methods below rely on ViewModel already being set.
            BindingContext = ViewModel = recapViewModel;
            InitializeComponent();
            // This call is not awaited, so the constructor finishes first and the subscription
            // section appears only once retrieval completes.
            BuildSubscriptionsList();
            BuildEquipmentList();
            BuildProductRecap();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        private void BuildProductRecap()
        {
            // Products are shown only when the device model reports IsSc4Beer and a products
            // configuration step exists.
            if (ViewModel.Process.DeviceStepViewModel.GetResult().Core.model.IsSc4Beer && ViewModel.Process.ProductsConfigurationViewModel != null)
            {
                Planogram planogram = ViewModel.Process.ProductsConfigurationViewModel.Planogram;

                foreach (var dispenser in planogram.dispensers)
                {
                    // One widget is added for each dispenser in the planogram, in the planogram's
                    // order.
                    ProductsContainer.Children.Add(new ProductsWidgetTmp(planogram, dispenser, 
                        () => 
                        {
                          
                        }));
                }
            }
        }

        private void BuildEquipmentList()
        {
            var stack = new StackLayout();

            // When a side selection step exists, each associated equipment gets its own row;
            // otherwise the equipment step supplies exactly one row.
            if (ViewModel.Process.SideSelectionStepViewModel != null)
            {
                foreach (var equipment in ViewModel.Process.SideSelectionStepViewModel.GetResult().AssociatedEquipment)
                {
                    stack.Children.Add(GetEquipmentLayout(equipment.core));
                }
            }
            else
            {
                stack.Children.Add(GetEquipmentLayout(ViewModel.Process.EquipmentStepViewModel.GetResult()));
            }

            EquipmentContainer.Children.Add(stack);
        }

        private async void BuildSubscriptionsList()
        {
            await ViewModel.RetrieveSubscription(ViewModel.Process.DeviceStepViewModel.Device.Core.guid);

            // With no subscriptions, SubscriptionsLayout is left unchanged.
            if (!ViewModel.HasSubscriptions) return;

            SubscriptionsLayout.Children.Add(new SubscriptionSection(ViewModel.ActivePlan));
        }

        private View GetEquipmentLayout(Models.Api.EquipmentModels.EquipmentCore equipment)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var img = new Image
            {
                Source = "ic_equipment_void_one",
            };
            // The icon is fixed at 25 by 25 units.
            img.WidthRequest = img.HeightRequest = 25;

            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Text = equipment.model.type + ": " + equipment.BaseDisplayName,
                Style = Telneria.Styles.GeneralDevicesStyle.SharedInstance.GetStyle("ContentStyle"),
            };

            layout.Children.Add(img);
            layout.Children.Add(label);

            return layout;
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () => {
                await ViewModel.Process.CloseProcess();
            });
        }
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => {
                ViewModel.Process.Previous(RecapViewModel.TAG);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true suppresses the default page pop, so the hardware back button follows
            // the same process navigation as the on-screen button.
            OnBackButtonPressed(null, null);
            return true;
        }

        private void OnModifyPaymentSystem(object sender, EventArgs e)
        {
            // Modifying the payment system navigates back with the same tag as the back button.
            CommonHelper.ManageDoubleClick(() => {
                ViewModel.Process.Previous(RecapViewModel.TAG);
            });
        }
    }
}
