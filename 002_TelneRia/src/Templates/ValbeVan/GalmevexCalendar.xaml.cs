/*
 * Shows a popup calendar that lets the user pick either one date or a date range between Min and
 * Max, then reports the choice through callbacks. The page is its own binding context, so the XAML
 * reads Max, Min, MTitle and Type directly. The constructor stores these values, builds the view
 * and adjusts the calendar size in landscape. OnOk reads the calendar's selection and passes it
 * on, and OnCancel only closes the popup.
 */
using Telneria.Services.Orientation;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionMode = Syncfusion.SfCalendar.XForms.SelectionMode;

namespace Telneria.Templates.ValbeVan
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GalmevexCalendar : PopupPage
	{
        private DateTime _max;
        private DateTime _min;
        private string _title;
        private SelectionMode _type;
        /// <summary>
        /// Receives the start date and, in range mode, the end date; in single mode the second item
        /// is null.
        /// </summary>
        private readonly Action<(DateTime, DateTime?)> _onOkCallback;
        private readonly Action _onCancelCallback;

        public DateTime Max
        {
            get => _max;
            set
            {
                _max = value;
                // Passing null as the property name signals that every property changed, so all
                // bindings on this page refresh.
                OnPropertyChanged(null);
            }
        }
        public DateTime Min
        {
            get => _min;
            set
            {
                _min = value;
                OnPropertyChanged(null);
            }
        }
        public string MTitle
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(null);
            }
        }
        public SelectionMode Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged(null);
            }
        }

        public GalmevexCalendar(DateTime min, DateTime max, string title, Action<(DateTime, DateTime?)> onOk, Action onCancel, GalmevexCalendarType type)
        {
            // RANGE maps to range selection; any other value gives single selection.
            Type = type == GalmevexCalendarType.SINGLE ? SelectionMode.SingleSelection : SelectionMode.RangeSelection;
            Max = max;
            Min = min;
            MTitle = title;
            _onOkCallback = onOk;
            _onCancelCallback = onCancel;
            // Set before InitializeComponent so the bindings the XAML creates resolve against this
            // page.
            BindingContext = this;

            InitializeComponent();

            IsVisible = false;

            // In landscape the calendar is capped at 250 units high and padded so it fits the
            // shorter screen.
            if (OrientationService.Instance().Orientation == OrientationService.DeviceOrientation.LANDSCAPE)
            {
                SfCalendar.HeightRequest = 250;
                Padding = new Thickness(40, 10);
            }
        }

		private void OnOk(object sender, EventArgs e)
		{
		    DateTime finalDate;
		    DateTime? finalDateRange = null;

            if (Type == SelectionMode.RangeSelection)
            {
                var range = (SelectionRange) SfCalendar.SelectedRange;
                // Day, month and year are compared, so a range that starts and ends on the same
                // calendar day is rejected even if the times differ, and the popup stays open.
                if (range is null || (range.StartDate.Day == range.EndDate.Day && range.StartDate.Month == range.EndDate.Month &&
                                      range.StartDate.Year == range.EndDate.Year))
                    return;

                finalDate = range.StartDate;
                finalDateRange = range.EndDate;
            }
            else
            {
                // With no date selected the tap is ignored and the popup stays open.
                if (SfCalendar.SelectedDate is null)
                    return;

                IsVisible = false;

                finalDate = SfCalendar.SelectedDate.Value;
            }
                
            IsVisible = false;
            _onOkCallback.Invoke((finalDate, finalDateRange));
        }

		private void OnCancel(object sender, EventArgs e)
		{
			IsVisible = false;
			// The cancel callback is optional and is skipped when it is null.
			_onCancelCallback?.Invoke();
		}

        public enum GalmevexCalendarType
        {
            SINGLE,
            RANGE
        }
	}
}
