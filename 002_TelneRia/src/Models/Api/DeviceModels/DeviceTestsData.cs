/*
 * Serializable list of device test summaries, each with diagnostic readings, plus a mapping from
 * the raw test type text to a DeviceTestType value. Member names are lowercase, so with default
 * DataMember naming they match lowercase keys in the serialized data.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class DeviceTestsData
    {
        [DataMember] public DeviceTest[] list;
    }

    [DataContract(Name = "list")]
    public class DeviceTest
    {
        [DataMember] public string componentCode { get; set; }

        [DataMember] public bool componentDummy { get; set; }

        [DataMember] public string componentGuid { get; set; }

        [DataMember] public string deviceGuid { get; set; }

        [DataMember] public Diagnostics[] diagnostics { get; set; }

        [DataMember] public string executionDateFormatted { get; set; }

        [DataMember] public string guid { get; set; }

        [DataMember] public bool passed { get; set; }

        [DataMember] public string testType { get; set; }

        public enum DeviceTestType
        {
            ALL,
            INSTALLATION,
            FLOWMETER,
            READING
        }

        /// <summary>
        /// Maps exact, case-sensitive testType text to an enum value: "TEST_READINGS" gives
        /// READING, "FLOWMETER_TESTS" gives FLOWMETER and "INSTALLATION_TEST" gives INSTALLATION.
        /// Any other text, including null, throws ArgumentOutOfRangeException, so callers must
        /// handle it; ALL is never returned.
        /// </summary>
        public DeviceTestType GetTestType()
        {
            DeviceTestType type;

            switch (testType)
            {
                case "TEST_READINGS":
                    type = DeviceTestType.READING;
                    break;
                case "FLOWMETER_TESTS":
                    type = DeviceTestType.FLOWMETER;
                    break;
                case "INSTALLATION_TEST":
                    type = DeviceTestType.INSTALLATION;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("DeviceTest type not found");
            }

            return type;
        }
    }

    [DataContract(Name = "diagnostics")]
    public class Diagnostics
    {
        [DataMember] public string name;

        [DataMember] public string unitOfMeasure;

        [DataMember] public double value;
    }
}
