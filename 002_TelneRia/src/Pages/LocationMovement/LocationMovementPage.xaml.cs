/*
 * Shows one step of a location movement process, bound to a view model that supplies the equipment
 * list and the next-step action. The constructor builds the XAML and then starts an asynchronous
 * load that fills the layout with at most five equipment cards plus one overflow card. The arrow
 * animation runs only between appearing and disappearing. On-screen back, next and close taps pass
 * through a double-click guard, while the hardware back button skips that guard.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Telneria.ViewModels.LocationMovementProcess;
using Telneria.Helpers;


namespace Telneria.Pages.LocationMovement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationMovementPage : ContentPage
    {
        private readonly MovementPageViewModel _model;

        public LocationMovementPage(MovementPageViewModel model)
        {
            _model = model;
            // The view model becomes the binding context before InitializeComponent runs, so the
            // XAML bindings resolve against it when they are created.
            BindingContext = _model;

            _model.CurrentPageState.SetSuccess();
            InitializeComponent();

            // Called without awaiting, so the constructor returns before the equipment loads, and
            // the layout is filled once the fetch completes.
            BuildEquipments();
        }

        /// <summary>
        /// The arrows move only while the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnimatedArrows.StartLoopAnimation();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AnimatedArrows.StopLoopAnimation();
        }

        private async void BuildEquipments()
        {
            await _model.FetchEquipments();

            // Clearing first means that running this again replaces the cards instead of adding
            // duplicates.
            EquipmentLayout.Children.Clear();
            for (int i = 0; i < _model.Equipments.Count; i++)
            {
                // Only the first five equipments get their own card. When there are more, a sixth
                // card shows the remaining count, so eight equipments give five named cards and
                // one card formatted with 3. With exactly five, the loop ends before this branch
                // runs and no overflow card appears.
                if (i == 5)
                {
                    EquipmentLayout.Children.Add(new EquipmentCard(string.Format(TranslationHelper.Translate("numeric_more"), _model.Equipments.Count - 5)));
                    break;
                }

                EquipmentLayout.Children.Add(new EquipmentCard(_model.Equipments[i].BaseDisplayName, _model.Equipments[i].EquipmentTypeImageSource));
            }
        }

        private void OnBack(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.GoBack();
            });
        }

        private void OnNext(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.Next();
            });
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.PopLastModal();
            });
        }



        private void OnBackButtonPressed(object sender, EventArgs e)
        {            
            App.NavigationService.GoBack();
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressed(null, null);
            // Returning true stops the platform's default pop, so the navigation service alone
            // handles hardware back.
            return true;
        }




        // Card with equipment name and equipment type icon inside it
        class EquipmentCard : Frame
        {
            public EquipmentCard(string name, string equipmentTypeImageSource = "")
            {
                HasShadow = false;
                Style = (Style)Styles.GeneralDevicesStyle.SharedInstance["BaseCardView"];
                Padding = new Thickness(1, 5, 5, 5);
                HeightRequest = 60;
                WidthRequest = 200;

                // An empty image source, which is the default used by the overflow card, gives a
                // centred text-only card. Otherwise the card shows the icon beside a name label
                // limited to two lines.
                if (equipmentTypeImageSource.Equals(string.Empty))
                {
                    var label = new Label() { Text = name, VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center };
                    label.Style = (Style)Styles.GeneralDevicesStyle.SharedInstance["ContentStyle"];
                    Content = label;
                }
                else
                {
                    Content = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 80,

                        Children =
                        {
                            new Image { Source = equipmentTypeImageSource, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest=60, WidthRequest = 30},
                            new Label {  HorizontalOptions = LayoutOptions.Center, Text = name, VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, MaxLines = 2, HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center, Style = (Style)Styles.GeneralDevicesStyle.SharedInstance["ContentStyle"] }
                        }
                    };
                }
            }
        }
    }
}
