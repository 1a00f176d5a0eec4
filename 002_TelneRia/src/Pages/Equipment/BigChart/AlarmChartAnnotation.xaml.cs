/*
 * Chart annotation view showing an alarm icon, picked from whether the alarm is closed, with its
 * XAML bound to itself.
 */
using Telneria.Models.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.BigChart
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AlarmChartAnnotation
	{
        readonly Alarm _alarm;
        ImageSource _iconSource;

        public ImageSource IconSource
        {
            get { return _iconSource; }
            set
            {
                _iconSource = value;
                // Notifies bindings so the displayed image updates if the icon is replaced later.
                OnPropertyChanged("IconSource");
            }
        }

		public AlarmChartAnnotation (Alarm alarm)
		{
            this._alarm = alarm;
            // The string converts implicitly to a file-based image source.
            this.IconSource = alarm.IsClosedAlarm ? "alarm_off" : "alarm_on";
            // XAML bindings to IconSource resolve against this instance.
            this.BindingContext = this;
            InitializeComponent ();
		}
	}
}
