/*
 * Pairs an Alarm with a checked flag and raises PropertyChanged whenever either property is
 * assigned, so a bound view can follow which alarms are selected.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telneria.Models.Api;
using Telneria.Annotations;

namespace Telneria.Pages.Equipment.BigChart
{
    public class AlarmFilter : INotifyPropertyChanged
    {
        private Alarm _alarm;
        private bool _checked;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public Alarm Alarm
        {
            get { return _alarm; }
            // Notifies on every assignment, even when the new value equals the old one.
            set
            {
                _alarm = value;
                OnPropertyChanged(nameof(Alarm));
            }
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                OnPropertyChanged(nameof(Checked));
            }
        }

        /// <summary>
        /// Setting through the properties fires PropertyChanged, but no handler can be subscribed
        /// yet, so nothing is invoked.
        /// </summary>
        public AlarmFilter(Alarm alarm, bool isChecked)
        {
            Alarm = alarm;
            Checked = isChecked;
        }
        
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
