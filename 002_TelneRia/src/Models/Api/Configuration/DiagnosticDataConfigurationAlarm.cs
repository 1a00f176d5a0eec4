/*
 * Pairs an active configuration alarm with the diagnostic type of the configuration it came from;
 * DataConfiguration.getBleAlarmTypes builds one of these per active alarm.
 */
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration
{
    public class DiagnosticDataConfigurationAlarm
    {
        public DataConfigurationAlarm alarm { get; set; }
        public DiagnosticType diagnosticType { get; set; }

        public DiagnosticDataConfigurationAlarm(DiagnosticType diagnosticType, DataConfigurationAlarm dataConfigurationAlarm)
        {
            this.diagnosticType = diagnosticType;
            this.alarm = dataConfigurationAlarm;
        }
    }
}
