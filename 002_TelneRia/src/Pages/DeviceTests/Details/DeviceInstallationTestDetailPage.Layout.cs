/*
 * Builds the installation test page in code, with loading, error and success panels shown by
 * view-model flags.
 */
using Telneria.Converters;
using Telneria.Helpers;
using Telneria.Templates;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.DeviceTests.Details
{
    public partial class DeviceInstallationTestDetailPage : ContentPage
    {
        private StackLayout DotsView;
        /// <summary>
        /// Created hidden, holding the empty horizontal DotsView inside a scroll view.
        /// </summary>
        private GalmevexCard DotsCard;

        public DeviceInstallationTestDetailPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            string Translate(string key) => (string)((IMarkupExtension)new TranslationHelper { Text = key }).ProvideValue(null);
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            BackgroundColor = Color.WhiteSmoke;

            NavigationPage.SetTitleView(this, new Label
            {
                Text = Translate("installation_test"),
                Style = Resource<Style>("NavTitleStyle")
            });

            var rootLayout = new StackLayout();

            // Loading state
            var loadingLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            loadingLayout.SetBinding(IsVisibleProperty, "IsLoading");
            loadingLayout.Children.Add(new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsEnabled = true
            });
            rootLayout.Children.Add(loadingLayout);

            // Error state
            var errorLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            errorLayout.SetBinding(IsVisibleProperty, "IsError");
            errorLayout.Children.Add(new MissingConnectionRibbon());
            rootLayout.Children.Add(errorLayout);

            // Success state
            var successLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            successLayout.SetBinding(IsVisibleProperty, "IsSuccess");

            // Device card
            var deviceImage = new Image { Margin = new Thickness(10) };
            deviceImage.SetBinding(Image.SourceProperty, "DeviceImage");

            var deviceNameLabel = new Label
            {
                FontSize = 18,
                Style = Resource<Style>("ContentStyle.Bold")
            };
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");

            var performedOnLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            performedOnLayout.Children.Add(new Label
            {
                FontSize = 13,
                TextColor = Resource<Color>("DorreviaGrey"),
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("performed_on")
            });
            var dateLabel = new Label
            {
                FontSize = 13,
                Style = Resource<Style>("ContentStyle.Bold")
            };
            dateLabel.SetBinding(Label.TextProperty, "Date");
            performedOnLayout.Children.Add(dateLabel);

            var equipmentLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            equipmentLayout.Children.Add(new Label
            {
                FontSize = 13,
                TextColor = Resource<Color>("DorreviaGrey"),
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("on_equipment")
            });
            var componentCodeLabel = new Label
            {
                FontSize = 13,
                Style = Resource<Style>("ContentStyle.Bold")
            };
            componentCodeLabel.SetBinding(Label.TextProperty, "Data.ComponentCode");
            equipmentLayout.Children.Add(componentCodeLabel);

            var deviceInfoLayout = new StackLayout { Spacing = 0 };
            deviceInfoLayout.Children.Add(deviceNameLabel);
            deviceInfoLayout.Children.Add(performedOnLayout);
            deviceInfoLayout.Children.Add(equipmentLayout);

            var deviceHeaderLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            deviceHeaderLayout.Children.Add(deviceImage);
            deviceHeaderLayout.Children.Add(deviceInfoLayout);

            var deviceCardLayout = new StackLayout { Spacing = 10 };
            deviceCardLayout.Children.Add(deviceHeaderLayout);

            successLayout.Children.Add(new GalmevexCard
            {
                Margin = new Thickness(0),
                Padding = new Thickness(20),
                CornerRadius = 0f,
                HasShadow = true,
                Content = deviceCardLayout
            });

            // Result card
            var resultLayout = new StackLayout { Spacing = 0 };
            resultLayout.Children.Add(new Label
            {
                FontSize = 13,
                TextColor = Resource<Color>("DorreviaGrey"),
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("generic_result")
            });
            var resultLabel = new Label { FontSize = 16 };
            resultLabel.SetBinding(Label.TextColorProperty, "ResultColor");
            resultLabel.Style = Resource<Style>("ContentStyle.Bold");
            resultLabel.SetBinding(Label.TextProperty, "Data.Result.Description");
            resultLayout.Children.Add(resultLabel);

            var suggestionLayout = new StackLayout { Spacing = 0 };
            suggestionLayout.SetBinding(IsVisibleProperty, new Binding("Data.Passed", converter: new NegateBooleanConverter()));
            suggestionLayout.Children.Add(new Label
            {
                FontSize = 13,
                TextColor = Resource<Color>("DorreviaGrey"),
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("test_suggestion")
            });
            var solutionLabel = new Label
            {
                FontSize = 16,
                Style = Resource<Style>("ContentStyle.Bold")
            };
            solutionLabel.SetBinding(Label.TextProperty, "Data.Result.SolutionDescription");
            suggestionLayout.Children.Add(solutionLabel);

            var resultCardLayout = new StackLayout();
            resultCardLayout.Children.Add(resultLayout);
            resultCardLayout.Children.Add(suggestionLayout);

            successLayout.Children.Add(new GalmevexCard
            {
                Padding = new Thickness(20),
                HasShadow = true,
                Content = resultCardLayout
            });

            // Flowmeter test card
            DotsView = new StackLayout { Orientation = StackOrientation.Horizontal };

            var dotsCardLayout = new StackLayout();
            dotsCardLayout.Children.Add(new Label
            {
                FontSize = 13,
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("flowmeters_test")
            });
            dotsCardLayout.Children.Add(new ScrollView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Content = DotsView
            });

            DotsCard = new GalmevexCard
            {
                IsVisible = false,
                Padding = new Thickness(20),
                Content = dotsCardLayout
            };
            successLayout.Children.Add(DotsCard);

            // Certification
            var certificationLayout = new StackLayout();
            certificationLayout.SetBinding(IsVisibleProperty, "Data.Passed");

            var certificationDetailsLayout = new StackLayout();
            certificationDetailsLayout.Children.Add(new Label
            {
                FontSize = 18,
                TextColor = Resource<Color>("Red5"),
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("test_certification")
            });

            var testerLayout = new StackLayout { Spacing = 0 };
            testerLayout.Children.Add(new Label
            {
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("tester")
            });
            var testerLabel = new Label { Style = Resource<Style>("ContentStyle.Bold") };
            testerLabel.SetBinding(Label.TextProperty, "Data.CertifiedByUser");
            testerLayout.Children.Add(testerLabel);
            certificationDetailsLayout.Children.Add(testerLayout);

            var certificationDateLayout = new StackLayout { Spacing = 0 };
            certificationDateLayout.Children.Add(new Label
            {
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("certification_date")
            });
            var certificationDateLabel = new Label { Style = Resource<Style>("ContentStyle.Bold") };
            certificationDateLabel.SetBinding(Label.TextProperty, "CertificationDate");
            certificationDateLayout.Children.Add(certificationDateLabel);
            certificationDetailsLayout.Children.Add(certificationDateLayout);

            var certificateCodeLayout = new StackLayout { Spacing = 0 };
            certificateCodeLayout.Children.Add(new Label
            {
                Style = Resource<Style>("ContentStyle"),
                Text = Translate("certificate_code")
            });
            var certificateCodeLabel = new Label { Style = Resource<Style>("ContentStyle.Bold") };
            certificateCodeLabel.SetBinding(Label.TextProperty, "Certification.CertificationHash");
            certificateCodeLayout.Children.Add(certificateCodeLabel);
            certificationDetailsLayout.Children.Add(certificateCodeLayout);

            var certificationCardLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            certificationCardLayout.Children.Add(new BoxView
            {
                BackgroundColor = Resource<Color>("DorreviaGrey"),
                WidthRequest = 3,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            certificationCardLayout.Children.Add(certificationDetailsLayout);

            var certificationCard = new GalmevexCard
            {
                Padding = new Thickness(20),
                HasShadow = true,
                Content = certificationCardLayout
            };
            certificationCard.SetBinding(IsVisibleProperty, "Data.Certified");
            certificationLayout.Children.Add(certificationCard);

            var certifyButton = new Button { Margin = new Thickness(30) };
            certifyButton.SetBinding(IsVisibleProperty, new Binding("Data.Certified", converter: new NegateBooleanConverter()));
            certifyButton.Text = Translate("certify_test");
            certifyButton.Clicked += OnCertificationRequested;
            certificationLayout.Children.Add(certifyButton);

            successLayout.Children.Add(certificationLayout);
            rootLayout.Children.Add(successLayout);

            Content = rootLayout;
        }
    }
}
