/*
 * List cell built in code for one HACCP probe recap. Setting Info redraws the name, the
 * description and the set of visible buttons. Each button raises its own event, carrying the
 * current Info and the matching action. Configure shows only for an editable probe that is not yet
 * configured. Edit and delete show only for an editable, configured probe. A non-editable probe or
 * a missing Info shows no buttons.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Settings.Haccp
{
    /// <summary>
    /// One row of the HACCP recap: the probe's name and limits, and the buttons to configure it
    /// (not configured yet) or to edit and delete its configuration.
    /// </summary>
    public class HaccpConfigurationRecapListItem : ViewCell
    {
        /// <summary>
        /// The only bindable property; every change to it redraws the cell through Refresh.
        /// </summary>
        public static readonly BindableProperty InfoProperty =
            BindableProperty.Create(nameof(Info), typeof(HaccpRecapInfo), typeof(HaccpConfigurationRecapListItem),
                propertyChanged: (bindable, oldValue, newValue) => ((HaccpConfigurationRecapListItem)bindable).Refresh());

        /// <summary>
        /// There are three separate events, and each one's args still carry the action, so one
        /// handler can serve all three.
        /// </summary>
        public event EventHandler<HaccpRecapEventArgs> OnConfigure;
        public event EventHandler<HaccpRecapEventArgs> OnEdit;
        public event EventHandler<HaccpRecapEventArgs> OnDelete;

        private readonly Label _nameLabel;
        private readonly Label _descriptionLabel;
        private readonly Button _configureButton;
        private readonly Button _editButton;
        private readonly Button _deleteButton;

        public HaccpConfigurationRecapListItem()
        {
            _nameLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#606060") };
            _descriptionLabel = new Label { FontSize = 14 };
            _configureButton = new Button { Text = TranslationHelper.Translate("generic_configure"), BackgroundColor = Color.White };
            _editButton = new Button { Text = TranslationHelper.Translate("generic_edit"), BackgroundColor = Color.White };
            _deleteButton = new Button { Text = TranslationHelper.Translate("generic_delete"), BackgroundColor = Color.White, TextColor = Color.Red };

            // The handlers read Info when a button is clicked, not when it is wired. A reused cell
            // therefore reports the Info it shows at that moment.
            _configureButton.Clicked += (s, e) => Raise(OnConfigure, HaccpRecapEventArgs.Actions.CONFIGURE);
            _editButton.Clicked += (s, e) => Raise(OnEdit, HaccpRecapEventArgs.Actions.EDIT);
            _deleteButton.Clicked += (s, e) => Raise(OnDelete, HaccpRecapEventArgs.Actions.DELETE);

            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Children = { _configureButton, _editButton, _deleteButton }
            };

            View = new Frame
            {
                Margin = new Thickness(10, 5),
                Padding = new Thickness(15, 10),
                HasShadow = true,
                Content = new StackLayout { Children = { _nameLabel, _descriptionLabel, buttons } }
            };
            // First draw with no Info: the labels are empty and all three buttons are hidden.
            Refresh();
        }

        public HaccpRecapInfo Info
        {
            get => (HaccpRecapInfo)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        private void Refresh()
        {
            var info = Info;
            _nameLabel.Text = info?.Name;
            _descriptionLabel.Text = info?.Description;
            // A null Info counts as false, because == true accepts only an explicit true.
            var configured = info?.IsConfigured == true;
            var canEdit = info?.CanEdit == true;
            // Example: CanEdit true with IsConfigured false shows only configure. Both true shows
            // edit and delete. CanEdit false hides all three, whatever IsConfigured is.
            _configureButton.IsVisible = canEdit && !configured;
            _editButton.IsVisible = canEdit && configured;
            _deleteButton.IsVisible = canEdit && configured;
        }

        private void Raise(EventHandler<HaccpRecapEventArgs> handler, HaccpRecapEventArgs.Actions action)
        {
            // Nothing is raised without Info, so handlers always receive args with Info set.
            if (Info == null)
            {
                return;
            }

            handler?.Invoke(this, new HaccpRecapEventArgs { Info = Info, Action = action });
        }
    }
}
