/*
 * Holds optional criteria for listing service instances; HasOnlyProductCode tells whether
 * productCode is the only criterion that is set.
 */
using Bluetooth.utils;

namespace Telneria.Models.Api.Subscriptions
{
    public class ServiceInstanceFilter
    {

        public enum InstanceState
        {
            ACTIVE, INACTIVE,
            OVERDUE,
            EXPIRED
        }

        public enum TrialState
        {
            AVAILABLE, // 0
            ACTIVE, // 1
            UNAVAILABLE // 2
        }

        public string expiringBy { set; get; }
        public InstanceState? instanceState { set; get; }
        /// <summary>
        /// Starts as an empty string, not null like the other criteria, which is why
        /// HasOnlyProductCode checks it with IsEmpty rather than a null test.
        /// </summary>
        public string partialDeviceCode { set; get; } = string.Empty;
        public string productCode { set; get; }
        public TrialState? trialState { set; get; }

        public bool HasOnlyProductCode => productCode != null && expiringBy == null && instanceState == null && partialDeviceCode.IsEmpty() && trialState == null;

    }
}
