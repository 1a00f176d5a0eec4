/*
 * Builds the HACCP configuration screen in code, with no XAML. A loading block, an error label and
 * the main form are shown or hidden by the IsLoading, IsError and IsSuccess bindings. The form
 * binds content type, min and max temperature, the bounds warning and the defrost choice to the
 * binding context by property name. Picker and button events go to handlers.
 */
using Telneria.Helpers;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpConfiguration
{
    public partial class HaccpConfigurationPage : ContentPage
    {
        private Label SavingLabel;
        private Label SubTitle;
        private Picker ContentTypePicker;
        private Label TresholdsLabel;
        private StackLayout EntriesLayout;
        private SfNumericTextBox MinTempEntry;
        private Label MinTempUnit;
        private SfNumericTextBox MaxTempEntry;
        private Label MaxTempUnit;
        private Label BoundsWarnLabel;
        private HaccpConfigurationScrollBar ScrollBar;
        private Label DefrostLabel;
        private Button SaveButton;

        public HaccpConfigurationPage()
        {
            InitializeComponent();
        }

        private static string Translate(string key)
        {
            // Runs the TranslationHelper markup extension directly with a null service provider to
            // get the translated string for key.
            return (string)((IMarkupExtension)new TranslationHelper { Text = key }).ProvideValue(null);
        }

        private static T Resource<T>(string key)
        {
            // The cast throws if the application resource under key is not a T.
            return (T)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            var rootLayout = new StackLayout
            {
                Margin = new Thickness(16, 0, 16, 20)
            };

            // Loading indicator
            var loadingLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingLayout.Children.Add(activityIndicator);

            SavingLabel = new Label
            {
                IsVisible = false,
                Text = Translate("generic_saving")
            };
            loadingLayout.Children.Add(SavingLabel);
            rootLayout.Children.Add(loadingLayout);

            // Error message
            var errorLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = Translate("generic_unexpected_error")
            };
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, "IsError");
            rootLayout.Children.Add(errorLabel);

            // Main content
            var contentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 20,
                Margin = new Thickness(30, 0, 30, 0)
            };
            contentLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSuccess");

            var titleLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 20)
            };

            var titleLabel = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                FontSize = 30,
                TextColor = Color.FromRgb(96, 96, 96),
                Text = Translate("haccp_configuration_title")
            };
            titleLayout.Children.Add(titleLabel);

            SubTitle = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                FontSize = 15
            };
            titleLayout.Children.Add(SubTitle);
            contentLayout.Children.Add(titleLayout);

            var scrollView = new ScrollView();
            var scrollLayout = new StackLayout
            {
                Spacing = 20
            };

            // Content type
            var contentTypeLayout = new StackLayout();

            var contentTypeLabel = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                TextColor = Resource<Color>("Red5"),
                Text = Translate("generic_content_type_all_caps")
            };
            contentTypeLayout.Children.Add(contentTypeLabel);

            ContentTypePicker = new Picker
            {
                FontSize = 15,
                TextColor = Resource<Color>("Grey1")
            };
            ContentTypePicker.SetBinding(Picker.SelectedIndexProperty, "SelectedContentTypeIndex");
            ContentTypePicker.SelectedIndexChanged += OnContentTypeSelected;
            contentTypeLayout.Children.Add(ContentTypePicker);
            scrollLayout.Children.Add(contentTypeLayout);

            // Temperature thresholds
            var thresholdsLayout = new StackLayout();

            TresholdsLabel = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                TextColor = Resource<Color>("Red5"),
                Text = Translate("generic_storage_temperature_tresholds")
            };
            thresholdsLayout.Children.Add(TresholdsLabel);

            EntriesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            var minLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal
            };

            var minInputLayout = new SfTextInputLayout
            {
                ContainerType = ContainerType.Filled,
                FocusedColor = Resource<Color>("Accent")
            };
            minInputLayout.SetBinding(SfTextInputLayout.HintProperty,
                new Binding("UnitOfMeasure", stringFormat: Translate("generic_min_with_unit")));

            MinTempEntry = new SfNumericTextBox
            {
                AllowNull = true,
                FontSize = 15
            };
            MinTempEntry.SetBinding(SfNumericTextBox.ValueProperty, "MinTemp");
            minInputLayout.InputView = MinTempEntry;
            minLayout.Children.Add(minInputLayout);

            MinTempUnit = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 15,
                Padding = new Thickness(0, 20, 0, 11),
                Margin = new Thickness(-10, 0, 0, 0)
            };
            minLayout.Children.Add(MinTempUnit);
            EntriesLayout.Children.Add(minLayout);

            var maxLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal
            };

            var maxInputLayout = new SfTextInputLayout
            {
                FocusedColor = Resource<Color>("Accent"),
                ContainerType = ContainerType.Filled
            };
            maxInputLayout.SetBinding(SfTextInputLayout.HintProperty,
                new Binding("UnitOfMeasure", stringFormat: Translate("generic_max_with_unit")));

            MaxTempEntry = new SfNumericTextBox
            {
                AllowNull = true,
                FontSize = 15
            };
            MaxTempEntry.SetBinding(SfNumericTextBox.ValueProperty, "MaxTemp");
            maxInputLayout.InputView = MaxTempEntry;
            maxLayout.Children.Add(maxInputLayout);

            MaxTempUnit = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 15,
                Padding = new Thickness(0, 20, 0, 11),
                Margin = new Thickness(-10, 0, 0, 0)
            };
            maxLayout.Children.Add(MaxTempUnit);
            EntriesLayout.Children.Add(maxLayout);
            thresholdsLayout.Children.Add(EntriesLayout);

            BoundsWarnLabel = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                Margin = new Thickness(0, 0, 0, 5),
                TextColor = Resource<Color>("Red4"),
                Text = Translate("haccp_configuration_task_error_min_max")
            };
            BoundsWarnLabel.SetBinding(VisualElement.IsVisibleProperty, "BoundsWarn");
            thresholdsLayout.Children.Add(BoundsWarnLabel);

            ScrollBar = new HaccpConfigurationScrollBar
            {
                BindingContext = "_state"
            };
            ScrollBar.SetBinding(HaccpConfigurationScrollBar.MinProperty, "MinTemp");
            ScrollBar.SetBinding(HaccpConfigurationScrollBar.MaxProperty, "MaxTemp");
            thresholdsLayout.Children.Add(ScrollBar);
            scrollLayout.Children.Add(thresholdsLayout);

            // Defrost
            var defrostLayout = new StackLayout
            {
                Margin = new Thickness(4)
            };
            defrostLayout.SetBinding(VisualElement.IsVisibleProperty, "DefrostVisible");

            DefrostLabel = new Label
            {
                Style = Resource<Style>("ContentStyle"),
                TextColor = Resource<Color>("Red5"),
                Text = Translate("generic_defrost_diagnostic")
            };
            defrostLayout.Children.Add(DefrostLabel);

            var defrostPicker = new Picker
            {
                TextColor = Resource<Color>("Grey1"),
                ItemDisplayBinding = new Binding("StringValue")
            };
            defrostPicker.SetBinding(Picker.ItemsSourceProperty, "DefrostPickerValues");
            defrostPicker.SetBinding(Picker.SelectedIndexProperty, "DefrostPickerIndex");
            defrostLayout.Children.Add(defrostPicker);
            scrollLayout.Children.Add(defrostLayout);

            scrollView.Content = scrollLayout;
            contentLayout.Children.Add(scrollView);
            rootLayout.Children.Add(contentLayout);

            // Buttons
            var buttonsLayout = new FlexLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                JustifyContent = FlexJustify.SpaceBetween
            };

            var backButton = new Button
            {
                Style = Resource<Style>("ButtonStyle"),
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            backButton.Clicked += OnBackButtonClicked;
            backButton.SetBinding(VisualElement.IsVisibleProperty, "IsSuccess");
            backButton.Text = Translate("generic_back");
            buttonsLayout.Children.Add(backButton);

            SaveButton = new Button();
            SaveButton.Clicked += OnSavedButtonClicked;
            SaveButton.Style = Resource<Style>("ButtonStyle");
            SaveButton.SetBinding(VisualElement.IsVisibleProperty, "IsSuccess");
            SaveButton.TextColor = Color.White;
            SaveButton.Padding = new Thickness(30, 0, 30, 0);
            SaveButton.Text = Translate("generic_save");
            buttonsLayout.Children.Add(SaveButton);
            rootLayout.Children.Add(buttonsLayout);

            Content = rootLayout;
        }

        private void ComponentHaccp_ValueChanged(object sender, ValueEventArgs e)
        {
        }
    }
}
