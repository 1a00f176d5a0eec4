/*
 * Builds the body of a plan activation or cancellation request and records the running platform in
 * it when constructed.
 */
using Xamarin.Forms;

namespace Telneria.Models.Api.Subscriptions
{
    public class ActivationOrCancellationRequest
    {

        public enum Platform
        {
            Android, Ios
        }

        public ActivationOrCancellationRequest(string plan, string[] serviceInstanceGuids)
        {
            // Only the exact string iOS maps to Ios; every other runtime platform is sent as
            // Android, and the enum name is stored as text.
            this.platform = (Device.RuntimePlatform == "iOS") ? Platform.Ios.ToString() : Platform.Android.ToString();
            this.plan = plan;
            this.serviceInstanceGuids = serviceInstanceGuids;
        }

        public string platform { set; get; }

        public string plan { set; get; }

        public string[] serviceInstanceGuids { set; get; }
    }
}
