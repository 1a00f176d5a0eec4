/*
 * Keeps received notifications in a Notification table on the shared SQLite connection. Each
 * public method awaits EnsureNotifications first, because the constructor creates only the
 * DeviceLog table.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telneria.Models.Database
{
    public partial class AppDatabase
    {
        private async Task EnsureNotifications()
        {
            await _connection.CreateTableAsync<Notification>();
        }

        public async Task<int> SaveNotification(Notification notification)
        {
            await EnsureNotifications();
            return await _connection.InsertAsync(notification);
        }

        /// <summary>The notifications received, newest first.</summary>
        public async Task<List<Notification>> GetNotifications()
        {
            await EnsureNotifications();
            // Sorting on ReceivedOn descending puts the newest first.
            return await _connection.Table<Notification>().OrderByDescending(n => n.ReceivedOn).ToListAsync();
        }

        /// <summary>Once its alarm has been dealt with, an alarm's notification goes.</summary>
        public async Task<int> DeleteAlarmNotification(string alarmGuid)
        {
            await EnsureNotifications();
            // Every row with this alarmGuid is removed, not only the first; the result is how many
            // rows went, zero when none matched.
            return await _connection.Table<Notification>().DeleteAsync(n => n.AlarmGuid == alarmGuid);
        }
    }
}
