/*
 * Builds in code a Xamarin.Forms page for configuring a device input: pickers for acquisition,
 * equipment and diagnostics, an optional HACCP temperature section, and a save button. Nearly
 * every control binds by path to the page's BindingContext, so sections show or hide as properties
 * like IsRefreshing and IsAddEquipmentButtonVisible change.
 */
using Rg.Plugins.Popup.Services;
using Telneria.Converters;
using Telneria.Helpers;
using Telneria.Pages.Equipment.HaccpConfiguration;
using Telneria.Templates;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.AssociationProcess.DeviceStep.SC4.InputConfiguration
{
    public partial class InputConfigurationStepPage : ContentPage
    {
        private ScrollView ScrollView;
        private Button AddEquipmentButton;
        private StackLayout ModifyLayout;
        private Switch HaccpSwitch;
        private Label TresholdsLabel;
        private StackLayout EntriesLayout;
        private EntryWithError HaccpTempMinEntry;
        private Label MinTempUnit;
        private EntryWithError HaccpTempMaxEntry;
        private Label BoundsWarnLabel;
        private HaccpConfigurationScrollBar ScrollBar;
        private Button ConfigureButton;

        private static readonly Color TitleGrey = Color.FromRgb(96, 96, 96);

        private static T GetResource<T>(string key)
        {
            // The ResourceDictionary indexer throws for an absent key, and the cast throws if the
            // stored value is not a T.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // ProvideValue is called directly with a null service provider, outside XAML.
            return (string)((IMarkupExtension)new TranslationHelper { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Builds the header, the scrollable body and the footer in that order, then assigns
        /// Content once.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new StackLayout();

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(16, 0, 16, 0)
            };
            var backImage = new Image
            {
                Rotation = 180,
                Style = GetResource<Style>("ArrowRightImageStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += new EventHandler(OnBackButtonPressed);
            backImage.GestureRecognizers.Add(backTap);
            header.Children.Add(backImage);

            var closeImage = new Image
            {
                Style = GetResource<Style>("BaseImageStyle"),
                Source = "ic_close"
            };
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += OnCloseProcess;
            closeImage.GestureRecognizers.Add(closeTap);
            header.Children.Add(closeImage);
            root.Children.Add(header);

            ScrollView = new ScrollView { VerticalOptions = LayoutOptions.StartAndExpand };
            var content = new StackLayout { Margin = new Thickness(20, 0, 20, 0) };

            var titleLabel = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                FontSize = 30,
                TextColor = TitleGrey,
                Text = Translate("generic_peripheral_installation")
            };
            content.Children.Add(titleLabel);

            var descriptionLabel = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                TextColor = TitleGrey,
                FontSize = 15,
                Margin = new Thickness(0)
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description1");
            content.Children.Add(descriptionLabel);

            var connectedLayout = new StackLayout { Margin = new Thickness(0, 16, 0, 0) };
            connectedLayout.Children.Add(new Label
            {
                Text = Translate("generic_connected"),
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("SubtitleStyle.Red")
            });
            var dataAcquisitionPicker = new Picker
            {
                ItemDisplayBinding = new Binding("Key"),
                Margin = new Thickness(-2, 0, 0, 0),
                FontSize = 15
            };
            dataAcquisitionPicker.SetBinding(Picker.ItemsSourceProperty, "DataAcquisitionCollection");
            dataAcquisitionPicker.SetBinding(Picker.SelectedIndexProperty, "DataAcquisitionCollectionSelectedIndex");
            dataAcquisitionPicker.SelectedIndexChanged += OnDataAcquisitionIndexChangedIndexChanged;
            connectedLayout.Children.Add(dataAcquisitionPicker);
            content.Children.Add(connectedLayout);

            var bodyLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 16)
            };
            bodyLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRefreshing", converter: new NegateBooleanConverter()));

            var positionLayout = new StackLayout { Margin = new Thickness(0, 8, 0, 0) };
            positionLayout.Children.Add(new Label
            {
                Text = Translate("connector_positioned_on"),
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("SubtitleStyle.Red")
            });
            var positionLabel = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                FontSize = 15
            };
            positionLabel.SetBinding(Label.TextProperty, "Description3");
            positionLayout.Children.Add(positionLabel);
            bodyLayout.Children.Add(positionLayout);

            AddEquipmentButton = new Button
            {
                Margin = new Thickness(0, 16, 0, 0),
                Text = Translate("generic_add_equipment")
            };
            AddEquipmentButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddEquipmentButtonVisible");
            AddEquipmentButton.SetBinding(Button.CommandProperty, "OnAddEquipmentCommand");
            bodyLayout.Children.Add(AddEquipmentButton);

            ModifyLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            ModifyLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAddEquipmentButtonVisible", converter: new NegateBooleanConverter()));

            var equipmentPicker = new Picker
            {
                ItemDisplayBinding = new Binding("Key"),
                Margin = new Thickness(-2, 0, 0, 0),
                FontSize = 15
            };
            equipmentPicker.SetBinding(Picker.ItemsSourceProperty, "EquipmentCollection");
            equipmentPicker.SetBinding(Picker.SelectedIndexProperty, "EquipmentCollectionSelectedIndex");
            equipmentPicker.SelectedIndexChanged += OnEquipmentIndexChanged;
            ModifyLayout.Children.Add(equipmentPicker);

            ModifyLayout.Children.Add(new Label
            {
                Text = Translate("generic_monitoring"),
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0),
                Style = GetResource<Style>("SubtitleStyle.Red")
            });
            ModifyLayout.Children.Add(new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                FontSize = 15,
                Text = Translate("input_configuration_monitoring_desc")
            });

            var diagnosticPicker = new Picker
            {
                ItemDisplayBinding = new Binding("Key"),
                Margin = new Thickness(-2, 0, 0, 0),
                FontSize = 15
            };
            diagnosticPicker.SetBinding(Picker.ItemsSourceProperty, "DiagnosticsCollection");
            diagnosticPicker.SetBinding(Picker.SelectedIndexProperty, "DiagnosticsCollectionSelectedIndex");
            diagnosticPicker.SelectedIndexChanged += OnDiagnosticIndexChangedIndexChanged;
            ModifyLayout.Children.Add(diagnosticPicker);

            var customDiagnosticEntry = new EntryWithError
            {
                TitleText = Translate("generic_insert_custom_diagnostic_name"),
                Margin = new Thickness(6, 8, 6, 0)
            };
            customDiagnosticEntry.SetBinding(EntryWithError.EntryTextProperty, "CustomDiagnosticName");
            customDiagnosticEntry.SetBinding(VisualElement.IsVisibleProperty, "IsCustomDiagnosticNameVisible");
            customDiagnosticEntry.SetBinding(EntryWithError.IsErrorVisibleProperty, "HasCustomDiagnosticNameError");
            customDiagnosticEntry.SetBinding(EntryWithError.ErrorTextProperty, "CustomDiagnosticNameError");
            ModifyLayout.Children.Add(customDiagnosticEntry);
            bodyLayout.Children.Add(ModifyLayout);

            var haccpLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 8, 4, 0)
            };
            haccpLayout.SetBinding(VisualElement.IsVisibleProperty, "IsHaccpVisible");

            var haccpHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            haccpHeader.Children.Add(new Label
            {
                Text = Translate("generic_haccp"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = GetResource<Style>("SubtitleStyle.Red")
            });
            HaccpSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
            HaccpSwitch.Toggled += OnHaccpSwitchToggled;
            HaccpSwitch.SetBinding(Switch.IsToggledProperty, "HaccpStepViewModel.IsSwitchEnabled");
            haccpHeader.Children.Add(HaccpSwitch);
            haccpLayout.Children.Add(haccpHeader);

            var haccpDetails = new StackLayout { Margin = new Thickness(0, 4, 0, 0) };
            haccpDetails.SetBinding(VisualElement.IsVisibleProperty, "HaccpStepViewModel.IsSwitchEnabled");

            var contentTypeLayout = new StackLayout();
            contentTypeLayout.Children.Add(new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                TextColor = GetResource<Color>("Red5"),
                Text = Translate("generic_content_type_all_caps")
            });
            var contentTypePicker = new Picker
            {
                FontSize = 15,
                TextColor = GetResource<Color>("Grey1"),
                ItemDisplayBinding = new Binding("name")
            };
            contentTypePicker.SetBinding(Picker.ItemsSourceProperty, "HaccpStepViewModel.ContentTypes");
            contentTypePicker.SetBinding(Picker.SelectedIndexProperty, "HaccpStepViewModel.ContentTypesSelectedIndex");
            contentTypePicker.SelectedIndexChanged += OnContentTypeSelected;
            contentTypeLayout.Children.Add(contentTypePicker);
            haccpDetails.Children.Add(contentTypeLayout);

            var thresholdsLayout = new StackLayout();
            TresholdsLabel = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                TextColor = GetResource<Color>("Red5"),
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
            HaccpTempMinEntry = new EntryWithError
            {
                EntryKeyboard = Keyboard.Numeric,
                PlaceHolder = Translate("chart_label_min"),
                TitleText = Translate("chart_label_min")
            };
            HaccpTempMinEntry.SetBinding(EntryWithError.EntryTextProperty, "HaccpStepViewModel.MinTemp");
            minLayout.Children.Add(HaccpTempMinEntry);
            MinTempUnit = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 15,
                Padding = new Thickness(0, 20, 0, 15)
            };
            minLayout.Children.Add(MinTempUnit);
            EntriesLayout.Children.Add(minLayout);

            var maxLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal
            };
            HaccpTempMaxEntry = new EntryWithError
            {
                EntryKeyboard = Keyboard.Numeric,
                TitleText = Translate("chart_label_max"),
                PlaceHolder = Translate("chart_label_max")
            };
            HaccpTempMaxEntry.SetBinding(EntryWithError.EntryTextProperty, "HaccpStepViewModel.MaxTemp");
            maxLayout.Children.Add(HaccpTempMaxEntry);
            var maxTempUnit = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 15,
                Padding = new Thickness(0, 20, 0, 15)
            };
            maxTempUnit.SetBinding(Label.TextProperty, "HaccpStepViewModel.UnitOfMeasure");
            maxLayout.Children.Add(maxTempUnit);
            EntriesLayout.Children.Add(maxLayout);
            thresholdsLayout.Children.Add(EntriesLayout);

            BoundsWarnLabel = new Label
            {
                Style = GetResource<Style>("ContentStyle"),
                Margin = new Thickness(0, 0, 0, 5),
                TextColor = GetResource<Color>("Red4"),
                Text = Translate("haccp_configuration_task_error_min_max")
            };
            BoundsWarnLabel.SetBinding(VisualElement.IsVisibleProperty, "BoundsWarn");
            thresholdsLayout.Children.Add(BoundsWarnLabel);

            ScrollBar = new HaccpConfigurationScrollBar();
            thresholdsLayout.Children.Add(ScrollBar);
            haccpDetails.Children.Add(thresholdsLayout);
            haccpLayout.Children.Add(haccpDetails);
            bodyLayout.Children.Add(haccpLayout);

            var errorLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 16, 0, 0),
                Style = GetResource<Style>("SubtitleStyle.Red")
            };
            errorLabel.SetBinding(Label.TextProperty, "Error");
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, "HasError");
            bodyLayout.Children.Add(errorLabel);

            content.Children.Add(bodyLayout);
            ScrollView.Content = content;
            root.Children.Add(ScrollView);

            var footer = new FlexLayout
            {
                Direction = FlexDirection.Column,
                JustifyContent = FlexJustify.SpaceEvenly,
                AlignItems = FlexAlignItems.End
            };
            var footerLayout = new StackLayout { Margin = new Thickness(0, 16, 16, 16) };

            ConfigureButton = new Button
            {
                Style = GetResource<Style>("ButtonStyle"),
                HorizontalOptions = LayoutOptions.End,
                Text = Translate("generic_save"),
                Padding = new Thickness(30, 0, 30, 0)
            };
            ConfigureButton.SetBinding(VisualElement.IsVisibleProperty, "IsSaveButtonVisible");
            ConfigureButton.SetBinding(Button.CommandProperty, "CreateConfigurationCommand");
            footerLayout.Children.Add(ConfigureButton);

            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Scale = 0.8
            };
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshing");
            footerLayout.Children.Add(activityIndicator);

            footer.Children.Add(footerLayout);
            root.Children.Add(footer);

            Content = root;
        }
    }
}
