/*
 * Builds, in code, the list row for a single alarm: a card holding a horizontal row with a
 * severity column, a details column and a trailing arrow. The severity column holds severity text,
 * a coloured circle with a bell and an optional work-order icon. Every changing value comes from a
 * binding by property name against the cell's BindingContext, so the bound item must expose those
 * names, and paths such as "type.categoryName" read from a nested object. Styles are looked up in
 * the owning page's resources first and then in the application's. Two labels take their format
 * strings from the translation helper.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Templates.ValbeVan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.AlarmsList
{
    [XamlFilePath("Pages\\Equipment\\AlarmsList\\AlarmsListPage.xaml")]
    public partial class AlarmsListPage : ContentPage
    {
        /// <summary>
        /// Code behind view for an AlarmsListPage
        /// </summary>
        public AlarmsListPage()
        {
            // Loads the markup tied to this partial class; it must run before any element declared
            // there is used.
            InitializeComponent();
        }

        /// <summary>
        /// Builds the cell that shows a single alarm of the list
        /// </summary>
        private sealed class AlarmCellTemplate
        {
            /// <summary>
            /// May be null, in which case FindStyle goes straight to the application resources.
            /// </summary>
            private readonly AlarmsListPage page;

            public AlarmCellTemplate(AlarmsListPage page)
            {
                this.page = page;
            }

            /// <summary>
            /// Builds a new ViewCell with its own controls on every call, so rows never share
            /// views. The object return type fits the Func&lt;object&gt; loader that a DataTemplate
            /// constructor takes.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var card = new GalmevexCard
                {
                    Margin = new Thickness(10, 5, 10, 5)
                };

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 5, 5, 5)
                };

                var contentLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };

                // Severity column
                var severityLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    MinimumWidthRequest = 150,
                    Padding = new Thickness(5, 0, 5, 0)
                };

                var severityLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    FontSize = 13,
                    WidthRequest = 60
                };
                // Both colour and text come from the item, so the severity look is decided by the
                // bound model, not here.
                severityLabel.SetBinding(Label.TextColorProperty, "SeverityTextColor");
                severityLabel.SetBinding(Label.TextProperty, "SeverityText");
                severityLayout.Children.Add(severityLabel);

                // A CornerRadius of 30, half the 60 by 60 size, rounds the frame into a circle.
                var circleFrame = new Frame
                {
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 60,
                    WidthRequest = 60,
                    Padding = new Thickness(0),
                    CornerRadius = 30f
                };
                circleFrame.SetBinding(VisualElement.BackgroundColorProperty, "CircleColor");

                var bellImage = new Image
                {
                    Style = FindStyle("BaseImageStyle"),
                    HeightRequest = 18,
                    WidthRequest = 18,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "ic_alarm_bell"
                };
                circleFrame.Content = bellImage;
                severityLayout.Children.Add(circleFrame);

                // The -3 left margin pulls the icon slightly left inside the severity column.
                var workOrderImage = new Image
                {
                    Style = FindStyle("AlarmImageStyle"),
                    Source = "ic_workorder",
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Margin = new Thickness(-3, 0, 0, 0)
                };
                // The icon stays in the layout and is shown only when IsInWorkAlarm is true.
                workOrderImage.SetBinding(VisualElement.IsVisibleProperty, "IsInWorkAlarm");
                severityLayout.Children.Add(workOrderImage);

                contentLayout.Children.Add(severityLayout);

                // Details column
                var detailsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var categoryLabel = new Label
                {
                    Style = FindStyle("ContentStyle.Gray"),
                    VerticalOptions = LayoutOptions.Center
                };
                // The dotted path first reads the item's type property and then categoryName on
                // that object.
                categoryLabel.SetBinding(Label.TextProperty, "type.categoryName");
                detailsLayout.Children.Add(categoryLabel);

                // The font size is picked once, when the cell is built: 18 on iOS and 17 on
                // Android.
                var typeNameLabel = new Label
                {
                    Style = FindStyle("ContentStyle"),
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 0, 0, 5),
                    FontSize = Device.RuntimePlatform == Device.iOS ? 18d
                        : Device.RuntimePlatform == Device.Android ? 17d
                        : 0d
                };
                typeNameLabel.SetBinding(Label.TextProperty, "AlarmTypeName");
                detailsLayout.Children.Add(typeNameLabel);

                var phoneDateLabel = new Label
                {
                    Style = FindStyle("ContentStyle.Gray"),
                    FontSize = 11,
                    VerticalOptions = LayoutOptions.Center
                };
                phoneDateLabel.SetBinding(Label.TextProperty, "PhoneBasedDateAlarm");
                detailsLayout.Children.Add(phoneDateLabel);

                var locationDateLabel = new Label
                {
                    Style = FindStyle("ContentStyle.Gray"),
                    FontSize = 11,
                    VerticalOptions = LayoutOptions.Center
                };
                // This label is shown only when DifferentTimeZone is true.
                locationDateLabel.SetBinding(VisualElement.IsVisibleProperty, "DifferentTimeZone");
                // stringFormat is applied with String.Format, so the translated "location_date"
                // text must contain a {0} placeholder. Without one, DateAlarm is not shown at all.
                locationDateLabel.SetBinding(Label.TextProperty, new Binding("DateAlarm", stringFormat: Translate("location_date")));
                detailsLayout.Children.Add(locationDateLabel);

                var closedOnLabel = new Label
                {
                    Style = FindStyle("ContentStyle.Italic")
                };
                // The same rule holds here: the "closed_on" translation needs {0} for
                // FormattedClosureDate to appear.
                closedOnLabel.SetBinding(Label.TextProperty, new Binding("FormattedClosureDate", stringFormat: Translate("closed_on")));
                closedOnLabel.SetBinding(VisualElement.IsVisibleProperty, "IsClosedAlarm");
                detailsLayout.Children.Add(closedOnLabel);

                var descriptionLabel = new Label
                {
                    Style = FindStyle("ContentStyle.Gray"),
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                descriptionLabel.SetBinding(Label.TextProperty, "type.description");
                // IsDescriptionPresent hides the label together with its 10-unit top margin, so no
                // gap is left when there is no description.
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDescriptionPresent");
                detailsLayout.Children.Add(descriptionLabel);

                contentLayout.Children.Add(detailsLayout);
                rowLayout.Children.Add(contentLayout);

                var arrowImage = new Image
                {
                    Style = FindStyle("BaseImageStyle"),
                    Source = "ic_arrow_right"
                };
                rowLayout.Children.Add(arrowImage);

                card.Content = rowLayout;
                cell.View = card;
                return cell;
            }

            /// <summary>
            /// Calls the helper through IMarkupExtension with a null service provider and casts the
            /// result to string, which lets code outside XAML reuse the markup translation lookup.
            /// </summary>
            private static string Translate(string key)
            {
                return (string)((IMarkupExtension)new TranslationHelper { Text = key }).ProvideValue(null);
            }

            /// <summary>
            /// The page dictionary wins over the application one for the same key, so a page can
            /// override a shared style.
            /// </summary>
            private Style FindStyle(string key)
            {
                if (page?.Resources != null && page.Resources.TryGetValue(key, out var value))
                {
                    // The cast throws if the resource under this key is not a Style.
                    return (Style)value;
                }

                // The indexer throws if the key is not in the application resources either, so
                // every style name used above must exist in one of the two dictionaries.
                return (Style)Application.Current.Resources[key];
            }
        }
    }
}
