using System.Linq;
using System.Threading.Tasks;
using Telneria.Services.Data.RestApi;

namespace Telneria
{
    /// <summary>
    /// What the user should look at: for now, subscriptions with expired products. The menu shows
    /// a badge and the drawer icon changes while there are alerts.
    /// </summary>
    public class AppAlertEngine
    {
        private static readonly AppAlertEngine Instance = new AppAlertEngine();

        public static AppAlertEngine Get() => Instance;

        /// <summary>The result of the last check.</summary>
        public bool HasAlerts { get; private set; }

        public async Task<AlertInfo> CheckForAlerts()
        {
            var subscriptions = await ApiRepository.GetSubscribedServices();
            var info = new AlertInfo
            {
                ExpiredSubs = subscriptions.Error == null && subscriptions.Response.Any(s => s.HasExpiredProducts)
            };
            HasAlerts = info.ExpiredSubs;
            return info;
        }

        public class AlertInfo
        {
            /// <summary>Some subscription has expired products.</summary>
            public bool ExpiredSubs { get; set; }
        }
    }
}
