/*
 * Builds the alarms list page in code. It creates a title bar with filter and settings buttons, an
 * error ribbon, a pull-to-refresh alarm list, a "no alarm" card, and two overlays: a settings
 * panel and a colour legend. Visibility and content come from bindings to the binding context
 * (HasError, IsRefreshing, AlarmList, HasNoAlarm). Taps, clicks and refreshes go to the page's
 * handlers.
 */
using Telneria.Converters;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Templates;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfBadgeView.XForms;

namespace Telneria.Pages.Equipment.AlarmsList
{
    public partial class AlarmsListPage : ContentPage
    {
        private ContentPage ContentPageView;
        private ListView AlarmListView;
        private SfPullToRefresh PullToRefresh;
        private Frame ExternalCircleNoAlams;
        private GalmevexCard NoAlarmCard;
        private ContentView settingsView;
        private StackLayout popupLegendView;
        private ContentView highlightLegendView;

        /// <summary>
        /// Children added to relativeLayout later are drawn on top. The order list, card,
        /// settingsView, highlightLegendView puts the legend overlay topmost. Both overlays start
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ContentPageView = this;
            BackgroundColor = Color.WhiteSmoke;

            // Navigation bar
            var titleLabel = new Label
            {
                Style = (Style)GetResource("NavTitleStyle")
            };
            titleLabel.SetBinding(Label.TextProperty, "AlarmsListTitle");

            var filterButton = new ImageButton
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            filterButton.SetBinding(ImageButton.SourceProperty, "FilterImage");
            filterButton.Clicked += OnFilterButtonPressed;

            var settingsButton = new ImageButton
            {
                Source = "ic_settings",
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Color.Transparent,
                HeightRequest = 40,
                WidthRequest = 40,
                BackgroundColor = Color.Transparent
            };
            settingsButton.Clicked += OnSettingsClicked;

