/*
 * Builds the alarms list row in code rather than XAML: a padded vertical stack headed by a colored
 * circle, bold severity text and an "In work" marker, then category, type name, dates and
 * description. Each control binds to a property of the row's binding context, and several hide
 * themselves through bound boolean flags. CreateAlarmCell wraps one instantiation of the template
 * in a ViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DynamicData;
using Telneria.Converters;
using Telneria.Models.Api;
using Xamarin.Essentials;

namespace Telneria.Pages.Equipment.AlarmsList
{
    public partial class AlarmsListPage : ContentPage
    {
        /// <summary>A list row: the alarm item template's view in a cell.</summary>
        private static object CreateAlarmCell() => new ViewCell { View = (View)CreateAlarmItemTemplate().CreateContent() };

        /// <summary>
        /// The lambda runs on every CreateContent call, so each row gets its own fresh set of
        /// controls.
        /// </summary>
        private static DataTemplate CreateAlarmItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // A 12 by 12 box with corner radius 6 (half its side) draws as a full circle,
                // centered to line up with the severity text.
                var circle = new BoxView
                {
                    WidthRequest = 12,
                    HeightRequest = 12,
                    CornerRadius = 6,
                    VerticalOptions = LayoutOptions.Center
                };
                circle.SetBinding(BoxView.ColorProperty, nameof(Alarm.CircleColor));

                var severityLabel = new Label { FontAttributes = FontAttributes.Bold };
                severityLabel.SetBinding(Label.TextProperty, nameof(Alarm.SeverityText));
                severityLabel.SetBinding(Label.TextColorProperty, nameof(Alarm.SeverityTextColor));

                var inWorkLabel = new Label { Text = "In work" };
                inWorkLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Alarm.IsInWorkAlarm));

                var categoryLabel = new Label();
                // A dotted path string rather than nameof, so the binding reads categoryName from
                // the context's type object.
                categoryLabel.SetBinding(Label.TextProperty, "type.categoryName");

                var typeNameLabel = new Label();
                typeNameLabel.SetBinding(Label.TextProperty, nameof(Alarm.AlarmTypeName));

                var phoneDateLabel = new Label();
                phoneDateLabel.SetBinding(Label.TextProperty, nameof(Alarm.PhoneBasedDateAlarm));
                // The phone-based date only appears when DifferentTimeZone is true, shown above
                // the regular date.
                phoneDateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Alarm.DifferentTimeZone));

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, nameof(Alarm.DateAlarm));

                var closureDateLabel = new Label();
                closureDateLabel.SetBinding(Label.TextProperty, nameof(Alarm.FormattedClosureDate));
                // The closure date is visible only for closed alarms.
                closureDateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Alarm.IsClosedAlarm));

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "type.description");
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Alarm.IsDescriptionPresent));

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { circle, severityLabel, inWorkLabel }
                };

                // Children stack top to bottom in this order, and hidden labels take no space in
                // the StackLayout.
                return new StackLayout
                {
                    Padding = new Thickness(10),
                    Children =
                    {
                        header,
                        categoryLabel,
                        typeNameLabel,
                        phoneDateLabel,
                        dateLabel,
                        closureDateLabel,
                        descriptionLabel
                    }
                };
            });
        }
    }
}
