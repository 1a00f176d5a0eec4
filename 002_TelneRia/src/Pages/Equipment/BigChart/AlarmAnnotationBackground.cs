using Telneria.Models.Api;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.BigChart
{
    /// <summary>
    /// SfChart rectangle annotation for an alarm
    /// </summary>
    public class AlarmAnnotationBackground : RectangleAnnotation
    {
        /// <summary>
        /// Gets the alarm
        /// </summary>
        public Alarm Alarm { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmAnnotationBackground" /> class.
        /// </summary>
        /// <param name="alarm">The alarm.</param>
        public AlarmAnnotationBackground(Alarm alarm)
        {
            // The alarm is kept so the annotation can be mapped back to it.
            Alarm = alarm;
            // Both fill and stroke are transparent, so the rectangle only marks the alarm span and
            // is never visible.
            FillColor = Color.Transparent;
            StrokeColor = Color.Transparent;
        }
    }
}