            var titleButtonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { filterButton, settingsButton }
            };

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { titleLabel, titleButtonsLayout }
            };
            NavigationPage.SetTitleView(this, titleLayout);

            // Missing connection
            var missingConnectionRibbon = new MissingConnectionRibbon
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            missingConnectionRibbon.RetryTapped += MissingConnectionRibbon_OnRetryTapped;

            var errorLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    missingConnectionRibbon,
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        IsVisible = true,
                        IsEnabled = true,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    }
                }
            };
            errorLayout.SetBinding(VisualElement.IsVisibleProperty, "HasError");

            // Alarm list
            var errorLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)GetResource("SubtitleStyle.Red")
            };
            errorLabel.SetBinding(Label.TextProperty, "Error");
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, "HasError");

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Scale = 0.8
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshing");

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)GetResource("BasePaddingStack"),
                Children = { errorLabel, loadingIndicator }
            };

            AlarmListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.WhiteSmoke,
                ItemTemplate = new DataTemplate(CreateAlarmCell),
                Footer = footerLayout
            };
            AlarmListView.SetBinding(ListView.ItemsSourceProperty, "AlarmList");

            PullToRefresh = new SfPullToRefresh
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ProgressStrokeColor = (Color)GetResource("Accent"),
                RefreshContentHeight = 35,
                RefreshContentWidth = 35,
                TransitionMode = TransitionType.SlideOnTop,
                IsRefreshing = false,
                PullableContent = AlarmListView
            };
            PullToRefresh.Refreshing += OnRefresh;

            // No alarm card
            ExternalCircleNoAlams = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.LightGreen,
                Padding = new Thickness(0),
                WidthRequest = 25,
                HeightRequest = 25,
                CornerRadius = GetPlatformValue(12f, 25f),
                Content = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 30,
                    WidthRequest = 25,
                    HeightRequest = 25
                }
            };

            var noAlarmLabel = new Label
            {
                Style = (Style)GetResource("ContentStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                FontSize = GetPlatformValue(19d, 15d)
            };
            noAlarmLabel.SetBinding(Label.TextProperty, new Binding(".", converter: CreateStringConverter(), converterParameter: Translate("generic_no_alarm_has_been_found")));

            var noAlarmRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = 25,
                        HeightRequest = 25,
                        Children = { ExternalCircleNoAlams }
                    },
                    noAlarmLabel
                }
            };

            NoAlarmCard = new GalmevexCard
            {
                HasShadow = false,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Children = { noAlarmRowLayout }
                        }
                    }
                }
            };
            NoAlarmCard.SetBinding(VisualElement.IsVisibleProperty, "HasNoAlarm");

            // Settings overlay
            var legendButtonFrame = new Frame
            {
                BorderColor = Color.LightGray,
                CornerRadius = 0,
                Margin = new Thickness(0, -10),
                Style = (Style)GetResource("BaseCardView"),
                HorizontalOptions = LayoutOptions.End,
                HasShadow = true,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = (string)Translate("generic_legend"),
                            BackgroundColor = Color.White,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 18,
                            Margin = new Thickness(10)
                        }
                    }
                }
            };
            var legendButtonTap = new TapGestureRecognizer();
            legendButtonTap.Tapped += OnLegendClicked;
            legendButtonFrame.GestureRecognizers.Add(legendButtonTap);

            settingsView = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                IsVisible = false,
                Content = new FlexLayout
                {
                    Direction = FlexDirection.Column,
                    AlignItems = FlexAlignItems.End,
                    Children = { legendButtonFrame }
                }
            };
            var settingsTap = new TapGestureRecognizer();
            settingsTap.Tapped += SettingsContentViewClicked;
            settingsView.GestureRecognizers.Add(settingsTap);

            // Legend popup
            var legendTitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                Margin = new Thickness(10, 10, 0, 5)
            };
            legendTitleLabel.SetBinding(Label.TextProperty, new Binding(".", converter: CreateStringConverter(), converterParameter: Translate("dialog_alarm_legend_title")));

            var workOrderLegendLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Image
                    {
                        Style = (Style)GetResource("AlarmImageStyle"),
                        HeightRequest = 30,
                        WidthRequest = 30,
                        Source = "ic_workorder",
                        Margin = new Thickness(15, 5, 5, 5)
                    },
                    new Label
                    {
                        Text = (string)Translate("dialog_alarm_legend_workorder_text"),
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };

            popupLegendView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 120, 10, 120),
                Children =
                {
                    legendTitleLabel,
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Color = Color.LightGray,
                        Margin = new Thickness(10, 0, 10, 5)
                    },
                    CreateLegendRow(Color.LightGreen, "generic_no_alarm"),
                    CreateLegendRow(Color.Pink, "widget_alarms_pending_alarms"),
                    CreateLegendRow(Color.Gray, "widget_alarms_closed_alarm"),
                    workOrderLegendLayout
                }
            };

            highlightLegendView = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                IsVisible = false,
                WidthRequest = 300,
                HeightRequest = 500,
                Margin = new Thickness(0, 0, 0, 0),
                Content = popupLegendView
            };
            AbsoluteLayout.SetLayoutBounds(highlightLegendView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(highlightLegendView, AbsoluteLayoutFlags.All);
            var legendOverlayTap = new TapGestureRecognizer();
            legendOverlayTap.Tapped += OnLegendClicked;
            highlightLegendView.GestureRecognizers.Add(legendOverlayTap);

            // Content
            var relativeLayout = new RelativeLayout
            {
                BackgroundColor = Color.WhiteSmoke,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            relativeLayout.Children.Add(PullToRefresh,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            relativeLayout.Children.Add(NoAlarmCard,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width));
            relativeLayout.Children.Add(settingsView, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
            relativeLayout.Children.Add(highlightLegendView, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));

            var contentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { relativeLayout }
            };

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { errorLayout, contentLayout }
            };
        }

        /// <summary>
        /// Builds one legend row from a coloured round frame and the translated text for textKey.
        /// </summary>
        private StackLayout CreateLegendRow(Color circleColor, string textKey)
        {
            var circleFrame = new Frame
            {
                HasShadow = false,
                BackgroundColor = circleColor,
                CornerRadius = GetPlatformValue(20f, 100f),
                Content = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 30,
                    HeightRequest = 30
                }
            };

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 0, 0),
                HeightRequest = 40,
                Children =
                {
                    circleFrame,
                    new Label
                    {
                        Text = (string)Translate(textKey),
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };
        }

        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static object Translate(string key)
        {
            // Runs the translation markup extension directly with a null service provider, so text
            // can be looked up outside XAML.
            return ((IMarkupExtension)new TranslationHelper { Text = key }).ProvideValue(null);
        }

        private static IValueConverter CreateStringConverter()
        {
            return (IValueConverter)((IMarkupExtension)new StringConverter()).ProvideValue(null);
        }

        /// <summary>
        /// On a platform other than iOS or Android this returns default(T). For example,
        /// GetPlatformValue(12f, 25f) then yields 0f, giving square corners.
        /// </summary>
        private static T GetPlatformValue<T>(T iOSValue, T androidValue)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return iOSValue;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                return androidValue;
            }
            return default(T);
        }
    }
}
