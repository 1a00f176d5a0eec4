// Stand-in for the Syncfusion.Xamarin.SfCalendar package (not served here): SfCalendar, the month
// calendar. It keeps its date bounds, selection mode and the selected date or range, and raises
// SelectionChanged when the selection changes; it draws nothing.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public enum SelectionMode { SingleSelection, MultiSelection, RangeSelection, MultiRangeSelection }

    /// <summary>A range of days picked in RangeSelection mode.</summary>
    public class SelectionRange
    {
        public SelectionRange()
        {
        }

        public SelectionRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SfCalendar Calendar { get; internal set; }

        /// <summary>Days selected by this change.</summary>
        public IList<DateTime> DateAdded { get; internal set; } = new List<DateTime>();

        /// <summary>Days no longer selected after this change.</summary>
        public IList<DateTime> DateRemoved { get; internal set; } = new List<DateTime>();

        /// <summary>Range selected by this change, in range selection.</summary>
        public IList<SelectionRange> NewRangeAdded { get; internal set; } = new List<SelectionRange>();
    }

    public class MonthViewSettings : BindableObject
    {
        public static readonly BindableProperty DateSelectionColorProperty =
            BindableProperty.Create(nameof(DateSelectionColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public Color DateSelectionColor { get => (Color)GetValue(DateSelectionColorProperty); set => SetValue(DateSelectionColorProperty, value); }
    }

    public class SfCalendar : View
    {
        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue);
        public static readonly BindableProperty MaxDateProperty =
            BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue);
        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfCalendar), SelectionMode.SingleSelection);
        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfCalendar)b).OnSelectedDateChanged((DateTime?)o, (DateTime?)n));
        public static readonly BindableProperty SelectedRangeProperty =
            BindableProperty.Create(nameof(SelectedRange), typeof(object), typeof(SfCalendar), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfCalendar)b).OnSelectedRangeChanged(n));
        public static readonly BindableProperty MonthViewSettingsProperty =
            BindableProperty.Create(nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null);

        public DateTime MinDate { get => (DateTime)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
        public DateTime MaxDate { get => (DateTime)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        /// <summary>The day picked in SingleSelection mode; null until one is picked.</summary>
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

        /// <summary>The range picked in RangeSelection mode: a SelectionRange, or null until one is picked.</summary>
        public object SelectedRange { get => GetValue(SelectedRangeProperty); set => SetValue(SelectedRangeProperty, value); }

        public MonthViewSettings MonthViewSettings { get => (MonthViewSettings)GetValue(MonthViewSettingsProperty); set => SetValue(MonthViewSettingsProperty, value); }

        /// <summary>Raised when SelectedDate or SelectedRange changes.</summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelectedDateChanged(DateTime? oldDate, DateTime? newDate)
        {
            var args = new SelectionChangedEventArgs { Calendar = this };
            if (newDate.HasValue)
                args.DateAdded.Add(newDate.Value);
            if (oldDate.HasValue)
                args.DateRemoved.Add(oldDate.Value);
            SelectionChanged?.Invoke(this, args);
        }

        void OnSelectedRangeChanged(object range)
        {
            var args = new SelectionChangedEventArgs { Calendar = this };
            if (range is SelectionRange selectionRange)
                args.NewRangeAdded.Add(selectionRange);
            SelectionChanged?.Invoke(this, args);
        }
    }
}
