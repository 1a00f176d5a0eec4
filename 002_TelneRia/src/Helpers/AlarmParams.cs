/*
 * Holder that pairs the alarm parameters set on a data configuration with the backbone's parameter
 * definitions, keeping both lists exactly as the caller passes them.
 */
using System.Collections.Generic;
using Telneria.Models.Api.Configuration;

namespace Telneria.Helpers
{
    public class AlarmParams
    {
        public AlarmParams(List<DataConfigurationAlarmParam> configuredParams, List<ConfigurationBackboneAlarmParam> backboneParams)
        {
            ConfiguredParams = configuredParams;
            BackboneParams = backboneParams;
        }

        public List<DataConfigurationAlarmParam> ConfiguredParams { get; set; }
        public List<ConfigurationBackboneAlarmParam> BackboneParams { get; set; }
    }
}
