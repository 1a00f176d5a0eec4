/*
 * Serializable diagnostic configuration: a GUID and mappings from each diagnostic type to the
 * position and unit of its first parameter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.ViewModels;

namespace Telneria.Models.Api.Configuration {
    [DataContract]
    public class DiagnosticConfiguration {

        [DataMember]
        public String guid { get; set; }

        [DataMember]
        public List<LiveDiagnosticType> diagnosticTypeMappings { get; set; }

        [DataContract]
        public class LiveDiagnosticType {

            [DataMember]
            public DiagnosticType diagnosticType { get; set; }

            [DataMember]
            public int param1Position { get; set; }

            [DataMember]
            public string param1UnitMeasure { get; set; }
            /// <summary>
            /// Passes diagnosticType twice, as both the BLE type and the diagnostic type, where
            /// DataConfiguration's version passes two separate fields.
            /// </summary>
            public BleDiagnosticConfiguration GetBleDiagnosticConfiguration()
            {
                return new BleDiagnosticConfiguration(diagnosticType, param1Position, param1UnitMeasure, diagnosticType);
            }
        }
    }
}
