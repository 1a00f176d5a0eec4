/*
 * Pairs a diagnostic type with the alarm configuration that applies to it, both passed in through
 * the constructor.
 */
using Telneria.Models.Api;

namespace Telneria.ViewModels
{
    public class DiagnosticTypeAlarmConfig
    {
        public DiagnosticType DiagnosticType { get; set; }
        public Models.AlarmConfig AlarmConfig;
        public DiagnosticTypeAlarmConfig(DiagnosticType dt, Models.AlarmConfig ac)
        {
            this.DiagnosticType = dt;
            this.AlarmConfig = ac;
        }
    }
}
