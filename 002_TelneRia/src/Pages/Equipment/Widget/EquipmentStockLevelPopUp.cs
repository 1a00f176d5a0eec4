using System;
using System.Globalization;
using Rg.Plugins.Popup.Pages;
using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The popup to set the current stock of an equipment: the user types the quantity in stock
    /// (0 to the capacity) and confirms; Confirm hands (exact percent, whole percent) to the widget.
    /// </summary>
    public class EquipmentStockLevelPopUp : PopupPage
    {
        private readonly Entry _quantity;
        private readonly Label _percent;
        private readonly Button _confirm;

        public EquipmentStockLevelPopUp(int capacity)
        {
            Capacity = capacity;

            _quantity = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "0 - " + capacity };
            _quantity.TextChanged += (s, e) => UpdatePercent();
            _percent = new Label();
            _confirm = new Button { Text = TranslationHelper.Translate("generic_confirm"), IsEnabled = false };
            _confirm.Clicked += (s, e) => DoConfirm();
            var back = new Button { Text = TranslationHelper.Translate("generic_cancel") };
            back.Clicked += (s, e) => Back?.Invoke(this, EventArgs.Empty);

            Content = new Frame
            {
                Margin = new Thickness(30),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { FontAttributes = FontAttributes.Bold, Text = TranslationHelper.Translate("generic_set_current_stock_level") },
                        _quantity,
                        _percent,
                        new StackLayout { Orientation = StackOrientation.Horizontal, Children = { back, _confirm } }
                    }
                }
            };
        }

        /// <summary>
        /// Raised when the user closes the popup without a change.
        /// </summary>
        public event EventHandler Back;

        /// <summary>
        /// Raised with (exact percent, whole percent) of the capacity the typed quantity is.
        /// </summary>
        public event EventHandler<(double, double)> Confirm;

        public int Capacity { get; }

        /// <summary>
        /// The typed quantity, or null when it is not a number from 0 to the capacity.
        /// </summary>
        public double? Quantity
        {
            get
            {
                if (!double.TryParse(_quantity.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                    && !double.TryParse(_quantity.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                {
                    return null;
                }

                return value < 0 || value > Capacity ? (double?)null : value;
            }
        }

        /// <summary>
        /// Types a quantity, as the user does.
        /// </summary>
        public void SetQuantity(double quantity)
        {
            _quantity.Text = quantity.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Confirms the typed quantity, as the confirm button does; nothing happens while it is not valid.
        /// </summary>
        public void DoConfirm()
        {
            var quantity = Quantity;
            if (quantity == null || Capacity <= 0)
            {
                return;
            }

            var exact = quantity.Value * 100 / Capacity;
            Confirm?.Invoke(this, (exact, Math.Round(exact)));
        }

        private void UpdatePercent()
        {
            var quantity = Quantity;
            _confirm.IsEnabled = quantity != null && Capacity > 0;
            // A typed number out of 0 - capacity is refused with the highest quantity allowed.
            _percent.TextColor = quantity == null ? Color.Red : Color.Default;
            _percent.Text = quantity == null || Capacity <= 0
                ? (string.IsNullOrEmpty(_quantity.Text) ? string.Empty : string.Format(TranslationHelper.Translate("parametrized_max"), Capacity))
                : Math.Round(quantity.Value * 100 / Capacity).ToString(CultureInfo.InvariantCulture) + "%";
        }
    }
}
